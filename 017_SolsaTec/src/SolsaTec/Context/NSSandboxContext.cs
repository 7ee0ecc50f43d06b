using Downstream;
using log4net;
using Renlenia.Common;
using Renlenia.Common.DAO;
using Renlenia.Common.Exceptions;
using static Renlenia.Common.SandboxACL;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.LANSync;
using SolsaTec.LongPolling;
using SolsaTec.Plugins;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Threading;

namespace SolsaTec.Context {
    public class NSSandboxContext {

        private static readonly ILog LOG = LogManager.GetLogger(typeof(NSSandboxContext));
        /// <summary>
        /// This is the minimum interval between two upstream checkpoint writes to the database.
        /// </summary>
        private static readonly TimeSpan DEAD_SAVE_UPSTREAM_CHK_POINT_INTER_VAL = TimeSpan.FromSeconds(60);

        private readonly NSSandbox sandboxName;
        private readonly string configTableName;

        private readonly DownstreamCommandQueue downstreamQ = new DownstreamCommandQueue();

        private readonly UpstreamCommandQueue upstreamQ = new UpstreamCommandQueue(false);

        private readonly NSPeerContainer nsPeerContainer = new NSPeerContainer();

        private readonly App.Resources.FileLockTable lockedFiles;

        /// <summary>
        ///     Long polling context
        /// </summary>
        private readonly PollingContext pollingContext = new PollingContext();

        /// <summary>
        /// A value of 0 means no downstream event id has been saved yet, so any positive checkpoint
        /// will be written.
        /// </summary>
        private long savedDownstreamEventId = 0;

        /// <summary>
        ///     Temporarily cache for open-file events.
        ///     After we received event, we will trigger sync, sync will not semantically
        ///     find the newest file, we have to save the event locally.
        ///     see SimpleLoggerSyncInstructionHandler.
        /// 
        ///     The basic idea is, we use a sliding time window, accumulating all events in
        ///     the window. Every new event in the window will extend the time by a bit.
        ///     Until the time window elapsed without new events, and then all accumulated
        ///     events will be fired out at once. If there some events still in the window
        ///     but reaches max capacity, they will be fired out.
        /// </summary>
        public LimitedMemoryCache OpenFileEventCache { get; } = new LimitedMemoryCache(
            "OpenFileEventCache", 1024 * 1024,
            TimeSpan.FromMinutes(3));

        public LimitedMemoryCache DeletionEventCache { get; } = new LimitedMemoryCache(
            "DeletionEventCache");

        private readonly object configLock = new object();

        /// <summary>
        ///     Saved upstream checkpoint persistent, not real-time change.
        ///     Regardless, the checkpoint can use to identify if a local operation is already syncd to server.
        /// </summary>
        private UpstreamCheckPoint savedUpstreamCheckPoint;

        /// <summary>
        ///     @guarded by this#configLock
        /// </summary>
        private MissingLocalFolderPolicy missingLocalFolderPolicy;

        /// <summary>
        ///     Whether the sandbox state has been fetched from server
        /// </summary>
        private bool initFinished = false;

        private byte[] lanSyncCipher;

        private byte[] remoteWipeKey;

        private string channelId = null;

        private long syncRootConnectionKey;

        private bool isReadyToWatch = false;

        /// <summary>
        ///     Flag represent whether this sandbox is undergoing unbinding action
        /// </summary>
        private bool isUnbinding = false;

        private ReadOnlyCollection<CapsOnPath> pathPerms;

        private bool permDiffFromDb = false;

        private bool isPrivate = false;

        private PathCapsTrie pathCapsTrie;

        private HashSet<RenleniaPath> lazyLoadingDirs;

        private DateTime lastUpstreamCheckPointSaveTime = DateTime.UtcNow;

