/*
 * Drives the tray application's life from launch to exit. HandleCommandLine parses the launch
 * arguments into args, and Startup then routes them: a welcome wizard, user-choice dialogs, or
 * InitRuntimeContext, which upgrades database schemas and handles any pending migration before
 * InitFinished. InitFinished validates the on-demand file mode, re-checks sign-in, pins sync roots
 * and checks disk space. It then starts InitRenleniaLoop on the thread pool, which starts syncing,
 * the upgrade check and the named-pipe servers. Several paths end in SyncExit: it records whether
 * the watch dog should also stop, and ExitApp either asks the watch dog to exit or sends it a
 * restart, then closes the UI.
 */
using Downstream;
using log4net;
using Newtonsoft.Json;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using Renlenia.StorageProvider;
using Renlenia.StorageProvider.Models;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.Driver;
using SolsaTec.Exe;
using SolsaTec.Helpers;
using SolsaTec.NamedPipeClient;
using SolsaTec.OutlookAddIn;
using SolsaTec.Upgrade;
using SolsaTec.WebEdit;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Windows.Security.Authorization.AppCapabilityAccess;

namespace SolsaTec.GUI
{
    public class RenleniaLifeCycle
    {
        /// <summary>
        /// Upper bound for the launch argument read through args.ProcessId in
        /// ShouldExceedRestartLimit. A value of 4 or more stops the normal startup.
        /// </summary>
        private const int MAX_INSTANCE_COUNT = 3;

        /// <summary>
        /// HMAC key that IsAuthenticated passes to the JWT builder when it verifies the token
        /// supplied in the ServerUrl launch argument.
        /// </summary>
        private static readonly byte[] _jwtSecret = System.Text.Encoding.ASCII.GetBytes("YOUR_JWT_SECRET");

        private static readonly ILog log = LogManager.GetLogger(typeof(RenleniaLifeCycle));

        public bool IsInitialized { get; private set; } = false;
        /// <summary>
        /// Created with the instance and never replaced. CheckForUpgradeRightNow and
        /// WakeupUpgradeThread act on this object.
        /// </summary>
        public UpgradeThread UpgradeThread { get; } = new UpgradeThread();

        private readonly UiCallbackWrapper uiCallbackWrapper;
        private readonly RenleniaOperation renleniaOperation;
        private readonly NamedPipeServerLauncher namedPipeServerLauncher;
        private readonly IWpfController wpfController;
        private readonly ITaskbarIconController taskbarIconController;

        /// <summary>
        /// Holds the parsed launch arguments. HandleCommandLine must run before Startup or any
        /// other method that reads this field, because nothing else assigns it.
        /// </summary>
        private WatchDogCommands.MigrationArguments args;

        // the single instance of SyncThread
        private SyncThread syncThread;
        /// <summary>
        /// Written by SyncExit just before ExitApp reads it. True stops the watch dog; false sends
        /// it a restart request instead.
        /// </summary>
        private bool exitWatchDogWhenExitSync;
        /// <summary>
        /// Set from InitFinished's showUserGuide argument. ShowNotificationIconAndMaybeMainWindow
        /// reads it later, on the background startup path.
        /// </summary>
        private bool privateDisplayUserGuide;
        /// <summary>
        /// Set only by InitFinishedNotShowMainWindow. It suppresses the main window but not the
        /// user guide.
        /// </summary>
        private bool privateNoShowMainWindow;

        /// <summary>
        /// Volatile because MigrateSandboxPathAsync sets and clears it around an await. It is read
        /// as a guard against a second migration starting while one is running.
        /// </summary>
        private volatile bool migrationInProgress;

        /// <summary>
        /// Internal constructor. Starting the external interface pipe server here means it is
        /// listening before any command line is handled. The other pipe servers wait for
        /// InitRenleniaLoop.
        /// </summary>
        internal RenleniaLifeCycle(UiCallbackWrapper uiCallbackWrapper, RenleniaOperation renleniaOperation,
            NamedPipeServerLauncher namedPipeServerLauncher)
        {
            this.uiCallbackWrapper = uiCallbackWrapper;
            this.renleniaOperation = renleniaOperation;
            this.namedPipeServerLauncher = namedPipeServerLauncher;

            wpfController = uiCallbackWrapper.WpfController;
            taskbarIconController = uiCallbackWrapper.TaskbarIconController;

            // Starts the external interface server. Unlike the other pipe servers, it is not
            // deferred to InitRenleniaLoop.
            namedPipeServerLauncher.StartExternalInterfaceServer();
        }

        internal void HandleCommandLine(string[] launchParams)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Launch with params count: " + launchParams.Length);
            }

