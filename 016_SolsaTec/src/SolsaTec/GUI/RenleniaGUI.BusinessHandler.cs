/*
 * Runs the tray form's startup work and its handlers for files opened through it. An upgrade check
 * compares the stored last launched version with the current one. On an upgrade it reloads
 * language and proxy settings, records the new version and, when moving from major version 3 or
 * below to 4 or above, binds some sandboxes to new mirror locations. Start arguments select a
 * sandbox path or user root migration, which runs on the shared BackgroundWorker. With no
 * migration, InitFinished runs at once and finishes startup. Sync shortcuts, bookmark files and a
 * named event for an already running instance are also handled here.
 */
using System;
using System.Text;
using log4net;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Extensions;
using SolsaTec.Upgrade;
using System.Windows.Forms;
using SyvoNor.Utils;
using SolsaTec.Helpers;
using System.Diagnostics;
using SolsaTec.Commands;
using Pri.LongPath;
using System.ComponentModel;
using SolsaTec.ContextMenuHandle.FileHistory;
using System.Security.Cryptography;
using SolsaTec.DAO;
using SolsaTec.Shared;
using System.Threading;

namespace SolsaTec.GUI
{
    public partial class RenleniaGUI : Form
    {
        #region GUI Business Handler
        #region Check Upgrade

