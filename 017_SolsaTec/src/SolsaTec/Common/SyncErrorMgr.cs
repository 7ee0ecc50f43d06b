using System.Collections.Generic;
using SolsaTec.DAO;

namespace SolsaTec.Common
{
#if DUPLICATE_LEFT_OUT // same enum as in 016 Commands/Commons.cs, which is the copy built
    public enum SyncErrorsReason
    {
        UNKNOWN,
        LIMIT_UPLOAD_SIZE,
        VIRUS_DETECTED,
        ILLEGAL_CHARACTER,
        RESERVED_NAME,
    }
#endif
    
    /// <summary>
    /// Process-wide singleton. The constructor creates the table, then loads saved errors, so
    /// memory and store agree from first use. There is at most one reason per path.
    /// </summary>
    public sealed class SyncErrorMgr
    {
        private static readonly SyncErrorMgr _instance = new SyncErrorMgr();

        private readonly object _lock = new object();
        private readonly Dictionary<string, SyncErrorInfo> _errors;

        private SyncErrorMgr()
        {
            SyncErrorsDAO.CreateTable();
            _errors = SyncErrorsDAO.GetAllErrors();
        }

        public static SyncErrorMgr Instance => _instance;

        public void RecordSyncError(string filePath, SyncErrorsReason reason)
        {
            lock (_lock)
            {
                // The first reason for a path wins. Repeats are neither replaced nor written
                // again.
                if (!_errors.ContainsKey(filePath))
                {
                    var info = new SyncErrorInfo(filePath, (SyncErrorReason)reason, SyncErrorType.Upstream);
                    _errors.Add(filePath, info);
                    SyncErrorsDAO.Add(info);
                }
            }
        }

        public void RecordSyncError(RenleniaPath nsPath, SyncErrorsReason reason)
        {
            // Keyed by the sandbox-qualified string, so Remove needs that same form.
            RecordSyncError(nsPath.ToRenleniaPathWithSandboxName(), reason);
        }

        public bool Remove(string filePath)
        {
            lock (_lock)
            {
                if (_errors.Remove(filePath))
                {
                    SyncErrorsDAO.Remove(filePath);
                    return true;
                }

                return false;
            }
        }

        public List<SyncErrorInfo> GetAllSyncErrors()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate it outside the lock.
                var results = new List<SyncErrorInfo>();
                foreach (var value in _errors.Values)
                {
                    results.Add(value);
                }

                return results;
            }
        }

        public bool HasError
        {
            get
            {
                lock (_lock)
                {
                    return _errors.Count > 0;
                }
            }
        }

        public int ErrorCount
        {
            get
            {
                lock (_lock)
                {
                    return _errors.Count;
                }
            }
        }
    }
}
