/*
 * Drives the tray icon, tooltip and balloon messages and the pop-up windows of the main form, and
 * moves requests from other threads onto the UI thread. Most public Async* methods post a delegate
 * through the BeginInvoke overloads below, which silently drop the request once the form is
 * disposed or has no handle. The Sync* and private methods then run on the UI thread and touch
 * notifyIcon, balloonTipState and the open-window fields directly. Single-instance windows are
 * held in fields that are cleared on FormClosed, and compress dialogs are cached in openForms
 * under a type-plus-hash key so a repeated request only refocuses them. Exit goes through
 * SyncExit, which records whether the watchdog should exit so OnFormClosing can either stop it or
 * restart it.
 */
using log4net;
using App.Resources;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SyvoNor;
using SyvoNor.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Windows.Forms;

namespace SolsaTec.GUI {
    public partial class RenleniaGUI : Form {

        #region sync related methods

        /// <summary>
        /// Sets the tray icon, tooltip text and sometimes a balloon for one status, writing to
        /// notifyIcon on the calling thread. Only the Syncing and Online cases read message; every
        /// other status shows a fixed localized text.
        /// </summary>
        public void SyncRefreshNotifyIcon(NotifyIconStat status, string message)
        {
            // A message longer than 63 characters is cut to its first 63, so a 70-character
            // message keeps characters 0 to 62. Null and empty messages skip this step and later
            // fall back to the default texts.
            if (!string.IsNullOrEmpty(message) && message.Length > 63)
            {
                logger.WarnFormat("To long message. Truncating message: {0}", message);
                message = message.Substring(0, 63);
            }

            switch (status)
            {
                // Error, TrafficRateExhausted, ProAccountRateExhausted, AuthFailed and
                // ExceedRestartLimit all request the same icon key, so they share one icon and
                // differ only in text and balloon.
                case NotifyIconStat.Error:
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_ERROR;
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24369));
                    var errorMessage = SyncSession.GetInstance().UserLocale;
                    // The balloon body is the session value read above, and the generic error text
                    // when that value is null or empty.
                    ShowTrayBalloonTip(ToolTipIcon.Error, LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_ERROR,
                        string.IsNullOrEmpty(errorMessage) ? LocalizedResources.NOTIFYICON_ERROR : errorMessage, null);
                    break;
                case NotifyIconStat.Paused:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24459));
                    notifyIcon.Text = LocalizedResources.RENLENIA_PAUSED;
                    break;
                case NotifyIconStat.Offline:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24420));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_OFFLINE;
                    break;
                case NotifyIconStat.Syncing:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24545));
                    notifyIcon.Text = string.IsNullOrEmpty(message) ? LocalizedResources.FINDING_DIFFS : message;
                    break;
                case NotifyIconStat.TrafficRateExhausted:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24369));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_TRAFFIC_RATE_EXHAUSTED;
                    break;
                case NotifyIconStat.ProAccountRateExhausted:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24369));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_PROACCOUNT_RATE_EXHAUSTED;
                    ShowTrayBalloonTip(ToolTipIcon.Error,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_PROACCOUNT_RATE_EXHAUSTED,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_PROACCOUNT_RATE_EXHAUSTED, null);
                    break;
                case NotifyIconStat.AuthFailed:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24369));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_AUTH_FAILED;
                    ShowTrayBalloonTip(ToolTipIcon.Error,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_AUTH_FAILED,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_AUTH_FAILED, null);
                    break;
                // ToBeUpgraded and both migration states share one icon key and show an info
                // balloon instead of an error balloon.
                case NotifyIconStat.ToBeUpgraded:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24332));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_UPGRADING;
                    ShowTrayBalloonTip(ToolTipIcon.Info,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_TO_BE_UPGRADED,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_TO_BE_UPGRADED, null);
                    break;
                case NotifyIconStat.StartRenleniaDirMigration:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24332));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_MIGRATING;
                    ShowTrayBalloonTip(ToolTipIcon.Info,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_START_DIR_MIGRATION,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_START_DIR_MIGRATION, null);
                    break;
                case NotifyIconStat.CompleteRenleniaDirMigration:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24332));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_MIGRATING_FINISHED;

                    ShowTrayBalloonTip(ToolTipIcon.Info,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_COMPLETE_DIR_MIGRATION,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_COMPLETE_DIR_MIGRATION, null);
                    notifyIcon.ShowBalloonTip(BalloonTipTimeoutMs);
                    break;
                case NotifyIconStat.ExceedRestartLimit:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24369));
                    notifyIcon.Text = LocalizedResources.NOTIFYICON_TEXT_BROKEN;
                    ShowTrayBalloonTip(ToolTipIcon.Error,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_BROKEN,
                        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_BROKEN, null);
                    break;
                case NotifyIconStat.Online:
                    notifyIcon.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(24496));
                    notifyIcon.Text = string.IsNullOrEmpty(message) ? LocalizedResources.NOTIFYICON_TEXT_SYNCHRONIZED : message;
                    break;
                // Any enum value not listed above throws, so adding a NotifyIconStat member
                // requires a new case here.
                default:
                    throw new ApplicationException("Wrong status: " + status.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Runs when the form closes. The exitWatchDog flag set by SyncExit chooses between telling
        /// the watchdog to exit and asking it to restart. Both failures are logged only at debug
        /// level, so closing always continues.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (logger.IsDebugEnabled)
                logger.DebugFormat("RenleniaGUI_Closing: CloseReason=" + e.CloseReason.ToString());

            // The hot key is unregistered only if it was ever created.
            if (globalHotKey != null)
            {
                globalHotKey.Unregiser();
            }

            if (exitWatchDog)
            {
                try
                {
                    SolsaTec.NamedPipeClient.WatchDogClient.Instance.ExitWatchDog();
                }
                catch (Exception ex)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Failed to send exit command to watchdog.", ex);
                }
            }
            else
            {
                try
                {
                    WatchDogNotifier.RestartWatchDog();
                }
                catch (Exception ex)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Failed to send exit command to watchdog.", ex);
                }
            }
        }

        private void FocusContextMenu(object sender, EventArgs e)
        {
            contextMenu.Focus();
        }

        /// <summary>
        /// Fills the balloon fields of notifyIcon and shows the balloon. title and text must not be
        /// null. The handler replaces the one stored in balloonTipState, so only the latest
        /// balloon's handler is kept; passing null clears it.
        /// </summary>
        private void ShowTrayBalloonTip(ToolTipIcon icon, string title, string text, EventHandler handler)
        {
            Preconditions.CheckNotNull(icon);
            Preconditions.CheckNotNull(title);
            Preconditions.CheckNotNull(text);

            // The balloon body is cut to 63 characters in the same way as the tooltip text.
            if (text.Length > 63)
            {
                text = text.Substring(0, 63);
            }

            notifyIcon.BalloonTipIcon = icon;
            notifyIcon.BalloonTipTitle = title;
            notifyIcon.BalloonTipText = text;
            balloonTipState.ClickHandler = handler;
            notifyIcon.ShowBalloonTip(BalloonTipTimeoutMs);
        }

        /// <summary>
        /// Posts ShowTrayBalloonTip to the UI thread and returns at once. The IAsyncResult is not
        /// awaited, and it is null when the form can no longer accept posts.
        /// </summary>
        public void AsyncShowBalloonMsg(ToolTipIcon icon, string title, string text, EventHandler handler = null)
        {
            Action<ToolTipIcon, string, string, EventHandler> @delegate = this.ShowTrayBalloonTip;
            IAsyncResult asyncResult = this.BeginInvoke(@delegate,
                new object[] {
                                 icon,
                                 title,
                                 text,
                                 handler
                             });
        }

        /// <summary>
        /// The outer post puts the message formatting on the UI thread, and AsyncShowBalloonMsg
        /// then posts a second time. The balloon therefore appears after two trips through the
        /// message queue.
        /// </summary>
        public void AsyncShowInvalidPathCharsMsg(string path)
        {
            BeginInvoke(new EventHandler((s, e) =>
            {
                AsyncShowBalloonMsg(ToolTipIcon.Warning,
                    LocalizedResources.INVALID_PATH_NAME_TITLE,
                    string.Format(LocalizedResources.INVALID_PATH_NAME_MSG, path), null);
            }));
        }

        /// <summary>
        /// Posts SyncExit. If the handle is gone the request is dropped and the form stays open.
        /// </summary>
        public void AsyncExit(bool exitWatchDog)
        {
            Action<bool> @delegate = SyncExit;
            IAsyncResult result = BeginInvoke(@delegate, exitWatchDog);
        }

        /// <summary>
        /// The tray icon is hidden first so it disappears before closing starts, and the flag is
        /// stored before Close so that OnFormClosing reads the caller's choice.
        /// </summary>
        public void SyncExit(bool exitWatchDog)
        {
            notifyIcon.Visible = false;
            this.exitWatchDog = exitWatchDog;
            Close();
        }

        #region New sync folder notification

        /// <summary>
        /// Posts the new-folder window and, in the same call, queues a balloon whose click handler
        /// posts the folder manager form. newSyncFolders is passed by reference to the UI-thread
        /// code.
        /// </summary>
        public void AsyncOpenNewSyncFolderNotifyWindow(System.Collections.Generic.List<Common.SandboxInfo> newSyncFolders)
        {
            Action<List<Common.SandboxInfo>> @delegate = ShowNewSyncFolderWindow;
            IAsyncResult result = BeginInvoke(@delegate, newSyncFolders);
            Instance.AsyncShowBalloonMsg(ToolTipIcon.None, LocalizedResources.NEW_SYNC_FOLDER_TITLE, LocalizedResources.NEW_SYNC_FOLDER_MSG, (s, e) =>
            {
                BeginInvoke(new MethodInvoker(_OpenSyncFolderMngForm));
            });
        }

        /// <summary>
        /// Keeps at most one notification window: an open window is refreshed with the new list,
        /// otherwise a new one is created. Its FormClosed handler clears the field so that the next
        /// call creates a fresh window.
        /// </summary>
        private void ShowNewSyncFolderWindow(List<Common.SandboxInfo> inviteSandboxes) {
            if (newSyncFolderNotifyWindow != null)
            {
                newSyncFolderNotifyWindow.UpdateUI(inviteSandboxes);
            }
            else
            {
                newSyncFolderNotifyWindow = new NewSyncFolderNotifyWindow(inviteSandboxes);
                newSyncFolderNotifyWindow.FormClosed += ((sender, e) =>
                {
                    newSyncFolderNotifyWindow = null;
                });
                newSyncFolderNotifyWindow.Show();
            }
            ForceTopAndStealFocus(newSyncFolderNotifyWindow);
        }

        #endregion

        #region Auth failure

        public void AsyncOpenSigninDialogAndQuitApp()
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                ResetPasswordAndSignIn();
            }));
        }

        /// <summary>
        /// The saved password hash is deleted before the dialog opens, so the old credentials are
        /// gone even if the user cancels. On cancel, SyncExit(true) closes the form and tells the
        /// watchdog to exit.
        /// </summary>
        private void ResetPasswordAndSignIn()
        {
            // force clear saved pwd
            PwdHashHelper.DeletePwdHashInLocalDb();
            SigninDialog dia = new SigninDialog(SigninDialog.OpenMode.AuthFailed);
            if (dia.ShowDialog() != DialogResult.OK)
            {
                logger.Info("Signin Cancelled. Exiting...");
                SyncExit(true);
            }
            else
            {
                logger.Info("Signed in. Restart the client to connect to the cloud.");
                // Environment.Exit ends the process at once with code 0, so the form is not closed
                // normally and OnFormClosing does not run on this path.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Same single-instance pattern as the new-folder window: an existing dialog is restored
        /// from minimized, otherwise a new one is created, and the field is cleared on close.
        /// </summary>
        private void ShowSigninDialog()
        {
            if (signinDialog != null)
            {
                signinDialog.WindowState = FormWindowState.Normal;
            }
            else
            {
                signinDialog = new SigninDialog(SigninDialog.OpenMode.AuthFailed);
                signinDialog.FormClosed += ((sender, e) =>
                {
                    signinDialog = null;
                }
               );
                signinDialog.Show();
            }
            ForceTopAndStealFocus(signinDialog);
        }
        #endregion

        /// <summary>
        /// use BeginInvoke to avoid thread blocking
        /// </summary>
        /// <param name="msg"></param>
        public void AsyncShowNotifyMsg(TaskbarNotifierMgr.NotifyMsg msg)
        {
            Action<TaskbarNotifierMgr.NotifyMsg> @delegate = SyncShowNotifyMsg;
            IAsyncResult result = BeginInvoke(@delegate, msg);
        }

        public void AsyncNotifyMainFormUpdateSandbox()
        {
            // The field is read once into a local so the null check and the call use the same
            // reference even if the field is reset in between.
            MainForm mainForm = this.mainForm;
            if (mainForm != null)
            {
                mainForm.AsyncUpdateSandbox();
            }
        }

        public void AsyncNotifyMainFormUpdateRecentList()
        {
            MainForm mainForm = this.mainForm;
            if (mainForm != null)
            {
                // The unread count is queried on the calling thread before mainForm receives it.
                mainForm.AsyncUpdateEventCount(DAO.EventDAO.GetUnreadCount());
            }
        }

        /// <summary>
        /// ShowDialog without an owner runs a modal loop inside the posted delegate until the
        /// upload dialog closes.
        /// </summary>
        public void AsyncShowWebEditUploadForm(WebEdit.WebEditFileInfo fileInfo, string dataPath)
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                new WebEditUploadDlg(this, fileInfo, dataPath).ShowDialog();
            }));
        }

        /// <summary>
        /// Hides Control.BeginInvoke for calls made through this type: when the form is disposed or
        /// has no window handle yet, the delegate is dropped and null is returned instead of an
        /// exception being thrown.
        /// </summary>
        public new IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            if (!IsDisposed && IsHandleCreated)
            {
                return base.BeginInvoke(method, args);
            }

            return null;
        }

        /// <summary>
        /// The overload without arguments has the same guard, so every post from this class shares
        /// the drop-when-unavailable behaviour.
        /// </summary>
        public new IAsyncResult BeginInvoke(Delegate method)
        {
            if (!IsDisposed)
            {
                if (IsHandleCreated)
                {
                    return base.BeginInvoke(method);
                }
            }

            return null;
        }

        #region BalloonTip

        /// <summary>
        /// Must run on the UI thread; AsyncShowNotifyMsg posts it there.
        /// </summary>
        public void SyncShowNotifyMsg(TaskbarNotifierMgr.NotifyMsg msg)
        {
            taskbarNotifier.ShowNotify(msg);
        }

        #endregion

        #region Sync folder manager
        private void OnSyncFolderManagerClick(object sender, EventArgs e)
        {
            SyncOpenSyncFolderMngForm(-1L);
        }
        #endregion

        #region Menu open new sync folder
        private void OnSelectPrivateFolderClick(object sender, EventArgs e)
        {
            ShowSyncFolderWizard(null, SyncFolderWizardForm.SyncFolderWizardMode.SELECT_PRIVATE);
        }
        #endregion

        #region Conflicts
        private void OnConflictsClick(object sender, EventArgs e)
        {
            ShowConflictsProcessForm();
        }
        #endregion

        #region Locked files
        private void OnLockedFilesClick(object sender, EventArgs e)
        {
            ShowLockedFilesFormOnReopen();
        }
        #endregion

        #region Menu select invite folder
        private void OnSelectInviteFolderClick(object sender, EventArgs e)
        {
            ShowSyncFolderWizard(null, SyncFolderWizardForm.SyncFolderWizardMode.SELECT_INVITE);
        }

        #endregion

        #region Folder moved dialog
        /// <summary>
        /// Each call opens a new modal detail form; nothing is reused or deduplicated.
        /// </summary>
        public void AsyncShowFolderMovedDetailDialog(Common.NSSandbox sandbox, bool autoRetry)
        {
            BeginInvoke(new EventHandler(((s, e) =>
            {
                new FolderMoved.FolderMovedDetailForm(sandbox, autoRetry).ShowDialog();
            })));
        }
        #endregion
        #region Self-upgrade failure
        public void AsyncOpenUpgradeMeetsProblemDialog(string targetFile)
        {
            BeginInvoke(new EventHandler(((s, e) =>
            {
                var md = UpgradeMeetsProblemDialog.Instance;
                // The dialog is a shared instance, so it is restored and given the new target
                // before it is shown modally or, if already open, brought to front.
                md.WindowState = FormWindowState.Normal;
                md.TargetFile = targetFile;
                // ShowDialog on a form that is already visible is not allowed, so an open dialog
                // is only brought to the front with its new TargetFile.
                if (md.Visible)
                {
                    ForceTopAndStealFocus(md);
                    return;
                }
                // The modal loop keeps this posted delegate running until the dialog closes.
                md.ShowDialog(this);
            })));
        }
        #endregion
        #region CompressFiles
        /// <summary>
        /// Compression runs in two steps: a name dialog, then a progress dialog that runs the
        /// download. If a progress dialog for the same request is already open, it is only focused
        /// and no new name dialog appears.
        /// </summary>
        public void AsyncCompressFiles(Renlenia.Common.Models.ShellNamespace.CompressDataModel compressInfo)
        {
            BeginInvoke(new EventHandler(((s, e) =>
            {
                if (TryActivateExistingCompressDialog(compressInfo))
                {
                    return;
                }

                // Called when the name dialog closes, with whether the user confirmed and the
                // chosen file name; a cancel ends the flow here.
                Action<bool, string> showProgressDialog = new Action<bool, string>((confirmed, fileName) =>
                {
                    if (!confirmed)
                    {
                        logger.Debug("User cancel compress.");
                        return;
                    }
                    ShowCompressProgressDialog(compressInfo, fileName);
                });

                ShowCompressNameDialog(compressInfo, showProgressDialog);

            })));
        }

        private bool TryActivateExistingCompressDialog(Renlenia.Common.Models.ShellNamespace.CompressDataModel compressInfo)
        {
            // The key is the dialog type's full name, an underscore and the hash code of
            // compressInfo. Requests with equal hash codes therefore map to the same cached
            // dialog.
            string key = string.Format("{0}_{1}", typeof(CompressProgressDialog), compressInfo.GetHashCode());
            Form currentForm;
            if (openForms.TryGetValue(key, out currentForm))
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("Get form from cache");
                ForceTopAndStealFocus(currentForm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Static, so its only state is the shared openForms map. If the key exists, the cached
        /// form is reused; when that entry is not a CompressNameDialog, the cast yields null and
        /// nothing is shown.
        /// </summary>
        private static void ShowCompressNameDialog(Renlenia.Common.Models.ShellNamespace.CompressDataModel compressInfo, Action<bool, string> showCompressProgessCallback)
        {
            string key = string.Format("{0}_{1}", typeof(CompressNameDialog), compressInfo.GetHashCode()); ;
            CompressNameDialog currentForm = null;

            if (openForms.ContainsKey(key))
            {
                Form currentFormTemp;
                if (openForms.TryGetValue(key, out currentFormTemp))
                {
                    currentForm = currentFormTemp as CompressNameDialog;
                }
            }
            else
            {
                currentForm = new CompressNameDialog(compressInfo.CompressFiles, compressInfo.CompressFolders);
                // Wired only when the dialog is created, so a later request that reuses this
                // dialog keeps the first caller's callback. The key is removed before the callback
                // runs, so the progress step starts with no stale name-dialog entry.
                currentForm.FormClosed += (s, o) =>
                {
                    Form optTemp;
                    openForms.TryRemove(key, out optTemp);
                    showCompressProgessCallback(currentForm.DialogResult == DialogResult.OK, currentForm.FileName);
                };
                // The dialog is cached before it is shown, so a request that arrives while it is
                // open takes the reuse branch.
                openForms.TryAdd(key, currentForm);
            }

            if (currentForm != null)
            {
                currentForm.Show();
                ForceTopAndStealFocus(currentForm);
            }
        }

        /// <summary>
        /// Looks the key up again because the name dialog may close after another progress dialog
        /// has opened. The new dialog is cached before the download starts, so repeated requests
        /// focus it instead of starting a second download.
        /// </summary>
        private void ShowCompressProgressDialog(Renlenia.Common.Models.ShellNamespace.CompressDataModel compressInfo, string fileName)
        {
            var key = string.Format("{0}_{1}", typeof(CompressProgressDialog), compressInfo.GetHashCode()); ;
            Form currentFormTemp;
            if (openForms.TryGetValue(key, out currentFormTemp))
            {
                ForceTopAndStealFocus(currentFormTemp);
                return;
            }

            var currentForm = new CompressProgressDialog();
            var ret = openForms.TryAdd(key, currentForm);
            currentForm.Show();
            ForceTopAndStealFocus(currentForm);

            if (logger.IsDebugEnabled)
                logger.Debug("_ShowCompressProgressDialog: show dialog");

            // The completion callback closes the dialog with a result message only when the dialog
            // is set to close automatically; otherwise the dialog stays open for the user to
            // close.
            var fileId = PlaceholderDownloadManager.Instance.AddNewCompressDataModelToDownload(compressInfo, success =>
            {
                if (currentForm != null && currentForm.IsAutoClose)
                {
                    currentForm.ShowMessageBoxAndClose(success);
                }
            });

            // Closing the dialog cancels the download, whether or not it finished. Errors are
            // swallowed, but the finally block always removes the cache entry so a later request
            // can start again.
            currentForm.FormClosed += (s, e) =>
            {
                try
                {
                    fileId.CancelDownloadWithoutConfirm();
                }
                catch (Exception) { }
                finally
                {
                    Form optTemp;
                    openForms.TryRemove(key, out optTemp);
                }
            };
        }
        #endregion
    }
}