        public NSSandboxContext(NSSandbox sandboxName) {
            this.sandboxName = Preconditions.CheckNotNull(sandboxName);
            this.configTableName = NSSandboxDAO.GetConfigTableName(sandboxName);

            this.lockedFiles = new App.Resources.FileLockTable(sandboxName);

            String remoteWipeKeyStr = PropertyDAO.GetString(RenleniaDb.Instance, configTableName,
                NSSandboxTableSchema.CONFIG_KEY_WIPE_DATA_KEY, "");
            // An empty or missing stored value means remote wipe is off. Otherwise the value is
            // the base64-encoded key saved by SetInfo.
            this.remoteWipeKey = string.IsNullOrEmpty(remoteWipeKeyStr) ? null : Convert.FromBase64String(remoteWipeKeyStr);
            this.Plugin = NsSandboxPluginManager.Instance.GetPlugin(sandboxName);
        }

        public INsSandboxPlugin Plugin { get; private set; }

        public MissingLocalFolderPolicy MissingLocalFolderPolicy {
            get {
                lock (configLock) {
                    return missingLocalFolderPolicy;
                }
            }
            set {
                lock (configLock) {
                    missingLocalFolderPolicy = value;
                }
            }
        }

        /// <summary>
        ///     Called from AbstractNsVirtDrive to indicates LAZY-fetching is in progress.
        /// </summary>
        public bool HasDirLazilyLoading {
            get {
                lock (configLock) {
                    // A null set compares as false here, so no loading is reported before the
                    // first StartOnDemandPopulation.
                    return lazyLoadingDirs?.Count > 0;
                }
            }
        }

        public bool IsLazyLoadingInProgress(RenleniaPath nsPath) {
            Preconditions.CheckArgument(nsPath.Sandbox.Equals(this.Name));
            lock (configLock) {
                if (lazyLoadingDirs == null) return false;
                RenleniaPath parent = nsPath.GetParent();
                // A path counts as lazily loading when its direct parent is being populated, not
                // when the path itself is. A root with no parent is never reported.
                return parent != null && lazyLoadingDirs.Contains(parent);
            }
        }

        /// <summary>
        ///     Call this to indicates that LAZY-fetching is started on the given path.
        ///     It MUST has an even call to #completeLazyLoad.
        /// </summary>
        public void StartOnDemandPopulation(RenleniaPath path) {
            Preconditions.CheckArgument(path.Sandbox.Equals(this.Name));
            lock (configLock) {
                if (lazyLoadingDirs == null) {
                    lazyLoadingDirs = new HashSet<RenleniaPath>();
                }
                // Adding to a HashSet ignores duplicates. Two starts on the same path are undone
                // by a single CompleteLazyLoad.
                lazyLoadingDirs.Add(path);
            }
        }

        /// <summary>
        ///     Call this to indicates that LAZY-fetching is complete on the given path.
        /// </summary>
        public void CompleteLazyLoad(RenleniaPath path) {
            Preconditions.CheckArgument(path.Sandbox.Equals(this.Name));
            lock (configLock) {
                if (lazyLoadingDirs == null) return;
                lazyLoadingDirs.Remove(path);
                // The set is dropped once it is empty, so HasDirLazilyLoading and
                // IsLazyLoadingInProgress can treat null as "nothing loading". Removing a path
                // that was never started is a no-op.
                if (lazyLoadingDirs.Count == 0) {
                    lazyLoadingDirs = null;
                }
            }
        }

        #region LockedFiles

        public void Lock(RenleniaPath nsPath, LockInfo lockInfo) {
            lockedFiles.PutLockInfo(nsPath, lockInfo);
        }

        public Dictionary<String, LockInfo> GetAllLockedFiles() {
            return lockedFiles.GetLockInfosSnapshot();
        }

        /// <summary>
        ///     Whether a downstream lock op is older than the most recent op recorded locally for the path.
        /// </summary>
        public bool ShouldSkipDownstreamLockOp(RenleniaPath nsPath, long opOrderStamp) {
            return lockedFiles.IsOpOrderStampAtLeast(nsPath, opOrderStamp, true);
        }

        public bool ShouldSkipDownstreamUnlockOp(RenleniaPath nsPath, long opOrderStamp) {
            return lockedFiles.IsOpOrderStampAtLeast(nsPath, opOrderStamp, false);
        }

        public long GetMostRecentOpOrderStamp(RenleniaPath nsPath) {
            return lockedFiles.GetOpOrderStamp(nsPath);
        }

