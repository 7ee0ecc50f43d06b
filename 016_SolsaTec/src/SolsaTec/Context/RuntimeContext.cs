/*
 * Holds the process-wide state of the sync client as a lazily created singleton. This covers the
 * signed-in user's identity read from the local property store, account and sync status flags,
 * user settings, byte counters, the traffic rate meter, command queues and the sets of syncing and
 * pending paths. Flags and settings are guarded by lock(this), while the two byte counters use
 * Interlocked, so CurrentCommandMetering can read them while its own lock or this one is held.
 * Setting CurrentCommand moves the syncing-path mark from the old command's path to the new one,
 * then asks the shell to redraw icon overlays. Most other members delegate to the meter, the
 * polling manager or the path sets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.LongPolling;
using SyvoNor.Utils;
using System.Collections.ObjectModel;

using SolsaTec.Commands;
using SolsaTec.Properties;
namespace SolsaTec.Context {
    public class RuntimeContext {
        // Period to flush the speed and average speed meter, in millisecond
        private const int TRAFFIC_RATE_METER_INTERVAL = 2000;

        private static readonly ILog log = LogManager.GetLogger(typeof(RuntimeContext));

        // Singleton instance: the session, which the newer code calls UserSession. It is made on
        // first use, once the signed-in user's properties are stored; a failed attempt is retried
        // on the next use.
        private static readonly Lazy<RuntimeContext> instance =
            new Lazy<RuntimeContext>(() => new Downstream.UserSession(), LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Returns a RuntimeContext singleton instance.
        /// </summary>
        /// <returns></returns>
        public static RuntimeContext GetContext() {
            // With PublicationOnly, threads racing on the first call may each build a session; one
            // result is kept and returned to all, so the constructor can run more than once.
            return instance.Value;
        }

        /// <summary>
        /// Reads IsValueCreated, so checking never triggers construction or its database reads.
        /// </summary>
        protected static bool IsContextCreated => instance.IsValueCreated;

        // Gets Windows system info
        private static OperatingSystem osInfo = Environment.OSVersion;

        #region Runtime fields
        /// <summary>
        /// Read once from the required properties in the constructor and fixed for the life of the
        /// instance.
        /// </summary>
        private readonly string userName;
        private readonly string machineName;
        private readonly string sessionToken;

        /// <summary>
        /// Counted path sets: syncingPathSet is maintained by the CurrentCommand setter,
        /// pendingPathSet only through AddPendingPath and RemovePendingPath. The Add and Remove
        /// wrappers pass PathCountingSet's int result through unchanged.
        /// </summary>
        private readonly PathCountingSet syncingPathSet = new PathCountingSet();
        private readonly PathCountingSet pendingPathSet = new PathCountingSet();

        private bool isLANSyncEnabled = true;
        private bool isSyncing = true;
        private bool isTrafficRateExhausted;
        private bool isAccountExpired;
        private bool isAuthFailed = false;
        private bool isPaidUser;
        private bool isInTeam;
        private bool isStorageSpaceExhausted;
        private bool isError;
        private bool isShutdownOnIdle;
        /// <summary>
        /// Touched only through Interlocked, never under lock(this).
        /// </summary>
        private long downstreamByteCounter = 0;
        private long upstreamByteCounter = 0;
        private string nickName;


        private bool isPictureAutoCompress;
        private bool notifyOnFilesUpdated;
        private bool isPaused;  // Indicates whether sync is currently paused
        private bool isDirectOpen;  // Indicates whether directly open local file instead of downloading a new one

        private readonly LongPollingManager pollingMgr = new LongPollingManager();
        private readonly CurrentCommandMetering currentCommand = new CurrentCommandMetering();
        private readonly TrafficRateMeter trafficRateMeter = new TrafficRateMeter(TRAFFIC_RATE_METER_INTERVAL);

        private readonly UpstreamCommandQueue upstreamRootQueue = new UpstreamCommandQueue();
        private readonly DownstreamCommandQueue downstreamRootQueue = new DownstreamCommandQueue();
        private readonly DownloadHistory dlHistory = new DownloadHistory();

        #endregion
        /// <summary>
        /// user_name, token and machine_name go through GetSystemStringPropertyFromDB, which throws
        /// PropertyNotSetException when one is missing, so construction fails and GetContext
        /// throws. Optional settings fall back to the defaults given here: LAN sync and update
        /// notification on, picture compression and direct open off.
        /// </summary>
        protected RuntimeContext() {
            if (log.IsDebugEnabled) {
                log.Debug("Construct new runtime context");
            }
            userName = GetSystemStringPropertyFromDB("user_name");
            sessionToken = GetSystemStringPropertyFromDB("token");
            machineName = GetSystemStringPropertyFromDB("machine_name");
            nickName = PropertyDAO.GetString(RenleniaDb.Instance, "config", "user_nick", null);
            isPictureAutoCompress = PropertyDAO.GetBool(RenleniaDb.Instance, "config", "picture_auto_compress", false);
            isLANSyncEnabled = PropertyDAO.GetBool(RenleniaDb.Instance, "config", "enable_lansync", true);
            notifyOnFilesUpdated = PropertyDAO.GetBool(RenleniaDb.Instance, "config", "notify_on_files_updated", true);
            isDirectOpen = PropertyDAO.GetBool(RenleniaDb.Instance, "config", "direct_open_folder", false);
        }

        public void Init() {
        }

        #region Public Methods

        /// <summary>
        /// Get a property from db and return as string. If the property is not
        /// set, throw an PropertyNotSetException.
        /// </summary>
        /// <param name="key">property key</param>
        /// <returns></returns>
        private string GetSystemStringPropertyFromDB(string key) {
            // A null from PropertyDAO means the key is absent. The warning and debug lines name
            // only the key, never the value.
            string value = PropertyDAO.GetString(RenleniaDb.Instance, "config", key, null);
            if (value == null) {
                if (log.IsWarnEnabled) {
                    log.Warn("Property not set: " + key);
                }
                throw new PropertyNotSetException(key);
            }

            if (log.IsDebugEnabled) {
                log.Debug("Get property from DB: key = " + key);
            }
            return value;
        }

        /// <summary>
        /// Returns whether the given path is syncing.
        /// 
        /// @see syncingPathSet
        /// </summary>
        /// <param name="path"></param> 
        /// <returns>true if target path is in the currentSyncPaths</returns>
        public bool HasSyncingPath(RenleniaPath path) {
            return syncingPathSet.HasPath(path);
        }

        public bool HasPendingPath(RenleniaPath path) {
            return pendingPathSet.HasPath(path);
        }

        #endregion
        public string UserName { get { return userName; } }
        public string SessionToken { get { return sessionToken; } }
        public string MachineName { get { return machineName; } }

        /// <summary>
        /// Remove all occurances of the given path from current sync path list
        /// @see syncingPathSet
        /// </summary>
        /// <param name="path">target file</param>
        /// <returns>how many occurance is removed </returns>
        public int RemoveSyncingPath(RenleniaPath path) {
            return syncingPathSet.RemovePath(path);
        }

        public int AddSyncingPath(RenleniaPath path) {
            return syncingPathSet.AddPath(path);
        }

        public int RemovePendingPath(RenleniaPath path) {
            return pendingPathSet.RemovePath(path);
        }

        public int AddPendingPath(RenleniaPath path) {
            return pendingPathSet.AddPath(path);
        }

        /// <summary>
        /// Both rates are read straight from the meter, with no locking in this class.
        /// </summary>
        public long UpstreamTrafficRate {
            get {
                return trafficRateMeter.UpstreamRatePerSecond;
            }
        }
        public long DownstreamTrafficRate {
            get {
                return trafficRateMeter.DownstreamRatePerSecond;
            }
        }

        #region Methods for delegating methods in TrafficRateMeter
        public void StartTrafficRateMeter() {
            trafficRateMeter.Start();
        }

        public void PauseTrafficRateMeter() {
            trafficRateMeter.Pause();
        }

        #endregion
        #region Methods for delegating methods in CurrentCommandMetering
        /// <summary>
        /// A zero rate gives Int64.MaxValue and a negative one throws ArgumentException, both from
        /// RemainingSeconds.
        /// </summary>
        internal long CurrentCommandRemainSeconds(long trafficRatePerSecond) {
            return currentCommand.RemainingSeconds(trafficRatePerSecond);
        }

        internal ICommand CurrentCommand {
            get {
                return this.currentCommand.Command;
            }
            // The remove, add and metering reset run together under lock(this), so two setters
            // cannot interleave them; shell notifications happen only after the lock is released.
            // Example: old command on path A, new on B: A is removed from syncingPathSet, B is
            // added, then the metering restarts for B.
            set {
                ICommand oldCommand = null;
                lock (this) {
                    var curCmd = currentCommand.Command;
                    if (curCmd != null) {
                        // oldCommand is kept for a later overlay refresh only when
                        // RemoveSyncingPath returns 0 for its path.
                        int count = RemoveSyncingPath(curCmd.RenleniaPath);
                        if (count == 0) {
                            oldCommand = curCmd;
                        }
                    }

                    if (value != null) {
                        AddSyncingPath(value.RenleniaPath);
                    }

                    currentCommand.Command = value;
                }

                // The old path is refreshed only if it is now neither syncing nor pending and is
                // not a just-created Explorer item on XP or below. These checks run outside the
                // lock and see state as of that moment.
                if (oldCommand != null
                    && !HasSyncingPath(oldCommand.RenleniaPath)
                    && !HasPendingPath(oldCommand.RenleniaPath)
                    && !IsNewObjectByExplorerOnXP(oldCommand.RenleniaPath)) {
                    this.NotifyIconOverlayChange(oldCommand.RenleniaPath);
                }

                // On versions newer than XP, a new command whose sandbox reports lock info for its
                // path also triggers a refresh; a sandbox not found in NSSandboxContainer is
                // skipped.
                if (value != null && !this.IsXPOrBelow()) {
                    var sandbox = NSSandboxContainer.Instance.Get(value.RenleniaPath.Sandbox);
                    if (sandbox != null) {
                        var lockInfo = sandbox.GetLockInfo(value.RenleniaPath);
                        if (lockInfo != null) {
                            this.NotifyIconOverlayChange(value.RenleniaPath);
                        }
                    }
                }
            }
        }

        private bool IsXPOrBelow() {
            // Windows 2000 and XP report major version 5; Vista and later report 6 or more.
            return osInfo.Version.Major <= 5; // XP 5.1 or XP 5.2
        }

        /// <summary>
        /// Returns true only on XP or below, for a folder named exactly like Explorer's new folder
        /// or a file starting with its new-file prefix, created less than 30 seconds ago.
        /// </summary>
        private bool IsNewObjectByExplorerOnXP(RenleniaPath path) {
            if (path == null) {
                return false;
            }

            if (!this.IsXPOrBelow()) {
                return false;
            }

            try {
                string absPath = path.ToAbsolutePath();
                string fileName = Path.GetFileName(absPath);
                if (Directory.Exists(absPath)) {
                    if (!fileName.Equals(Resources.EXPLORER_NEW_FOLDER)) {
                        return false;
                    }
                    DirectoryInfo dirInfo = new DirectoryInfo(absPath);
                    DateTime creationTime = dirInfo.CreationTime;
                    // Example: for an item created 20 seconds ago, creation time plus 30 seconds
                    // lies 10 seconds ahead, so CompareTo is positive and the result is true; at
                    // 31 seconds it is false.
                    return creationTime.AddSeconds(30).CompareTo(DateTime.Now) > 0;
                }

                if (File.Exists(absPath)) {
                    if (!fileName.StartsWith(Resources.EXPLORER_NEW_FILE_PREFIX)) {
                        return false;
                    }

                    var fileInfo = new FileInfo(absPath);
                    var creationTime = fileInfo.CreationTime;
                    return creationTime.AddSeconds(30).CompareTo(DateTime.Now) > 0;
                }
            } catch (Exception ex) {
                log.Info("exception when determine whether the object is a new object initialized by explorer on XP", ex);
            }

            return false;
        }

        private void NotifyIconOverlayChange(RenleniaPath path) {
            // Walks from the path up through its ancestors until GetParent returns null, telling
            // the shell each one changed so every containing folder is refreshed too.
            for (; path != null; path = path.GetParent()) {
                ShellHelper.NotifyItemChange(path.ToAbsolutePath());
            }
        }
        #endregion

        /// <summary>
        /// This and each flag below is read and written under lock(this), the same monitor the
        /// CurrentCommand setter holds, so a getter waits while a command swap is in progress.
        /// </summary>
        internal bool IsTrafficRateExhausted {
            get {
                bool ret;
                lock (this) {
                    ret = isTrafficRateExhausted;
                }

                return ret;
            }
            set {
                lock (this) {
                    isTrafficRateExhausted = value;
                }
            }
        }

        public bool IsAccountExpired {
            get {
                bool ret;
                lock (this) {
                    ret = isAccountExpired;
                }
                return ret;
            }

            set {
                lock (this) {
                    isAccountExpired = value;
                }
            }
        }

        public bool IsPaidUser {
            get {
                bool ret;
                lock (this) {
                    ret = isPaidUser;
                }
                return ret;
            }

            set {
                lock (this) {
                    isPaidUser = value;
                }
            }
        }

        public bool IsInTeam {
            get {
                bool ret;
                lock (this) {
                    ret = isInTeam;
                }
                return ret;
            }
            
            set {
                lock (this) {
                    isInTeam = value;
                }
            }
        }

        internal bool IsAuthFailed {
            get {
                bool ret;
                lock (this) {
                    ret = isAuthFailed;
                }

                return ret;
            }
            set {
                lock (this) {
                    isAuthFailed = value;
                }
            }
        }

        internal bool IsStorageSpaceExhausted {
            get {
                bool ret;
                lock (this) {
                    ret = isStorageSpaceExhausted;
                }
                return ret;
            }
            set {
                lock (this) {
                    isStorageSpaceExhausted = value;
                }
            }
        }

        public bool IsError {
            get {
                lock (this) {
                    return isError;
                }
            }
            set {
                lock (this) {
                    isError = value;
                }
            }
        }

        public bool IsShutdownOnIdle {
            get {
                lock (this) {
                    return isShutdownOnIdle;
                }
            }
            set {
                lock (this) {
                    isShutdownOnIdle = value;
                }
            }
        }

        /// <summary>
        /// Interlocked.Read returns a whole 64-bit value even in a 32-bit process, where a plain
        /// long read could be split.
        /// </summary>
        public long DownstreamByteCounter {
            get {
                return Interlocked.Read(ref downstreamByteCounter);
            }
        }

        public long UpstreamByteCounter {
            get {
                return Interlocked.Read(ref upstreamByteCounter);
            }
        }

        /// <summary>
        /// Adds are atomic, so concurrent transfers can report bytes without a lock; a negative
        /// argument lowers the counter.
        /// </summary>
        public void AddToDownstreamByteCounter(long bytes) {
            Interlocked.Add(ref downstreamByteCounter, bytes);
        }

        public void AddToUpstreamByteCounter(long bytes) {
            Interlocked.Add(ref upstreamByteCounter, bytes);
        }

        public bool IsPictureAutoCompress {
            get {
                lock (this) {
                    return this.isPictureAutoCompress;
                }
            }
            set {
                lock (this) {
                    this.isPictureAutoCompress = value;
                }
            }
        }

        public bool NotifyOnFilesUpdated {
            get {
                lock (this) {
                    return this.notifyOnFilesUpdated;
                }
            }
            set {
                lock (this) {
                    this.notifyOnFilesUpdated = value;
                }
            }
        }

        public string NickName {
            get {
                lock (this) {
                    return nickName;
                }

            }
            set {
                // Comparison and assignment share one lock. When the stored name is null, any
                // assignment counts as new, null included. Persistence runs on a thread-pool work
                // item so the caller does not wait for the database: null deletes user_nick, any
                // other value saves it.
                bool isNewValue;

                lock (this) {
                    isNewValue = nickName == null || !nickName.Equals(value);
                    nickName = value;
                }

                if (isNewValue) {
                    ThreadPool.QueueUserWorkItem((object v) => {
                        if (value == null) {
                            PropertyDAO.Delete(RenleniaDb.Instance, "config", "user_nick");
                        } else {
                            PropertyDAO.Save(RenleniaDb.Instance, "config", "user_nick", value);
                        }
                    });
                }

            }
        }

        public bool IsLANSyncEnabled {
            get {
                lock (this) {
                    return this.isLANSyncEnabled;
                }
            }
            set {
                lock (this) {
                    this.isLANSyncEnabled = value;
                }
            }
        }

        public bool IsPaused {
            get {
                lock (this) {
                    return isPaused;
                }
            }

            set {
                lock (this) {
                    isPaused = value;
                }
            }
        }

        public bool IsDirectOpen {
            get {
                lock (this) {
                    return isDirectOpen;
                }
            }
            set {
                lock (this) {
                    isDirectOpen = value;
                }
            }
        }

        public bool IsSyncing {
            get {
                lock (this) {
                    return isSyncing;
                }
            }
            set {
                lock (this) {
                    isSyncing = value;
                }
            }
        }

        /// <summary>
        /// The queues and download history are created with the instance and returned directly,
        /// without locking.
        /// </summary>
        public UpstreamCommandQueue UpstreamRootQueue {
            get {
                return upstreamRootQueue;
            }
        }

        public DownstreamCommandQueue DownstreamRootQueue {
            get {
                return downstreamRootQueue;
            }
        }

        public DownloadHistory DownloadHistory {
            get {
                return dlHistory;
            }
        }

        public void AddPollingSandbox(NSSandboxContext sandbox) {
            pollingMgr.AddSandbox(sandbox);
        }

        public void removePollingSandbox(NSSandboxContext sandbox) {
            pollingMgr.RemoveSandbox(sandbox);
        }

        /// <summary>
        /// Delegates to the polling manager with the user channel and sandbox list as given.
        /// </summary>
        public void StartPollingMgr(string userChannel, ReadOnlyCollection<NSSandboxContext> snds) {
            pollingMgr.Start(userChannel, snds);
        }

        public bool IsLANPeerConnectable(IPAddress peer) {
            return pollingMgr.IsConnectable(peer);
        }

        /// <summary>
        /// Sums upstream and downstream queue lengths over every sandbox in NSSandboxContainer, not
        /// the root queues held here. Counts are read without locking, so the total is a snapshot.
        /// Example: sandboxes with 3+1 and 0+2 queued give 6.
        /// </summary>
        public long QueueSize {
            get {
                var snds = NSSandboxContainer.Instance.ContextOrderByLocalPath;
                long size = 0;
                foreach (var snd in snds) {
                    size += snd.UpstreamQ.Count;
                    size += snd.DownstreamQ.Count;
                }
                return size;
            }
        }
    }
}
