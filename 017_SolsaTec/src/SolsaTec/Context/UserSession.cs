using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.GUI;

namespace Downstream
{
    /// <summary>
    /// The signed-in user's session as the newer code names it. It is the same object as the
    /// older RuntimeContext (which it extends, and which RuntimeContext.GetContext() hands out):
    /// identity, account flags, traffic counters, root queues and polling come from there; this
    /// class adds the newer flags, per-path counters and the sync status. The many static accessors
    /// are the names the callers use for the one session.
    /// </summary>
    public class UserSession : RuntimeContext
    {
        private readonly object countersLock = new object();
        private readonly Dictionary<string, int> commandQueueCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, int> pendingCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, int> pathWeights = new Dictionary<string, int>();
        private readonly HashSet<string> itemsInCallback = new HashSet<string>();
        private readonly HashSet<string> asyncStagingPaths = new HashSet<string>();
        private Action commandArrivedCallback;
        private int zeroClutchCounter;
        private volatile SyncStatusSnapshot syncStatus = SyncStatusSnapshot.Empty;

        internal UserSession()
        {
        }

        #region Accessors of the one session

        public static bool IsInited => IsContextCreated;

        public static UserSession GetCurrent() => (UserSession)GetContext();
        public static UserSession GetInstance() => GetCurrent();
        public static UserSession Instance() => GetCurrent();
        public static UserSession GetDefault() => GetCurrent();
        public static UserSession CurrentUser() => GetCurrent();
        public static UserSession GetCurrentUser() => GetCurrent();
        public static UserSession GetUser() => GetCurrent();
        public static UserSession GetCurrentSignedInUser() => GetCurrent();
        public static UserSession GetActiveItemView() => GetCurrent();
        public static UserSession GetUserProfile() => GetCurrent();
        public static UserSession GetUserPreferences() => GetCurrent();
        public static UserSession GetSettings() => GetCurrent();
        public static UserSession GetSandboxSettings() => GetCurrent();
        public static UserSession GetConfiguration() => GetCurrent();
        public static UserSession GetWebService() => GetCurrent();
        public static UserSession GetTargetSyncStatus() => GetCurrent();

        /// <summary>
        /// The session; its machine name is read when the session is made, which throws if it is
        /// not stored.
        /// </summary>
        public static UserSession GetMachineIdThrow() => GetCurrent();

        /// <summary>
        /// Makes the account named on the command line (by the watchdog) the active one before the
        /// session is read.
        /// </summary>
        public static void SwitchToLaunchParamsUser()
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var parsed = WatchDogCommands.ParseArguments(args);
            if (parsed != null && parsed.HasArgument(WatchDogCommands.ArgumentKey.AccountName)
                && !string.IsNullOrEmpty(parsed.AccountName)
                && parsed.AccountName != SignedInUsers.Instance.ActiveUser)
            {
                SignedInUsers.Instance.SwitchActiveAccount(parsed.AccountName);
            }
        }

        #endregion

        #region Account

        public string UserUniqueId { get; set; }
        public string Language { get; set; }
        public long MemberSince { get; set; }
        public long UsedStorageSize { get; set; }
        /// <summary>
        /// Largest file that is synced. A deployment's configuration (ClientConfig.Apply) sets it;
        /// until then 5 GiB, the default the older session (SyncSession.QuotaBytes) keeps for the
        /// same setting.
        /// </summary>
        public long MaxFileSize { get; set; } = 5L * 1024 * 1024 * 1024;
        public bool IsPhoneVerified { get; set; }
        public bool IsFreeTrialTeam { get; set; }
        public bool OnlineEdit { get; set; }
        public bool ForceEnableDriver { get; set; }
        public bool ShouldRemoteWipe { get; set; }
        public bool AtomicDirMove { get; set; }
        public string GiftMoneyReportHost { get; set; }
        public int TeaUserType { get; set; }
        public bool IsFileProtectionLockEnabled { get; set; }

        public new bool IsAuthFailed
        {
            get => base.IsAuthFailed;
            set => base.IsAuthFailed = value;
        }

        public new bool IsTrafficRateExhausted
        {
            get => base.IsTrafficRateExhausted;
            set => base.IsTrafficRateExhausted = value;
        }

        public bool IsStorageExhausted
        {
            get => IsStorageSpaceExhausted;
            set => IsStorageSpaceExhausted = value;
        }

        public bool IsSandboxStorageExhausted { get; set; }
        public SandboxInfo SandboxStorageExhaustedInfo { get; set; }
        public bool IsSandboxAccountExpired { get; set; }
        public string AccountExpiredSandboxName { get; set; }

        /// <summary>
        /// A sync folder whose owner's account has expired is not synced.
        /// </summary>
        public bool IsSandboxDisabled(SandboxInfo info)
        {
            return IsSandboxAccountExpired && info.Name == AccountExpiredSandboxName;
        }

        #endregion

        #region Settings

        public bool IsAutoPauseSync { get; set; }
        public bool IsPausedOnBatterySaver { get; set; }
        public bool IsPausedOnMeteredConnection { get; set; }
        public bool IsPlaceholderAutoCleanup { get; set; }
        public bool NeedsPrePopulatePlaceholderSandbox { get; set; }
        public bool IsAutoUploadLockedFile { get; set; }
        public int LockedFilePeriodicalUploadIntervalMinutes { get; set; }
        public int BadgeShowMode { get; set; }
        public bool IsBadgeWelcomeShowed { get; set; }
        /// <summary>Connection key of the mirror folder's cloud-files sync root (0 until connected).</summary>
        public long MirrorSyncRootConnectionKey { get; set; }

