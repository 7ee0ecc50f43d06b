/*
 * Holds the per-dialog window setup for the custom dialog builder. Each Configure method takes a
 * MonitorAwareWindow, passes a localized UiStrings title to SetWindowTitle, and then sets its
 * sizing mode, size, limits, resize mode and, for some dialogs, caption buttons, taskbar or
 * topmost behaviour. Two Initialize methods just forward to their view model's Initialize. The
 * only shared state is the static user session, which the third-party window's Closed handler
 * reads before it reports an event.
 */
using System;
using System.Windows;
using SolsaTec.Wpf.Controls.MonitorAware;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.ViewModels.Dialogs;
using SolsaTec.Helpers;

namespace SolsaTec.Wpf.Dialogs
{
    /// <summary>
    /// 自定义对话框构建器
    /// </summary>
    internal static partial class CustomDialogBuilder
    {
        /// <summary>
        /// The resizable conflict-files dialog. Manual sizing lets the 560 by 400 start size take
        /// effect. ResizeMode is not changed here, so the 450–1000 by 300–800 bounds are what limit
        /// the user's resizing.
        /// </summary>
        private static void ConfigureConflictFilesWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ConflictFilesDialog_Title);
            window.SizeToContent = SizeToContent.Manual;
            window.Height = 400;
            window.Width = 560;
            window.MinWidth = 450;
            window.MinHeight = 300;
            window.MaxWidth = 1000;
            window.MaxHeight = 800;
        }

        /// <summary>
        /// A fixed 450 by 400 batch-files window; NoResize also removes the minimize and maximize
        /// buttons in WPF.
        /// </summary>
        private static void ConfigureBatchFilesWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.BatchFilesDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Manual;
            window.Height = 400;
            window.Width = 450;
            window.ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// A compact conflict variant that keeps the conflict title but uses a fixed 520 by 375 box
        /// instead of the resizable one.
        /// </summary>
        private static void ConfigureConflictFilesCompactWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ConflictFilesDialog_Title);
            window.ResizeMode = ResizeMode.NoResize;
            window.SizeToContent = SizeToContent.Manual;
            window.Height = 375;
            window.Width = 520;
        }

        /// <summary>
        /// This fixed conflict variant shares the batch dialog's 450 by 400 geometry and NoResize
        /// mode.
        /// </summary>
        private static void ConfigureConflictFilesFixedWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ConflictFilesDialog_Title);
            window.SizeToContent = SizeToContent.Manual;
            window.Height = 400;
            window.Width = 450;
            window.ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// Width is pinned at 519 while SizeToContent.Height lets the height follow the content.
        /// CanMinimize allows minimizing but gives no resize border.
        /// </summary>
        private static void ConfigureEnableTwoFactorAuthWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.EnableTwoFactorAuthDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Width = 519;
        }

        /// <summary>
        /// Width is fixed at 410 and the height comes from the content, the same shape as the
        /// message window below.
        /// </summary>
        private static void ConfigureConfirmDeleteSyncFolderWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ConfirmDeleteSyncFolderDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 410;
        }

        private static void ConfigureRenleniaMessageWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.MessageBox_RenleniaTilte);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 410;
        }

        /// <summary>
        /// ShowCloseButton is false, so the title bar offers no close button for this dialog.
        /// </summary>
        private static void ConfigureSyncFolderLossWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.SyncFolderLossDialog_WindowTitle);
            window.Width = 450;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.SizeToContent = SizeToContent.Height;
            window.ShowCloseButton = false;
        }

        /// <summary>
        /// This shares its title with ConfigureSyncExceptionDetailWindow, which differs only by
        /// width 500 and NoResize.
        /// </summary>
        private static void ConfigureSyncExceptionWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.SyncExceptionDialog_Title);
            window.Width = 450;
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
        }

        private static void ConfigureMigrateCacheWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.MigrateCacheDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Width = 450;
        }

        private static void ConfigureCleanupUserDataWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.CleanupUserDataDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Width = 450;
        }

        /// <summary>
        /// All three caption buttons are hidden, so the title bar offers no minimize,
        /// maximize/restore or close even though ResizeMode is CanMinimize. Width 960 and Height
        /// 585 are assigned after SizeToContent.WidthAndHeight.
        /// </summary>
        private static void ConfigureMigrateToSyncRootWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.MigrateToSyncRootDialog_WindowTitle);
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.ShowMaxRestoreButton = false;
            window.ShowMinButton = false;
            window.ShowCloseButton = false;
            window.Width = 960;
            window.Height = 585;
        }

        private static void ConfigureFixOverlayIconWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.FixOverlayIconDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Width = 410;
        }

        /// <summary>
        /// A fixed 410 by 200 confirmation box whose height does not follow its content.
        /// </summary>
        private static void ConfigureConfirmCancelSyncWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ConfirmCancelSyncDialog_WindowTitle);
            window.ResizeMode = ResizeMode.NoResize;
            window.SizeToContent = SizeToContent.Manual;
            window.Width = 410;
            window.Height = 200;
        }

        private static void ConfigureFolderExistsNoticeWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.FolderExistsNoticeDialog_Title);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Width = 450;
        }

        /// <summary>
        /// No Width or Height is set, so both dimensions come from the content and the user cannot
        /// resize the window.
        /// </summary>
        private static void ConfigureViewFileHistoryWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ViewFileHistoryDialog_Title);
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
        }

        private static void ConfigureInviteOnDefaultSandboxWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.InviteOnDefaultSandboxDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.Width = 410;
        }

        /// <summary>
        /// The minimum size equals the start size, 519 by 675, so CanResize lets the window grow
        /// but never shrink below its opening size.
        /// </summary>
        private static void ConfigureFolderRecentUpdatesWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.FolderRecentUpdatesDialog_WindowTilteFormat);
            window.SizeToContent = SizeToContent.Manual;
            window.ResizeMode = ResizeMode.CanResize;
            window.MinWidth = 519;
            window.MinHeight = 675;
            window.Width = 519;
            window.Height = 675;
        }

        private static void ConfigureUserGuideWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.UserGuideDialog_WindowTitle);
            window.SizeToContent = SizeToContent.Manual;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 600;
            window.Height = 585;
        }

        /// <summary>
        /// This only forwards to the view model's Initialize, with no window-side setup.
        /// </summary>
        private static void InitializeUserGuideViewModel(UserGuideDialogViewModel viewModel)
        {
            viewModel.Initialize();
        }

        /// <summary>
        /// Each window configured here gets its own subscription to the static close handler. The
        /// delegate refers to a static method, so the subscription holds no reference to any
        /// instance.
        /// </summary>
        private static void ConfigureThirdPartyApplicationWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.General_Third_Party_Application);
            window.SizeToContent = SizeToContent.Manual;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 800;
            window.Height = 620;
            window.Closed += OnThirdPartyApplicationWindowClosed;
        }

        /// <summary>
        /// Runs when the third-party window closes and reports the event only for a signed-in
        /// session. The || short-circuits, so GetUser is not reached while UserSession.IsInited is
        /// false. A null or empty UserUniqueId also returns early without sending anything.
        /// </summary>
        private static void OnThirdPartyApplicationWindowClosed(object sender, EventArgs e)
        {
            if (!UserSession.IsInited || string.IsNullOrEmpty(UserSession.GetUser().UserUniqueId))
            {
                return;
            }

            // The call is made without await, so the handler returns at once and any outcome of
            // the call is not observed here.
            TeaHelper.SendSettingsWebdavManageEventAsync();
        }

        /// <summary>
        /// ShowInTaskbar gives the wizard its own taskbar entry. The close button is hidden and the
        /// 800 by 638 size is fixed.
        /// </summary>
        private static void ConfigureNewUserWizardWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.NewUserWizard_Title);
            window.SizeToContent = SizeToContent.Manual;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = true;
            window.Width = 800;
            window.Height = 638;
            window.ShowCloseButton = false;
        }

        /// <summary>
        /// This mirrors InitializeUserGuideViewModel for the V3 view model.
        /// </summary>
        private static void InitializeUserGuideV3ViewModel(UserGuideV3DialogViewModel viewModel)
        {
            viewModel.Initialize();
        }

        /// <summary>
        /// SizeToContent is set before the title here, unlike most methods. The fixed 450 by 266
        /// geometry matches the web-edit window below.
        /// </summary>
        private static void ConfigureFileDownloadWindow(MonitorAwareWindow window)
        {
            window.SizeToContent = SizeToContent.Manual;
            SetWindowTitle(window, UiStrings.WindowTitle_FileDownloadDialog);
            window.Height = 266;
            window.Width = 450;
            window.ResizeMode = ResizeMode.CanMinimize;
        }

        private static void ConfigureWebEditWindow(MonitorAwareWindow window)
        {
            window.SizeToContent = SizeToContent.Manual;
            SetWindowTitle(window, UiStrings.WindowTitle_WebEditDialog);
            window.Height = 266;
            window.Width = 450;
            window.ResizeMode = ResizeMode.CanMinimize;
        }

        /// <summary>
        /// A detail variant of the sync exception dialog. It is wider, at 500, than the 450 summary
        /// window and is not resizable.
        /// </summary>
        private static void ConfigureSyncExceptionDetailWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.SyncExceptionDialog_Title);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 500;
        }

        /// <summary>
        /// Width is pinned at 519 and the height follows the content.
        /// </summary>
        private static void ConfigureRestoreFilesWizardWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.RestoreFilesWizardDialog_Title);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 519;
        }

        /// <summary>
        /// Width and Height are copied from MinWidth and MinHeight after those are set, so the
        /// window opens at its minimum of 620 by 500. Reversing the order would copy whatever
        /// minimums the window held before.
        /// </summary>
        private static void ConfigureViewSyncErrorsWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.ViewSyncErrorsDialog_Title);
            window.ResizeMode = ResizeMode.CanResize;
            window.SizeToContent = SizeToContent.Manual;
            window.MinWidth = 620;
            window.MinHeight = 500;
            window.Width = window.MinWidth;
            window.Height = window.MinHeight;
        }

        /// <summary>
        /// Width is taken from MinWidth, giving 520, while the height comes from the content.
        /// </summary>
        private static void ConfigureSyncFailedWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.Renlenia_Sync_Failed);
            window.ResizeMode = ResizeMode.CanMinimize;
            window.SizeToContent = SizeToContent.Height;
            window.MinWidth = 520;
            window.Width = window.MinWidth;
        }

        /// <summary>
        /// ResizeMode is not changed here. The start size equals the 450 by 375 minimum, so the
        /// window can only be made larger.
        /// </summary>
        private static void ConfigureNotifyNewSyncFolderWizardWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.WindowTitle_NotifyNewSyncFolderWizard);
            window.SizeToContent = SizeToContent.Manual;
            window.MinWidth = 450;
            window.Width = 450;
            window.MinHeight = 375;
            window.Height = 375;
        }

        /// <summary>
        /// Topmost keeps the loading window above other windows that are not topmost, and its size
        /// is fixed at 410 by 168.
        /// </summary>
        private static void ConfigureLoadingWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.WindowTitle_LoadingDialog);
            window.Topmost = true;
            window.ResizeMode = ResizeMode.CanMinimize;
            window.SizeToContent = SizeToContent.Manual;
            window.Width = 410;
            window.Height = 168;
        }

        private static void ConfigureSettingsErrorWindow(MonitorAwareWindow window)
        {
            // A fixed 520 by 374 window that cannot be resized.
            SetWindowTitle(window, UiStrings.WindowTitle_SettingsError);
            window.ResizeMode = ResizeMode.NoResize;
            window.SizeToContent = SizeToContent.Manual;
            window.Width = 520;
            window.Height = 374;
        }

        /// <summary>
        /// The tip window and the large tip window share a title and a width of 600; this one lets
        /// the height follow the content.
        /// </summary>
        private static void ConfigureTipWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.MessageBox_TipTitle);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 600;
        }

        /// <summary>
        /// The large tip window fixes its height at 630 instead of sizing to its content.
        /// </summary>
        private static void ConfigureLargeTipWindow(MonitorAwareWindow window)
        {
            SetWindowTitle(window, UiStrings.MessageBox_TipTitle);
            window.SizeToContent = SizeToContent.Manual;
            window.ResizeMode = ResizeMode.NoResize;
            window.Width = 600;
            window.Height = 630;
        }
    }
}