        public int GetLockedFilesCount() {
            int cnt = 0;
            var allEntries = lockedFiles.GetLockInfosSnapshot();
            // Only locks whose MachineName matches this machine are counted. The match is
            // case-sensitive, and GetMachineIdThrow throws when the machine id is unavailable.
            String macName = UserSession.GetMachineIdThrow().MachineName;
            foreach (var locked in allEntries) {
                if (locked.Value.MachineName.Equals(macName)) {
                    cnt++;
                }
            }
            return cnt;
        }

        public LockInfo GetLockInfo(RenleniaPath nsPath) {
            return lockedFiles.GetLockInfo(nsPath);
        }

        /// <summary>
        ///     Lock information of file becomes invalid (might already state newer than current cache).
        ///     Discard lock info.
        /// </summary>
        public void DownstreamUnlock(RenleniaPath nsPath, long opOrderStamp) {
            lockedFiles.ReleaseLock(nsPath, opOrderStamp, false);
        }

        /// <summary>
        ///     Store unlock result.
        /// </summary>
        /// <summary>
        ///     Release a lock after a local change (the older processors' call): the release
        ///     carries the path's latest order stamp, which it keeps.
        /// </summary>
        public void Unlock(RenleniaPath nsPath) {
            lockedFiles.ReleaseLock(nsPath, GetMostRecentOpOrderStamp(nsPath), true);
        }

        public void UpstreamUnlock(RenleniaPath nsPath, long opOrderStamp) {
            lockedFiles.ReleaseLock(nsPath, opOrderStamp, true);
        }

        /// <summary>
        ///     Determined whether there are files be locked in the given directory.
        ///     This method blocking calling process if a remote query is required.
        /// </summary>
        public bool HasSubLockedFiles(RenleniaPath nsPath) {
            return lockedFiles.ContainsIndexedPath(nsPath);
        }

        /// <summary>
        ///     Return #HasSubLockedFiles, but excluded locked files by self.
        /// </summary>
        public bool HasSubFilesLockedByOther(RenleniaPath nsPath) {
            String macName = UserSession.GetMachineIdThrow().MachineName;
            foreach (var locked in lockedFiles.GetLockInfosSnapshot()) {
                var lockedPath = RenleniaPath.FromRenleniaPath(nsPath.Sandbox, locked.Key);
                if ((nsPath.Equals(lockedPath) || nsPath.IsAncestorOf(lockedPath)) && !locked.Value.MachineName.Equals(macName)) {
                    return true;
                }
            }
            return false;
        }
        #endregion Locked Files

        public string ConfigTableName => configTableName;

        private IgnorePathList ignorePathList;

        /// <summary>
        ///     The sandbox's ignored paths (the older processors' list), read from the database
        ///     on first use.
        /// </summary>
        public IgnorePathList IgnorePathList {
            get {
                IgnorePathList list = ignorePathList;
                if (list == null) {
                    list = IgnorePathList.LoadFromDB(Name);
                    ignorePathList = list;
                }
                return list;
            }
            set { ignorePathList = value; }
        }

        public bool WipeDataWhenLostAccess {
            get {
                lock (configLock) {
                    return remoteWipeKey != null;
                }
            }
        }

        #region Command Queue

        public DownstreamCommandQueue DownstreamQ => downstreamQ;

        public UpstreamCommandQueue UpstreamQ => upstreamQ;

        /// <summary>
        /// A new snapshot is built on each access from the live queue checkpoints. Two reads may
        /// differ.
        /// </summary>
        internal NSSandboxCheckPoint CheckPoint => new NSSandboxCheckPoint(this, downstreamQ.EventIdCheckPoint,
            upstreamQ.CheckPoint);

        #endregion Command Queue

        #region VERY IMPORTANT MEMBERS
        /// <summary>
        ///     Name of sandbox
        /// </summary>
        public NSSandbox Name {
            get {
                return sandboxName;
            }
        }

        public bool IsPlaceholder => Name.IsPlaceholder;

        public NSPeerContainer NSPeerContainer {
            get {
                return nsPeerContainer;
            }
        }

