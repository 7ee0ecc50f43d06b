/*
 * Holds the state shared by every sync-root description: path, on-demand population flag and
 * account. Only subclasses can set them, and each subclass supplies GetSyncRootId. The SID helper
 * gives each Windows user a distinct id part, and ToString formats the three fields through a
 * string-table pattern.
 */
namespace Renlenia.StorageProvider.Models
{
    using Concurrency;

    public abstract class SyncRootCreateInfoBase
    {
        private string _syncRootPath;
        private bool _populateOnDemand;
        private string _account;

        public string SyncRootPath
        {
            get { return _syncRootPath; }
            protected set { _syncRootPath = value; }
        }

        public bool PopulateOnDemand
        {
            get { return _populateOnDemand; }
            protected set { _populateOnDemand = value; }
        }

        public string Account
        {
            get { return _account; }
            protected set { _account = value; }
        }

        public abstract string GetSyncRootId();

        protected static string GetCurrentWindowsUserSid()
        {
            // WindowsIdentity.GetCurrent reads the thread's token while it impersonates and
            // otherwise the process token, so the SID follows that identity.
            return System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;
        }

        public override string ToString()
        {
            return string.Format(StringTable.GetString(9778),
                _syncRootPath,
                _account,
                _populateOnDemand);
        }
    }
}
