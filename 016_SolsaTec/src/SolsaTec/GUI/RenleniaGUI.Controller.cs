using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using App.Resources;
using Renlenia.Common;
using Renlenia.Common.Models.CopyHook;
using Renlenia.Common.Models.ShellNamespace;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.ContextMenuHandle.FileHistory;
using SolsaTec.ContextMenuHandle.ResourceShare;
using SolsaTec.GUI.ConflictProcess;
using SolsaTec.Helpers;
using SolsaTec.WebEdit;
using static SolsaTec.Common.SignedInUsers;
using MessageBox = System.Windows.Forms.MessageBox;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The tray form is the controller the newer core (RenleniaInteractor.Ui) drives: each dialog
    /// it asks for opens as the WinForms window that does the same job.
    /// </summary>
    public partial class RenleniaGUI : ITaskbarIconController
    {
        #region IWpfController

        private WinFormsUiController uiController;

        /// <summary>
        /// The IWpfController the newer core drives (RenleniaInteractor.Ui.WpfController). It is a
        /// class of its own: the interface names WPF types (MessageBoxResult ...), which Mono
        /// cannot load, so the tray form itself must not implement it to be loadable there.
        /// </summary>
        internal IWpfController UiController
        {
            get { return uiController ?? (uiController = new WinFormsUiController(this)); }
        }

        public void BeginInvokeOnUiThread(Action callback)
        {
            BeginInvoke(callback);
        }

        public void InvokeOnUiThread(Action callback)
        {
            if (InvokeRequired)
            {
                Invoke(callback);
            }
            else
            {
                callback();
            }
        }

        private sealed class WinFormsUiController : IWpfController
        {
            private readonly RenleniaGUI gui;

            public WinFormsUiController(RenleniaGUI gui)
            {
                this.gui = gui;
            }

            void IWpfController.BeginInvokeOnUiThread(Action callback)
            {
                gui.BeginInvokeOnUiThread(callback);
            }

            void IWpfController.InvokeOnUiThread(Action callback)
            {
                gui.InvokeOnUiThread(callback);
            }

            void IWpfController.AsyncShowPhoneVerifyDialog()
            {
                gui.AsyncShowPhoneVerifyDialog();
            }


            void IWpfController.OnUserInfoObtained(UserInfoBean bean)
            {
                gui.AsyncNotifyMainFormUpdateSandbox();
            }

            void IWpfController.ShowMainWindow()
            {
                gui.ShowMainForm();
            }

            void IWpfController.ShowWelcomeWizard()
            {
                gui.ShowWelcomeWizard();
            }

            void IWpfController.ShowCreateSyncFolderForPersonWizard(string absolutePath)
            {
                gui.ShowSyncFolderWizard(absolutePath, absolutePath == null
                    ? SyncFolderWizardForm.SyncFolderWizardMode.SELECT_PRIVATE
                    : SyncFolderWizardForm.SyncFolderWizardMode.CREATE_PRIVATE);
            }

            void IWpfController.ShowCreateSyncFolderForTeamWizard(string absolutePath)
            {
                gui.ShowSyncFolderWizard(absolutePath, absolutePath == null
                    ? SyncFolderWizardForm.SyncFolderWizardMode.SELECT_INVITE
                    : SyncFolderWizardForm.SyncFolderWizardMode.CREATE_AND_INVITE);
            }

            void IWpfController.ShowFileHistoriesDialog(RenleniaPath path)
            {
                new FileHistoryForm(path).Show();
            }

            void IWpfController.ShowUploadingProgressDialog(IEnumerable<string> sourcePaths,
                SandboxIdentifier targetIdentifier, string targetRenleniaPath, string targetSandboxName)
            {
                foreach (var sourcePath in sourcePaths)
                {
                    new UploadFilesForm(new UploadFileInfo(targetIdentifier, targetRenleniaPath, sourcePath, targetSandboxName)).Show();
                }
            }

            void IWpfController.ShowUploadingProgressDialog(string absolutePath)
            {
                gui.ShowUploadForm(absolutePath);
            }

            void IWpfController.ShowUploadImmediatelyDialog(RenleniaPath nsPath)
            {
                gui.ProcessUploadImmediatelyRequest(nsPath.ToAbsolutePath());
            }

            void IWpfController.ShowDownloadingProgressDialog(string absolutePath, bool pinToDisk)
            {
                new PlaceholderDownloadForm(absolutePath, pinToDisk).Show();
            }

            void IWpfController.ShowDownloadingProgressDialog(string path, FileOpenType openType, bool pinToDisk)
            {
                new PlaceholderDownloadForm(path, openType, pinToDisk).Show();
            }

            void IWpfController.ShowCompressNameDialog(CompressDataModel model)
            {
                gui.AsyncCompressFiles(model);
            }

            void IWpfController.ShowPermissionManagerDialog(SandboxInfo info, string absolutePath)
            {
                new SyncFolderConfigDialog(info, RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(absolutePath)).ShowDialog();
            }

            bool IWpfController.ShowReSignInDialog(bool checkNeedToReAuth)
            {
                if (checkNeedToReAuth && !SigninDialog.NeedReAuth())
                {
                    return true;
                }
                return new SigninDialog(SigninDialog.OpenMode.Reauth).ShowDialog() == DialogResult.OK;
            }

            bool IWpfController.ShowAuthFailedSignInDialog(bool noSuchUser)
            {
                return new SigninDialog(SigninDialog.OpenMode.AuthFailed).ShowDialog() == DialogResult.OK;
            }

            void IWpfController.ShowPackageLogDialog(bool isClientCrash)
            {
                if (isClientCrash)
                {
                    gui.ShowCrashGuideDialog();
                }
                else
                {
                    FeedbackHelper.PackageLog();
                }
            }

            void IWpfController.ShowGetShareLinkDialog(RenleniaPath path)
            {
                new PubByLinkWindow(path).Show();
            }

            void IWpfController.ShowSyncFolderHomeSettingDialog(long sandBoxId)
            {
                gui.ShowSyncToLocalForm(sandBoxId);
            }

            void IWpfController.ShowSingleConflictFileDialog(string path)
            {
                var originalFilePath = ConflictsProcessor.GetOriginalFilePath(path);
                new SingleConflictFileProcessDialog(new KeyValuePair<string, ConflictFileEntry>(
                    originalFilePath, new ConflictFileEntry(originalFilePath)), false).Show();
            }

            void IWpfController.ShowSingleConflictFolderDialog(string path)
            {
                var originalDirPath = ConflictsProcessor.GetOriginalDirPath(path);
                new SingleConflictDirProcessDialog(new KeyValuePair<string, ConflictDirEntry>(
                    originalDirPath, new ConflictDirEntry(originalDirPath)), false).Show();
            }

            void IWpfController.ShowBasicInfoDialog(SandboxInfo sandboxInfo)
            {
                gui.SyncOpenSyncFolderMngForm(sandboxInfo.SandboxId);
            }

            bool IWpfController.ShowProxyConfigDialog()
            {
                return new ProxyConfigDialog().ShowDialog() == DialogResult.OK;
            }

            void IWpfController.ShowSyncFolderLossWizard(NSSandbox sandbox)
            {
                new FolderMoved.FolderMovedDetailForm(sandbox, false).ShowDialog();
            }

            void IWpfController.ShowSyncRootConnectionExceptionDialog(SyncRootConnectionException exception)
            {
                MessageBox.Show(exception.Message, LocalizedResources.RENLENIA_ERROR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            bool IWpfController.ShowMigrateCacheDialog(string oldPath, string newPath)
            {
                return MessageBox.Show(oldPath + " -> " + newPath, LocalizedResources.CACHE_MIGRATING,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
            }

            bool IWpfController.ShowCleanupUserDataDialog(UserDataPath userData, bool wipeUserData)
            {
                return MessageBox.Show(userData.ToString(), LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
            }

            /// <summary>
            /// This client keeps whole files on disk; files on demand (the Cloud Files API) is not
            /// offered, so the answer is always no.
            /// </summary>
            bool IWpfController.ShowEnableFileOnDemandDialog()
            {
                return false;
            }

            void IWpfController.ShowFixOverlayDialog(string disableAppName)
            {
                new FixOverlayForm(disableAppName).Show();
            }

            bool IWpfController.ShowConfirmCancelSyncDialog(string sandboxName, SandboxIdentifier identifier)
            {
                return new ConfirmCancelSyncDialog().ShowDialog() == DialogResult.OK;
            }

            bool IWpfController.ShowFolderExistsNoticeDialog(string folderName, out bool setPinned)
            {
                setPinned = false;
                return MessageBox.Show(folderName, LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
            }

            void IWpfController.ShowFolderRecentUpdatesDialog(string folderPath, string folderName)
            {
                gui.ShowFolderRecentUpdatesForm(folderPath);
            }

            void IWpfController.OpenNorleRioFile(string uri)
            {
                WebLinks.OpenUrl(uri);
            }

            void IWpfController.OpenLightAppFile(string url)
            {
                WebLinks.OpenUrl(url);
            }

            bool IWpfController.ShowInviteOnDefaultSandboxDialog()
            {
                return MessageBox.Show(LocalizedResources.RENLENIA_GUI_INVITE_FRIEND_TO_SYNC, LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
            }

            void IWpfController.ShowFileDownloadDialog(RenleniaPath nsPath, string v1, long version, long size,
                bool v2, ExAttribute exAttr, FileDownloadActionType saveAndOpen)
            {
                // The WinForms download has no update mode; an update downloads the new version only.
                var action = saveAndOpen == FileDownloadActionType.Update ? FileDownloadForm.ActionType.DownloadOnly
                    : (FileDownloadForm.ActionType)Enum.Parse(typeof(FileDownloadForm.ActionType), saveAndOpen.ToString());
                new FileDownloadForm(nsPath, v1, version, size, v2, exAttr, action).Show();
            }

            void IWpfController.ShowWebEditDialog(WebEditFileInfo webInfo, string dataPath)
            {
                new WebEditUploadDlg(gui, webInfo, dataPath).ShowDialog();
            }

            void IWpfController.ShowWebEditDialog(string infoUrl)
            {
                new WebEditForm(infoUrl).Show();
            }

            void IWpfController.ShowSyncExceptionDialog(string path, SyncExceptionType exceptionType)
            {
                gui.ShowSyncExceptionForm(path, ToDeleteErrorReason(exceptionType));
            }

            void IWpfController.ShowViewSyncErrorsDialog(string selectedPath)
            {
                gui.ShowSyncErrorsForm();
            }

            void IWpfController.ShowNotifyNewSyncFolderWizard(IEnumerable<SandboxInfo> sandboxInfos)
            {
                gui.ShowNewSyncFolderWindow(new List<SandboxInfo>(sandboxInfos));
            }

            void IWpfController.ShowLoadingDialog(Func<Action<bool>, Task> task, string tip)
            {
                var loadingForm = tip == null ? new LoadingForm() : new LoadingForm(tip);
                loadingForm.DoWork += (s, e) => task(done => { }).Wait();
                loadingForm.Run();
            }

            MessageBoxResult IWpfController.ShowMessageBox(string text, string title, MessageBoxButton button,
                MessageLevel icon, bool topMost)
            {
                var buttons = button == MessageBoxButton.OKCancel ? MessageBoxButtons.OKCancel
                    : button == MessageBoxButton.YesNo ? MessageBoxButtons.YesNo
                    : button == MessageBoxButton.YesNoCancel ? MessageBoxButtons.YesNoCancel
                    : MessageBoxButtons.OK;
                var boxIcon = icon == MessageLevel.Error ? MessageBoxIcon.Error
                    : icon == MessageLevel.Warning ? MessageBoxIcon.Warning
                    : icon == MessageLevel.Question ? MessageBoxIcon.Question
                    : icon == MessageLevel.None ? MessageBoxIcon.None
                    : MessageBoxIcon.Information;
                var options = topMost ? System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly : 0;
                switch (MessageBox.Show(text, title, buttons, boxIcon, MessageBoxDefaultButton.Button1, options))
                {
                    case DialogResult.OK:
                        return MessageBoxResult.OK;
                    case DialogResult.Cancel:
                        return MessageBoxResult.Cancel;
                    case DialogResult.Yes:
                        return MessageBoxResult.Yes;
                    case DialogResult.No:
                        return MessageBoxResult.No;
                    default:
                        return MessageBoxResult.None;
                }
            }

            void IWpfController.Exit()
            {
                gui.SyncExit(true);
            }

            void IWpfController.ShowUserGuideDialog()
            {
                WebLinks.OpenSignedUrl(WebLinks.GetDefaultPageUrl());
            }

            void IWpfController.ShowRegisterHotkeyConflictDialog()
            {
                gui.ShowTrayBalloonTip(ToolTipIcon.Warning, LocalizedResources.TIPS_TITLE, LocalizedResources.SHORTCUT, null);
            }

            void IWpfController.ShowStorageExhaustedDialog(bool isExhausted)
            {
                gui.taskbarNotifier.ShowNotify(new TaskbarNotifierMgr.NotifyMsg(isExhausted
                    ? TaskbarNotifierMgr.NotifyMsg.MsgKind.RATE_EXHAUSTED
                    : TaskbarNotifierMgr.NotifyMsg.MsgKind.RATE_NEARLY_EXHAUSTED));
            }

            void IWpfController.ShowSandboxStorageExhaustedDialog(SandboxInfo sandboxInfo)
            {
                gui.taskbarNotifier.ShowNotify(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.RATE_EXHAUSTED));
            }

            void IWpfController.ShowTrafficExhaustedDialog(bool isExhausted, bool isUpstream)
            {
                gui.SyncRefreshNotifyIcon(NotifyIconStat.TrafficRateExhausted, null);
            }

            void IWpfController.ShowAccountExpiredDialog(bool isExpired, int remainingDays)
            {
                ((ITaskbarIconController)gui).ShowRechargeNotifier(isExpired ? 0 : remainingDays);
            }

            void IWpfController.ShowUploadFileDialogForBadge(RenleniaPath nsPath)
            {
                gui.ProcessUploadImmediatelyRequest(nsPath.ToAbsolutePath());
            }

            void IWpfController.ShowDownloadFileDialogForBadge(RenleniaPath nsPath, long newVersion, long size)
            {
                new FileDownloadForm(nsPath, newVersion, size, FileDownloadForm.ActionType.DownloadOnly).Show();
            }

            void IWpfController.ShowLockedFilesDialog(NSSandbox sandbox)
            {
                gui.ShowLockedFilesForm();
            }

            void IWpfController.ShowCleanupPlaceholderCacheDialog(string filePath)
            {
                MessageBox.Show(filePath, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            void IWpfController.ShowFixDiskErrorDialog(char driveLetter)
            {
                MessageBox.Show(driveLetter + ":", LocalizedResources.RENLENIA_ERROR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            bool IWpfController.ShowCopyHookOpConfirmDialog(CopyHookOpModel opModel)
            {
                return MessageBox.Show(opModel.ToString(), LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
            }

            void IWpfController.ShowNotifySandboxExpiredDialog(string sandboxName)
            {
                gui.ShowTrayBalloonTip(ToolTipIcon.Warning, sandboxName, LocalizedResources.ACCOUNT_EXPIRED_MSG, null);
            }

            void IWpfController.ShowAccessDeniedDialog(string path)
            {
                MessageBox.Show(path, LocalizedResources.RENLENIA_ERROR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            bool IWpfController.ShowWifiAccessRequestDialog()
            {
                return MessageBox.Show(LocalizedResources.NOT_IN_ACCESSIBLE_NETWORK, LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
            }
        }

        #endregion

        #region ITaskbarIconController

        public bool IsGuest { get; set; }

        public bool CanExit { get; set; } = true;

        void ITaskbarIconController.ShowBalloonTip(ToolTipIcon symbol, string title, string message, Action action)
        {
            AsyncShowBalloonMsg(symbol, title, message, action == null ? (EventHandler)null : (s, e) => action());
        }

        void ITaskbarIconController.SetState(Icon icon, Func<string> tipFactory)
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                if (icon != null)
                {
                    notifyIcon.Icon = icon;
                }
                if (tipFactory != null)
                {
                    var tip = tipFactory() ?? "";
                    notifyIcon.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
                }
            }));
        }

        void ITaskbarIconController.ShowWeChatBindingNotifier()
        {
            AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.PROMPT_BIND_WECHAT));
        }

        void ITaskbarIconController.ShowAutoStartNotifier()
        {
            AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.PROMPT_AUTO_START));
        }

        void ITaskbarIconController.ShowUpgradeCompletedNotifier()
        {
            AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.UPGRADE_SUCCESS));
        }

        void ITaskbarIconController.ShowQuotaExhaustedNotifier(bool isExhausted)
        {
            AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(isExhausted
                ? TaskbarNotifierMgr.NotifyMsg.MsgKind.RATE_EXHAUSTED
                : TaskbarNotifierMgr.NotifyMsg.MsgKind.RATE_NEARLY_EXHAUSTED));
        }

        void ITaskbarIconController.ShowRechargeNotifier(int remainingDays)
        {
            AsyncShowNotifyMsg(remainingDays == 0
                ? new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.PROACCOUNT_EXPIRED)
                : new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.PROACCOUNT_NEARLY_EXPIRED, remainingDays));
        }

        void ITaskbarIconController.ShowUpgradeNetFxNotifier(string netFxInstallerPath)
        {
            AsyncShowNotifyMsg(new TaskbarNotifierMgr.NotifyMsg(TaskbarNotifierMgr.NotifyMsg.MsgKind.UPGRADE_NETFX, netFxInstallerPath));
        }

        void ITaskbarIconController.ShowFirstUploadNotifier()
        {
            AsyncShowBalloonMsg(ToolTipIcon.Info, LocalizedResources.RENLENIA, LocalizedResources.FILE_UPLOADED, null);
        }

        #endregion
    }
}
