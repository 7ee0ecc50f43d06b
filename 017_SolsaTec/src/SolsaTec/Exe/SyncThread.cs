using Downstream;
using Renlenia.Common;
using Renlenia.Common.DAO;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Monitors;
using Renlenia.StorageProvider;
using Renlenia.StorageProvider.Models;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.Driver;
using SolsaTec.Exceptions;
// Both namespaces define these; DownstreamWriter (the file writer) throws the SolsaTec.Common ones.
using SyncPausedException = SolsaTec.Common.SyncPausedException;
using VirusDetectedException = SolsaTec.Common.VirusDetectedException;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Interceptor;
using SolsaTec.LANSync.Server;
using SolsaTec.LongPolling;
using SolsaTec.Notification;
using SolsaTec.Placeholder;
using SyvoNor.Utils;
using Polly;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Caching;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace SolsaTec.Exe
{
    public class SyncThread
    {
        private static readonly TimeSpan FILE_DEL_LOG_RECORD_CLEANUP_INTERVAL =
            TimeSpan.FromHours(1);

        private static readonly TimeSpan LOCK_TIMEOUT_MONITOR_INTERVAL =
            TimeSpan.FromMinutes(1);

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SyncThread));
        public const string THREAD_NAME = "EvroTorThread";
        private const int TRAFFIC_EXHAUSTED_RETRY_INTERVAL = 600;
        private const int ERROR_RETRY_MAXIMUM_INTERVAL_SECONDS = 3;
        public const int COMMAND_WAIT_INTERVAL = 3000;

        private readonly ShellExtensionPipeServer shellExtensionPipeServer;
        private readonly DownstreamDispatcher drcp;
        private readonly UpstreamCommandProcessor urcp;
        private readonly ConnectionRetryTimer commandRetryTimer;
        private readonly InterceptorChain<ICommand> cip;
        private bool isShortTermConnRetryIndicated = false;
        private readonly Thread syncThread;

        /// <summary>
        /// Build 17063 is the lowest Windows 10 build this property treats as a match.
        /// </summary>
        private bool IsWin10PlusSession =>
            Environment.OSVersion.Version
                >= new Version(10, 0, 17063);

        private readonly JournalWatchCoordinator neuralSwitch;
        private readonly LANSyncServer lanSyncServer;

        private readonly System.Threading.Timer phoneVerificationNotificationTimer;

        private DateTime lastStaleLockCheck = DateTime.UtcNow;

        private DateTime lastLimitFileTransferCheck = DateTime.UtcNow;
        private DateTime lastPopulationDAOTruncateCheck = DateTime.UtcNow;

        private readonly AutoResetEvent pauseStateChanged = new AutoResetEvent(false);
        private readonly AutoResetEvent shutdownCompleted = new AutoResetEvent(false);
        /// <summary>
        /// Paths retried once through the pending queue are kept up to 5 MB for five minutes. A
        /// second failure in that time is not wrapped again.
        /// </summary>
        private readonly LimitedMemoryCache retryItems = new LimitedMemoryCache(nameof(retryItems), 1024 * 1024 * 5, TimeSpan.FromMinutes(5));

        private readonly System.Threading.Timer placeholderCacheSweeper;

        public SyncThread()
        {
            if (log.IsDebugEnabled) log.Debug("P2 approved");

            neuralSwitch = new JournalWatchCoordinator(UserDataPathHelper.PATH_APP_TEMP);
            drcp = new DownstreamDispatcher(neuralSwitch);
            urcp = new UpstreamCommandProcessor(neuralSwitch);
            commandRetryTimer = new ConnectionRetryTimer();
            cip = new InterceptorChain<ICommand>();
            cip.AddInterceptor(new ShortcutCleanupInterceptor());
            cip.AddInterceptor(new UpstreamCommandFilter());
            cip.AddInterceptor(new SyncPathInterceptor());
            cip.AddInterceptor(new UpstreamCommandInterceptor());
            cip.AddInterceptor(new SourceCodeFileCounterInterceptor());
            cip.AddInterceptor(new OnDemandPopulationInterceptor());
            cip.AddDiscardHandler(CloudFileDiscarder.ApplyDiscard);
            shellExtensionPipeServer = new ShellExtensionPipeServer();
            lanSyncServer = new LANSyncServer();


            syncThread = new Thread(StartSyncInner)
            {
                IsBackground = true,
                Name = THREAD_NAME
            };

            // The first sweep runs one hour after start, then every three hours.
            placeholderCacheSweeper
                = new System.Threading.Timer(
                    OnPlaceholderCacheSweepTimerTick, null, TimeSpan.FromHours(1), TimeSpan.FromHours(3));

            // Runs once, 30 minutes after start; it has no repeat period.
            phoneVerificationNotificationTimer =
                new System.Threading.Timer(OnPhoneVerifyNotificationTimerTick, null,
                    (int)TimeSpan.FromMinutes(30).TotalMilliseconds, Timeout.Infinite);

            if (BasicUtils.IsWin10OrGreater)
            {
                BatterySaverMonitor.Instance.BatterySaverStatusChanged += OnBatterySaverStatusChanged;
                MeteredNetworkStatusMonitor.Instance.MeteredConnectionStatusChanged += OnMeteredStatusChanged;
            }
        }

        public void StartSync()
        {
            syncThread.Start();
        }

        private void StartSyncInner()
        {
            // Blocks until user info is fetched and the account has not expired, then connects
            // sync roots and queues the first scans.
            LogInSession();

            while (true)
            {
                // While paused, only the pause flag is checked once a second, and no command is
                // fetched.
                if (UserSession.GetCurrent().IsPaused)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                DoSyncOnce();
            }
        }

        private void ShowPhoneVerifyNotification()
        {
            if (ProxyEndpoints.Instance.IsPrivateDeployment) return;

            try
            {
                var mgr = new PhoneVerifyNotificationMgr();
                mgr.PopupNotification();
            }
            catch (Exception e)
            {
                log.Info("", e);
            }
        }

        private void PruneVirtualFilesystemIfNecessary()
        {
            try
            {
                if (!UserSession.GetCurrent().IsPlaceholderAutoCleanup) return;
                var clr = new PlaceholderCacheCleaner();
                var bytes = clr.FreeUpSpace();
            }
            catch (Exception e)
            {
                log.Warn("", e);
            }
        }

        private void LogInSession()
        {
            bool isTrafficNotificationShown = false;
            SolsaTec.Helpers.UserInfoBean bean;
            PollingContext currentLongPollingContext = null;
            string currentUserChannel = null;
            while (true)
            {
                try
                {
                    if (ProxyEndpoints.Instance.IsPrivateDeployment)
                    {
                        ClientConfig.Instance.Apply(ApiEndpoints.GetEtpConf(), true);
                        ProxyEndpoints.Instance.SetUseSsl(ClientConfig.Instance.UseSsl);
                    }

                    bean = ApiEndpoints.GetUserInfo();
                    ProxyEndpoints.Instance.Secondary =
                        new EpServerInfo(bean.cometSubServer,
                            bean.cometUseHttps ? ServerEndpoint.HttpsPrefix : ServerEndpoint.HttpPrefix);
                    ProxyEndpoints.Instance.InstallEps(bean.altEps);
                    WebUrlHelper.UserWebSiteRootURL = bean.webdomain;

                    if (bean.isInTeam)
                    {
                        UserSession.GetCurrent().ShouldRemoteWipe = bean.remoteWipe;
                        UserSession.GetCurrent().ForceEnableDriver = bean.enableDriver;
                        if (bean.enableDriver)
                        {
                            log.Info("Enabling driver/监控变更");
                            var driverEnabled = EnableDriverForCurrentTeamUser();
                            if (driverEnabled)
                            {
                                log.Info("Already Enabled/TryEnable complete");
                            }
                            else
                            {
                                RenleniaInteractor.Ui.AsyncShowNotification(
                                    ToolTipIcon.Error,
                                    StringResources.NOTIFYICON_BALLONTIP_TITLE_ERROR,
                                    StringResources.FAILED_TO_ENABLE_FILTER_DRIVER,
                                    null,
                                    false
                                );
                            }
                        }
                    }

                    // A paid account whose expiry time has run out never leaves this loop. It
                    // keeps long-polling, and only a server notification breaks the poll and
                    // re-reads user info.
                    if (bean.isPaidUser &&
                        bean.accountExpireLeftTime <= 0)
                    {
                        // A new polling context is made only when the user channel changes, so the
                        // notify etag and peer timestamp carry over between polls of the same
                        // channel.
                        if (!string.Equals(currentUserChannel, bean.userChannel, StringComparison.Ordinal))
                        {
                            currentUserChannel = bean.userChannel;
                            currentLongPollingContext = new PollingContext();
                            currentLongPollingContext.EnableAllPolling();
                        }

                        // The flag passed by ref makes the expiry dialog and error status show
                        // once per sign-in, not on every pass through the loop.
                        PrepareForLogin(bean, ref isTrafficNotificationShown);

                        LongPollingServiceRoutine(bean.userChannel, currentLongPollingContext);
                        continue;
                    }

                    // Reaching here means the account is no longer expired. If the expiry status
                    // had been shown, it is cleared before sign-in goes on.
                    if (isTrafficNotificationShown)
                    {
                        UserSession.GetCurrent().ClearSyncStatus();
                    }
                }
                catch (RequestException ex)
                {
                    // Handled request errors retry the whole user-info fetch. Unknown ones return
                    // false and end the sync thread by rethrowing.
                    if (OnRequestException(ex))
                    {
                        continue;
                    }

                    throw;
                }
                catch (RemoteException ex)
                {
                    OnCommunicationException(ex);
                    continue;
                }

                // Left only after user info was fetched with an account that has not expired, so
                // bean is always assigned below.
                break;
            }

            RenleniaInteractor.Ui.WpfController.OnUserInfoObtained(bean);
            ShowTrafficExhaustedNotificationIfNecessary(bean);
            ShowStorageExhaustedNotificationIfNecessary(bean);
            ShowAccountExpireNotificationIfNecessary(bean);

            if (CloudFileUtils.IsCloudFileEnabled)
            {
                var rootCloudFileConnectionKey = 0L;

                // At most two retries 500 ms apart, only for recoverable connection errors. Each
                // retry first runs OnSyncRootConnectionRetry, which re-registers the root or
                // rethrows when it cannot.
                var mirrorServiceRetryPolicy = Policy
                    .Handle<SyncRootConnectionException>(e => e.Recoverable)
                    .WaitAndRetry(2, _ => TimeSpan.FromMilliseconds(500), OnSyncRootConnectionRetry);
                try
                {
                    rootCloudFileConnectionKey = mirrorServiceRetryPolicy.Execute(() =>
                        CloudSyncRootService.ConnectSyncRootCallbacks(
                            UserDataPathHelper.RENLENIA_MIRROR_DIR,
                            -1,
                            CloudFileCallback.CallbackTable.ToArray()
                        )
                    );
                    UserSession.GetCurrent().MirrorSyncRootConnectionKey = rootCloudFileConnectionKey;
                }
                catch (SyncRootConnectionException ex)
                {
                    if (!HandleSyncRootConnectionException(ex))
                    {
                        throw;
                    }
                }

                foreach (var sandboxContext in SandboxRegistry.Instance.SandboxContexts)
                {
                    var isPlaceholder = sandboxContext.Name.IsPlaceholder;

                    var sandboxPath = sandboxContext.Name.LocalAbsPath;

                    if (Directory.Exists(sandboxPath))
                    {
                        // Only a plain directory that is empty is unbound here. A placeholder
                        // folder can look empty because its children are not yet populated, so it
                        // is left connected.
                        if (CloudFileUtils.IsCloudFileItem(sandboxPath) == false)
                        {
                            //子目录可能是空占位文件夹 因此需要检测
                            if (DirectoryUtils.IsDirectoryEmpty(sandboxPath))
                            {
                                var unbindOperation =
                                    new UpstreamUnbindCommand(sandboxContext.Name,
                                        UpstreamCommandDestination.ExecutionQueueHead,
                                        true);
                                UserSession.GetCurrent().UpstreamRootQueue.Enqueue(unbindOperation);
                                continue;
                            }
                        }

                        try
                        {
                            // Placeholder sandboxes reuse the mirror root's key rather than
                            // opening their own connection. If the mirror connection failed and
                            // was handled, that key is still 0.
                            var result = mirrorServiceRetryPolicy.Execute(() =>
                                isPlaceholder
                                    ? rootCloudFileConnectionKey
                                    : CloudSyncRootService.ConnectSyncRootCallbacks(
                                        sandboxPath,
                                        sandboxContext.Name.ID,
                                        CloudFileCallback.CallbackTable.ToArray()
                                    )
                            );
                            sandboxContext.SyncRootConnectionKey = result;
                        }
                        catch (SyncRootConnectionException ex)
                        {
                            if (!HandleSyncRootConnectionException(ex, sandboxContext.Name.Name))
                            {
                                throw;
                            }
                        }
                    }
                }
            }

            SandboxManager.ReconcileSandboxContexts(bean.sandboxes, true, neuralSwitch);

            SandboxManager.SyncSandboxList(bean.sandboxes);

            if (UserSession.GetCurrent().IsLANSyncEnabled)
            {
                lanSyncServer.Start();
            }

            ScanSandboxesAndUpdateTime();

            var originalContexts = SandboxRegistry.Instance.SandboxContexts;
            var dict =
                new Dictionary<string, ImmutableNTFSJournalInfo>(originalContexts.Count);
            // The dictionary is keyed by local path, so two sandbox contexts on the same folder
            // would collide. That is treated as fatal before any scan or journal watch starts.
            foreach (var sandboxContext in originalContexts)
            {
                if (dict.ContainsKey(sandboxContext.Name.LocalAbsPath))
                {
                    throw new Renlenia.Common.Exceptions.FatalException($"{sandboxContext.Name.LocalAbsPath} has multiple uuids ");
                }

                UserSession.GetCurrent().DownstreamRootQueue.Enqueue(
                    new DownstreamScanCommand(
                        sandboxContext.Name));

                // Sandboxes without a saved upstream checkpoint add a null journal entry.
                dict.Add(sandboxContext.Name.LocalAbsPath, sandboxContext.SavedUpstreamCheckPoint?.JournalInfo);
            }

            shellExtensionPipeServer.Start();
            neuralSwitch.LogJournalChanges(dict);
            UserSession.GetCurrent().InitializeSandboxChannels(bean.userChannel, originalContexts);

            // Download cache entries older than three days are purged.
            UserDataPathHelper.PurgeDlCacheDir(DateTime.UtcNow.AddDays(-3));

            if (CloudFileUtils.IsCloudFileEnabled)
            {
                MirrorLinkManager.Instance.SyncMirrorDirectory();
                MirrorWatcher.Instance.Start();

                if (!FeatureFlags.IsDisabled)
                {
                    if (GrowthBookContext.Instance.IsBadgeOn())
                    {
                        ClickHouseContext.Instance.StartTimerForLogOpenFileEvents();
                    }

                    if (UserSession.GetCurrent().IsInTeam)
                    {
                        ClickHouseContext.Instance.StartTimerForReportMassDeletion();
                    }

                    if (GrowthBookContext.Instance.IsClickHouseActivityEventFeatureOn())
                    {
                        ClickHouseContext.Instance.StartTimerForLogAppActivityEvents();
                    }
                }
            }

            // With battery saver on, the metered-network check is skipped, since sync is already
            // paused.
            if (BatterySaverMonitor.Instance.IsBatterySaverOn())
            {
                OnBatterySaverStatusChanged(true);
                return;
            }

            if (MeteredNetworkStatusMonitor.Instance.IsOnMeteredNetworkConnection())
            {
                OnMeteredStatusChanged(true);
            }
        }

        private void ShowTrafficExhaustedNotificationIfNecessary(
            SolsaTec.Helpers.UserInfoBean bean
        )
        {
            if (bean.isPaidUser)
            {
                return;
            }

            const string PROP_TRAFFIC_EXHAUSTED = "TrafficExhausted";
            const string PROP_BALANCE_EXHAUSTED = "BalanceExhausted";

            if (bean.freeUpRate == 0 || bean.freeDownRate == 0)
            {
                var isUpExhausted = bean.freeUpRate == 0;
                RenleniaInteractor.Ui.WpfController.ShowTrafficExhaustedDialog(true, isUpExhausted);
                return;
            }

            // Integer division: the ratio must reach 10, for example 1000 used against 100 free. A
            // zero rate returned above, so this cannot divide by zero. The balance flag makes this
            // dialog show once until usage falls back under the ratio.
            if (bean.usedUpRate / bean.freeUpRate > 9 || bean.usedDownRate / bean.freeDownRate > 9)
            {
                if (!GetBoolProperty(PROP_BALANCE_EXHAUSTED, false))
                {
                    var isUp = bean.usedUpRate / bean.freeUpRate > 9;
                    RenleniaInteractor.Ui.WpfController.ShowTrafficExhaustedDialog(false, isUp);
                    SaveProperty(PROP_BALANCE_EXHAUSTED, true);
                }
            }
            else
            {
                SaveProperty(PROP_BALANCE_EXHAUSTED, false);
                SaveProperty(PROP_TRAFFIC_EXHAUSTED, false);
            }
        }

        private void ShowStorageExhaustedNotificationIfNecessary(SolsaTec.Helpers.UserInfoBean bean)
        {
            if (!bean.isPaidUser) return;
            // The exhausted dialog does not return, so a full account also falls into the
            // low-storage check below.
            if (bean.usedStorageSize >= bean.totalStorageSize)
            {
                RenleniaInteractor.Ui.WpfController.ShowStorageExhaustedDialog(true);
            }

            // Under 3 MiB left counts as low storage. The reminder repeats at most once every
            // seven days, going by the last date saved.
            if (bean.totalStorageSize - bean.usedStorageSize < 3 * 1024 * 1024)
            {
                // With no saved date the default is DateTime.MinValue, which parses as long ago,
                // so the first reminder shows at once. A date that will not parse shows the dialog
                // and saves today's date.
                var lastShow = PropertyDAO.GetString(RenleniaDb.Instance, PropertyDAO.PnCategory, PropertyDAO.LowStorageLastNofity, DateTime.MinValue.ToShortDateString());
                if (DateTime.TryParse(lastShow, out var lastDateTime))
                {
                    if (DateTime.Now - lastDateTime >= TimeSpan.FromDays(7))
                    {
                        RenleniaInteractor.Ui.WpfController.ShowStorageExhaustedDialog(false);
                        PropertyDAO.Save(RenleniaDb.Instance, PropertyDAO.PnCategory, PropertyDAO.LowStorageLastNofity, DateTime.Now.ToShortDateString());
                    }
                    return;
                }
                RenleniaInteractor.Ui.WpfController.ShowStorageExhaustedDialog(false);
                PropertyDAO.Save(RenleniaDb.Instance, PropertyDAO.PnCategory, PropertyDAO.LowStorageLastNofity, DateTime.Now.ToShortDateString());
            }
        }

        private static void ShowAccountExpireNotificationIfNecessary(
            Helpers.UserInfoBean bean
        )
        {
            if (!bean.isPaidUser)
            {
                return;
            }

            // accountExpireLeftTime is in milliseconds. Days are rounded up, so 1.2 days left
            // reads as 2.
            var accountLeft = TimeSpan.FromMilliseconds(bean.accountExpireLeftTime);
            if (accountLeft < TimeSpan.FromDays(5))
            {
                var leftDays =
                    (int)Math.Ceiling(accountLeft.TotalDays);
                if (bean.isInTeam)
                {
                    RenleniaInteractor.Ui.AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(
                        TaskbarNotifierMgr.NotifyMsg.MsgKind.PROACCOUNT_NEARLY_EXPIRED,
                        leftDays));
                }
                else
                {
                    RenleniaInteractor.Ui.WpfController.ShowAccountExpiredDialog(false, leftDays);
                }
            }
        }

        /// <summary>
        /// Returns true only when the driver was already installed or installed now. Any exception
        /// is logged and reported as not enabled.
        /// </summary>
        private static bool EnableDriverForCurrentTeamUser()
        {
            var driverAlreadyEnabled = false;

            try
            {
                if (DriverUtils.IsDriverInstalled())
                {
                    log.Info("Driver is already installed");
                    driverAlreadyEnabled = true;
                }
                else
                {
                    driverAlreadyEnabled = DriverUtils.InstallDriver();
                    var retSuccess = DriverUtils.EnableDriverService();

                    DriverNotifier.Instance.UpdatePathCaps();

                    RenleniaInteractor.ServerLauncher.StartDriverEventPipeServer();
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to enable driver", e);
            }

            return driverAlreadyEnabled;
        }

        private void PrepareForLogin(Helpers.UserInfoBean bean, ref bool isTrafficNotificationShown)
        {
            if (isTrafficNotificationShown)
            {
                return;
            }

            SandboxManager.ReconcileSandboxContexts(bean.sandboxes, true, neuralSwitch);

            if (UserSession.GetCurrent().IsInTeam)
            {
                RenleniaInteractor.Ui.AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(
                    TaskbarNotifierMgr.NotifyMsg.MsgKind.PROACCOUNT_EXPIRED));
            }
            else
            {
                RenleniaInteractor.Ui.WpfController.ShowAccountExpiredDialog(true, 0);
            }

            UserSession.GetCurrent().UpdateSyncStatus(
                new SyncStatusSnapshot(
                    NotifyIconStatus.Error, () => StringResources.ACCOUNT_EXPIRED_MSG, null, ""));
            isTrafficNotificationShown = true;

            log.Info($"Notified user account expired. show.hint: {isTrafficNotificationShown}");
        }

        /// <summary>
        /// Polls one channel until a notification arrives. Each error kind starts a fresh backoff
        /// at its first failure and resets it after a successful poll.
        /// </summary>
        private void LongPollingServiceRoutine(string userChannelIdentity,
            PollingContext longPollContext)
        {
            var timer = new ConnectionRetryTimer();
            bool showningNotOKHint = false;

            while (true)
            {
                try
                {
                    if (!RenleniaNetManager.IsOnline)
                    {
                        ApiEndpoints.PingServer();
                    }

                    var rsp = ApiEndpoints.Poll(
                        RenleniaNetManager.GetLocalIP(ProxyEndpoints.Instance.Secondary), new Dictionary<string, PollingContext>(1)
                            {
                                { userChannelIdentity, longPollContext }
                            }
                    );

                    timer.ResetTimer();
                    showningNotOKHint = false;

                    // Not-modified means the poll timed out with no change, so the loop polls
                    // again straight away.
                    if (rsp.IsNotModified)
                    {
                        continue;
                    }

                    PollingResponse.ChannelResponse currentChannel = null;
                    foreach (var channelResponse in rsp.Channels)
                    {
                        if (userChannelIdentity.Equals(channelResponse.ChannelId))
                        {
                            currentChannel = channelResponse;
                            break;
                        }
                    }

                    if (currentChannel is null)
                        throw new ServerException(
                            $"指定的ChannelId在响应结果中找不到对应的Channel响应! {userChannelIdentity}");

                    // The etag and peer timestamp are stored before breaking, so the next poll
                    // does not see the same change again.
                    if (currentChannel.HasNotification)
                    {
                        longPollContext.NotifyEtag = currentChannel.NotifyEtag;
                    }

                    if (currentChannel.HasNewPeers)
                    {
                        longPollContext.PeerTs = currentChannel.PeerTs;
                    }

                    if (currentChannel.HasNotification)
                    {
                        if (log.IsInfoEnabled)
                            log.Info("Notified from longPolling Only this notification caused an command " +
                                         "execution to /__apis/api/user/plugins , stopping longpoll");
                        break;
                    }
                }
                catch (RemoteException ex)
                {
                    if (!showningNotOKHint)
                    {
                        showningNotOKHint = true;
                        timer.ResetTimer();
                    }

                    var wait = timer.GetNextTimer();
                    if (log.IsInfoEnabled)
                        log.Info($"Refresh user update info fail with exception, wait {wait}", ex);
                    Thread.Sleep(wait);
                }
                catch (ServerException ex)
                {
                    if (!showningNotOKHint)
                    {
                        showningNotOKHint = true;
                        timer.ResetTimer();
                    }

                    var wait = timer.GetNextTimer();
                    if (log.IsInfoEnabled)
                        log.Info($"Refresh user update info fail with server exception, wait {wait}", ex);
                    Thread.Sleep(wait);
                }
                catch (RequestException ex)
                {
                    if (ex.IsInternalServerError)
                    {
                        if (!showningNotOKHint)
                        {
                            showningNotOKHint = true;
                            timer.ResetTimer();
                        }

                        var wait = timer.GetNextTimer();
                        if (log.IsInfoEnabled)
                            log.Info($"Sever Internal Error, likely due to shutdown, wait {wait}");
                        Thread.Sleep(wait);
                    }
                    else if (ex.IsUnauthorized)
                    {
                        UserSession.GetCurrent().IsAuthFailed = true;
                        RenleniaInteractor.LifeCycle.AsyncShowAuthFailedSignInDialogAndQuitApp("SYSTEM/SDK-101"
                                .Equals(ex.ErrorCode));

                        if (log.IsInfoEnabled)
                            log.Info("Refresh user update info auth fail with exception", ex);
                        // Auth failure has the sign-in dialog quit the app; the thread sleeps
                        // meanwhile rather than poll with dead credentials.
                        Thread.Sleep(TimeSpan.FromHours(12));
                    }
                    //该标识表明该版本的客户端已经无法继续使用
                    //此时推送更新页面并使当前程序睡眠
                    else if ("SYSTEM/SDK-205".Equals(ex.ErrorCode))
                    {
                        RenleniaInteractor.Ui.AsyncOpenAppUpgradeRequiredDialog();
                        // Sleep(-1) is an infinite sleep: this client version can no longer sync,
                        // so the thread stops here for good.
                        Thread.Sleep(-1);
                    }
                    else
                    {
                        if (!showningNotOKHint)
                        {
                            showningNotOKHint = true;
                            timer.ResetTimer();
                        }

                        var wait = timer.GetNextTimer();
                        if (log.IsInfoEnabled)
                            log.Info($"Refresh user update info fail with server exception, wait {wait}", ex);
                        Thread.Sleep(wait);
                    }
                }
            }
        }

        private void ScanSandboxesAndUpdateTime()
        {
            foreach (var sandboxContext in SandboxRegistry.Instance.SandboxContexts)
            {
                var sandboxPath = sandboxContext.Name.LocalAbsPath;
                if (!Directory.Exists(sandboxPath))
                {
                    log.Warn($"[RM002]Sandbox root '{sandboxPath}' missing on startup!");

                    if (MirrorHelper.IsMirrorSandbox(sandboxContext.Name))
                    {
                        SandboxManager.UnbindSandbox(sandboxContext, neuralSwitch);
                        continue;
                    }

                    var unbindOperation =
                        new UpstreamUnbindCommand(sandboxContext.Name, UpstreamCommandDestination.ExecutionQueueHead, false);

                    UserSession.GetCurrent().UpstreamRootQueue.Enqueue(unbindOperation);
                }
            }
        }

        private void doWhenCommandIsOrAfterExecuted()
        {

            // One timestamp drives all the interval checks in this pass, so they measure against
            // the same moment.
            var snapTime = DateTime.UtcNow;

            ClearLockFilesIfLockModeChanged(snapTime);

            FlushStorageToDisk();

            UnlockStaleLockedFilesIfExceedingTimeLimit(snapTime);

            SweepExpiredFilesFromReadCountDbIfExceedingTimeLimit();

            TruncatePopulationDaoIfExceedingTimeLimit(snapTime);

            UserSession.GetCurrent().FileTransferHistory.FlushFileTransferOpCount();

            PopulateInitialSyncCommands();

            if (UserSession.GetCurrent().IsShutdownOnIdle)
            {
                ShellHelper.ShutdownAndWait();
            }

            try
            {
                UserSession.GetCurrent().SetCommandArrivedCallback(OnNextCommandArrived);
                // Waits up to COMMAND_WAIT_INTERVAL ms. The command-arrived callback sets the
                // event and cuts the idle wait short.
                shutdownCompleted.WaitOne(COMMAND_WAIT_INTERVAL);
            }
            catch (ThreadInterruptedException)
            {
                return;
            }
            finally
            {
                // Runs even when interrupted, so the counter is decreased once per idle pass.
                UserSession.GetCurrent().DecreaseZeroClutchCounter();
            }
        }

        private void DoSyncOnce()
        {
            try
            {
                ICommand currentCommand;
                // A CurrentCommand left from a failed attempt is run again before anything new is
                // dequeued. Interceptors run only on newly fetched commands.
                if (UserSession.GetCurrent().CurrentCommand == null)
                {
                    currentCommand = TryFetchingCommand();
                    if (currentCommand != null)
                    {
                        var path = currentCommand.RenleniaPath;
                        currentCommand = cip.Process(currentCommand);
                        if (currentCommand != null)
                        {
                            UserSession.GetCurrent().CurrentCommand = currentCommand;
                        }
                        else
                        {
                            UserSession.GetCurrent().TryRemovingAsyncStagingInfo(path);
                            return;
                        }
                    }
                }

                currentCommand = UserSession.GetCurrent().CurrentCommand;

                if (currentCommand is null)
                {
                    UserSession.GetCurrent().IsSyncing = false;
                    doWhenCommandIsOrAfterExecuted();
                    isShortTermConnRetryIndicated = false;
                    return;
                }

                UserSession.GetCurrent().IsSyncing = true;

                switch (currentCommand)
                {
                    case UpstreamCommand upstreamCommand:
                        ExecuteUpstream(upstreamCommand);
                        break;
                    case DownstreamCommand downstreamCommand:
                        ExecuteDownstream(downstreamCommand);
                        break;
                    default:
                        throw new ArgumentException($"Unsupported command type {currentCommand}");
                }

                // Cleared only after success. On exceptions the handler decides whether the
                // command is dropped, requeued or kept.
                UserSession.GetCurrent().CurrentCommand = null;
                isShortTermConnRetryIndicated = false;
            }
            catch (Exception ex)
            {
                if (!HandleDispatchingException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 当遇到致命错误的时候返回false
        /// </summary>
        /// <param name="e"> Hitted Exception </param>
        /// <returns></returns>
        private bool HandleDispatchingException(Exception e)
        {
            switch (e)
            {
                case SyncPausedException _:
                {
                    return true;
                }
                case RemoteException re1:
                    {
                        OnCommunicationException(re1);
                        return true;
                    }
                case RequestException re2:
                    {
                        return OnRequestException(re2);
                    }
                case UnauthorizedAccessException _:
                    {
                        // CurrentCommand is read without a null check, so this case relies on the
                        // exception being raised while a command is running.
                        var renleniaPath = UserSession.GetCurrent().CurrentCommand.RenleniaPath;

                        // Access denied on a file that may have been quarantined is recorded and
                        // dropped. Any other access denial goes to the pending queue to retry
                        // later.
                        if (Renlenia.Common.Helpers.VirusInfectionHelper.PossiblyInfectedByVirus(renleniaPath.ToAbsolutePath()))
                        {
                            log.Warn($"{renleniaPath}出现权限问题, 可能被杀毒软件隔离, 如有抛错, 请添加文件夹到杀毒软件白名单.", e);
                            SyncErrorManager.Instance.RecordSyncError(
                                renleniaPath,
                                SyncErrorReason.PotentialMalwares,
                                SyncErrorType.Downstream
                            );
                            UserSession.GetCurrent().CurrentCommand = null;
                            return true;
                        }

                        log.Info($"UnauthorizedAccessException occured on current command {UserSession.GetCurrent().CurrentCommand}, re-enqueued and retried later",
                            e);

                        PushCurrentCommandToPendingQueue();

                        return true;
                    }
                case VirusDetectedException _:
                    {
                        var command = UserSession.GetCurrent().CurrentCommand;
                        log.Warn($"{command.RenleniaPath}出现权限问题, 可能被杀毒软件隔离, 如有抛错, 请添加文件夹到杀毒软件白名单.", e);
                        SyncErrorManager.Instance.RecordSyncError(
                            command.RenleniaPath,
                            SyncErrorReason.PotentialMalwares,
                            SyncErrorType.Downstream
                        );
                        UserSession.GetCurrent().CurrentCommand = null;
                        return true;
                    }
                case CancelUploadException _:
                    {
                        var path = UserSession.GetCurrent().CurrentCommand.RenleniaPath.ToAbsolutePath();
                        log.Info($"Upload Canceled by user, '{path}', skip all subsequent retry attempts", e);
                        UserSession.GetCurrent().CurrentCommand = null;
                        return true;
                    }
                case SpaceNotEnoughException space:
                    {
                        string path = space.Path;
                        if (MirrorHelper.IsPathInMirror(path))
                        {
                            // free up some space
                            if (UserSession.GetCurrent().IsPlaceholderAutoCleanup)
                            {
                                var freeSpace = DirectoryUtils.GetAvailableSpace(path);
                                var placeholderCacheSpace = PlaceholderCacheCleaner.SumAllPlaceholderSandboxDirSize();
                                // Cleanup is tried only if free space plus the whole placeholder
                                // cache could hold the file. A normal sweep runs first and a full
                                // purge only if that falls short. For example, 1 GB free, 3 GB
                                // cached and a 2 GB file passes the check.
                                if ((freeSpace + placeholderCacheSpace) > space.FileSize)
                                {
                                    var clr = new PlaceholderCacheCleaner();
                                    var bytes = clr.FreeUpSpace();
                                    if (freeSpace + bytes < space.FileSize)
                                    {
                                        bytes = clr.FreeUpAllCacheSpace();
                                    }
                                    if (freeSpace + bytes > space.FileSize)
                                    {
                                        // After enough space is freed the command returns to the
                                        // head of its queue and runs next.
                                        ResetSandboxCheckpointForRetry();
                                        return true;
                                    }
                                }
                            }
                        }

                        //get upper char
                        var driver = Path.GetPathRoot(path)[0];
                        driver = char.ToUpper(driver);
                        var msgContent =
                            string.Format(StringResources.DISK_SPACE_NOT_ENOUGH_MSG, driver);

                        UserSession.GetCurrent().UpdateSyncStatus(
                            new SyncStatusSnapshot(
                                NotifyIconStatus.Error, () =>
                                    string.Format(StringResources.DISK_SPACE_NOT_ENOUGH_MSG, driver),
                                null, path));

                        log.Info(
                            $"Space not enough exception occurs, pause sync immediately. {path}", e);

                        // When manual placeholder cleanup can help, sync pauses and the command is
                        // kept at the queue head. Otherwise this thread sleeps 12 hours with the
                        // command still current.
                        if (PlaceholderCacheCleaner.ShouldManualCleanup(path))
                        {
                            UserSession.GetCurrent().IsPaused = true;
                            ResetSandboxCheckpointForRetry();
                            RenleniaInteractor.Ui.AsyncNotifyManualCleanupPlaceholderCache(path);
                        }
                        else
                        {
                            RenleniaInteractor.Ui.AsyncShowNotification(
                                ToolTipIcon.Error, StringResources.DISK_SPACE_NOT_ENOUGH, msgContent, null, false);

                            Thread.Sleep(TimeSpan.FromHours(12));
                        }
                        return true;
                    }
                case FileSystemAccessDenyException fade:
                    {
                        var path = fade.Path;
                        var dir = Path.GetDirectoryName(path);
                        var isDir = fade.IsDirectory;
                        var text = isDir
                            ? string.Format(StringResources.DIR_CANNOT_ACCESS_MSG, Path.GetFileName(dir))
                            : string.Format(StringResources.FILE_CANNOT_ACCESS_MSG, Path.GetFileName(path));

                        Action action = () =>
                        {
                            if (isDir)
                            {
                                ShellHelper.OpenPathInExplorer(dir, true, false);
                            }
                            else
                            {
                                ShellHelper.OpenFileInExplorer(path, true);
                            }
                        };

                        UserSession.GetCurrent().UpdateSyncStatus(
                            new SyncStatusSnapshot(
                                NotifyIconStatus.Error, () =>
                                    isDir
                                        ? string.Format(StringResources.DIR_CANNOT_ACCESS_MSG, Path.GetFileName(dir))
                                        : string.Format(StringResources.FILE_CANNOT_ACCESS_MSG, Path.GetFileName(path)),
                                action, path));

                        RenleniaInteractor.Ui.AsyncShowNotification(
                            ToolTipIcon.Error, StringResources.ACCESS_DENY,
                            text, action, false);

                        log.Info($"Invalid file name syntax exception occurs, pause sync immediately. {path}", fade);
                        Thread.Sleep(TimeSpan.FromHours(12));

                        return true;
                    }
                case InvalidPathCharsException ipce:
                    {
                        var path = UserSession.GetCurrent().CurrentCommand.RenleniaPath.ToAbsolutePath();

                        RenleniaInteractor.Ui.AsyncShowInvalidPathCharsMsg(path);

                        UserSession.GetCurrent().UpdateSyncStatus(new SyncStatusSnapshot(NotifyIconStatus.Error,
                            () => string.Format(StringResources.INVALID_PATH_CHARS_NOTIFY_MSG, path), null, path));

                        log.Info($"Invalid path chars exception occurs, pause sync immediately. "
                                     + path, ipce);

                        Thread.Sleep(TimeSpan.FromHours(12));

                        return true;
                    }
                // A missing sandbox root during a directory error is fatal. Other IO errors, and
                // the one raised by ExecuteUpstream on a first failure, send the command to the
                // pending queue.
                case System.IO.IOException ioe:
                    {
                        if (ioe is System.IO.DirectoryNotFoundException)
                        {
                            var absPath = UserSession.GetCurrent().CurrentCommand.RenleniaPath;
                            if (!Directory.Exists(absPath.Sandbox.LocalAbsPath))
                            {
                                throw new Renlenia.Common.Exceptions.FatalException("上传时沙盒根目录不存在:" + absPath.Sandbox?.ToString(), ioe);
                            }
                        }
                        else if (ioe is SandboxRootNotFoundException sboxRootNE)
                        {
                            var absPath = sboxRootNE.RenleniaPath;
                            if (!Directory.Exists(absPath.Sandbox.LocalAbsPath))
                            {
                                var upstreamUnbindCommand = new UpstreamUnbindCommand(absPath.Sandbox, UpstreamCommandDestination.ExecutionQueueHead, false);
                                UserSession.GetCurrent().UpstreamRootQueue.Enqueue(upstreamUnbindCommand);
                            }

                            log.Info($"Sandbox got deleted while operation in-flight. {UserSession.GetCurrent().CurrentCommand}, sandbox probably not created or removed");

                            ResetSandboxCheckpointForRetry();
                            return true;
                        }

                        log.Info($"Retry later after little bit longer time. {UserSession.GetCurrent().CurrentCommand}", ioe);

                        PushCurrentCommandToPendingQueue();

                        return true;
                    }
                case PauseSyncException _:
                    {
                        log.Info($"Pause current processing {UserSession.GetCurrent().CurrentCommand}"
                                     , e);
                        UserSession.GetCurrent().IsPaused = true;
                        return true;
                    }
                // The locked-files dialog is shown and sync pauses with the command kept at the
                // queue head.
                case TooManyLockedFilesException tmlf:
                    log.Info($"Too many locked files, IGNORED locally. {UserSession.GetCurrent().CurrentCommand}"
                             , e);
                    ResetSandboxCheckpointForRetry();
                    RenleniaInteractor.Ui.AsyncShowLockedFilesDialog(tmlf.NSSandbox);
                    UserSession.GetCurrent().IsPaused = true;
                    return true;
            }

            // Unknown exceptions pause sync when a command was running. False makes DoSyncOnce
            // rethrow, which ends the sync thread.
            if (UserSession.GetCurrent().CurrentCommand != null)
            {
                UserSession.GetCurrent().IsPaused = true;

                log.Fatal("Unknown exception, pause sync service. Current operation: " +
                          UserSession.GetCurrent().CurrentCommand, e);
            }

            return false;
        }

        /// <summary>
        /// 保存所有合法数据到数据库
        /// </summary>
        private void FlushStorageToDisk()
        {
            foreach (var item in SandboxRegistry.Instance.SandboxContexts)
            {
                item.SavePermToDb();
            }
        }

        private void TruncatePopulationDaoIfExceedingTimeLimit(DateTime snapTime)
        {
            // Checked at most once a minute. The time only moves forward after a successful
            // truncate, so a blocked or failed truncate is tried again on the next idle pass.
            if (snapTime - lastPopulationDAOTruncateCheck <= LOCK_TIMEOUT_MONITOR_INTERVAL)
            {
                return;
            }

            var rowSentinel = OnDemandPopulationDAO.ReadMaxRowId();
            var proceed = true;
            foreach (var context in SandboxRegistry.Instance.SandboxContexts)
            {
                // Any sandbox still waiting on a lazy directory scan blocks truncation, since its
                // population rows may still be needed.
                if (context.HasDirLazilyLoading)
                {
                    log.InfoFormat("进度检查: {0}尚且存在等待开始的异步Scan操作。", context.Name);
                    proceed = false;
                    break;
                }
            }

            if (!proceed) return;
            var ok = true;

            // The max row id is read before the scan check. Rows added later are above this
            // sentinel and are not covered.
            if (rowSentinel > 0)
            {
                ok = OnDemandPopulationDAO.TruncateTableIfAllLessThanSentinel(rowSentinel);
            }

            if (ok)
            {
                lastPopulationDAOTruncateCheck = snapTime;
            }
        }

        private void UnlockStaleLockedFilesIfExceedingTimeLimit(DateTime snapTime)
        {
            // At most one pass an hour, timed from the start of a pass, even if it throws partway.
            if (snapTime - lastStaleLockCheck > FILE_DEL_LOG_RECORD_CLEANUP_INTERVAL)
            {
                lastStaleLockCheck = snapTime;
            }
            else
            {
                return;
            }

            foreach (var sandboxContext in SandboxRegistry.Instance.SandboxContexts)
            {
                foreach (var lockedFile in sandboxContext.GetAllLockedFiles())
                {
                    var lockInfo = lockedFile.Value;
                    if (!lockInfo.IsLockedMoreThanSevenDays(snapTime))
                    {
                        continue;
                    }

                    var path = RenleniaPath.FromRenleniaPath(sandboxContext.Name, lockedFile.Key);
                    // Only locks on paths this user can read and write are released.
                    if (!SandboxACL.HasReadWriteCap(sandboxContext.GetPathCaps(path)))
                    {
                        continue;
                    }

                    log.Info($"Releasing lock held for more than seven days. {path}, {lockInfo}");
                    try
                    {
                        var lockResult = ApiEndpoints.UpdateFileLock(path, false, true);
                        sandboxContext.UpstreamUnlock(path, lockResult.OperationOrderStamp);
                    }
                    catch (RequestException ex)
                    {
                        // A lock already gone on the server is skipped. Other request errors leave
                        // the pass and reach the dispatcher's handler.
                        if (ex.ErrorCode.Equals("SYSTEM/SDK-LOCK-NOT-FOUND"))
                        {
                            log.Warn("Lock is no longer held on server, skipped");
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        private void ClearLockFilesIfLockModeChanged(DateTime snapTime)
        {
            // Runs at most every TRAFFIC_EXHAUSTED_RETRY_INTERVAL seconds (600, ten minutes).
            if (snapTime.CompareTo(lastLimitFileTransferCheck.AddSeconds(
                    TRAFFIC_EXHAUSTED_RETRY_INTERVAL)) < 0)
            {
                return;
            }

            UserSession.GetCurrent().FileTransferHistory.SyncAndFlushConsoleGraphAndTimeMax();
            lastLimitFileTransferCheck = snapTime;
        }

        private void SweepExpiredFilesFromReadCountDbIfExceedingTimeLimit()
        {
            foreach (var item in SandboxRegistry.Instance.SandboxContexts)
            {
                item.Plugin?.OnSyncCompleted(item.Name);
            }
        }

        private void PopulateInitialSyncCommands()
        {
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                if (UserSession.GetCurrent().NeedsPrePopulatePlaceholderSandbox)
                {
                    // Cleared before pre-populating so this runs only once, even if it fails.
                    UserSession.GetCurrent().NeedsPrePopulatePlaceholderSandbox = false;
                    DirectoryUtils.PrePopulatePlaceholderSandboxes(UserDataPathHelper.RENLENIA_MIRROR_DIR);
                }
            }
        }

        /// <summary>
        /// Puts the current command back so it runs next. Upstream commands are cloned with a
        /// queue-head destination, downstream ones go to the head of their queue.
        /// </summary>
        private void ResetSandboxCheckpointForRetry()
        {
            var current = UserSession.GetCurrent().CurrentCommand;
            if (current == null) return;
            var sboxItem = current.RenleniaPath.Sandbox;

            var matchingContext = SandboxRegistry.Instance.FindSandboxContextByID(sboxItem);
            if (current is UpstreamCommand u)
            {
                if (u.Destination != UpstreamCommandDestination.ExecutionQueueHead)
                {
                    u = u.CloneWithNewDest(UpstreamCommandDestination.ExecutionQueueHead);
                }

                matchingContext.UpstreamQ.Enqueue(u);
            }
            else if (current is DownstreamCommand down)
            {
                matchingContext.DownstreamQ.AddToQueueHead(down);
            }

            UserSession.GetCurrent().CurrentCommand = null;
        }

        /// <summary>
        /// Like the reset above, but the command goes to the head of the pending queue so it is
        /// retried later, not at once.
        /// </summary>
        private void PushCurrentCommandToPendingQueue()
        {
            var current = UserSession.GetCurrent().CurrentCommand;
            if (current == null) return;
            var sboxItem = current.RenleniaPath.Sandbox;

            var matchingContext = SandboxRegistry.Instance.FindSandboxContextByID(sboxItem);

            if (current is UpstreamCommand u)
            {
                if (u.Destination != UpstreamCommandDestination.PendingQueueHead)
                {
                    u = u.CloneWithNewDest(UpstreamCommandDestination.PendingQueueHead);
                }

                matchingContext.UpstreamQ.Enqueue(u);
            }
            else if (current is DownstreamCommand down)
            {
                matchingContext.DownstreamQ.AddToPendingQueueHead(down);
            }

            UserSession.GetCurrent().CurrentCommand = null;
        }

        private void OnBatterySaverStatusChanged(bool isEnabled)
        {
            // Pauses only when auto-pause is on. Turning battery saver off, or having auto-pause
            // off, resumes only if this monitor caused the pause.
            if (isEnabled && UserSession.GetCurrent().IsAutoPauseSync)
            {
                UserSession.GetCurrent().IsPaused = true;
                UserSession.GetCurrent().IsPausedOnBatterySaver = true;
                log.Info("Battery saver is mode enabled, save battery and taking a rest :-D");
                var notification = new NotificationData
                {
                    Title = StringResources.TOAST_NOTIF_TITLE_SYNC_PAUSED,
                    Message = StringResources.TOAST_NOTIF_MSG_SYNC_PAUSED_ON_BATTERY_SAVER,
                    Icon = NotificationIcon.Info,
                    LongDuration = true,
                    PrimaryActionText = StringResources.TOAST_NOTIF_BUTTON_OK,
                    PrimaryAction = () => { },
                    SecondaryActionText = StringResources.TOAST_NOTIF_BUTTON_SYNC_ANYWAY,
                    SecondaryAction = () => { ResumeFromBatterySaver(); }
                };
                RenleniaInteractor.Ui.AsyncShowNotification(notification);
                return;
            }

            ResumeFromBatterySaver();
        }

        private void OnMeteredStatusChanged(bool isMeteredConnection)
        {
            if (isMeteredConnection && UserSession.GetCurrent().IsAutoPauseSync)
            {
                UserSession.GetCurrent().IsPaused = true;
                UserSession.GetCurrent().IsPausedOnMeteredConnection = true;
                log.Info("On metered network, save data and taking a rest :-D");
                return;
            }

            ResumeFromMeteredConnection();
        }

        private void ResumeFromBatterySaver()
        {
            if (UserSession.GetCurrent().IsPausedOnBatterySaver)
            {
                UserSession.GetCurrent().IsPaused = false;
                ShowResumedNotification();
            }
        }

        private void ResumeFromMeteredConnection()
        {
            if (UserSession.GetCurrent().IsPausedOnMeteredConnection)
            {
                UserSession.GetCurrent().IsPaused = false;
                ShowResumedNotification();
            }
        }

        private void ShowResumedNotification()
        {
            var notification = new NotificationData
            {
                Title = StringResources.NOTIFYICON_BALLONTIP_TITLE_RESUMED,
                Message = StringResources.NOTIFYICON_BALLONTIP_TEXT_RESUMED,
                Icon = NotificationIcon.Info,
            };
            RenleniaInteractor.Ui.AsyncShowNotification(notification);
        }

        private bool HandleSyncRootConnectionException(SyncRootConnectionException e, string subSandbox = "")
        {
            // A recoverable failure re-registers the sync root and returns true. Inside the Polly
            // policy that lets the next attempt reconnect; only the mirror root also has on-demand
            // population disabled.
            if (e.Recoverable)
            {
                var syncRootPath = e.SyncRoot;
                var username = UserSession.GetCurrent().UserName;
                SyncRootCreateInfoBase syncRootInfo = e.IsMirrorSyncRoot
                    ? (SyncRootCreateInfoBase)new MirrorSyncRootCreateInfo(syncRootPath, username)
                    : new SandboxSyncRootCreateInfo(syncRootPath, e.SandboxId, username);

                CloudSyncRootService.RegisterAsync(syncRootInfo)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                if (e.IsMirrorSyncRoot)
                {
                    var _ = CloudSyncRootService.DisableSyncRootOnDemandPopulation(e.SyncRoot);
                }

                return true;
            }

            // Error 378, and 395 or 5 below, are matched as they come from the sync-root connect
            // call. Every non-recoverable path pauses sync and returns false, so the caller
            // rethrows.
            if (e.ErrorCode == 378)
            {
                log.Info($"沙盒元数据校验失败, 正尝试重新连接: {subSandbox}{e.SyncRoot}: {e.ProviderName}/目标文件已独占。");
                UserSession.GetCurrent().IsPaused = true;
                RenleniaInteractor.Ui.SyncShowNotification(
                    ToolTipIcon.Warning, StringResources.NOTIFYICON_BALLONTIP_TITLE_PAUSED,
                    string.Format(StringResources.NOTIFY_SYNC_ROOT_CONNECTION_EXCEPTION, subSandbox, e.ProviderName),
                    () => { RenleniaInteractor.Ui.ShowSyncRootConnectionExceptionDialog(e); },
                    true
                );
                RenleniaInteractor.Ui.ShowSyncRootConnectionExceptionDialog(e);
            }
            else if (e.ErrorCode == 395 || e.ErrorCode == 5)
            {
                log.Info($"沙盒元数据校验失败：{subSandbox}{e.SyncRoot}: {e.ProviderName}/权限不足，且不支持降级到NTFS操作模式");
                UserSession.GetCurrent().IsPaused = true;
                RenleniaInteractor.Ui.ShowAccessDeniedDialog(e.SyncRoot);
            }
            else
            {
                log.Info($"沙盒元数据校验失败：{subSandbox}{e.Message}");
                UserSession.GetCurrent().IsPaused = true;
                RenleniaInteractor.Ui.ShowSyncRootConnectionExceptionDialog(e);
            }

            return false;
        }

        private bool OnRequestException(RequestException ex)
        {
            try
            {
                var currentCommand = UserSession.GetCurrent().CurrentCommand;
                if (currentCommand != null)
                {
                    if (log.IsWarnEnabled)
                        log.Warn("Command execution failed " + currentCommand);
                }

                // Any 5xx status backs off on the shared command retry timer and then retries.
                if ((int)ex.ReturnCode >= (int)HttpStatusCode.InternalServerError)
                {
                    var i = CalcRetryInterval();
                    if (log.IsInfoEnabled)
                        log.Info($"CommunicationException caught, retry in {i}", ex);
                    Thread.Sleep(i);
                }
                else if (ex.ReturnCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    log.Info($"Network connection requires current proxy settings authorization.");
                    RenleniaInteractor.Ui.AsyncShowNotification(
                        ToolTipIcon.Error,
                        StringResources.NOTIFYICON_BALLONTIP_TITLE_PROXY_AUTHENTICATION_REQUIRED,
                        StringResources.NOTIFYICON_BALLONTIP_TEXT_PROXY_AUTHENTICATION_REQUIRED,
                        () =>
                        {
                            if (RenleniaInteractor.Ui.WpfController.ShowProxyConfigDialog())
                            {
                                RenleniaInteractor.Ui.WpfController.ShowMessageBox(
                                    StringResources.TO_BE_RESTARTED_TEXT, StringResources.TO_BE_RESTARTED_TITLE, System.Windows.MessageBoxButton.OK);
                                RenleniaInteractor.LifeCycle.AsyncExit(false);
                            }
                        },
                        false
                    );
                    Thread.Sleep(TimeSpan.FromHours(12));
                }
                else if ("SYSTEM/SDK-056".Equals(ex.ErrorCode))
                {
                    UserSession.GetCurrent().IsTrafficRateExhausted = true;
                    if (!UserSession.GetCurrent().IsPaidUser)

                    {
                        bool isUp = currentCommand is UpstreamCommand;

                        RenleniaInteractor.Ui.WpfController.ShowTrafficExhaustedDialog(true, isUp);
                    }

                    if (log.IsInfoEnabled)
                        log.Info($"Network traffic exhausted. {UserSession.GetCurrent().CurrentCommand.RenleniaPath}",
                            ex);
                    // Waits up to 12 hours, or until Wakeup signals that the pause state changed.
                    pauseStateChanged.WaitOne(TimeSpan.FromHours(12));
                }
                else if (ex.IsUnauthorized)
                {
                    UserSession.GetCurrent().IsAuthFailed = true;
                    RenleniaInteractor.LifeCycle.AsyncShowAuthFailedSignInDialogAndQuitApp("SYSTEM/SDK-101"
                            .Equals(ex.ErrorCode));
                    if (log.IsInfoEnabled)
                        log.Info("Auth fail exception caught", ex);
                    Thread.Sleep(TimeSpan.FromHours(12));
                }
                else if ("SYSTEM/SDK-055".Equals(ex.ErrorCode))
                {
                    var payload =
                        StorageExhaustedPayload.From(ex);
                    var notificationPath = UserSession.GetCurrent().CurrentCommand.RenleniaPath;
                    var sandbox = notificationPath.Sandbox;
                    var info = App.Resources.SandboxCache.Instance.FindSandboxById(sandbox.ID);
                    // A missing payload, the user's own ownership, or an unknown sandbox counts as
                    // the user's own storage. Otherwise the sandbox owner's storage is full.
                    if (payload == null || (payload.owner == UserSession.GetCurrent().UserName || info == null))
                    {
                        UserSession.GetCurrent().IsStorageExhausted = true;
                        UserSession.GetCurrent().IsSandboxStorageExhausted = false;
                        UserSession.GetCurrent().SandboxStorageExhaustedInfo = null;
                        RenleniaInteractor.Ui.WpfController.ShowStorageExhaustedDialog(true);
                    }
                    else
                    {
                        UserSession.GetCurrent().IsStorageExhausted = false;
                        UserSession.GetCurrent().IsSandboxStorageExhausted = true;
                        UserSession.GetCurrent().SandboxStorageExhaustedInfo = info;
                        RenleniaInteractor.Ui.WpfController.ShowSandboxStorageExhaustedDialog(info);
                    }

                    if (log.IsInfoEnabled)
                        log.Info("Local user storage exhausted", ex);
                    pauseStateChanged.WaitOne(TimeSpan.FromHours(12));
                }
                else if ("SYSTEM/SDK-414".Equals(ex.ErrorCode))
                {
                    var payload = AccountExpiredPayload.From(ex);
                    // A payload without an owner, or the user's own account, means the user's plan
                    // expired. Otherwise it is the shared sandbox owner's account.
                    if (payload == null || payload.owner == UserSession.GetCurrent().UserName)
                    {
                        if (UserSession.GetCurrent().IsInTeam)
                        {
                            RenleniaInteractor.Ui.AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(
                                TaskbarNotifierMgr.NotifyMsg.MsgKind.PROACCOUNT_EXPIRED));
                        }
                        else
                        {
                            RenleniaInteractor.Ui.WpfController.ShowAccountExpiredDialog(true, 0);
                        }

                        UserSession.GetCurrent().UpdateSyncStatus(
                            new SyncStatusSnapshot(
                                NotifyIconStatus.Error, () => StringResources.ACCOUNT_EXPIRED_MSG, null, ""));
                        if (log.IsInfoEnabled)
                            log.Info("Local user account expired, user=" + payload?.owner, ex);
                    }
                    else
                    {
                        var friendlyAccountName = StringUtils.GetFriendlyAccoutName(payload.owner, payload.nickName);
                        var path = UserSession.GetCurrent().CurrentCommand.RenleniaPath.Sandbox;
                        var sandboxName = App.Resources.SandboxCache.Instance.FindSandboxById(path.ID)?.Name ?? Path.GetFileName(path.LocalAbsPath);
                        UserSession.GetCurrent().IsSandboxAccountExpired = true;
                        UserSession.GetCurrent().AccountExpiredSandboxName = sandboxName;
                        if (log.IsInfoEnabled)
                            log.Info($"Sandbox account expired = {friendlyAccountName}, sandbox name = {sandboxName}", ex);
                        RenleniaInteractor.Ui.WpfController.ShowNotifySandboxExpiredDialog(sandboxName);
                    }

                    pauseStateChanged.WaitOne(TimeSpan.FromHours(12));
                }
                else if ("SYSTEM/SDK-205".Equals(ex.ErrorCode))
                {
                    RenleniaInteractor.Ui.AsyncOpenAppUpgradeRequiredDialog();
                    Thread.Sleep(Timeout.Infinite);
                }
                else
                {
                    log.Error("Unknown request exception", ex);
                    return false;
                }
            }
            catch (ThreadAbortException)
            {
            }

            return true;
        }

        private int CalcRetryInterval()
        {
            // The backoff restarts at the first failure of a run. The flag is cleared after a
            // successful command or an idle pass.
            if (!isShortTermConnRetryIndicated)
            {
                isShortTermConnRetryIndicated = true;
                commandRetryTimer.ResetTimer();
            }

            return commandRetryTimer.GetNextTimer();
        }

        private void SaveProperty(string key, object value)
        {
            PropertyDAO.Save<object>(RenleniaDb.Instance, PropertyDAO.PnCategory, key, value);
        }

        private bool GetBoolProperty(string key, bool defaultValue)
        {
            return PropertyDAO.GetBool(RenleniaDb.Instance, PropertyDAO.PnCategory, key, defaultValue);
        }


        #region Sync operationss

        /// <summary>
        /// 执行上行操作
        /// </summary>
        private void ExecuteUpstream(UpstreamCommand currentCommand)
        {
            try
            {
                urcp.Process(currentCommand);
            }
            catch (RequestException ex)
            {
                // Conflicts are dropped, because the server change will bring a new downstream
                // event.
                if (ex.ErrorCode == "SYSTEM/SDK-020" || ex.ReturnCode == HttpStatusCode.Conflict)
                {
                    if (log.IsInfoEnabled)
                        log.Info(
                            $"Conflict with server edit! A new event will be dispatched on server change. {currentCommand}");
                }
                else if (retryItems.TryAdd(currentCommand.RenleniaPath.GetHashCode(true).ToString(), currentCommand.RenleniaPath, CacheItemPriority.Default))
                {
                    throw new System.IO.IOException("Sse Size!=工作服本地大小不一致", ex);
                }
                else
                {
                    throw;
                }
            }
        }

        private void ExecuteDownstream(DownstreamCommand currentCommand)
        {
            drcp.Dispatch(currentCommand);
        }

        /// <summary>
        /// Order: downstream root, upstream root, then each sandbox's downstream queue, then each
        /// sandbox's upstream queue. The first non-null command wins. A sandbox whose queue is
        /// empty has its checkpoint saved.
        /// </summary>
        private ICommand TryFetchingCommand()
        {
            ICommand command = UserSession.GetCurrent().DownstreamRootQueue.Dequeue();
            if (command != null)
            {
                return command;
            }

            command = UserSession.GetCurrent().UpstreamRootQueue.Dequeue();
            if (command != null)
            {
                return command;
            }

            foreach (var context in SandboxRegistry.Instance.SandboxContexts)
            {
                var sandboxContext = context;
                command = sandboxContext.DownstreamQ.Dequeue();
                if (command != null)
                {
                    return command;
                }
                sandboxContext.SaveDownstreamCheckPointToDb();
            }

            var snapTime = DateTime.UtcNow;
            foreach (var context in SandboxRegistry.Instance.SandboxContexts)
            {
                var sandboxContext = context;
                command = sandboxContext.UpstreamQ.Dequeue();
                if (command != null)
                {
                    return command;
                }

                sandboxContext.SaveUpstreamCheckPointToDb(snapTime);
            }

            return null;
        }

        #endregion

        public void Wakeup()
        {
            // Ends a 12-hour wait on traffic, storage or account limits early so the command is
            // retried.
            bool _ = pauseStateChanged.Set();
        }

        private void OnNextCommandArrived()
        {
            shutdownCompleted.Set();
        }

        private void OnSyncRootConnectionRetry(Exception exception, TimeSpan _)
        {
            if (exception is SyncRootConnectionException syncRootException)
            {
                if (!HandleSyncRootConnectionException(syncRootException, ""))
                {
                    // Rethrows with its original stack trace, so a non-recoverable error leaves
                    // the Polly retry at once instead of waiting for the remaining attempts.
                    ExceptionDispatchInfo.Capture(syncRootException).Throw();
                }
            }
        }

        private void OnPhoneVerifyNotificationTimerTick(object _)
        {
            ShowPhoneVerifyNotification();
        }

        private void OnPlaceholderCacheSweepTimerTick(object _)
        {
            PruneVirtualFilesystemIfNecessary();
        }

        private void OnCommunicationException(RemoteException e)
        {
            var wait = CalcRetryInterval();
            if (log.IsInfoEnabled)
                log.Info($"CommunicationException caught, retry in {wait}", e);
            try
            {
                Thread.Sleep(wait);
            }
            catch (ThreadAbortException)
            {
            }
        }
    }
}