        /// <summary>
        /// A missing or empty stored version counts as 0.0, so a first launch is treated as an
        /// upgrade. For example, stored "3.2" and current 4.0 gives last &lt; current: settings are
        /// reloaded, the version is saved and, since 3 &lt;= 3 and 4 &gt;= 4, the sandbox binding
        /// loop runs. Equal versions skip everything.
        /// </summary>
        private void UpgradeIfNeeded()
        {
            string lastLaunchedVersion = PropertyDAO.GetString(RenleniaDb.Instance,
                NSPropertyKey.RenleniaApp,
                NSPropertyKey.RenleniaApp_LastLaunchedVersion,
                null);
            // A stored value that is not a valid version string makes the Version constructor
            // throw, and nothing below runs.
            Version last = string.IsNullOrEmpty(lastLaunchedVersion) ? new Version(0, 0) : new Version(lastLaunchedVersion);
            Version current = UpgradeThread.CURRENT_VERSION;
            if (last < current)
            {
                LoadSettingsFromDb();
                // The new version is saved before the later steps run. On the next launch last
                // equals current, so those steps are not repeated even if one of them throws.
                PropertyDAO.Save(RenleniaDb.Instance,
                    NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_LastLaunchedVersion,
                    current.ToString());

                Instance.AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(
                        TaskbarNotifierMgr.NotifyMsg.MsgKind.UPGRADE_SUCCESS));
                StartPendingUpdater();
                bool isDriverInstalled = DriverUtils.IsDriverInstalled();
                // Launch-at-startup follows whether the driver is installed, and InitFinished
                // later reads this flag to decide on the reauth prompt.
                SyncSession.GetInstance().LaunchAtStartup = isDriverInstalled;
                // The binding pass runs only when crossing from major 3 or below to 4 or above.
                // Upgrades within major 4, such as 4.1 to 4.2, skip it.
                if (last.Major <= 3)
                {
                    if (current.Major >= 4)
                    {
                        foreach (SandboxInfo sInfo in SandboxCache.Instance.Sandboxes)
                        {
                            var poSandbox = sInfo;

                            poSandbox.LoadLocalSandbox();
                            // A sandbox gets a new bind location only if it is NotSynced, has read
                            // capability and its current mirror location is on an NTFS partition.
                            // All other sandboxes are left as they are.
                            if (poSandbox.SyncState == SandboxSyncState.NotSynced)
                            {
                                if (SandboxACL.HasReadCap(poSandbox.Caps))
                                {
                                    if (DirectoryUtils.IsOnNTFSPartition(MirrorHelper.GetSandboxMirrorLocation(poSandbox.Name), false))
                                    {
                                        /* This sandbox need to be bond */
                                        string mirrorLocation = MirrorHelper.CreateNewSandboxBindLocation(poSandbox);
                                        SandboxManager.BindSandboxLocation(poSandbox, mirrorLocation);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each setting is applied only when its stored value is present. A language value that
        /// does not parse as an int leaves LanguageId unchanged.
        /// </summary>
        private void LoadSettingsFromDb()
        {
            string proxyAddress = "";
            string proxyPort = "";
            string proxyUserName = "";
            string proxyPassword = "";

            Property envLanguage = PropertyDAO.Get(RenleniaDb.Instance,
                NSPropertyKey.RenleniaApp,
                NSPropertyKey.RenleniaApp_LanguageId);
            if (!string.IsNullOrEmpty(envLanguage?.Value))
            {
                int languageId;
                if (int.TryParse(envLanguage.Value, out languageId))
                {
                    NsConfig.Instance.LanguageId = languageId;
                    // The resource refresh is posted to the form's UI thread with BeginInvoke, so
                    // it runs after the current message has finished.
                    BeginInvoke((MethodInvoker)delegate
                    {
                        LocalizedResources.RefreshResource();
                    });
                }
            }

            Property proxyType = PropertyDAO.Get(RenleniaDb.Instance,
                    NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_ProxyType);
            // The proxy is set only for the exact, case-sensitive value "manual". Other types
            // leave NsConfig.Instance.Proxy as it was.
            if (proxyType != null && proxyType.Value.Equals("manual"))
            {
                Property envProxyAddress = PropertyDAO.Get(RenleniaDb.Instance,
                    NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_ProxyAddress);
                Property envProxyPort = PropertyDAO.Get(RenleniaDb.Instance,
                    NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_ProxyPort);
                Property envProxyUserName = PropertyDAO.Get(RenleniaDb.Instance,
                    NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_ProxyUserName);
                Property envProxyPassword = PropertyDAO.Get(RenleniaDb.Instance,
                    NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_ProxyPassword);
                // Missing or empty proxy fields stay as empty strings, and the proxy is still
                // enabled with them.
                if (!string.IsNullOrEmpty(envProxyAddress?.Value))
                {
                    proxyAddress = envProxyAddress.Value;
                }
                if (!string.IsNullOrEmpty(envProxyPort?.Value))
                {
                    proxyPort = envProxyPort.Value;
                }
                if (!string.IsNullOrEmpty(envProxyUserName?.Value))
                {
                    proxyUserName = envProxyUserName.Value;
                }
                if (!string.IsNullOrEmpty(envProxyPassword?.Value))
                {
                    proxyPassword = envProxyPassword.Value;
                }
                ProxyInfo proxyInfo = new ProxyInfo()
                {
                    IsEnabled = true,
                    Address = proxyAddress,
                    Port = proxyPort,
                    UserName = proxyUserName,
                    Password = proxyPassword
                };
                NsConfig.Instance.Proxy = proxyInfo;
            }
        }
        #endregion Check Upgrade

        #region Auto Start
        /// <summary>
        /// The stored flag defaults to true. Cases: should not start and registered means the entry
        /// is removed; should not start and not registered means the user is prompted; should start
        /// and not registered means the entry is added; should start and registered means nothing
        /// happens. The success results are not acted on.
        /// </summary>
        private void SyncAutoStart()
        {
            bool shouldAutoStart = PropertyDAO.GetBool(RenleniaDb.Instance,
                NSPropertyKey.RenleniaApp,
                NSPropertyKey.RenleniaApp_IsAutoStart,
                true);
            bool isAutoStartAlreadySet = AutoStarter.IsAutoStartEnabledInReg;
            if (shouldAutoStart == false)
            {
                if (isAutoStartAlreadySet)
                {
                    bool success = AutoStarter.UnSetAutoStart();
                }
                else
                {
                    PromptAutoStart();
                }
            }
            else //shouldAutoStart == true
            {
                if (!isAutoStartAlreadySet)
                {
                    bool success = AutoStarter.SetAutoStart();
                }
            }
        }

        /// <summary>
        /// The prompt notification appears only while the prompt flag is true, which is also its
        /// default when unset.
        /// </summary>
        private void PromptAutoStart()
        {
            if (PropertyDAO.GetBool(RenleniaDb.Instance,
                NSPropertyKey.RenleniaApp,
                NSPropertyKey.RenleniaApp_IsPromptAutoStart,
                true))
            {
                AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(
                       TaskbarNotifierMgr.NotifyMsg.MsgKind.PROMPT_AUTO_START));
            }
        }
        #endregion Auto Start

        #region Renlenia Folder Migration

        /// <summary>
        /// A sandbox path migration takes precedence over a user root migration, and at most one is
        /// started. Only the no-migration path calls InitFinished here. The user root path calls it
        /// from its completion handler.
        /// </summary>
        private void ProcessPendingMigration()
        {
            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.Sandbox2))
            {
                StartSandboxPathMigration(startArguments.Sandbox3);
                return;
            }
            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.UserRoot))
            {
                StartUserRootMigration(startArguments.UserRoot);
                return;
            }
            InitFinished(true);
            return;
        }

        /// <summary>
        /// If the shared worker is still busy, this returns without showing a dialog or starting
        /// work. In that case InitFinished is not reached from this path.
        /// </summary>
        private void StartUserRootMigration(WatchDogNotifier.UserRootMigrateParam param)
        {
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    return;
                }
            }
            MigrateCacheProgressDialog progressDialog = new MigrateCacheProgressDialog();
            progressDialog.Show();
            backgroundWorker = new BackgroundWorker();
            // The user root's folders move to the new root and the sync folders' records follow
            // (UserRootMigrator).
            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                new UserRootMigrator(param).Migrate();
            };
            // WinForms raises RunWorkerCompleted on the thread that called RunWorkerAsync, so the
            // dialog and message box are touched from the UI thread. An exception from Migrate
            // arrives in e.Error. InitFinished runs whether or not the migration failed.
            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                progressDialog.CloseDialog();
                if (e.Error != null)
                {
                    logger.Warn(e.Error.Message, e.Error);
                    LocalizedResources.ShowErrorMsg(e.Error, this);
                }
                InitFinished(true);
            };
            Instance.ShowTrayBalloonTip(ToolTipIcon.Info,
                LocalizedResources.CACHE_MIGRATING,
                LocalizedResources.EXECUTING_PLEASE_WAIT,
                null);
            // The DoWork delegate uses the captured param, not e.Argument.
            backgroundWorker.RunWorkerAsync(param);
        }

        private void StartSandboxPathMigration(WatchDogNotifier.SandboxPathMigrationParam param)
        {
            if (backgroundWorker != null)
            {
                if (backgroundWorker.IsBusy)
                {
                    return;
                }
            }
            backgroundWorker = new BackgroundWorker();
            // Completion goes to OnSandboxPathMigrationCompleted. This method itself does not call
            // InitFinished.
            backgroundWorker.DoWork += new DoWorkEventHandler(new SandboxPathMigrator().DoMigrateSandboxPath);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnSandboxPathMigrationCompleted);
            NotifyMigrationStarted();
            backgroundWorker.RunWorkerAsync(param);
        }

        private void NotifyMigrationStarted()
        {
            SyncRefreshNotifyIcon(NotifyIconStat.StartRenleniaDirMigration, null);
            // The exit item stays disabled until NotifyMigrationCompleted enables it again, so
            // the client cannot be exited from the menu while the folder is moved.
            exitItem.Enabled = false;
        }

        /// <summary>
        /// Pairs with NotifyMigrationStarted and gives the exit menu item back once the move has
        /// finished.
        /// </summary>
        private void NotifyMigrationCompleted()
        {
            SyncRefreshNotifyIcon(NotifyIconStat.CompleteRenleniaDirMigration, null);
            exitItem.Enabled = true;
        }

        #endregion Renlenia Folder Migration

        #region GenerateEntry
        /// <summary>
        /// A reauth sign-in dialog appears only when checkSafeGuard is true, launch-at-startup is
        /// set, the driver is installed, and either a Path argument is present or no NumericId
        /// argument is given. A start with NumericId and no Path skips the dialog. Any result other
        /// than OK exits the client and skips the rest of the setup.
        /// </summary>
        public void InitFinished(bool checkSafeGuard = false)
        {
            SyncSession.MarkShutdownRequested();
            logger.Info("User Name for this launch is : " + SyncSession.GetInstance().ApiEndpoint);

            bool isDriverAvailable = DriverUtils.IsDriverInstalled();
            if (checkSafeGuard && SyncSession.GetInstance().LaunchAtStartup && isDriverAvailable)
            {
                if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.Path) ||
                    !startArguments.HasArgument(WatchDogNotifier.ArgumentKey.NumericId))
                {
                    var dialogResult = new SigninDialog(SigninDialog.OpenMode.Reauth).ShowDialog();
                    if (dialogResult != DialogResult.OK)
                    {
                        Instance.SyncExit(true);
                        return;
                    }
                }
            }

            // A Path argument marks a launch after switching user, so a success balloon names the
            // endpoint now in use.
            if (startArguments.HasArgument(WatchDogNotifier.ArgumentKey.Path))
            {
                string userName = SyncSession.GetInstance().ApiEndpoint;
                ShowTrayBalloonTip(ToolTipIcon.Info,
                    LocalizedResources.USER_SWITCH_SUCCESS_TITLE,
                       string.Format(LocalizedResources.USER_SWITCH_SUCCESS_MSG, userName),
                       null);
            }
            UpdateLinkStatus();
            notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_STARTING;
            // The pipe server is created only once. Later calls keep the first server, so its
            // handlers are not attached twice. All handlers are attached before Start, so no
            // request is received before its handler exists.
            if (contextMenuPipeServer == null)
            {
                contextMenuPipeServer = new ContextMenuPipeServer(this);
                contextMenuPipeServer.Code32Requested += OnShareByEmailRequested;
                contextMenuPipeServer.Code33Requested += OnShareByLinkRequested;
                contextMenuPipeServer.Code34Requested += OnCreatePrivateSyncFolderRequested;
                contextMenuPipeServer.Code35Requested += OnSyncFolderRequested;
                contextMenuPipeServer.Code36Requested += OnOpenSyncFolderRequested;
                contextMenuPipeServer.Code37Requested += OnFileHistoryRequested;
                contextMenuPipeServer.Code38Requested += OnConflictResolveRequested;
                contextMenuPipeServer.Code39Requested += OnUploadImmediatelyRequested;
                contextMenuPipeServer.Code40Requested += OnAddBookmarkRequested;
                contextMenuPipeServer.Code41Requested += OnBookmarkRequested;
                contextMenuPipeServer.Start();
            }
            EnableMenuItems();
            // The queue result is not checked. initFinished is set last, after the menu items are
            // enabled.
            bool statExitHookAdded = ThreadPool.QueueUserWorkItem(StatExitHook);
            initFinished = true;
        }

        public void ShowServiceFixNotification()
        {
            Instance.AsyncShowBalloonMsg(ToolTipIcon.Info,
                    LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_FIX_SERVICES,
                    LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_TO_BE_FIX_SERVICES,
                    null);
        }

        /// <summary>
        /// The shortcut is rejected in three stages: the path is not a shortcut, its contents
        /// cannot be read, or its sandbox is not registered. Each rejection ends with a warning,
        /// except that a guide file opens the recovery help page instead. A valid shortcut opens a
        /// download form that saves to the path without its suffix and then opens the file.
        /// </summary>
        private void OpenSyncShortcut(string entryPath)
        {
            //Handle invalid input
            if (!EvroTorShortcut.IsShortcut(entryPath))
            {
                MessageBox.Show(LocalizedResources.INVALID_SYNC_SHORTCUT_CONTENT,
                    LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            EvroTorShortcut syncShortcut = EvroTorShortcut.Read(entryPath);
            if (syncShortcut == null)
            {
                if (EvroTorShortcut.IsSyncShortuctGuideFile(entryPath))
                {
                    bool result = WebLinks.OpenUrl(AutomationUrl.RECOVER_SHORTCUT_HELP);
                }
                else
                {
                    MessageBox.Show(LocalizedResources.INVALID_SYNC_SHORTCUT_CONTENT,
                        LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            /* Handle non registered sandbox id */
            SandboxIdentifier sbIdentifier = syncShortcut.SandboxId;
            NSSandboxContext sbContext = SandboxRegistry.Instance.FindContextById(sbIdentifier.ID);
            if (sbContext == null)
            {
                MessageBox.Show(LocalizedResources.NO_SYNC_FOLDER_SYNCING,
                    LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var command = syncShortcut.ToCommand(sbContext.Name);

            FileDownloadForm form = new FileDownloadForm(command.RenleniaPath,
                EvroTorShortcut.RemoveSuffix(entryPath),
                command.Version, command.Size, true, command.ExAttr, FileDownloadForm.ActionType.SaveAndOpen);
            form.Show();
            ForceTopAndStealFocus(form);
            return;
        }

        /// <summary>
        /// The path is upper-cased before the suffix check, and an argument without the suffix
        /// fails the precondition before anything is read.
        /// </summary>
        private void OpenBookmarkFile(string entryPath)
        {
            Preconditions.CheckArgument(entryPath.ToUpper().EndsWith(NSConst.SANDBOX_BOOKMARK_SUFFIX));

            // Failures only set errorMessage, and the finally block turns any set message into a
            // single prompt that offers to delete the bookmark.
            string errorMessage = string.Empty;
            try
            {
                NsLinkModel model = JsonUtils.DeserializeObject<NsLinkModel>(Pri.LongPath.File.ReadAllText(entryPath));
                if (model == null || !model.IsValid())
                {
                    logger.Info(LocalizedResources.GetResourceString("GenerateEntryFromBookmark#BookMarkIsInvalid", model));
                    errorMessage = LocalizedResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE;
                    return;
                }

                SandboxInfo sbInfo = SandboxCache.Instance.FindSandboxById(model.SndId);
                if (sbInfo == null)
                {
                    logger.Info(LocalizedResources.GetResourceString("GenerateEntryFromBookmark#CannotGetSandboxInfo", model.SndId));
                    errorMessage = LocalizedResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE;
                    return;
                }
                sbInfo.LoadLocalSandbox();

                // A sandbox with no local copy is opened by signed web URL. A local one is
                // resolved to a file-system path.
                if (sbInfo.Sandbox != null)
                {
                    RenleniaPath pathToBeOpend = RenleniaPath.FromRenleniaPath(sbInfo.Sandbox, model.NsPath);
                    NSSandboxContext context = SandboxRegistry.Instance.FindContextById(model.SndId);

                    // A context that is missing or still initialising ends the method with no
                    // message and no deletion prompt.
                    if (null == context || !context.InitFinished)
                    {
                        return;
                    }

                    // Without read capability on the path, the item is shown on the web instead of
                    // locally.
                    if (!SandboxACL.HasReadCap(context.GetPathCaps(pathToBeOpend)))
                    {
                        WebLinks.OpenSignedUrl(WebLinks.GetPathUrl(pathToBeOpend));
                        return;
                    }

                    // A file opens in its associated app and a folder opens in Explorer. If
                    // neither exists, the message names the missing item.
                    string fsPathToBeOpened = pathToBeOpend.ToAbsolutePath();
                    if (Pri.LongPath.File.Exists(fsPathToBeOpened))
                    {
                        ShellHelper.OpenFileWithApp(fsPathToBeOpened);
                    }
                    else if (Pri.LongPath.Directory.Exists(fsPathToBeOpened))
                    {
                        ShellHelper.OpenFolderInExplorer(fsPathToBeOpened);
                    }
                    else
                    {
                        errorMessage = LocalizedResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE + Environment.NewLine + pathToBeOpend.GetName();
                    }
                }
                else
                {
                    bool opened = WebLinks.OpenSignedUrl(WebLinks.GetPathUrl(sbInfo.SandboxId, sbInfo.SandboxMagic, model.NsPath));
                }
                return;
            }
            catch (Exception ex)
            {
                logger.Warn(LocalizedResources.GetResourceString("Shortcut#GenerateEntryFromBookmark#CannotGenerateEntryFromBookmark"), ex);
                errorMessage = LocalizedResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE + Environment.NewLine + ex.Message;
                return;
            }
            finally
            {
                // The finally block runs after every return in the try and catch, so the deletion
                // prompt appears at most once and only when an error was recorded.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    if (DialogResult.Yes == MessageBox.Show(errorMessage + Environment.NewLine + Environment.NewLine +
                        LocalizedResources.DO_YOU_WANT_TO_DELETE_BOOKMARK,
                        LocalizedResources.PROBLEM_WITH_BOOKMARK,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question))
                    {
                        IOUtils.DeleteFileQuietly(entryPath);
                    }
                }
            }
        }

        /// <summary>
        /// The upload form is opened non-modally for the given candidate and brought to the front.
        /// </summary>
        private void ShowUploadForm(string candidate)
        {
            UploadFilesForm form = new UploadFilesForm(candidate, false);
            form.Show();
            ForceTopAndStealFocus(form);
            return;
        }

        /// <summary>
        /// Signals another running instance through the named FORCE_REFRESH event.
        /// </summary>
        private void SignalExistingInstance()
        {
            try
            {
                using (var evt = EventWaitHandle.OpenExisting(SingletonChecker.FORCE_REFRESH))
                {
                    // Set followed at once by Reset sends the signal as a short pulse rather than
                    // leaving the event set.
                    evt.Set();
                    evt.Reset();
                }
            }
            catch (WaitHandleCannotBeOpenedException e)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(LocalizedResources.GetResourceString("ForceRefresh#NoRunningInstanceToRefresh"), e);
                }
                return;
            }
            catch (Exception e)
            {
                logger.Info(LocalizedResources.GetResourceString("ForceRefresh#FailedToRefreshInstance"), e);
                return;
            }
        }
        #endregion GenerateEntry
        #endregion GUI Business Handler
    }
}
