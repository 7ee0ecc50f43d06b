/*
 * Extension methods that open each dialog of the client: they build a window around a message box
 * or view model, set its owner and size, initialize the view model and show it. Modal helpers call
 * ShowDialog, which blocks until the window closes and returns its nullable result. Modeless
 * helpers call Show and return at once. Several helpers go through this class's ShowModal, which
 * rejects a null window or parent and sets the owner. Others wrap a view in DialogBuilder and pass
 * it to Controls.Dialogs.DialogHelper.ShowModal. Task-returning overloads hand back work tied to
 * the view model's initialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using SolsaTec.Wpf.Controls.Dialogs;
using SolsaTec.Wpf.Controls.MonitorAware;
using SolsaTec.Wpf.Controls.NsMessageBoxes;
using SolsaTec.Wpf.ExceptionHandling;
using SolsaTec.Wpf.Helpers;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.Models;
using SolsaTec.Wpf.Utils.Memory;
using SolsaTec.Wpf.ViewModels.Dialogs;
using SolsaTec.Wpf.ViewModels.Dialogs.ConflictFilesViews;
using SolsaTec.Wpf.ViewModels.Dialogs.ExplorerExtension;
using SolsaTec.Wpf.ViewModels.Dialogs.ExplorerExtension.NscloudGuide;
using SolsaTec.Wpf.ViewModels.Dialogs.QuickLocation;
using SolsaTec.Wpf.ViewModels.Dialogs.SandboxNameDialog;
using SolsaTec.Wpf.ViewModels.Dialogs.SyncFolderLoss;
using SolsaTec.Wpf.ViewModels.Dialogs.Transferring;
using SolsaTec.Wpf.ViewModels.Dialogs.VersionAndRecycle;
using SolsaTec.Wpf.Views.Dialogs;
using SolsaTec.Wpf.Views.Dialogs.ExplorerExtension;
using SolsaTec.Wpf.Views.Dialogs.ExplorerExtension.NscloudGuide;
using SolsaTec.Wpf.Views.Dialogs.FeaturedExtension;
using SolsaTec.Wpf.Views.Dialogs.QuickLocation;
using SolsaTec.Wpf.Views.Dialogs.SyncFolderWizard;
using SolsaTec.Wpf.Views.Dialogs.UploadShare;
using SolsaTec.Wpf.Views.Dialogs.VersionAndRecycle;
using SolsaTec.Wpf.Windows.ExplorerExtension;
using SolsaTec.Wpf.Windows.ExplorerExtension.NscloudGuide;
using SolsaTec.Wpf.Windows.QuickLocation;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Common.SignedInUsers;
using SolsaTec.Context;
using SolsaTec.GUI;
using SolsaTec.WebEdit;
using Renlenia.StorageProvider;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace SolsaTec.Wpf.Controls.NsMessageBoxes
{
    internal static partial class DialogHelper
    {
        public static void ShowDialog(this NsMessageBox messageBox)
        {
            if (messageBox == null)
            {
                throw new ArgumentNullException(nameof(messageBox));
            }

            // Inside this class the simple name DialogHelper resolves to the class itself, so this
            // calls ShowModal(Window, Window) below. That call throws ArgumentNullException when
            // ParentWindow is null, even though the initializer has already set Owner.
            // SizeToContent.WidthAndHeight lets the window grow to fit the message, starting from
            // the message box's initial width.
            DialogHelper.ShowModal(new DialogWindow(messageBox.InitialSize)
            {
                Content = messageBox,
                Title = messageBox.Title,
                Width = messageBox.InitialSize.Width,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Icon = messageBox.TitleIcon,
                Owner = messageBox.ParentWindow,
            }, messageBox.ParentWindow);
        }

        public static void ShowDialog(
            this ExceedCollaboratorsLimitsDialogViewModel viewModel, Window parent,
            bool varyAfterClose, Action<ExceedCollaboratorsLimitsDialogViewModel> applySettingAction)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            var window = new ExceedCollaboratorsLimitsDialog(viewModel)
            {
                Owner = parent,
            };

            // ShowDialog blocks here until the dialog closes, so every line after it acts on the
            // user's final choice.
            window.ShowDialog();

            // The view model's own DialogResult decides the outcome, not the window's return
            // value. A null or false result skips both closing the parent and applying settings.
            if (viewModel.DialogResult != true)
            {
                return;
            }

            if (varyAfterClose)
            {
                // The parent closes before applySettingAction runs, so the action must not rely on
                // the parent window still being open.
                parent.Close();
            }

            applySettingAction?.Invoke(viewModel);
        }

        public static void ShowModalTooManyCollaboratorsWarningDialog(this Window parent)
        {
            // The wrapped dialog gets a fixed width of 600 before it is shown modally over the
            // given parent.
            Controls.Dialogs.DialogHelper.ShowModal(DialogBuilder.Build(DialogBuilder.Wrap<TooManyCollaboratorsWarningDialog>(null)
                .Initialize(window => { window.Width = 600; })), parent);
        }

        /// <summary>
        /// Shared by the other helpers. It validates both windows first, so a null argument throws
        /// before any owner is assigned.
        /// </summary>
        public static bool? ShowModal(this Window window, Window parent)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // Owner is set before ShowDialog so the dialog stays above its parent and is minimized
            // and closed along with it.
            window.Owner = parent;
            return window.ShowDialog();
        }

        public static void ShowDialog(this BatchFilesDialogViewModel viewmodel,
            Action<BatchFilesDialogViewModel> dialogInitAction)
        {
            var window = new BatchFilesDialog(viewmodel);
            // The init action runs after the window is built but before Show, so the view model
            // already holds its data when the window first renders.
            dialogInitAction?.Invoke(viewmodel);
            window.Show();
            // The help message is requested only after Show, once the window exists on screen.
            window.ShowHelpMessageIfNeeded();
        }

        public static void ShowDialog(
            this BatchFilesDialogViewModel viewmodel,
            IEnumerable<ConflictItem> items)
        {
            // Convenience overload that fills the batch dialog with the conflict items through the
            // init action above.
            viewmodel.ShowDialog(x => x.Initialize(items));
        }

        public static void ShowDialog(
            this FolderRecentUpdatesDialogViewModel viewmodel,
            Window owner,
            Action<FolderRecentUpdatesDialogViewModel> dialogInitAction)
        {
            var window = new FolderRecentUpdatesDialog(viewmodel);
            window.Owner = owner;
            // Same order as the batch overload: owner first, then view model setup, then a
            // modeless Show.
            dialogInitAction?.Invoke(viewmodel);
            window.Show();
            window.ShowHelpMessageIfNeeded();
        }

        public static void ShowDialog(
            this FolderRecentUpdatesDialogViewModel viewmodel,
            Window owner,
            string sandboxPath,
            string renleniaPath)
        {
            // Passes both paths through the init action, so they reach the view model before the
            // window appears.
            viewmodel.ShowDialog(owner, x => x.Initialize(sandboxPath, renleniaPath));
        }

        /// <summary>
        /// Variant without an init action, so the view model must already be set up by the caller.
        /// </summary>
        public static void ShowDialog(this BatchFilesDialogViewModel viewmodel, Window owner)
        {
            var window = new BatchFilesDialog(viewmodel);
            window.Owner = owner;
            window.Show();
            window.ShowHelpMessageIfNeeded();
        }

        public static void ShowDialog(this SingleFolderDialogViewModel viewmodel, ConflictItem conflictItem,
            bool isRecoveryMode)
        {
            var window = new SingleFolderDialog(viewmodel);
            // The view model is initialized after the window is constructed but before it becomes
            // visible.
            viewmodel.Initialize(conflictItem, isRecoveryMode);
            window.Show();
        }

        public static void ShowModalDialog(this SyncExceptionDialogViewModel viewmodel, string syncRootPath,
            SyncExceptionType syncExceptionType, Window parent)
        {
            var window = new SyncExceptionDialog(viewmodel)
            {
                Owner = parent,
            };
            // Initialization has to come before ShowDialog, because ShowDialog blocks until the
            // dialog is closed.
            viewmodel.Initialize(syncRootPath, syncExceptionType);
            window.ShowDialog();
        }

        public static void ShowDialog(this SingleFileDialogViewModel viewmodel,
            ConflictItem conflictItem, bool isRecoveryMode)
        {
            var window = new SingleFileDialog(viewmodel);
            // The returned task is discarded, so the window opens while this initialization may
            // still be running.
            viewmodel.InitializeAsync(conflictItem, isRecoveryMode);
            window.ShowHelpMessageIfNeeded();
            window.Show();
        }

        public static void ShowDialog(this BatchFoldersDialogViewModel viewmodel,
            ConflictItem[] items,
            Action<BatchFoldersDialogViewModel> close)
        {
            var window = new BatchFoldersDialog(viewmodel);
            viewmodel.Initialize(items);
            window.Show();
            window.ShowHelpMessageIfNeeded();
            // The close callback is registered through Closing.Attach only after the window has
            // been shown.
            Closing.Attach(window, close);
        }

        public static void ShowDialog(this ConflictFilesDialogViewModel viewmodel,
            ConflictItem[] items,
            Action<ConflictFilesDialogViewModel> close)
        {
            var window = new ConflictFilesDialog(viewmodel);
            viewmodel.Initialize(items);
            window.Show();
            window.ShowHelpMessageIfNeeded();
            // The lambda adapts the callback so it receives the view model rather than the window.
            Closing.Attach(window, x => close(viewmodel));
        }

        public static void ShowDialog(this MigrateCacheDialogViewModel viewModel, string path,
            string from)
        {
            // The main window owns this dialog, and the dialog stays modeless.
            var dialog = new MigrateCacheDialog(viewModel)
            {
                Owner = NsWpfContext.MainWindow,
            };
            viewModel.Initialize(path, from);
            dialog.Show();
            // Activate after Show brings the dialog to the foreground even when another window
            // currently has focus.
            dialog.Activate();
        }

        public static bool? ShowSelectFolderAndUploadDialog(this SelectFolderAndUploadDialogViewModel viewModel,
            string[] localFilePaths, Window owner = null, Action<SelectFolderAndUploadDialogViewModel> init = null)
        {
            // The main window is the default owner, and a non-null owner argument replaces it.
            var dialog = new SelectFolderAndUploadDialog(viewModel)
            {
                Owner = NsWpfContext.MainWindow,
            };

            if (owner != null)
            {
                dialog.Owner = owner;
            }

            // The optional init action runs before Initialize receives the file paths, so settings
            // it applies are already in place when the paths arrive.
            init?.Invoke(viewModel);

            viewModel.Initialize(localFilePaths);

            // Returns the window's nullable result: true, false or null, depending on how the
            // dialog was closed.
            return dialog.ShowDialog();
        }

        public static bool? ShowMigrateSandboxUserDataDialog(this CleanupUserDataDialogViewModel viewModel,
            UserDataPath userDataPath, bool migrationMode)
        {
            // CenterOwner places the dialog over the main window rather than at the default
            // position.
            var dialog = new CleanupUserDataDialog(viewModel)
            {
                Owner = NsWpfContext.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            viewModel.Initialize(userDataPath, migrationMode);
            return dialog.ShowDialog();
        }

        public static void ShowDialog(this FixOverlayDialogViewModel viewModel, string path)
        {
            var window = new FixOverlayDialog(viewModel)
            {
                Owner = NsWpfContext.MainWindow,
            };
            viewModel.Initialize(path);
            window.Show();
        }

        public static void ShowInMainWindow(
            this SyncRootConnectionExceptionDialogViewModel viewModel, SyncRootConnectionException e)
        {
            var view = new SyncRootConnectionExceptionDialog(viewModel);
            viewModel.Initialize(e);
            // Goes through ShowModal, so a null main window throws ArgumentNullException.
            DialogHelper.ShowModal(view, NsWpfContext.MainWindow);
        }

        public static void ShowWarning(this IMessageBoxService messageBoxService, string message, string title = null)
        {
            // The null-coalescing operator replaces only a null title. A call with title "" keeps
            // the empty title, while a call with no title uses UiStrings.General_RetailName.
            messageBoxService.Show(message, title ?? UiStrings.General_RetailName, MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        /// <summary>
        /// The caller chooses the buttons, and the returned MessageBoxResult tells which one was
        /// pressed.
        /// </summary>
        public static MessageBoxResult ShowWarning(this IMessageBoxService messageBoxService, string message,
            MessageBoxButton buttons)
        {
            return messageBoxService.Show(message, UiStrings.General_RetailName, buttons, MessageBoxImage.Warning);
        }

        public static void ShowDialog(this ViewSyncErrorsDialogViewModel viewmodel, string path)
        {
            // This window gets no owner here and is shown modeless.
            var window = new ViewSyncErrorsDialog(viewmodel);
            viewmodel.Initialize(path);
            window.Show();
            window.ShowHelpMessageIfNeeded();
        }

        public static void ShowDialog(this EnableTwoFactorAuthDialogViewModel viewmodel,
            string firstAuthenticationFactor)
        {
            var window = new EnableTwoFactorAuthDialog(viewmodel)
            {
                Owner = NsWpfContext.MainWindow,
            };
            // The view model is initialized before the blocking ShowDialog so the dialog opens
            // with its data in place.
            viewmodel.Initialize(firstAuthenticationFactor);
            window.ShowDialog();
        }

        public static void ShowUploadShareDialog(this MonitorAwareWindow window)
        {
            // The window gets a fixed 711 by 688 size. SizeToContent.Manual stops the content from
            // overriding those values.
            Controls.Dialogs.DialogHelper.ShowModal(DialogBuilder.Wrap(window)
                .Initialize(x =>
                {
                    x.ResizeMode = ResizeMode.NoResize;
                    x.SizeToContent = SizeToContent.Manual;
                    x.Height = 688d;
                    x.Width = 711d;
                }));
        }

        public static bool? ShowSandboxNameDialog(
            this SandboxNameDialogViewModel viewModel,
            string sandboxPath,
            string nsPath)
        {
            // Unlike most helpers, this one initializes the view model before the dialog is even
            // constructed.
            viewModel.Initialize(sandboxPath, nsPath);
            var dialog = new SandboxNameDialog(viewModel)
            {
                Owner = NsWpfContext.MainWindow,
            };
            // Each close attempt passes its CancelEventArgs to the view model's command, which can
            // inspect it or cancel the close. When CanExecute returns false, the close goes ahead
            // without running the command.
            dialog.Closing += (o, e) =>
            {
                if (!viewModel.ViewClosingCommand.CanExecute(e))
                {
                    return;
                }

                viewModel.ViewClosingCommand.Execute(e);
            };
            return dialog.ShowDialog();
        }

        /// <summary>
        /// Same pattern as the two helpers below: validate the window, let the main window own it,
        /// disable resizing, and show it modally.
        /// </summary>
        public static bool? ShowChangeExplorerNavigationPaneIconDialog(this ExplorerNavigationPaneIconWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            window.Owner = NsWpfContext.MainWindow;
            window.ResizeMode = ResizeMode.NoResize;
            return window.ShowDialog();
        }

        public static bool? ShowChangeExplorerCommandMenuIconDialog(this ExplorerCommandMenuIconWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            window.Owner = NsWpfContext.MainWindow;
            window.ResizeMode = ResizeMode.NoResize;
            return window.ShowDialog();
        }

        public static bool? ShowNscloudGuideSandboxImageDialog(this NscloudGuideImageSelectionWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            window.Owner = NsWpfContext.MainWindow;
            window.ResizeMode = ResizeMode.NoResize;
            return window.ShowDialog();
        }

        public static void ShowModal(this LoadingDialogViewModel viewModel, Func<Action<bool>, Task> imageDownload,
            string message)
        {
            // The view model receives the download delegate and message inside the builder's
            // Initialize callback, not before the call.
            Controls.Dialogs.DialogHelper.ShowModal(DialogBuilder.Wrap(new Views.Dialogs.LoadingDialog())
                .Initialize(view =>
                {
                    viewModel.Initialize(imageDownload, message);
                }));
        }

        public static void ShowModal(this NotifySandboxExpiredDialogViewModel viewModel, string sandboxName)
        {
            // Two chained Initialize callbacks add a 16-unit margin and give the view model the
            // sandbox name.
            Controls.Dialogs.DialogHelper.ShowModal(DialogBuilder.Wrap(new NotifySandboxExpiredDialog())
                .Initialize(x => x.Margin = new Thickness(16))
                .Initialize(x => viewModel.Initialize(sandboxName)));
        }

        public static void ShowModal(this ConfirmCancelSyncDialogViewModel viewModel, string sandboxName)
        {
            // Same margin pattern; here the name is assigned directly to the view model's
            // SandboxName.
            Controls.Dialogs.DialogHelper.ShowModal(DialogBuilder.Wrap(new ConfirmCancelSyncDialog())
                .Initialize(x => x.Margin = new Thickness(16))
                .Initialize(x => viewModel.SandboxName = sandboxName));
        }

        public static void ShowModal(
            this ConfirmDeleteSyncFolderDialogViewModel viewModel,
            NSSandbox sandbox)
        {
            // Same margin pattern; the sandbox object is handed to the view model before the
            // dialog is shown modally.
            Controls.Dialogs.DialogHelper.ShowModal(DialogBuilder.Wrap(new ConfirmDeleteSyncFolderDialog())
                .Initialize(x => x.Margin = new Thickness(16))
                .Initialize(x => viewModel.Sandbox = sandbox));
        }

        public static void ShowDialog(this PackageLogDialogViewModel viewModel, bool isCrash)
        {
            var dialog = new PackageLogDialog(viewModel);
            dialog.ResizeMode = ResizeMode.NoResize;
            // Manual sizing keeps the fixed 520 by 480 size from being replaced by the content's
            // desired size.
            dialog.SizeToContent = SizeToContent.Manual;
            dialog.Height = 480D;
            dialog.Width = 520D;

            // The title depends on isCrash: a crash title when true, otherwise the
            // traffic-rate-exhausted title.
            SetWindowTitle(dialog, isCrash ? UiStrings.PackageLogDialog_ClientCrashTitle : UiStrings.PackageLogDialog_TrafficRateExhaustedTitle);

            // SourceInitialized fires once the native window handle exists and before the first
            // frame is drawn. That lets software-only rendering take effect from the start.
            dialog.SourceInitialized += (sender, e) =>
            {
                var source = PresentationSource.FromVisual(dialog) as HwndSource;
                if (source != null)
                {
                    source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            };

            dialog.Show();

            // Initialization runs after the modeless Show, so the window can appear before its
            // view model is filled.
            viewModel.Initialize(isCrash);
        }

        public static void ShowDialog(this ExplorerExtensionDisabledDialogViewModel viewModel,
            string sandboxPath)
        {
            var window = new ExplorerExtensionDisabledDialog(viewModel);
            viewModel.Initialize(sandboxPath);

            // The owner is set through SetOwnerDialog instead of directly assigning Owner.
            window.SetOwnerDialog();

            window.ShowDialog();

            // ShowDialog blocks, so this help message request runs only after the dialog has been
            // closed.
            window.ShowHelpMessageIfNeeded();
        }

        public static void ShowDialog(
            this UserGuideHintDialogViewModel viewModel, Rect rect, UserGuidePopupType type)
        {
            // The hint is placed at the rectangle's top-left corner, in WPF device-independent
            // units.
            var dialog = new UserGuideHintDialog()
            {
                Left = rect.Left,
                Top = rect.Top,
            };

            // The dialog's own data context is the object that gets initialized and bound to the
            // window. The viewModel argument only receives the native handle further down.
            var dataContext = dialog.DataContext as UserGuideHintDialogViewModel;
            if (dataContext != null)
            {
                dataContext.Window = dialog;
                dataContext.Initialize(type);
            }

            dialog.ShowAndActivate();
            // The handle is read after ShowAndActivate, once the native window exists.
            viewModel.HandleOfDialog = new WindowInteropHelper(dialog).Handle;
        }

        public static Task<bool?> ShowSyncFolderWizardDialog(this SyncFolderWizardDialog dialog)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException(nameof(dialog));
            }

            dialog.Owner = NsWpfContext.MainWindow;
            // Returns the asynchronous show task, so the caller awaits the dialog's nullable
            // result instead of blocking.
            return dialog.ShowDialogAsync();
        }

        public static void ShowDialog(this AskExceptionDialogViewModel viewModel, string version, string message,
            string stackTrace)
        {
            var window = new AskExceptionDialog(viewModel);
            viewModel.Initialize(version, message, stackTrace);

            // The owner comes from the view model, not from the main window.
            window.Owner = viewModel.ParentWindow;

            window.ShowDialog();

            window.ShowHelpMessageIfNeeded();
        }

        public static void ShowDialog(this FolderExistsNoticeDialogViewModel viewmodel, string folderName)
        {
            var window = new FolderExistsNoticeDialog(viewmodel);
            // The folder name is assigned directly, and the window is shown modally with no owner
            // set here.
            viewmodel.FolderName = folderName;

            window.ShowDialog();
        }

        public static void ShowDialog(this FileDownloadDialogViewModel viewModel, RenleniaPath path,
            string localPath, long incomingSequence, long sequence, FileDownloadActionType action, Action completed)
        {
            var window = new FileDownloadDialog(viewModel);
            // The completed callback goes to the view model together with the paths and sequence
            // numbers, and the dialog then blocks until it is closed.
            viewModel.Initialize(path, localPath, incomingSequence, sequence, action, completed);
            window.ShowDialog();
        }

        public static void ShowDialog(this FileDownloadDialogViewModel viewModel, RenleniaPath path,
            string targetPath, long incomingSequence, long sequence, bool keepExAttribute, ExAttribute exAttribute,
            FileDownloadActionType action)
        {
            var window = new FileDownloadDialog(viewModel);
            // Same modal pattern; this overload also passes the extended-attribute data and
            // whether to keep it.
            viewModel.Initialize(path, targetPath, incomingSequence, sequence, keepExAttribute, exAttribute, action);
            window.ShowDialog();
        }

        public static void ShowDialog(this FileDownloadDialogViewModel viewModel, RenleniaPath path,
            FileVersionObjectInfo versionInfo, FileDownloadActionType actionType)
        {
            var window = new FileDownloadDialog(viewModel);
            // Same modal pattern, driven by a version object instead of sequence numbers.
            viewModel.Initialize(path, versionInfo, actionType);
            window.ShowDialog();
        }

        public static Task ShowDialog(this FileDownloadDialogViewModel viewModel, RenleniaPath path,
            long version, long sequence)
        {
            // The TaskCompletionSource turns the view model's success and failure callbacks into a
            // Task. The success callback completes it with 0, and the failure callback faults it
            // with the exception. If neither callback is ever invoked, the task never completes.
            var completion = new TaskCompletionSource<int>();
            var window = new FileDownloadDialog(viewModel);
            viewModel.Initialize(path, version, sequence, () => completion.SetResult(0),
                e => completion.SetException(e));
            window.ShowDialog();

            // ShowDialog has already returned by this point, so the caller gets the task only
            // after the dialog has closed.
            return completion.Task;
        }

        public static Task ShowDialog(this WebEditDialogViewModel viewModel,
            WebEditFileInfo webEditFileInfo, string encryptedSandboxRootPath)
        {
            var window = new WebEditDialog(viewModel);
            // The initialization task starts before the modal dialog opens, and the caller
            // receives it only after the dialog closes.
            var task = viewModel.Initialize(webEditFileInfo, encryptedSandboxRootPath);
            window.ShowDialog();

            return task;
        }

        public static Task ShowDialog(this WebEditDialogViewModel viewModel, string filePath)
        {
            var window = new WebEditDialog(viewModel);
            // Same pattern as the overload above, with a plain file path instead of web edit file
            // information.
            var task = viewModel.Initialize(filePath);
            window.ShowDialog();

            return task;
        }
    }
}