        /// <summary>
        ///     Last downstream event polling checkpoint, get from event polling URL.
        ///     Saved into database only if we fetch a new meta view after this event id.
        /// </summary>
        public long SavedDownstreamEventId {
            get {
                lock (configLock) {
                    return savedDownstreamEventId;
                }
            }
            set {
                lock (configLock) {
                    savedDownstreamEventId = value;
                }
            }
        }

        /// <summary>
        ///     The upstream queue is what we should rebuild when we lost change log records.
        /// 
        ///     Intended call UpstreamCheckPoint#equals to avoid too many database writes. should only call SaveToDb when called
        ///     before
        ///     putting into database synchronizer dispatcher thread.
        /// </summary>
        public UpstreamCheckPoint SavedUpstreamCheckPoint {
            get {
                lock (configLock) {
                    UpstreamCheckPoint val = savedUpstreamCheckPoint;
                    // A null cache is filled lazily from the database. A deleted checkpoint is
                    // therefore re-read on the next access instead of staying null.
                    if (val == null) {
                        return savedUpstreamCheckPoint = ReadUpstreamCheckPointFromDb();
                    }
                    return val;
                }
            }
            set {
                lock (configLock) {
                    savedUpstreamCheckPoint = value;
                }
            }
        }

        public byte[] LANSyncHMAC256Key {
            get {
                return GetLANSyncCipherOrThrow();
            }
        }
        public byte[] LANSyncAES128Key {
            get {
                byte[] key256bit = LanSyncCipher;
                if (key256bit == null) {
                    throw new FatalException(ErrorMessages.Instance.LanSyncUnavailable);
                }
                //WORKAROUND: Let's drop hi 128 bits of key, subsequent update should change to use 256bit.
                byte[] key128bit = new byte[16];
                Array.Copy(key256bit, 0, key128bit, 0, 16);
                return key128bit;
            }
        }
        public byte[] RemoteWipeKey {
            get {
                // This throws when remote wipe is off, so callers must check
                // WipeDataWhenLostAccess first.
                lock (configLock) {
                    Preconditions.CheckState(WipeDataWhenLostAccess, "WipeDataWhenLostAccess is turned off, why query the key?");
                    //should not throw, state synced periodically.
                    if (remoteWipeKey == null) throw new ApplicationException("No remote wipe key is not set.");
                    // A copy is returned so that callers cannot change the stored key. This read
                    // takes configLock.
                    byte[] cloned = new byte[remoteWipeKey.Length];
                    Array.Copy(remoteWipeKey, 0, cloned, 0, remoteWipeKey.Length);
                    return cloned;
                }
            }
        }

