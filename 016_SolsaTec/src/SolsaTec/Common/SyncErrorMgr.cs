/*
 * Keeps the files that failed to sync, one entry per path, in a dictionary mirrored to the
 * SyncErrorsDAO store. The singleton is built by a static field initializer, which makes sure the
 * table exists and preloads every stored error, so later reads come from memory. RecordSyncError
 * and Remove change memory and store together under one lock, and the read members take the same
 * lock. SyncErrorInfo pairs a path with a reason and turns the reason into localized text.
 */
using System;
using System.Collections.Generic;
using App.Resources;
using SolsaTec.DAO;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Common
{
    public sealed class SyncErrorMgr
    {
        /// <summary>
        /// In-memory cache for sync errors
        /// </summary>
        private readonly Dictionary<String, SyncErrorInfo> _errorDict;

        /// <summary>
        /// Singleton
        /// </summary>
        private static readonly SyncErrorMgr _instance = new SyncErrorMgr();

        /// <summary>
        /// Sync object
        /// </summary>
        private readonly Object _syncObject = new Object();

        /// <summary>
        /// The table is created before it is read, so a fresh store yields an empty dictionary
        /// rather than a failed query.
        /// </summary>
        private SyncErrorMgr()
        {
            SyncErrorsDAO.CreateTable();
            this._errorDict = SyncErrorsDAO.GetAllErrors();
        }

        /// <summary>
        /// Get singleton instance of <code>SyncErrorMgr</code>
        /// </summary>
        /// <returns>SyncErrorMgr instance</returns>
        public static SyncErrorMgr Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Record sync error
        /// </summary>
        /// <param name="filePath">Error file path</param>
        /// <param name="reason">Error reason</param>
        public void RecordSyncError(String filePath, SyncErrorsReason reason)
        {
            lock (this._syncObject)
            {
                // A path already recorded keeps its first reason; a repeat call neither replaces
                // it nor writes to the store.
                if (!this._errorDict.ContainsKey(filePath))
                {
                    var err = new SyncErrorInfo(filePath, reason);
                    this._errorDict.Add(filePath, err);
                    SyncErrorsDAO.Add(err);
                }
            }
        }

        /// <summary>
        /// Record sync error
        /// </summary>
        /// <param name="nsPath">Error file path</param>
        /// <param name="reason">Error reason</param>
        public void RecordSyncError(RenleniaPath nsPath,
            SyncErrorsReason reason)
        {
            // Errors are keyed by this string form, so Remove must be given the same form with the
            // sandbox name.
            this.RecordSyncError(nsPath.ToRenleniaPathWithSandboxName(), reason);
        }

        /// <summary>
        /// Remove the sync error
        /// </summary>
        /// <param name="filePath">Error file path</param>
        /// <returns>true iff removed</returns>
        public Boolean Remove(String filePath)
        {
            lock (this._syncObject)
            {
                // The store is touched only when the path was in memory; an unknown path returns
                // false with no store call.
                if (this._errorDict.Remove(filePath))
                {
                    SyncErrorsDAO.Remove(filePath);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Get all sync errors
        /// </summary>
        /// <returns>All sync errors</returns>
        public List<SyncErrorInfo> GetAllSyncErrors()
        {
            lock (this._syncObject)
            {
                // Returns a copy, so callers can iterate while other threads record or remove
                // errors.
                var l = new List<SyncErrorInfo>();
                foreach (var error in this._errorDict.Values)
                {
                    l.Add(error);
                }
                return l;
            }
        }

        /// <summary>
        /// Determine whether there are sync errors
        /// </summary>
        public Boolean HasError
        {
            get
            {
                lock (this._syncObject)
                {
                    return this._errorDict.Count > 0;
                }
            }
        }

        /// <summary>
        /// Get number of sync errors
        /// </summary>
        public Int32 ErrorCount
        {
            get
            {
                lock (this._syncObject)
                {
                    return this._errorDict.Count;
                }
            }
        }
    }

    public class SyncErrorInfo
    {
        /// <summary>
        /// Reasons to error in sync
        /// </summary>
        private static readonly Dictionary<SyncErrorsReason, String> _reasonDict;

        /// <summary>
        /// Reason
        /// </summary>
        private readonly SyncErrorsReason _reason;

        /// <summary>
        /// Path
        /// </summary>
        private readonly String _filePath;

        public SyncErrorInfo(String filePath, SyncErrorsReason reason)
        {
            this._reason = reason;
            this._filePath = filePath;
        }

        /// <summary>
        /// Maps each listed reason to its localized text once for all instances.
        /// </summary>
        static SyncErrorInfo()
        {
            _reasonDict = new Dictionary<SyncErrorsReason, String>();
            _reasonDict.Add(SyncErrorsReason.UNKNOWN,
                LocalizedResources.SYNC_ERROR_REASON_UNKNOWN);
            _reasonDict.Add(SyncErrorsReason.LIMIT_UPLOAD_SIZE,
                LocalizedResources.SYNC_ERROR_REASON_LIMIT_UPLOAD_SIZE);
            _reasonDict.Add(SyncErrorsReason.VIRUS_DETECTED,
                LocalizedResources.SYNC_ERROR_REASON_MAYBE_VIRUS);
            _reasonDict.Add(SyncErrorsReason.ILLEGAL_CHARACTER,
                LocalizedResources.SYNC_ERROR_REASON_SPECIAL_CHARACTER);
			_reasonDict.Add(SyncErrorsReason.RESERVED_NAME,
                LocalizedResources.SYNC_ERROR_REASON_RESERVED_NAME);
        }

        public Boolean IsExists
        {
            get
            {
                // True for either a file or a directory at the path on disk now.
                return File.Exists(FilePath) || Directory.Exists(FilePath);
            }
        }

        public int IntReason
        {
            get
            {
                // The enum's underlying numeric value.
                return Convert.ToInt32(_reason);
            }
        }

        public String ErrorReason
        {
            get
            {
                // Any reason not in the map shows the UNKNOWN text.
                if (!_reasonDict.ContainsKey(_reason))
                {
                    return _reasonDict[SyncErrorsReason.UNKNOWN];
                }
                return _reasonDict[_reason];
            }
        }

        public String FileName
        {
            get
            {
                // Example: "docs/report.txt" gives "report.txt".
                return Path.GetFileName(this._filePath);
            }
        }

        public String FilePath
        {
            get
            {
                return _filePath;
            }
        }
    }
}