        /// <summary>
        /// Sync of a folder stops when the user paused it, or it was paused on battery saver or a
        /// metered connection.
        /// </summary>
        public bool IsSyncPaused(RenleniaPath root)
        {
            return IsPaused || IsPausedOnBatterySaver || IsPausedOnMeteredConnection;
        }

        #endregion

        #region Sync status and the sync thread

        public FileTransferHistory FileTransferHistory { get; } = new FileTransferHistory();

        /// <summary>
        /// The status last reported by the sync engine, for the notify icon.
        /// </summary>
        public SyncStatusSnapshot SyncStatus => syncStatus;

        public void UpdateSyncStatus(SyncStatusSnapshot snapshot)
        {
            syncStatus = snapshot ?? SyncStatusSnapshot.Empty;
        }

        public void ClearSyncStatus()
        {
            syncStatus = SyncStatusSnapshot.Empty;
        }

        public void SetCommandArrivedCallback(Action callback)
        {
            commandArrivedCallback = callback;
        }

        /// <summary>
        /// Cuts the sync thread's idle wait short.
        /// </summary>
        public void WakeSyncThread()
        {
            commandArrivedCallback?.Invoke();
        }

        public void MarkDownstreamChanged()
        {
            WakeSyncThread();
        }

        public void NotifySyncManagerResumed()
        {
            IsPausedOnBatterySaver = false;
            IsPausedOnMeteredConnection = false;
            WakeSyncThread();
        }

        public void DecreaseZeroClutchCounter()
        {
            lock (countersLock)
            {
                if (zeroClutchCounter > 0)
                {
                    zeroClutchCounter--;
                }
            }
        }

        #endregion

        #region Sync folders

        public void InitializeSandboxChannels(string userChannel, IList<NSSandboxContext> contexts)
        {
            StartPollingMgr(userChannel, new System.Collections.ObjectModel.ReadOnlyCollection<NSSandboxContext>(contexts));
        }

        public void AddSandboxContext(NSSandboxContext context)
        {
            AddPollingSandbox(context);
        }

        public void AddSandbox(NSSandboxContext context)
        {
            AddPollingSandbox(context);
        }

        public void RemoveSandboxContext(NSSandboxContext context)
        {
            removePollingSandbox(context);
        }

        #endregion

        #region Per-path state

        public int IncrementCommandQueueCount(RenleniaPath path) => Change(commandQueueCounts, path, 1);
        public int DecrementCommandQueueCount(RenleniaPath path) => Change(commandQueueCounts, path, -1);
        public int IncreasePendingCount(RenleniaPath path) => Change(pendingCounts, path, 1);
        public int DecreasePendingCount(RenleniaPath path) => Change(pendingCounts, path, -1);
        public int AddPathWeight(RenleniaPath path) => Change(pathWeights, path, 1);
        public int RemovePathWeight(RenleniaPath path) => Change(pathWeights, path, -1);

        /// <summary>
        /// The command being run is on this path.
        /// </summary>
        public bool IsItemSyncing(RenleniaPath path)
        {
            return HasSyncingPath(path);
        }

        /// <summary>
        /// Commands for this path wait in a queue or in the pending queue.
        /// </summary>
        public bool IsInSyncState(RenleniaPath path)
        {
            lock (countersLock)
            {
                return Count(commandQueueCounts, path) > 0 || Count(pendingCounts, path) > 0;
            }
        }

        public bool IsItemInCallback(RenleniaPath path)
        {
            lock (countersLock)
            {
                return itemsInCallback.Contains(Key(path));
            }
        }

        public void TryRemovingAsyncStagingInfo(RenleniaPath path)
        {
            lock (countersLock)
            {
                asyncStagingPaths.Remove(Key(path));
            }
        }

        public bool HasLockFile(RenleniaPath path)
        {
            return GetLockInfo(path) != null;
        }

        /// <summary>
        /// The file is locked by this user from another machine.
        /// </summary>
        public bool HasLockedSelfColleague(RenleniaPath path)
        {
            var lockInfo = GetLockInfo(path);
            return lockInfo != null && lockInfo.UserName == UserName && lockInfo.MachineName != MachineName;
        }

        private static SolsaTec.DAO.LockInfo GetLockInfo(RenleniaPath path)
        {
            var context = SandboxRegistry.SandboxRegistry.Instance.FindContext(path.Sandbox);
            return context?.GetLockInfo(path);
        }

        private static string Key(RenleniaPath path) => path.Sandbox.ID + ":" + path.ToRenleniaPath();

        private static int Count(Dictionary<string, int> counts, RenleniaPath path)
        {
            return counts.TryGetValue(Key(path), out var count) ? count : 0;
        }

        private int Change(Dictionary<string, int> counts, RenleniaPath path, int delta)
        {
            lock (countersLock)
            {
                var key = Key(path);
                var count = Count(counts, path) + delta;
                if (count <= 0)
                {
                    counts.Remove(key);
                    return 0;
                }
                counts[key] = count;
                return count;
            }
        }

        #endregion
    }
}