        public void SetInfo(SandboxInfo info) {
            // This is read before taking configLock, so the machine-id lookup and any exception it
            // throws happen outside the lock.
            var shouldWipeWhenLostSync = UserSession.GetMachineIdThrow().ShouldRemoteWipe;
            lock (configLock) {
                channelId = info.ChannelId;

                // The cipher is copied so that later changes to the SandboxInfo buffer cannot
                // alter the key held here.
                this.lanSyncCipher = new byte[info.LanSyncCipher.Length];
                info.LanSyncCipher.CopyTo(this.lanSyncCipher, 0);

                this.isPrivate = info.IsPrivate;

                this.pathPerms = info.PathPerms
                    .ConvertAll(x => new CapsOnPath(Name, x)).AsReadOnly();
                // The trie is swapped atomically so that GetPathCaps readers, which take no lock,
                // always see either the whole old permission set or the whole new one.
                var oldTrie = Interlocked.Exchange(ref this.pathCapsTrie, new PathCapsTrie(this.pathPerms));
                // The wipe key is regenerated or removed only when the machine's remote-wipe
                // setting differs from the current state. An unchanged setting keeps the stored
                // key even if the cipher changed.
                if (this.WipeDataWhenLostAccess != shouldWipeWhenLostSync) {
                    if (shouldWipeWhenLostSync) {
                        using (SHA256 sha = new SHA256CryptoServiceProvider()) {
                            // The wipe key is derived from the LAN-sync cipher, so it is only as
                            // stable as that cipher. It is the first 16 bytes of the cipher's
                            // SHA-256 hash, persisted base64-encoded so the constructor can
                            // restore it after a restart.
                            byte[] sha256 = sha.ComputeHash(this.lanSyncCipher);
                            this.remoteWipeKey = new byte[16];
                            //copy hi bits
                            Array.Copy(sha256, 0, this.remoteWipeKey, 0, 16);
                        }
                        Property property = new Property(NSSandboxTableSchema.CONFIG_KEY_WIPE_DATA_KEY, Convert.ToBase64String(this.remoteWipeKey));
                        PropertyDAO.Save(RenleniaDb.Instance, configTableName, property);
                    } else {
                        this.remoteWipeKey = null;
                        PropertyDAO.Delete(RenleniaDb.Instance, configTableName, NSSandboxTableSchema.CONFIG_KEY_WIPE_DATA_KEY);
                    }
                }
                // initFinished is set last, so the checks on initFinished never pass while the
                // fields above are still half assigned.
                this.initFinished = true;
            }
        }
        private byte[] LanSyncCipher {
            get {
                lock (configLock) {
                    // Reading the cipher before SetInfo has run throws an invalid-state error, not
                    // a FatalException.
                    Preconditions.CheckState(initFinished, "Sandbox configuration is not initialized, call pull before use this.");
                    if (this.lanSyncCipher == null) {
                        throw new ApplicationException("BUG! LAN Sync Cipher not fetched yet.");
                    }
                    return this.lanSyncCipher;
                }
            }
        }
        public byte[] GetLANSyncCipherOrThrow() {
            var key = LanSyncCipher;
            if (key == null) {
                throw new FatalException(ErrorMessages.Instance.LanSyncUnavailable);
            }
            byte[] cpy = new byte[key.Length];
            // A copy is returned so that callers cannot change the cached cipher that the AES key
            // and wipe key are derived from.
            key.CopyTo(cpy, 0);
            return cpy;
        }
        public String ChannelId {
            get {
                lock (configLock) {
                    Preconditions.CheckState(initFinished, "Sandbox configuration is not initialized, call pull before use this.");
                    if (channelId == null) {
                        throw new ApplicationException("BUG! LAN Sync Cipher not fetched yet.");
                    }
                    return channelId;
                }
            }
        }

        public long SyncRootConnectionKey {
            get {
                lock (configLock) {
                    return syncRootConnectionKey;
                }
            }
            set {
                lock (configLock) {
                    syncRootConnectionKey = value;
                }
            }
        }

        public bool IsReadyToWatch {
            get {
                lock (configLock) {
                    return isReadyToWatch;
                }
            }
            set {
                lock (configLock) {
                    isReadyToWatch = value;
                }
            }
        }

        public bool IsUnbinding {
            get {
                lock (configLock) {
                    return isUnbinding;
                }
            }
            set {
                lock (configLock) {
                    isUnbinding = value;
                }
            }
        }

        public bool IsPrivate {
            get {
                lock (configLock) {
                    return isPrivate;
                }
            }
        }

        public String GetChannelIdOrThrow() {
            var channelId = ChannelId;
            if (channelId == null)
                throw new FatalException(ErrorMessages.Instance.ChannelIsNull);
            return channelId;
        }

        public PollingContext PollingContext {
            get {
                return pollingContext;
            }
        }

        public void EnableEventPolling(long latestEventId) {
            pollingContext.EnableEventPolling(latestEventId);
        }

        #endregion

        #region DB Stuff
        /// <summary>
        /// Decodes and converts permission json data fetched from server to Caps objects.
        /// </summary>
        public ReadOnlyCollection<CapsOnPath> PathPerms {
            get {
                lock (configLock) {
                    Preconditions.CheckState(initFinished, "Sandbox configuration is not initialized, call pull before use this.");
                    return pathPerms;
                }
            }
        }

        public bool InitFinished {
            get {
                lock (configLock) {
                    return initFinished;
                }
            }
        }

