using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Renlenia.Common;
using Renlenia.Common.Models.CopyHook;
using Renlenia.Common.Models.ShellNamespace;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using static SolsaTec.Common.SignedInUsers;
using SolsaTec.Helpers;
using SolsaTec.WebEdit;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Single entry point for the WPF windows and dialogs; callers on other threads go through the
    /// invoke methods.
    /// </summary>
    public interface IWpfController
    {
        void OnUserInfoObtained(UserInfoBean bean);

        /// <summary>
        /// Queues the callback on the UI thread and returns without waiting for it.
        /// </summary>
        void BeginInvokeOnUiThread(Action callback);
        /// <summary>
        /// Runs the callback on the UI thread and blocks until it has finished.
        /// </summary>
        void InvokeOnUiThread(Action callback);

        void ShowMainWindow();

        void ShowWelcomeWizard();
        void ShowCreateSyncFolderForPersonWizard(String absolutePath);
        void ShowCreateSyncFolderForTeamWizard(String absolutePath);

        void ShowFileHistoriesDialog(RenleniaPath path);

        /// <summary>
        /// Uploads several local paths into a target folder inside the given sandbox.
        /// </summary>
        void ShowUploadingProgressDialog(IEnumerable<String> sourcePaths,
                                     SandboxIdentifier targetIdentifier,
                                     String targetRenleniaPath,
                                     String targetSandboxName);

        /// <summary>
        /// Overload for a single local file or folder, given as an absolute path.
        /// </summary>
        void ShowUploadingProgressDialog(String absolutePath);

        /// <summary>
        /// Display dialog asking whether to upload the file under the context menu of
        /// explorer.exe.
        /// </summary>
        void ShowUploadImmediatelyDialog(RenleniaPath nsPath);

        /// <summary>
        /// When pinToDisk is true, the file is asked to stay on local disk after the download.
        /// </summary>
        void ShowDownloadingProgressDialog(String absolutePath, bool pinToDisk);

        void ShowDownloadingProgressDialog(
            String path,
            FileOpenType openType,
            bool pinToDisk);

        void ShowCompressNameDialog(CompressDataModel model);


        void ShowPermissionManagerDialog(
            SandboxInfo info,
            string absolutePath);

        /// <summary>
        /// The bool result carries the user's choice, so callers must check it.
        /// </summary>
        bool ShowReSignInDialog(bool checkNeedToReAuth);
        bool ShowAuthFailedSignInDialog(bool noSuchUser);

        void ShowPackageLogDialog(bool isClientCrash);

        void ShowGetShareLinkDialog(RenleniaPath path);

        void ShowSyncFolderHomeSettingDialog(long sandBoxId);

        void ShowSingleConflictFileDialog(String path);
        void ShowSingleConflictFolderDialog(String path);

        void ShowBasicInfoDialog(SandboxInfo sandboxInfo);

        /// <summary>
        /// The bool result carries the user's choice, so callers must check it.
        /// </summary>
        bool ShowProxyConfigDialog();

        void ShowSyncFolderLossWizard(NSSandbox sandbox);

        void ShowSyncRootConnectionExceptionDialog(SyncRootConnectionException exception);
        void AsyncShowPhoneVerifyDialog();

        /// <summary>
        /// Display dialog asking if user should reset the storage path of user's
        /// LocalAppData.
        /// </summary>
        /// <returns>true if OK; false if Cancel.</returns>
        bool ShowMigrateCacheDialog(string oldPath, string newPath);

        /// <summary>
        /// Display dialog asking if user should cleanup user's LocalAppData.
        /// </summary>
        /// <param name="userData">the user data to be cleaned</param>
        /// <param name="wipeUserData">whether to wipe user data or not.</param>
        /// <returns>true if OK; false if Cancel.</returns>
        bool ShowCleanupUserDataDialog(UserDataPath userData, bool wipeUserData);

        /// <summary>
        /// Display dialog asking if user wants to enable FileOnDemand function
        /// </summary>
        bool ShowEnableFileOnDemandDialog();

        void ShowFixOverlayDialog(string disableAppName);

        /// <summary>
        /// Display dialog for asking user if they want to cancel syncing sandbox
        /// </summary>
        bool ShowConfirmCancelSyncDialog(string sandboxName, SandboxIdentifier identifier);

        /// <summary>
        /// Display dialog for asking user if they want to create a hard link for an
        /// existing folder when create a new sync folder.
        /// </summary>
        bool ShowFolderExistsNoticeDialog(string folderName, out bool setPinned);

        /// <summary>
        /// Display dialog for showing a bunch of most recent updated files immediately
        /// under a sync folder.
        /// </summary>
        /// <param name="folderPath">path to the sync folder.</param>
        /// <param name="folderName">name to be displayed.</param>
        void ShowFolderRecentUpdatesDialog(string folderPath, string folderName);

        void OpenNorleRioFile(string uri);

        /// <summary>
        /// Opens a web page (the gift-task page) in the client's light app.
        /// </summary>
        void OpenLightAppFile(string url);

        bool ShowInviteOnDefaultSandboxDialog();

        /// <summary>
        /// The names v1 and v2 do not say what they are for; match each argument to the parameter's
        /// position.
        /// </summary>
        void ShowFileDownloadDialog(
            RenleniaPath nsPath,
            string v1,
            long version,
            long size,
            bool v2,
            ExAttribute exAttr,
            FileDownloadActionType saveAndOpen);

        void ShowWebEditDialog(
            WebEditFileInfo webInfo,
            string dataPath);

        void ShowWebEditDialog(string infoUrl);

        void ShowSyncExceptionDialog(string path, SyncExceptionType exceptionType);

        /// <summary>
        /// A null path opens the sync errors view with nothing selected.
        /// </summary>
        void ShowViewSyncErrorsDialog(string selectedPath = null);

        void ShowNotifyNewSyncFolderWizard(IEnumerable<SandboxInfo> sandboxInfos);

        /// <summary>
        /// The task is handed a callback that takes a bool; it presumably closes the dialog and
        /// reports the outcome.
        /// </summary>
        void ShowLoadingDialog(Func<Action<bool>, Task> task, String tip = null);

        /// <summary>
        /// Defaults to an OK button with an info icon, not forced topmost.
        /// </summary>
        MessageBoxResult ShowMessageBox(
            String text,
            String title,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageLevel icon = MessageLevel.Info,
            Boolean topMost = false);
        void Exit();

        void ShowUserGuideDialog();
        void ShowRegisterHotkeyConflictDialog();

        void ShowStorageExhaustedDialog(bool isExhausted);
        void ShowSandboxStorageExhaustedDialog(SandboxInfo sandboxInfo);

        /// <summary>
        /// isUpstream says which direction ran out, upload or download.
        /// </summary>
        void ShowTrafficExhaustedDialog(bool isExhausted, bool isUpstream);
        /// <summary>
        /// Both arguments have defaults, so the call can be made with no arguments at all.
        /// </summary>
        void ShowAccountExpiredDialog(bool isExpired = false, int remainingDays = 0);

        /// <summary>
        /// Display the confirmation dialog asking if the user want to upload the newly
        /// created file.
        /// </summary>
        void ShowUploadFileDialogForBadge(RenleniaPath nsPath);

        void ShowDownloadFileDialogForBadge(RenleniaPath nsPath, long newVersion, long size);

        void ShowLockedFilesDialog(NSSandbox sandbox);

        void ShowCleanupPlaceholderCacheDialog(string filePath);

        void ShowFixDiskErrorDialog(char driveLetter);
        /// <summary>
        /// The bool result is the user's decision on the copy-hook file operation.
        /// </summary>
        bool ShowCopyHookOpConfirmDialog(CopyHookOpModel opModel);
        void ShowNotifySandboxExpiredDialog(string sandboxName);
        void ShowAccessDeniedDialog(string path);

        bool ShowWifiAccessRequestDialog();
    }
}