            // Only stores the parsed result; no action is taken until Startup runs.
            args = WatchDogCommands.ParseArguments(launchParams);
        }

        public void Startup()
        {
            // A watch-dog restart loop is cut off here, before customization or any user handling
            // runs.
            if (ShouldExceedRestartLimit())
            {
                this.ExceedMaxRestartCount();
                return;
            }

            LoadCustomizationFile();

            SolsaTec.WebEdit.WebEditFiles.Instance.ResumeWebEditFiles();

            // && binds tighter than ||. So the wizard opens when an account name is given but no
            // stored user path matches it, or whenever the Verbose argument is present. A matching
            // account name instead switches to that user as a side effect of the check.
            if (args.HasArgument(WatchDogCommands.ArgumentKey.AccountName)
                && !SwitchToUserAddMirrorFolderIfNecessary(args.AccountName) ||
                args.HasArgument(WatchDogCommands.ArgumentKey.Verbose))
            {
                ShowWelcomeWizard();
                return;
            }

            // CacheDir and ConfigPath both name a user for the cleanup dialog; they differ only in
            // the on-demand flag passed along (false and true). Both, or neither, may run before
            // the later checks.
            if (args.HasArgument(WatchDogCommands.ArgumentKey.CacheDir))
            {
                this.ShowToChooseUserDialog(args.CacheDir, false);
            }

            if (args.HasArgument(WatchDogCommands.ArgumentKey.ConfigPath))
            {
                this.ShowToChooseUserDialog(args.ConfigPath, true);
            }

            if (args.HasArgument(WatchDogCommands.ArgumentKey.AuthToken))
            {
                renleniaOperation.OpenCustomUrl(args.AuthToken);
            }

            if (args.HasArgument(WatchDogCommands.ArgumentKey.Language))
            {
                wpfController.OpenNorleRioFile(args.Language);
            }

            // Only the first instance initializes the runtime. A later instance either exits
            // quietly or falls through to the welcome wizard.
            if (InstanceGuard.IsFirstInstance())
            {
                InitRuntimeContext();
                return;
            }

            if (args.HasArgument(WatchDogCommands.ArgumentKey.Quiet))
            {
                this.SyncExit(true);
                return;
            }

            ShowWelcomeWizard();
        }

        /// <summary>
        /// async void, so Startup does not wait for it. An exception rethrown from the catch below
        /// surfaces on the calling synchronization context instead of reaching Startup.
        /// </summary>
        public async void InitRuntimeContext()
        {
            // When neither flag is set, a public build pointed at the test environment shows an
            // error and calls SyncExit. Execution then continues into the initialization below.
            if (!FeatureFlags.IsDisabled && !FeatureFlags.IsTestBuild)
            {
                if (ProxyEndpoints.Instance.IsTestEnvironment)
                {
                    var messageBoxResult = wpfController.ShowMessageBox(StringResources.CAN_NOT_USE_IN_PUBLIC_RELEASE,
                        StringResources.TIPS_TITLE, MessageBoxButton.OK, MessageLevel.Error, false);
                    SyncExit(true);
                }
            }

            try
            {
                // Creates the signed-in user configuration first. It then checks and upgrades each
                // DAO's schema in turn, each only when its own ShouldUpgradeSchema reports it.
                Action init = () =>
                {
                    SignedInUsers.Instance.CreateConfIfNotExisted();

                    if (RenleniaObjectDAO.ShouldUpgradeSchema())
                        RenleniaObjectDAO.UpgradeSchema();
                    if (EventDAO.ShouldUpgradeSchema())
                        EventDAO.UpgradeSchema();
                    if (LockedFileDAO.ShouldUpgradeSchema())
                        LockedFileDAO.UpgradeSchema();
                    if (SyncErrorsDAO.ShouldUpgradeSchema())
                        SyncErrorsDAO.UpgradeSchema();
                    if (OnDemandPopulationDAO.ShouldUpgradeSchema())
                        OnDemandPopulationDAO.UpgradeSchema();
                };

                // The schema work runs on the thread pool so the caller's thread is not blocked.
                // MigrateIfNecessary runs only after every upgrade has finished.
                await Task.Run(init);

                await MigrateIfNecessary();
            }
            catch (Exception e)
            {
                log.Error(StringPool.GetString(112745), e);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the ServerUrl launch argument holds a non-empty token that
        /// decodes with HMAC-SHA256 under _jwtSecret and passes signature checking. Any
        /// account-name argument forces false. Expired, tampered or unreadable tokens are logged as
        /// warnings and also give false.
        /// </summary>
        private bool IsAuthenticated()
        {
            if (args.HasArgument(WatchDogCommands.ArgumentKey.AccountName))
                return false;

            if (args.HasArgument(WatchDogCommands.ArgumentKey.ServerUrl))
            {
                var token = args.ServerUrl;

                if (!string.IsNullOrEmpty(token))
                {
                    try
                    {
                        var json = new JWT.Builder.JwtBuilder()
                            .WithAlgorithm(new JWT.Algorithms.HMACSHA256Algorithm())
                            .WithSecret(_jwtSecret)
                            .MustVerifySignature()
                            .Decode(token);
                        return true;
                    }
                    catch (JWT.Exceptions.TokenExpiredException)
                    {
                        log.Warn("Launch params AccessToken expired, could authenticate from other process");
                    }
                    catch (JWT.Exceptions.SignatureVerificationException)
                    {
                        log.Warn("Launch params AccessToken invalid, maybe tampered");
                    }
                    catch (Exception e)
                    {
                        log.Warn("Launch params AccessToken not readable", e);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Variant used where the main window must stay hidden. It also skips the sign-in
        /// safeguard, because checkSafeGuard is false.
        /// </summary>
        public void InitFinishedNotShowMainWindow()
        {
            privateNoShowMainWindow = true;
            InitFinished(false, false);
        }

        public void InitFinished(bool checkSafeGuard = false, bool showUserGuide = false)
        {
            // Makes the launch-parameter user the active session. Every later
            // UserSession.GetActiveItemView call in this method depends on that switch.
            UserSession.SwitchToLaunchParamsUser();

            log.Info("[PrevID:8026]current active user:" + UserSession.GetActiveItemView().UserName);
            // Reads the stored on-demand setting, defaulting to false. If it is on but the system
            // cannot support cloud files, the user's data or the cloud filter service is dealt
            // with, and the method always ends in a FatalException.
            var enableFilesAndFoldersOnDemand =
                PropertyDAO.GetBool(RenleniaDb.Instance, "file_sync.drieve_status", "filesAndFolderOnDemandEnabled", false);
            if (enableFilesAndFoldersOnDemand)
            {
                if (!CloudFileUtils.IsCloudFileSupported)
                {
                    // #40292 清理用户目录和保险箱目录

                    // Check, Maybe WatchDog has detected and cleaned it.
                    string serviceName = StringPool.GetString(109746);
                    // Two outcomes, depending on whether the named service exists. If it is
                    // missing, the active user's data folders are cleaned up while tray exit is
                    // blocked. If it exists, the cloud filter service is restored instead.
                    if (!ServiceUtils.IsServiceExist(serviceName))
                    {
                        log.Info($"{serviceName} doesn't exist, clean up user data files");
                        var userDataPath =
                            SignedInUsers.Instance.GetAllUserPaths().FirstOrDefault(path =>
                                path.AccountName == UserSession.GetActiveItemView().UserName);
                        if (userDataPath != null)
                        {
                            taskbarIconController.CanExit = false;
                            UserDataPathHelper.CleanupUserData(userDataPath, true);
                            taskbarIconController.CanExit = true;
                        }
                    }
                    else
                    {
                        log.Info($"{serviceName} exist, restore cloud filter service");
                        var result = IntegrityDetectionHelper.RestoreCloudFilterService();
                    }

                    throw new FatalException(StringPool.GetString(110218));
                }
            }

            // Runs only when the setting is off or cloud files are supported, so the enabled state
            // applied here is one the system can honour.
            CloudFileUtils.SetCloudFileEnabled(enableFilesAndFoldersOnDemand);

            privateDisplayUserGuide = showUserGuide;

            // The re-sign-in dialog appears only when the safeguard is requested, no valid launch
            // token exists, and the active user has the file protection lock on. Declining it
            // exits both the app and the watch dog.
            if (checkSafeGuard && !IsAuthenticated())
            {
                if (UserSession.GetActiveItemView().IsFileProtectionLockEnabled)
                {
                    if (!wpfController.ShowReSignInDialog(false))
                    {
                        SyncExit(true);
                        return;
                    }

                    WatchDogClient.Instance.NotifyAuthenticationSucceed();
                }
            }

            // An account-name launch means the user was switched, so a success balloon names the
            // new active user.
            if (args.HasArgument(WatchDogCommands.ArgumentKey.AccountName))
            {
                var newEmail = UserSession.GetActiveItemView().UserName;
                uiCallbackWrapper.SyncShowNotification(ToolTipIcon.Info, StringResources.USER_SWITCH_SUCCESS_TITLE,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, StringResources.USER_SWITCH_SUCCESS_MSG,
                        newEmail), null, false);
            }

            // In cloud file mode, the active user's sync root is pinned under the fixed mirror
            // directory. Every other signed-in user's sync root is hidden, so only one appears in
            // the shell namespace.
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                foreach (var userPath in SignedInUsers.Instance.GetAllUserPaths())
                {
                    // Sync Root for active user
                    if (userPath.AccountName == UserSession.GetActiveItemView().UserName)
                    {
                        CloudSyncRootService.PinToNamespaceTree(
                            new MirrorSyncRootCreateInfo(
                                Helpers.UserDataPathHelper.RENLENIA_MIRROR_DIR,
                                UserSession.GetActiveItemView().UserName));
                    }
                    else
                    {
                        CloudSyncRootService.HideFromNamespaceTree(
                            new MirrorSyncRootCreateInfo(userPath.MirrorDir, userPath.AccountName));
                    }
                }
            }

            // May block in a loop of message boxes until space is freed or the user cancels (see
            // CheckAvailableSpace).
            CheckAvailableSpace();

            if (args.HasArgument(WatchDogCommands.ArgumentKey.Force))
            {
                ShowEnableFileOnDemandDialogIfNecessary();
            }

            taskbarIconController.SetState(null, () => StringResources.NOTIFYICON_TEXT_STARTING);

            uiCallbackWrapper.ActivateNotifyIcon();

            // The sync loop runs on the thread pool and is not awaited. IsInitialized becomes true
            // as soon as the loop has been queued, not when syncing is up.
            Task _ = Task.Run(InitRenleniaLoop);

            IsInitialized = true;

            ResumeGlobalHotKeyIfNecessary();
        }

        /// <summary>
        /// Offers the enable-on-demand dialog only when cloud files are supported and not yet
        /// enabled. While it is open, the tray is in guest mode and cannot exit; both flags are
        /// restored afterwards in reverse order.
        /// </summary>
        private void ShowEnableFileOnDemandDialogIfNecessary()
        {
            if (!CloudFileUtils.IsCloudFileSupported)
            {
                log.Info(StringPool.GetString(110434));
                return;
            }

            if (CloudFileUtils.IsCloudFileEnabled)
            {
                log.Info(StringPool.GetString(110543));
                return;
            }

            taskbarIconController.IsGuest = true;
            taskbarIconController.CanExit = false;
            var enabled = wpfController.ShowEnableFileOnDemandDialog();
            taskbarIconController.CanExit = true;
            taskbarIconController.IsGuest = false;
        }

        /// <summary>
        /// Asks for confirmation first. On OK it tells the watch dog to switch account, then exits
        /// with exitWatchDog false, so ExitApp sends a restart rather than stopping the watch dog.
        /// </summary>
        public void SyncSwitchAccount()
        {
            if (wpfController.ShowMessageBox(
                    StringResources.SWITCH_ACCOUNT_MSG.Replace(StringPool.GetString(51928), StringPool.GetString(51933)),
                    StringResources.TIPS_TITLE,
                    MessageBoxButton.OKCancel, MessageLevel.Info, false) != MessageBoxResult.OK)
            {
                return;
            }

            log.Info(StringPool.GetString(110634));
            WatchDogCommands.SendSwitchAccount(StringPool.GetString(110663));
            log.Info(StringPool.GetString(110674));
            SyncExit(false);
        }

        public void WakeupSyncThread()
        {
            // Locks on this, like StartSync, so it never sees a half-initialized syncThread.
            // Before StartSync has run the field is null and the call does nothing.
            lock (this)
            {
                var thread = syncThread;
                if (thread == null)
                {
                    return;
                }

                thread.Wakeup();
            }
        }

        public void WakeupUpgradeThread()
        {
            UpgradeThread?.Wakeup();
        }

        /// <summary>
        /// Queues the dialog onto the UI thread without waiting, so it can be called from
        /// background threads.
        /// </summary>
        public void AsyncShowAuthFailedSignInDialogAndQuitApp(bool noSuchUser = false)
        {
            wpfController.BeginInvokeOnUiThread(() => SyncShowAuthFailedSignInDialogAndQuitApp(noSuchUser));
        }

        public void AsyncExit(bool exitWatchDog)
        {
            wpfController.BeginInvokeOnUiThread(() => SyncExit(exitWatchDog));
        }

        /// <summary>
        /// The flag must be stored before ExitApp, which reads it to choose between stopping the
        /// watch dog and requesting a restart.
        /// </summary>
        public void SyncExit(bool exitWatchDog)
        {
            exitWatchDogWhenExitSync = exitWatchDog;
            ExitApp();
        }

        /// <summary>
        /// The tray area is refreshed whenever a ProcessId argument is present, and a refresh
        /// failure is only logged. The limit applies only when that value exceeds
        /// MAX_INSTANCE_COUNT: 3 continues, 4 stops.
        /// </summary>
        private bool ShouldExceedRestartLimit()
        {
            if (args.HasArgument(WatchDogCommands.ArgumentKey.ProcessId))
            {
                try
                {
                    SystemTrayIconRefresher.RefreshTrayArea();
                }
                catch (Exception e)
                {
                    log.Warn(StringPool.GetString(110729), e);
                }

                if (args.ProcessId > MAX_INSTANCE_COUNT)
                {
                    log.Info(string.Format(StringPool.GetString(110788), args.ProcessId));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Instead of a normal start, the tray shows the restart-limit status and the package-log
        /// dialog. An upgrade check is still started, after the proxy is configured from the config
        /// file.
        /// </summary>
        private void ExceedMaxRestartCount()
        {
            this.uiCallbackWrapper.SyncRefreshNotifyIcon(NotifyIconStatus.ExceedRestartLimit, null);
            this.uiCallbackWrapper.SyncShowPackageLogDialog(true);

            try
            {
                RenleniaNetManager.InitProxyFromConfigFile();
                CheckForUpgradeRightNow();
            }
            catch (Exception ex)
            {
                log.Fatal("Error occurred in accessing messages.", ex);
            }
        }

        /// <summary>
        /// The customization file is deleted only after the loader reports success and the
        /// customization is applied. A file that fails to load stays in place for the next launch.
        /// </summary>
        private static void LoadCustomizationFile()
        {
            var customizationPath = DirectoryUtils.RENLENIA_CUSTOMIZATIOM_FILE;
            if (!File.Exists(customizationPath))
            {
                return;
            }

            NetworkConfigurator.Instance.LoadCustomization(customizationPath, loaded =>
            {
                if (loaded)
                {
                    NetworkConfigurator.Instance.ApplyCustomization();
                    File.Delete(customizationPath);
                }
            });
        }

        /// <summary>
        /// A null email picks the first stored user path; otherwise it picks the path whose account
        /// matches exactly. Returns false without switching when no path is found, including when
        /// no users are stored.
        /// </summary>
        private static bool SwitchToUserAddMirrorFolderIfNecessary(string email = null)
        {
            var userPaths = SignedInUsers.Instance.GetAllUserPaths();
            var userDataPath =
                email == null ? userPaths.FirstOrDefault() : userPaths.FirstOrDefault(x => x.AccountName == email);
            if (userDataPath == null)
            {
                return false;
            }

            UserDataPathHelper.SwitchToUser(userDataPath);
            return true;
        }

        /// <summary>
        /// Returns false when cloud files are unsupported. Otherwise it returns whether the first
        /// stored user's mirror directory is a cloud file item, or true when no user is stored at
        /// all.
        /// </summary>
        private static bool IsUserCloudStatusInvalid()
        {
            if (!CloudFileUtils.IsCloudFileSupported)
            {
                return false;
            }

            var po = SignedInUsers.Instance.GetAllUserPaths().FirstOrDefault();
            if (po != null)
            {
                return CloudFileUtils.IsCloudFileItem(po.MirrorDir);
            }

            return true;
        }

        private void ShowWelcomeWizard()
        {
            // Notify icon should change to startup mode first
            taskbarIconController.SetState(null, () => StringResources.NOTIFYICON_TEXT_SETUP);

            // A true result from IsUserCloudStatusInvalid turns cloud file mode on and removes the
            // namespace extension. Otherwise cloud file mode is turned off, all before the wizard
            // opens.
            if (IsUserCloudStatusInvalid())
            {
                CloudFileUtils.SetCloudFileEnabled(true);
                NamespaceExtensionHelper.UninstallNamespaceExtAsync();
            }
            else
            {
                CloudFileUtils.SetCloudFileEnabled(false);
            }

            wpfController.ShowWelcomeWizard();
            TeaWithoutUserHelper.SendWelcomeWizardEventAsync();

            RequestWifiAccessIfNecessary();
        }

        /// <summary>
        /// The cleanup dialog opens only if the named user exists, with tray exit blocked while it
        /// is shown. Afterwards the session switches to the first stored user, whichever user was
        /// named.
        /// </summary>
        private void ShowToChooseUserDialog(string userName, bool enableFilesAndFoldersOnDemand)
        {
            var userDataPath =
                SignedInUsers.Instance.GetAllUserPaths().FirstOrDefault(x => x.AccountName == userName);
            if (userDataPath != null)
            {
                taskbarIconController.CanExit = false;
                var result = this.wpfController.ShowCleanupUserDataDialog(userDataPath, enableFilesAndFoldersOnDemand);
                taskbarIconController.CanExit = true;
            }

            SwitchToUserAddMirrorFolderIfNecessary(null);
        }

        /// <summary>
        /// Runs on the thread pool from InitRenleniaLoop. The data upgrade and the database
        /// maintenance finish before the sync thread is created.
        /// </summary>
        private void StartSync()
        {
            UpgradeDataIfNecessary();
            InitContextMenuHelper();

            // Proxy setup, the upgrade check, sync thread creation and the status subscription all
            // happen under one lock on this. CheckForUpgradeRightNow takes the same lock again,
            // which works because Monitor locks are re-entrant on the same thread.
            lock (this)
            {
                RenleniaNetManager.InitProxyFromConfigFile();
                CheckForUpgradeRightNow();

                syncThread = new SyncThread();
                // StartSync() method will start a thread eventually,
                // so the procedure will never be blocked.
                syncThread.StartSync();

                SyncStatusReporter.Instance.StatusChanged += OnSyncStatusChanged;
                SyncStatusReporter.Instance.Start();
            }

            // Each argument-driven dialog is queued on the UI thread, so this background thread
            // never waits for it.
            if (args.HasArgument(WatchDogCommands.ArgumentKey.AuthToken))
            {
                wpfController.BeginInvokeOnUiThread(ShowUploadFileDialog);
            }

            if (args.HasArgument(WatchDogCommands.ArgumentKey.DeviceId))
            {
                wpfController.BeginInvokeOnUiThread(ShowUploadAttachmentDialog);
            }

            if (args.HasArgument(WatchDogCommands.ArgumentKey.SessionId))
            {
                wpfController.BeginInvokeOnUiThread(OpenEvroTorShortcut);
            }

            ShowNotificationIconAndMaybeMainWindow();
            RequestWifiAccessIfNecessary();
        }

        /// <summary>
        /// Handler subscribed in StartSync, so it runs on whatever thread the reporter raises the
        /// event from. The provider status pipe is notified only where that UI is supported.
        /// </summary>
        private void OnSyncStatusChanged(SyncStatusSnapshot syncStatusSnapshot)
        {
            uiCallbackWrapper.SyncRefreshNotifyIcon(syncStatusSnapshot);
            if (CloudFileUtils.IsStorageProviderStatusUISupported)
            {
                COMLocalServerPipeClient.Instance.NotifyProviderStatusChangedAsync(syncStatusSnapshot.IconStatus);
            }
        }

        private void CheckForUpgradeRightNow()
        {
            lock (this)
            {
                UpgradeThread.BeginCheckForUpgrade();
            }
        }

        /// <summary>
        /// Any one of Quiet, AuthToken, SessionId, DeviceId or Headless suppresses both the main
        /// window and the user guide. Otherwise each is shown according to its own flag.
        /// </summary>
        private void ShowNotificationIconAndMaybeMainWindow()
        {
            if (this.args.HasArgument(WatchDogCommands.ArgumentKey.Quiet))
            {
                return;
            }

            if (this.args.HasArgument(WatchDogCommands.ArgumentKey.AuthToken))
            {
                return;
            }

            if (this.args.HasArgument(WatchDogCommands.ArgumentKey.SessionId))
            {
                return;
            }

            if (this.args.HasArgument(WatchDogCommands.ArgumentKey.DeviceId))
            {
                return;
            }

            if (this.args.HasArgument(WatchDogCommands.ArgumentKey.Headless))
            {
                return;
            }

            if (!privateNoShowMainWindow)
            {
                wpfController.BeginInvokeOnUiThread(uiCallbackWrapper.ShowMainWindow);
            }

            if (privateDisplayUserGuide)
            {
                wpfController.BeginInvokeOnUiThread(ShowUserGuideDialog);
            }
        }

        /// <summary>
        /// Vacuums the main database if needed, then cleans events before checking the event
        /// database, so that vacuum check sees the table after cleanup.
        /// </summary>
        private void InitContextMenuHelper()
        {
            if (RenleniaDb.Instance.ShouldVacuum())
            {
                RenleniaDb.Instance.VacuumDBFile();
            }

            CleanEventIfMassive();

            if (EventDb.Instance.ShouldVacuum())
            {
                EventDb.Instance.VacuumDBFile();
            }
        }

        private void CleanEventIfMassive()
        {
            // Passes the fixed value 50000 to EventDAO.CleanEvents, which decides which events to
            // remove.
            EventDAO.CleanEvents(50000);
        }

        /// <summary>
        /// Compares the stored app version with UpgradeThread.CURRENT_VERSION. An empty value
        /// counts as 0.0, so a first run always takes the upgrade branch. Example: stored "2.1" and
        /// current 2.3 means the new version is saved, then shortcuts, registration and sandbox
        /// markers are refreshed and a success balloon is queued.
        /// </summary>
        private void UpgradeDataIfNecessary()
        {
            var versionText = PropertyDAO.GetString(RenleniaDb.Instance, "file_sync.drieve_status",
                StringPool.GetString(96433), null);
            var lastVersion = string.IsNullOrEmpty(versionText)
                ? new System.Version(0, 0)
                : new System.Version(versionText);
            var currentVersion = SolsaTec.Upgrade.UpgradeThread.CURRENT_VERSION;
            if (lastVersion < currentVersion)
            {
                // The new version is saved before the upgrade steps run, so on the next launch the
                // comparison is already false.
                PropertyDAO.Save(RenleniaDb.Instance, "file_sync.drieve_status", StringPool.GetString(96433),
                    currentVersion.ToString());
                UpdateShortcutIfExists();
                if (CloudFileUtils.IsCloudFileSupported)
                {
                    RefreshStorageProviderRegistration();
                }

                SandboxManager.RefreshUnreadableSandboxIds();
                SandboxManager.EnsureAdsMarkers();
                uiCallbackWrapper.AsyncShowNotifyMsg(
                    new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.UPGRADE_SUCCESS));
            }
        }

        /// <summary>
        /// CheckState enforces the precondition that cloud files are supported. The maintenance
        /// tool gets an extra argument only on Windows 11 or later, wrapped between two copies of
        /// the same pooled string. Failures are logged as warnings and never reach the caller.
        /// </summary>
        private void RefreshStorageProviderRegistration()
        {
            Preconditions.CheckState(CloudFileUtils.IsCloudFileSupported);
            try
            {
                var extraArgument = !BasicUtils.IsWin11OrGreater ? string.Empty : StringPool.GetString(111102);
                RunMaintenanceTool(StringPool.GetString(111185),
                    StringPool.GetString(2173) + extraArgument + StringPool.GetString(2173));
            }
            catch (Exception e)
            {
                log.Warn(StringPool.GetString(111234), e);
            }
        }

        /// <summary>
        /// The tool path sits in the install directory. The arguments are passed twice: joined into
        /// one command-line string, and as a list prefixed with two pooled strings and the tool
        /// path for the maintenance service, with UAC elevation as a fallback.
        /// </summary>
        private void RunMaintenanceTool(params string[] arguments)
        {
            var toolPath = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, StringPool.GetString(71826));
            var commandLine = string.Join(StringPool.GetString(2350), arguments);
            var serviceArguments = new List<string>
            {
                StringPool.GetString(2302),
                StringPool.GetString(72541),
                toolPath
            };
            serviceArguments.AddRange(arguments);
            ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(toolPath, serviceArguments.ToArray(),
                commandLine, null);
        }

        /// <summary>
        /// The hotkey is unregistered first. The watch dog is then told either to exit or to
        /// restart, according to exitWatchDogWhenExitSync, and errors from either call are logged
        /// only at debug level.
        /// </summary>
        private void ExitApp()
        {
            var unregistered = GlobalHotKey.UnregisterHotkey(GlobalHotKey.SearchHotkeyId);
            if (exitWatchDogWhenExitSync)
            {
                try
                {
                    WatchDogClient.Instance.ExitWatchDog();
                }
                catch (Exception e)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringPool.GetString(111327), e);
                    }
                }
            }
            else
            {
                try
                {
                    WatchDogCommands.SendRestart();
                }
                catch (Exception e)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringPool.GetString(111327), e);
                    }
                }
            }

            if (CloudFileUtils.IsStorageProviderStatusUISupported)
            {
                COMLocalServerPipeClient.Instance.NotifyMainAppExitingAsync();
            }

            // The badge exit and the usage flush are started but not awaited before the UI exits.
            var exitBadgeTask = GrpcBadgeNamedPipeClient.Instance.ExitBadgeAsync();
            var flushTask = UsageReporter.FlushAsync();
            wpfController.Exit();
        }

        /// <summary>
        /// Runs on the thread pool, started from InitFinished. StartSync comes first so the sync
        /// thread exists before any pipe server can accept requests.
        /// </summary>
        private void InitRenleniaLoop()
        {
            StartSync();

            namedPipeServerLauncher.StartContextMenuServer();
            namedPipeServerLauncher.StartOutlookAddInPipeServer();
            namedPipeServerLauncher.StartNorleRioPipeServer();
            namedPipeServerLauncher.StartBadgePipeServer();

            if (CloudFileUtils.IsStorageProviderStatusUISupported)
            {
                namedPipeServerLauncher.StartProviderStatusUIServer();
            }

            if (CloudFileUtils.IsStorageProviderCopyHookSupported)
            {
                namedPipeServerLauncher.StartCopyHookPipeServer();
            }

            // Without cloud file mode, the shell namespace extension path is used. Overlay order
            // is checked, the extension is installed if missing, and its pipe server is started.
            if (!CloudFileUtils.IsCloudFileEnabled)
            {
                IntegrityDetectionHelper.CheckRenleniaOverlaysInFirstPosition();

                if (!NamespaceExtensionHelper.IsNamespaceExtInstalled())
                {
                    var hr = NamespaceExtensionHelper.InstallNamespaceExt(true);
                    ShellHelper.UpdateNamespaceExtTarget();
                }

                namedPipeServerLauncher.StartNamespaceExtPipeServer();
            }

            // Only with the driver installed. If the process is not elevated, the callback handed
            // to CheckAndStartDriverService shows a fix-services balloon and sleeps six seconds on
            // this thread.
            if (DriverUtils.IsDriverInstalled())
            {
                DriverUtils.CheckAndStartDriverService(() =>
                {
                    if (!BasicUtils.IsRunAsAdmin())
                    {
                        ShowFixServicesNotification();
                        Thread.Sleep(TimeSpan.FromSeconds(6));
                    }
                });
                namedPipeServerLauncher.StartDriverEventPipeServer();
                DriverNotifier.Instance.UpdatePathCaps();
            }

            InitUploadFiles();
            AttachmentUploadContext.Instance.ResumeUploadAttachments();

            // In non-cloud mode the user root is excluded from Windows search indexing.
            if (!CloudFileUtils.IsCloudFileEnabled)
            {
                SearchIndexUtils.ExcludePathFromSystemSearchIndex(SignedInUsers.Instance.UserRootPath);
            }

            SetAutoStartIfNecessary();
        }

        private void ShowUploadFileDialog()
        {
            renleniaOperation.OpenCustomUrl(args.AuthToken);
        }

        private void ShowUploadAttachmentDialog()
        {
            wpfController.ShowUploadingProgressDialog(args.DeviceId);
        }

        private void OpenEvroTorShortcut()
        {
            renleniaOperation.OpenEvroTorShortcut(args.SessionId);
        }

        private void ShowUserGuideDialog()
        {
            wpfController.ShowUserGuideDialog();
        }

        /// <summary>
        /// Only uploads whose source file still exists are resumed. They are grouped by sandbox and
        /// then by destination folder, with one progress dialog per pair. Example: two files for
        /// sandbox A into folder X and one for A into Y give two dialogs.
        /// </summary>
        private void InitUploadFiles()
        {
            var existingFiles = UploadFiles.Instance.All.Where(o => IOUtils.Exists(o.SrcAbsPath));
            foreach (var sandboxGroup in existingFiles.GroupBy(o => o.SndId))
            {
                foreach (var fileInfos in sandboxGroup.GroupBy(o => o.DestDirPath))
                {
                    var fileInfo = fileInfos.First();

                    this.wpfController.BeginInvokeOnUiThread(
                        (Action)(() => wpfController.ShowUploadingProgressDialog(
                            fileInfos.Select(o => o.SrcAbsPath), fileInfo.SndId, fileInfo.DestDirPath, fileInfo.SandboxName)));
                }
            }
        }

        /// <summary>
        /// Aligns the registry autostart with the stored setting, which defaults to true. Setting
        /// off and registry on: autostart is removed. Setting off and registry off: the user may be
        /// prompted. Setting on and registry off: autostart is added.
        /// </summary>
        private void SetAutoStartIfNecessary()
        {
            var autoStartEnabled = PropertyDAO.GetBool(RenleniaDb.Instance, "file_sync.drieve_status",
                StringPool.GetString(96765), true);
            var isAutoStartEnabledInReg = AutoStarter.IsAutoStartEnabledInReg;
            if (!autoStartEnabled)
            {
                if (isAutoStartEnabledInReg)
                {
                    var unset = AutoStarter.UnSetAutoStart();
                    return;
                }

                PromptAutoStartIfNecessary();
                return;
            }

            if (!isAutoStartEnabledInReg)
            {
                var set = AutoStarter.SetAutoStart();
            }
        }

        /// <summary>
        /// The prompt balloon is queued only while its own stored flag, defaulting to true, is
        /// still set.
        /// </summary>
        private void PromptAutoStartIfNecessary()
        {
            if (PropertyDAO.GetBool(RenleniaDb.Instance, "file_sync.drieve_status", StringPool.GetString(111432), true))
            {
                uiCallbackWrapper.AsyncShowNotifyMsg(
                    new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.PROMPT_AUTO_START));
            }
        }

        /// <summary>
        /// Sandbox migration wins over user-root migration. Only the branch with no migration calls
        /// InitFinished with the sign-in safeguard on; the migration paths call it later without
        /// the safeguard.
        /// </summary>
        private async Task MigrateIfNecessary()
        {
            if (args.HasArgument(WatchDogCommands.ArgumentKey.SandboxMigration))
            {
                await MigrateSandboxPathAsync(args.SandboxMigration);
            }
            else if (args.HasArgument(WatchDogCommands.ArgumentKey.UserRootMigration))
            {
                ShowMigrateCacheDialog(args.UserRootMigration);
            }
            else
            {
                InitFinished(true, false);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Accepting the cache migration dialog continues with InitFinished;
        /// declining it exits the app and the watch dog. Tray exit stays blocked while the dialog
        /// is open.
        /// </summary>
        private void ShowMigrateCacheDialog(WatchDogCommands.UserRootMigrateParam migrateParam)
        {
            wpfController.BeginInvokeOnUiThread(() =>
            {
                taskbarIconController.CanExit = false;
                if (wpfController.ShowMigrateCacheDialog(migrateParam.OldPath, migrateParam.NewPath))
                {
                    taskbarIconController.CanExit = true;
                    InitFinished(false, false);
                    return;
                }

                taskbarIconController.CanExit = true;
                SyncExit(true);
            });
        }

        /// <summary>
        /// Returns without migrating if a migration is already running, or if the new sandbox path
        /// overlaps an existing cloud sync root. Otherwise the migration runs on the thread pool
        /// with tray exit blocked, and the result is shown before InitFinished.
        /// </summary>
        private async Task MigrateSandboxPathAsync(WatchDogCommands.SandboxPathMigrationParam migrateParam)
        {
            if (this.migrationInProgress)
            {
                return;
            }

            var sandboxPath = migrateParam.Sandbox.LocalAbsPath;
            if (CloudFileUtils.IsCloudFileSupported && CloudFileUtils.IsPathOverlapWithExistingSyncRoots(sandboxPath))
            {
                log.Warn("Stop moving for mirror dir " + sandboxPath + " overlap with existing sync root.");
                return;
            }

            NotifyMigrationStarted();
            var migrationResult = false;

            try
            {
                this.migrationInProgress = true;
                this.taskbarIconController.CanExit = false;
                await Task.Run(() =>
                {
                    migrationResult = new SandboxPathMigrator().Migrate(migrateParam);
                });
            }
            catch (Exception e)
            {
                log.Error(StringPool.GetString(112745), e);
                throw;
            }

            this.migrationInProgress = false;
            this.taskbarIconController.CanExit = true;
            NotifyMigrationFinished(migrationResult);
            InitFinished(false, false);
        }

        private void NotifyMigrationStarted()
        {
            uiCallbackWrapper.SyncRefreshNotifyIcon(NotifyIconStatus.StartRenleniaDirMigration, null);
        }

        private void NotifyMigrationFinished(bool migrationResult)
        {
            uiCallbackWrapper.SyncRefreshNotifyIcon(
                migrationResult
                    ? NotifyIconStatus.FinishRenleniaDirMigration
                    : NotifyIconStatus.RenleniaDirMigrationFailed,
                null);
        }

        private void ShowFixServicesNotification()
        {
            uiCallbackWrapper.AsyncShowNotification(ToolTipIcon.Info,
                StringResources.NOTIFYICON_BALLONTIP_TITLE_FIX_SERVICES,
                StringResources.NOTIFYICON_BALLONTIP_TEXT_TO_BE_FIX_SERVICES, null, false);
        }

        public void SyncShowAuthFailedSignInDialogAndQuitApp(bool noSuchUser = false)
        {
            SolsaTec.Helpers.PwdHashHelper.DeletePwdHashInLocalDb();
            if (!this.wpfController.ShowAuthFailedSignInDialog(noSuchUser))
            {
                log.Info("[Prev ID: 1234]User refuse to sign in again.");
                this.SyncExit(true);
                return;
            }

            log.Info("[Prev ID: 1235]User agree to sign in.");
            this.SyncExit(false);
        }

        /// <summary>
        /// The free space under the roaming AppData folder is checked against 52428800 bytes (50
        /// MiB). The message box repeats after each OK until enough space is free; Cancel exits the
        /// app and the watch dog. Errors while checking are logged and startup continues.
        /// </summary>
        private void CheckAvailableSpace()
        {
            try
            {
                while (DirectoryUtils.GetAvailableSpace(
                           Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) < 52428800L)
                {
                    log.Warn(StringPool.GetString(111757));
                    if (wpfController.ShowMessageBox(StringResources.LIMITED_FREE_SPACE_CLEAN_THEN_RESTART,
                            StringResources.TIPS_TITLE,
                            MessageBoxButton.OKCancel, MessageLevel.Info, false) == MessageBoxResult.Cancel)
                    {
                        SyncExit(true);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(StringPool.GetString(111884), e);
            }
        }

        /// <summary>
        /// Restores the search hotkey from its stored JSON. Empty or null-deserializing data is
        /// ignored. A failed registration that calls for a warning clears the stored value and
        /// shows the conflict dialog; a failed one without a warning keeps it.
        /// </summary>
        private void ResumeGlobalHotKeyIfNecessary()
        {
            try
            {
                var searchHotkeyJson =
                    PropertyDAO.GetString(RenleniaDb.Instance, "file_sync.drieve_status", StringPool.GetString(111953), string.Empty);
                if (searchHotkeyJson == string.Empty)
                {
                    return;
                }

                var serializedHotKey = JsonUtils.DeserializeObject<GlobalHotKey>(searchHotkeyJson);
                if (serializedHotKey == null)
                {
                    return;
                }

                var (registered, showWarning) =
                    GlobalHotKey.RegisterHotkey(GlobalHotKey.SearchHotkeyId, serializedHotKey.Modifiers,
                        serializedHotKey.Key);
                if (registered == false && showWarning == true)
                {
                    //Remove serialized hotkey in cache, avoid conflicts to disturb user
                    PropertyDAO.Save(RenleniaDb.Instance, "file_sync.drieve_status", StringPool.GetString(111953), string.Empty);
                    wpfController.ShowRegisterHotkeyConflictDialog();
                }
            }
            catch (JsonSerializationException e)
            {
                // Malformed JSON is erased so the same error does not recur on every start. Other
                // exceptions are only logged, and the stored value is kept.
                PropertyDAO.Save(RenleniaDb.Instance, "file_sync.drieve_status", StringPool.GetString(111953), string.Empty);
                log.Warn("Invalid Json from serialized hotkeys", e);
            }
            catch (Exception e)
            {
                log.Error(
                    "Exception thrown while initialing hotkeys from cache, please check the cache content",
                    e);
            }
        }

        /// <summary>
        /// Updates the shortcut only if it already exists under the roaming AppData folder,
        /// pointing it at the entry assembly's location. Failures are logged as warnings.
        /// </summary>
        private void UpdateShortcutIfExists()
        {
            try
            {
                var shortcutPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    StringPool.GetString(112114),
                    StringPool.GetString(112235));
                if (!File.Exists(shortcutPath))
                {
                    return;
                }

                var updated = Renlenia.Common.Helpers.ShellLinkHelper.CreateOrUpdateShellLink(
                    Assembly.GetEntryAssembly().Location, shortcutPath);
            }
            catch (Exception e)
            {
                log.Warn(StringPool.GetString(112274), e);
            }
        }

        /// <summary>
        /// Applies only on Windows 11 24H2 or later. The request runs on the thread pool without
        /// being awaited.
        /// </summary>
        private void RequestWifiAccessIfNecessary()
        {
            if (!BasicUtils.IsWin11_24H2_OrGreater)
            {
                return;
            }

            Task.Run(() => RequestWifiAccessAsync());
        }

        private void ShowWifiAccessRequestDialog()
        {
            var openSettings = this.wpfController.ShowWifiAccessRequestDialog();
        }

        /// <summary>
        /// If the user presses OK, the Windows Wi-Fi privacy settings page opens through the shell.
        /// </summary>
        private void ShowWifiAccessRequestMessage()
        {
            var messageBoxResult = this.wpfController.ShowMessageBox(
                StringResources.REQUEST_WIFI_DATA_ACCESS_MESSAGE,
                StringResources.REQUEST_WIFI_DATA_ACCESS_TITLE,
                MessageBoxButton.OK, MessageLevel.Info, true);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                Process.Start(new ProcessStartInfo(@"ms-settings:privacy-wifi")
                    { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Checks the capability's access status. If a user prompt is required, the explanatory
        /// dialog is shown synchronously on the UI thread before the system request. Any final
        /// status other than Allowed leads to the settings message. Exceptions are logged as
        /// warnings.
        /// </summary>
        private async Task RequestWifiAccessAsync()
        {
            try
            {
                var appCapability = AppCapability.Create(StringPool.GetString(112495));
                var status = appCapability.CheckAccess();
                log.Info(string.Format(CultureInfo.CurrentCulture, "CheckAccess returned value {0}", status));

                if (status == AppCapabilityAccessStatus.UserPromptRequired)
                {
                    this.wpfController.InvokeOnUiThread(this.ShowWifiAccessRequestDialog);
                    status = await appCapability.RequestAccessAsync();

                    log.Info(string.Format(CultureInfo.CurrentCulture, "RequestAccessAsync returned value {0}", status));
                }

                if (status != AppCapabilityAccessStatus.Allowed)
                {
                    this.wpfController.InvokeOnUiThread(this.ShowWifiAccessRequestMessage);
                }
            }
            catch (Exception e)
            {
                log.Warn(StringPool.GetString(112664), e);
            }
        }
    }
}
