using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The members the other slices call and no slice defined: the startup chain after sign-in,
    /// the windows' close handlers, the balloon and loading states and the delegates.
    /// </summary>
    public partial class RenleniaGUI : Form
    {
        public delegate void DotNetUpgradeDialog();
        public delegate void RefreshNotifyIconHandle(NotifyIconStat status, string message);

        /// <summary>
        /// Remembers the click handler of the balloon shown last; a click on the balloon runs it.
        /// </summary>
        private sealed class BalloonTipState
        {
            public EventHandler ClickHandler { get; set; }

            public void OnBalloonTipClicked(object sender, EventArgs e)
            {
                ClickHandler?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// An "open file" link: the target is a local path inside a sync folder; the work waits
        /// for nothing but its existence, then the option "locate" shows it in its folder and any
        /// other option opens it.
        /// </summary>
        private sealed class LoadingState
        {
            public string target;
            public string option;

            public void DoWork(object sender, DoWorkEventArgs e)
            {
                var path = (string)e.Argument;
                if (!System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
                {
                    throw new System.IO.FileNotFoundException(LocalizedResources.FILE_IS_NOT_SYNCED, path);
                }
                e.Result = path;
            }

            public void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    logger.Warn("Can not open " + target, e.Error);
                    UI.MessageBoxEx.ShowError(e.Error.Message);
                    return;
                }
                var path = (string)e.Result;
                if (System.IO.Directory.Exists(path))
                {
                    ShellHelper.OpenFolderInExplorer(path);
                }
                else if ("locate".Equals(option, StringComparison.OrdinalIgnoreCase))
                {
                    ShellHelper.OpenFileInExplorer(path);
                }
                else
                {
                    ShellHelper.OpenFileWithApp(path);
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread.
        /// </summary>
        internal void ShowPauseState(bool paused)
        {
            pauseSyncItem.Text = paused ? LocalizedResources.RESUME_SYNC : LocalizedResources.PAUSE_SYNC;
            SyncRefreshNotifyIcon(NotifyIconRefreshThread.GetNotifyStat(), null);
        }

        public void ActivateNotifyIcon()
        {
            notifyIcon.Visible = true;
        }

        public void AsnyncNotifyMainFormUpdateSandbox()
        {
            AsyncNotifyMainFormUpdateSandbox();
        }

        public void AsyncShowFolderMovedDetailDialog(NSSandbox sandbox)
        {
            AsyncShowFolderMovedDetailDialog(sandbox, false);
        }

        /// <summary>
        /// The newer core's name (RenleniaInteractor.LifeCycle) of AsyncOpenSigninDialogAndQuitApp;
        /// the sign-in dialog is the same whether or not the server still knows the user.
        /// </summary>
        public void AsyncShowAuthFailedSignInDialogAndQuitApp(bool noSuchUser)
        {
            AsyncOpenSigninDialogAndQuitApp();
        }

        /// <summary>
        /// The newer core's name (RenleniaInteractor.Operation) of AsyncPauseSyncAndShowSyncExceptionForm.
        /// </summary>
        public void AsyncPauseSyncAndShowSyncExceptionDialog(string folderPath, SyncExceptionType exceptionType)
        {
            AsyncPauseSyncAndShowSyncExceptionForm(folderPath, ToDeleteErrorReason(exceptionType));
        }

        private static DeleteErrorReason ToDeleteErrorReason(SyncExceptionType exceptionType)
        {
            return exceptionType == SyncExceptionType.PathTooLong ? DeleteErrorReason.PathTooLong
                : exceptionType == SyncExceptionType.NoWriteAccess ? DeleteErrorReason.NoWriteAccess
                : DeleteErrorReason.CantDelete;
        }

        #region Startup after sign-in

        /// <summary>
        /// Asks the server whether the signed-in account still has to verify its phone.
        /// </summary>
        private void VerifyPhoneRequirement(object sender, DoWorkEventArgs e)
        {
            var userInfo = AccountApi.GetUserInfo();
            e.Result = userInfo != null && !userInfo.phoneVerified;
        }

        /// <summary>
        /// Startup goes on whatever the answer: the phone dialog is only offered, then the
        /// background services start and the pending migrations run.
        /// </summary>
        private void OnCheckServerShouldVerifyPhoneCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                logger.Warn("Checking phone verification failed", e.Error);
            }
            else if (e.Result is bool needVerify && needVerify)
            {
                ShowPhoneVerifyForm();
            }
            var initWorker = new BackgroundWorker();
            initWorker.DoWork += (s, a) => RunStartupTasks(s);
            initWorker.RunWorkerCompleted += OnInitWorkerCompleted;
            initWorker.RunWorkerAsync();
        }

        /// <summary>
        /// A wizard closed after its complete page signed the user in; any other close leaves the
        /// tray waiting, and its click opens the wizard again.
        /// </summary>
        private void OnWelcomeWizardFormClosed(object sender, FormClosedEventArgs e)
        {
            var wizard = welcomeWizard;
            welcomeWizard = null;
            if (wizard != null && wizard.IsFinish() && HasUserLogined())
            {
                RunIntegrityCheck();
            }
        }

        /// <summary>
        /// Logs the session's length when the client exits.
        /// </summary>
        private void StatExitHook(object state)
        {
            var startedAt = DateTime.Now;
            Application.ApplicationExit += (s, e) =>
                logger.Info("Client exits after " + (DateTime.Now - startedAt));
        }

        /// <summary>
        /// Shows on the tray whether the client is syncing, online, offline or paused.
        /// </summary>
        private void UpdateLinkStatus()
        {
            SyncRefreshNotifyIcon(NotifyIconRefreshThread.GetNotifyStat(), null);
        }

        private void HandleLabelArgument()
        {
            HandleUrl(startArguments.Label);
        }

        private void HandleAliasArgument()
        {
            ShowMainForm(true);
        }

        private void HandleTagArgument()
        {
            SyncOpenSyncFolderMngForm(-1L);
        }

        #endregion

        private void UploadFileInfo_After_NutstroeClient_Load(object sender, UploadFileInfo info)
        {
            var form = new UploadFilesForm(info);
            form.Show();
        }

        private void _OpenSyncFolderMngForm()
        {
            SyncOpenSyncFolderMngForm(-1L);
        }

        private void ShowDragDropPrompt()
        {
            var wizard = new DragDropWizard.ShareViaLinkWizard();
            wizard.Show();
            ForceTopAndStealFocus(wizard);
        }

        private void ShowInviteFriendsForm(string absPath)
        {
            OpenOrCreateSyncFolder(absPath);
        }

        private void ShowDotNetUpgradeDialog(DotNetUpgradeTarget dotNetUpgradeTarget, string netFxInstallerPath)
        {
            var dialog = new UpgradeDotNetDialog(dotNetUpgradeTarget, netFxInstallerPath);
            dialog.Show();
            ForceTopAndStealFocus(dialog);
        }

        private void SendLinkWithNativeEmailClient(string link, long sandboxId)
        {
            logger.Info("Sending the link of sandbox " + sandboxId + " by the mail program");
            WebLinks.OpenUrl("mailto:?body=" + Uri.EscapeDataString(link));
        }

        private string getSendDialogMessage()
        {
            return LocalizedResources.MEETS_PROBLEM;
        }

        private void LoadSandboxInfo(object sender, DoWorkEventArgs e)
        {
            var info = SandboxCache.Instance.FindSandboxById((long)e.Argument);
            if (info != null)
            {
                info.LoadLocalSandbox();
            }
            e.Result = info;
        }

        /// <summary>
        /// A folder that is synced already: its members are managed in the invite wizard.
        /// </summary>
        private void OnSandboxInfoLoaded(string absolutePath, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UI.MessageBoxEx.ShowError(e.Error.Message);
                return;
            }
            var info = e.Result as SandboxInfo;
            if (info == null)
            {
                return;
            }
            if (syncFolderWizardForm == null)
            {
                syncFolderWizardForm = new SyncFolderWizardForm(info, absolutePath,
                    SyncFolderWizardForm.SyncFolderWizardMode.INVITE_ON_EXIST);
                syncFolderWizardForm.FormClosed += SyncFolderWizardForm_FormClosed;
                syncFolderWizardForm.Show();
            }
            ForceTopAndStealFocus(syncFolderWizardForm);
        }

        #region Close handlers: the next request opens a fresh window

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            mainForm = null;
        }

        private void ViewSyncErrorsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            viewSyncErrorsForm = null;
        }

        private void ViewLockedFilesFrom_FormClosed(object sender, FormClosedEventArgs e)
        {
            viewLockedFilesForm = null;
        }

        private void ReopenedLockedFilesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            viewLockedFilesForm = null;
        }

        private void ConflictsProcessForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            conflictsProcessForm = null;
        }

        private void PhoneVerifyDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            phoneVerifyDialog = null;
        }

        private void SyncExceptionForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            syncExceptionForm = null;
        }

        private void SyncFolderMngForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            syncFolderManagerForm = null;
        }

        private void SyncFolderWizardForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            syncFolderWizardForm = null;
        }

        private void CrashGuideDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            crashGuideDialog = null;
        }

        #endregion
    }
}