        public static Caps GetPathCaps(RenleniaPath nsPath, IList<CapsOnPath> caps) {
            // The first entry whose path is an ancestor in server order wins, so the order of caps
            // decides which rule applies. A path that no entry covers throws.
            foreach (CapsOnPath entry in caps) {
                if (entry.Path.IsAncestorOfByServerOrder(nsPath))
                    return entry.Caps;
            }
            throw new ApplicationException("BUG! Path ACL does not covered given path of " + caps);
        }

        public Caps GetPathCaps(RenleniaPath nsPath) {
            Preconditions.CheckArgument(Object.Equals(nsPath.Sandbox, sandboxName));
            // This reads the trie without configLock and relies on the atomic swap in SetInfo. It
            // fails before SetInfo has built the trie.
            return pathCapsTrie.GetPathCaps(nsPath);
        }

        /// <summary>
        /// Return true if 
        /// 1. The path is directory
        /// 2. directory is writable
        /// 3. There is explicit path set, and ALL descendants of the input path is explicit-marked as RW.
        /// 4. If not containing explicit path, we cannot use this method for a decision.
        /// </summary>
        public bool CanReadWriteAllSubObjects(RenleniaPath dirPath) {
            Preconditions.CheckArgument(dirPath.Sandbox.Equals(sandboxName));
            // The trie only answers for explicitly listed paths. It cannot decide for paths that
            // have no explicit entry.
            return pathCapsTrie.IsAllExplicitDescendantsRW(dirPath, false);
        }

        /// <summary>
        /// Same as #canReadWriteAllSubObjects, except input path must specified to a directory.
        /// </summary>
        public bool CanDeleteDirectoryRecursively(RenleniaPath dirPath) {
            return CanReadWriteAllSubObjects(dirPath);
        }

        /// <summary>
        /// Check if there are ancestors of the input path allowed to read.
        /// 
        /// To see is there is any descendant path existed in path perms, call #hasExplicitPathPerm instead
        /// </summary>
        public bool IsAncestorOfReadablePath(RenleniaPath path, bool serverOrder) {
            Preconditions.CheckArgument(object.Equals(path.Sandbox, sandboxName));
            return pathCapsTrie.IsAncestorOfExplicitReadablePath(path, serverOrder, false);
        }

        /// <summary>
        /// The older (016) processors' form of <see cref="IsAncestorOfReadablePath"/> (local order).
        /// </summary>
        public bool IsAcestorOfReadablePath(RenleniaPath path) {
            return IsAncestorOfReadablePath(path, false);
        }

        /// <summary>
        /// The path's capabilities as the older permission value the 016 processors test with
        /// SandboxACL.IsPermission*: Manage gives MANAGE (read-write), read and write READ_WRITE,
        /// read READ_ONLY, write WRITE_ONLY, preview PREVIEW_ONLY, nothing NO_RIGHT.
        /// </summary>
        public SandboxPermission GetPathPerm(RenleniaPath nsPath) {
            Caps caps = GetPathCaps(nsPath);
            if (HasManageCap(caps) && HasReadWriteCap(caps)) {
                return SandboxPermission.MANAGE;
            }
            if (HasReadWriteCap(caps)) {
                return SandboxPermission.READ_WRITE;
            }
            if (HasReadCap(caps)) {
                return SandboxPermission.READ_ONLY;
            }
            if (HasWriteCap(caps)) {
                return SandboxPermission.WRITE_ONLY;
            }
            if (HasPreviewCap(caps)) {
                return SandboxPermission.PREVIEW_ONLY;
            }
            return SandboxPermission.NO_RIGHT;
        }

        public bool IsAncestorOfWritablePath(RenleniaPath path, bool serverOrder) {
            Preconditions.CheckArgument(object.Equals(path.Sandbox, sandboxName));
            return pathCapsTrie.IsAncestorOfExplicitWritablePath(path, serverOrder, false);
        }

        public void SetPermDiffFromDb() {
            lock (configLock) {
                //a cache flag to not to update database row if nothing changed
                permDiffFromDb = true;
            }
        }

