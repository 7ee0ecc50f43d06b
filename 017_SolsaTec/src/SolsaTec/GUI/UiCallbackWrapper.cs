using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Notification;
using SolsaTec.WebEdit;
using Downstream.SandboxRegistry;

namespace SolsaTec.GUI
{
    /// <summary>
    /// What the sync engine (RenleniaInteractor.Ui) asks of the user interface, handed on to the
    /// controller the program runs with: the WinForms tray form, which is both the dialog
    /// controller and the tray icon controller.
    /// </summary>
    public class UiCallbackWrapper
    {
        private readonly RenleniaGUI gui;

        public UiCallbackWrapper(RenleniaGUI gui)
        {
            this.gui = gui;
        }

        public IWpfController WpfController
        {
            get { return gui.UiController; }
        }

        public ITaskbarIconController TaskbarIconController
        {
            get { return gui; }
        }

        public void ActivateNotifyIcon()
        {
            gui.BeginInvokeOnUiThread(gui.ActivateNotifyIcon);
        }

        public void ShowMainWindow()
        {
            WpfController.ShowMainWindow();
        }

        public void AsyncShowMainWindow()
        {
            gui.BeginInvokeOnUiThread(WpfController.ShowMainWindow);
        }

        public void SyncRefreshNotifyIcon(NotifyIconStatus status, string message)
        {
            NotifyIconStat stat;
            // The newer states the tray form has no icon for show as an error.
            if (!Enum.TryParse(status.ToString(), out stat))
            {
                stat = NotifyIconStat.Error;
            }
            gui.SyncRefreshNotifyIcon(stat, message);
        }

        public void SyncRefreshNotifyIcon(SyncStatusSnapshot snapshot)
        {
            SyncRefreshNotifyIcon(snapshot.IconStatus, snapshot.Message);
        }

        public void AsyncShowNotification(ToolTipIcon icon, string title, string text, Action onClick = null, bool longDuration = false)
        {
            gui.AsyncShowBalloonMsg(icon, title, text, ToHandler(onClick));
        }

        public void SyncShowNotification(ToolTipIcon icon, string title, string text, Action onClick = null, bool longDuration = false)
        {
            gui.InvokeOnUiThread(() => gui.AsyncShowBalloonMsg(icon, title, text, ToHandler(onClick)));
        }

        public void AsyncShowNotification(NotificationData notification)
        {
            var icon = notification.Icon == NotificationIcon.Error ? ToolTipIcon.Error
                : notification.Icon == NotificationIcon.Warning ? ToolTipIcon.Warning
                : ToolTipIcon.Info;
            gui.AsyncShowBalloonMsg(icon, notification.Title, notification.Message, ToHandler(notification.PrimaryAction));
        }

        private static EventHandler ToHandler(Action action)
        {
            return action == null ? (EventHandler)null : (s, e) => action();
        }

        public void AsyncShowNotifyMsg(TaskbarNotifierMgr.NotifyMsg msg)
        {
            gui.AsyncShowNotifyMsg(msg);
        }

        public void SyncShowPackageLogDialog(bool isClientCrash)
        {
            gui.InvokeOnUiThread(() => WpfController.ShowPackageLogDialog(isClientCrash));
        }

        public void AsyncNotifyManualCleanupPlaceholderCache(string path)
        {
            gui.BeginInvokeOnUiThread(() => WpfController.ShowCleanupPlaceholderCacheDialog(path));
        }

        public void AsyncOpenAppUpgradeRequiredDialog()
        {
            gui.BeginInvokeOnUiThread(() => gui.SyncRefreshNotifyIcon(NotifyIconStat.ToBeUpgraded, null));
        }

        public void AsyncShowBasicInfoDialog(string path)
        {
            var context = SandboxRegistry.Instance.FindContextByPath(path);
            if (context != null)
            {
                gui.AsyncOpenSyncFolderMngForm(context.Name.ID);
            }
        }

        public void AsyncShowDragDropPrompt()
        {
            gui.AsyncShowDragDropPrompt();
        }

        public void AsyncShowFileHistoryForm(RenleniaPath path)
        {
            gui.AsyncShowFileHistoryForm(path);
        }

        public void AsyncShowFixDiskErrorDialog(char volume, Action onClosed)
        {
            gui.BeginInvokeOnUiThread(() =>
            {
                WpfController.ShowFixDiskErrorDialog(volume);
                onClosed?.Invoke();
            });
        }

        public void AsyncShowFolderFileRecord(string folderPath)
        {
            gui.AsyncShowFolderRecentUpdatesForm(folderPath);
        }

        public void AsyncShowFolderRecentUpdatesDialog(string folderPath)
        {
            gui.AsyncShowFolderRecentUpdatesForm(folderPath);
        }

        public void SyncShowFolderRecentUpdatesDialog(string folderPath)
        {
            gui.InvokeOnUiThread(() => WpfController.ShowFolderRecentUpdatesDialog(folderPath, null));
        }

        public void AsyncShowFolderHomeSettingDialog(long sandboxId)
        {
            gui.AsyncShowSyncToLocalDialog(sandboxId);
        }

        public void AsyncShowGetShareLinkDialog(RenleniaPath path)
        {
            gui.AsyncShowPubLinkWindow(path);
        }

        public void AsyncShowGetShareLinkDialog(CreateShortcutBean shortcut)
        {
            gui.AsyncShowBalloonMsg(ToolTipIcon.Info, App.Resources.LocalizedResources.TIPS_TITLE,
                string.Format(App.Resources.LocalizedResources.BOOKMARK_ADDED, shortcut?.ShortcutName), null);
        }

        public void AsyncShowInvalidPathCharsMsg(string path)
        {
            gui.AsyncShowInvalidPathCharsMsg(path);
        }

        public void AsyncShowLockedFilesDialog(NSSandbox sandbox)
        {
            gui.AsyncShowLockedFilesForm();
        }

        public void AsyncShowNotifyNewSyncFolderWizard(List<SandboxInfo> newSandboxes)
        {
            gui.AsyncOpenNewSyncFolderNotifyWindow(newSandboxes);
        }

        public void AsyncShowWebEditUploadForm(WebEditFileInfo fileInfo, string snapshotPath)
        {
            gui.AsyncShowWebEditUploadForm(fileInfo, snapshotPath);
        }

        public void ProcessUploadImmediatelyRequest(string absolutePath)
        {
            gui.BeginInvokeOnUiThread(() => gui.ProcessUploadImmediatelyRequest(absolutePath));
        }

        public void ShowAccessDeniedDialog(string path)
        {
            gui.BeginInvokeOnUiThread(() => WpfController.ShowAccessDeniedDialog(path));
        }

        public void ShowFolderMovedDetailDialog(NSSandbox sandbox)
        {
            gui.AsyncShowFolderMovedDetailDialog(sandbox, false);
        }

        public void ShowSyncRootConnectionExceptionDialog(Renlenia.StorageProvider.SyncRootConnectionException exception)
        {
            gui.BeginInvokeOnUiThread(() => WpfController.ShowSyncRootConnectionExceptionDialog(exception));
        }

        public void SyncCreateSyncFolder(string absolutePath, SyncFolderWizardForm.SyncFolderWizardMode mode)
        {
            gui.InvokeOnUiThread(() => gui.AsyncCreateSyncFolder(absolutePath, mode));
        }

        public void SyncShowViewSyncErrorsDialog(string localPath)
        {
            gui.InvokeOnUiThread(() => WpfController.ShowViewSyncErrorsDialog(localPath));
        }
    }
}