        public void SavePermToDb() {
            lock (configLock) {
                // The dirty flag stops an unchanged permission set from being rewritten. It is
                // cleared only after PutPathPerms returns, so a failed write is retried on the
                // next call.
                if (permDiffFromDb == false) return;
                if (pathPerms == null)
                    throw new NullReferenceException("Permissions should not be null.");
                List<CapsOnPathBean> setList = new List<CapsOnPathBean>(pathPerms.Count);
                foreach (CapsOnPath perm in pathPerms) {
                    setList.Add(new CapsOnPathBean(perm));
                }
                NSSandboxDAO.PutPathPerms(Name, setList);
                permDiffFromDb = false;
            }
        }

        public void UpdateSandboxPlugin() {
            lock (configLock) {
                // The plugin is fetched again so that a changed plugin registration takes effect
                // without rebuilding the context.
                Plugin = NsSandboxPluginManager.Instance.GetPlugin(sandboxName);
            }
        }
        #endregion

        public void SaveDownstreamCheckPointToDb() {
            var current = downstreamQ.EventIdCheckPoint;
            //NOTE: Do not save the checkpoint if we are in incomplete state
            //otherwise we will lost the 'changes' flag of aggregated event id when restart.
            if (!current.Safe) return;
            lock (configLock) {
                // The saved event id only moves forward. A checkpoint equal to or older than the
                // stored id is not written again.
                if (current.CheckPointEventId > SavedDownstreamEventId) {
                    if (LOG.IsDebugEnabled) LOG.Debug(string.Format("Save new downstream EventId={0}, sandbox={1}", current.CheckPointEventId, Name));
                    PropertyDAO.Save<string>(RenleniaDb.Instance, ConfigTableName, NSSandboxTableSchema.CONFIG_KEY_POLLING_CUSOR, current.CheckPointEventId.ToString());
                    SavedDownstreamEventId = current.CheckPointEventId;
                }
            }
        }

        public void SaveUpstreamCheckPointToDb(DateTime now) {
            lock (configLock) {
                // Upstream checkpoint writes are rate-limited to at most one per 60 seconds. A
                // call inside the window returns without saving, even if the checkpoint changed.
                if (now - lastUpstreamCheckPointSaveTime < DEAD_SAVE_UPSTREAM_CHK_POINT_INTER_VAL)
                    return;
                UpstreamCheckPoint upck = upstreamQ.CheckPoint;
                if (!upck.IsValid)
                    return;
                // This reads the cached checkpoint and, when the cache is empty, loads it from the
                // database under the same lock. Unchanged checkpoints therefore cost no write.
                if (upck.Equals(this.SavedUpstreamCheckPoint))
                    return;   //no need to update
                if (LOG.IsDebugEnabled) {
                    LOG.Debug("Save new upstream, sb=" + this.Name + ", ckp=" + upck.JournalInfo);
                }
                String serialized = upck.ToJson();
                PropertyDAO.Save<String>(RenleniaDb.Instance, ConfigTableName, NSSandboxTableSchema.CONFIG_KEY_K_UPST_CI, serialized);
                // The property setter is used so that the cache update takes configLock, which
                // this thread already holds. The lock is re-entrant.
                this.SavedUpstreamCheckPoint = upck;
                // The save time is recorded only after a successful write. Skipped or invalid
                // checkpoints do not restart the 60-second window.
                this.lastUpstreamCheckPointSaveTime = DateTime.UtcNow;
            }
        }

        public void DeleteSavedUpstreamCheckPoint() {
            PropertyDAO.Delete(RenleniaDb.Instance, ConfigTableName, NSSandboxTableSchema.CONFIG_KEY_K_UPST_CI);
            // This clears the cache without taking configLock. The next SavedUpstreamCheckPoint
            // read reloads whatever the database now holds.
            this.savedUpstreamCheckPoint = null;
        }

        public UpstreamCheckPoint ReadUpstreamCheckPointFromDb() {
            string serialized = PropertyDAO.GetString(RenleniaDb.Instance, ConfigTableName, NSSandboxTableSchema.CONFIG_KEY_K_UPST_CI, string.Empty);
            return UpstreamCheckPoint.FromJson(serialized, sandboxName);
        }
    }
}
