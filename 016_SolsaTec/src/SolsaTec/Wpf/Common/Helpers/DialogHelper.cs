/*
 * Static helpers that open the application's dialogs through Ioc.DialogService and
 * Ioc.MessageBoxService. Most methods get a view model from the service, fill or initialize it,
 * and pass a callback that sets the window's title, size and resize mode. SetWindowTitle is shared
 * by those callbacks and puts the window's TitlePrefixProperty value in front of the title when
 * one is set. Results come back from the service as int, bool or MessageBoxResult, or through
 * action callbacks that run only for particular outcomes. The kicked-out paths show an error first
 * and only then clear app data and exit, so that order must be kept.
 */
using log4net;
using Microsoft.Win32;
using SolsaTec.Common;
using SolsaTec.Wpf.Common.Extension;
using SolsaTec.Wpf.Controls.MonitorAware;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.Models.Nodes;
using SolsaTec.Wpf.Models.Nodes.Sandbox;
using SolsaTec.Wpf.ViewModels.Dialogs;
using SolsaTec.Wpf.ViewModels.Dialogs.ConflictFilesViews;
using SolsaTec.Wpf.ViewModels.Dialogs.Transferring;
using SolsaTec.Wpf.Views.Dialogs;
using SolsaTec.Wpf.Views.Dialogs.ConflictFilesView;
using SolsaTec.Wpf.Views.Dialogs.Transferring;
using Renlenia.Common;
using Renlenia.Common.Commands;
using Renlenia.Common.Models.NodeSettings;
using Renlenia.Common.Models.ShellNamespace;
using Renlenia.Sync.Core.RemoteEventsListener.Descriptors;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SolsaTec.Legacy.Common;
using Vanara.Extensions;
using Thickness = System.Windows.Thickness;

namespace SolsaTec.Wpf.Common.Helpers
{
    public static class DialogHelper
    {
        private static readonly ILog log =
            LogManager.GetLogger(typeof(DialogHelper));

        /// <summary>
        /// Gets a BasicInfoDialogViewModel initialized for the sandbox through GetBasicInfoAsync,
        /// then starts the view model's own TalkToExpiredPasscodeUserAsync without awaiting it, so
        /// this task finishes once the view model is ready.
        /// </summary>
        public static async Task TalkToExpiredPasscodeUserAsync(SandboxInfo sandboxInfo)
        {
            var basicInfo = await GetBasicInfoAsync(sandboxInfo);

            basicInfo.TalkToExpiredPasscodeUserAsync();
        }

        /// <summary>
        /// Shows a fixed kicked-out error text and title, then clears app data and exits; the
        /// message-box result is returned as an int.
        /// </summary>
        public static async Task<int> ShowKickedOutDialogAsync(KickoutEventDescriptor evt)
        {
            var title = UiStrings.MessageBox_TipTitle;
            var msg = UiStrings.Exception_KickedOutMessage;

            var ret = Ioc.MessageBoxService.ShowErrorMessage(msg, title);
            // Runs after ShowErrorMessage, so the error message comes before data is cleared and
            // the application exits.
            Ioc.App.ClearAppDataAndExit();

            return ret;
        }

        /// <summary>
        /// A non-null result means a dialog was shown and app data was cleared. Null means the
        /// exception did not qualify, and nothing else happened.
        /// </summary>
        public static async Task<MessageBoxResult?> TryShowKickedOutDialogAsync(
            string message,
            Exception errException)
        {
            // Server HTTP codes that count as being kicked out; it currently holds only
            // LowPrivilegeCode, and adding a code here makes that server error trigger the same
            // message-and-exit path.
            var watchedException = new int[]
            {
                RenleniaExceptionStatusCodes.LowPrivilegeCode,
            };

            MessageBoxResult? ret = null;
            if (errException is ServerReturnedNotOkException nsnee)
            {
                // Both conditions must hold. If the code is not listed, or
                // App.RenleniaExecutablePath does not exist, nothing is shown, nothing is cleared,
                // and null is returned.
                if (watchedException.Contains(nsnee.HttpCode) &&
                    File.Exists(App.RenleniaExecutablePath))
                {
                    var title = UiStrings.MessageBox_TipTitle;
                    // The caller's message is shown unchanged; the callback gives the error window
                    // a prefixed title, a fixed width of 600, a height fitted to content and no
                    // resizing.
                    ret = Ioc.MessageBoxService.ShowErrorMessage(message, title,
                        MessageBoxButton.OK, MessageBoxImage.Error,
                        MessageBoxResult.OK, excCallback: (dialog) =>
                        {
                            SetWindowTitle(dialog, UiStrings.MessageBox_TipTitle);
                            dialog.SizeToContent = SizeToContent.Height;
                            dialog.ResizeMode = ResizeMode.NoResize;
                            dialog.Width = 600;
                        });

                    Ioc.App.ClearAppDataAndExit();
                }
            }

            return ret;
        }

        /// <summary>
        /// Tries the personal-space handler first and then the sandbox handler; a non-null result
        /// means that handler showed a dialog, and it stops the chain. If both return null the
        /// exception is neither shown nor rethrown. A new handler would follow the same
        /// check-and-return pattern.
        /// </summary>
        public static async Task TryShowableExceptionHandlerAsync(Exception exc)
        {
            var ret = await TryShowablePersonalSpaceExceptionHandlerAsync(exc);
            if (ret != null)
            {
                return;
            }
            ret = await TryShowableSandboxExceptionHandlerAsync(exc);
            if (ret != null)
            {
                return;
            }
        }

        /// <summary>
        /// Matches exc.Message by exact, case-sensitive equality against DirectoryNotExistedMessage
        /// or the literal "Missing parent"; a message with extra text or different casing returns
        /// null. When it matches, the user sees the fixed Exception_SyncSandboxFatal text with an
        /// Information icon, not the exception's own message.
        /// </summary>
        public static async Task<MessageBoxResult?> TryShowableSandboxExceptionHandlerAsync(
            Exception exc)
        {
            var excMsg = exc.Message;
            var title = UiStrings.MessageBox_TipTitle;
            var msg = UiStrings.Exception_SyncSandboxFatal;
            MessageBoxResult? ret = null;
            if (excMsg == RenleniaExceptionMessages.DirectoryNotExistedMessage ||
                excMsg == "Missing parent")
            {
                ret = Ioc.MessageBoxService.ShowErrorMessage(msg, title,
                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }

            return ret;
        }

        /// <summary>
        /// Builds the basic-info view model for the sandbox and shows it; whatever result the
        /// dialog reports, the callback closes Ioc.DialogContext.
        /// </summary>
        public static async Task ShowBasicInfoDialogAsync(SandboxInfo sandboxInfo)
        {
            var basicInfo = await GetBasicInfoAsync(sandboxInfo);

            basicInfo.ShowBasicInfoDialog(ret =>
            {
                Ioc.DialogContext.Close();
            });
        }

        /// <summary>
        /// Asks the dialog service for a BasicInfoDialogViewModel and passes an initializer that
        /// calls InitializeAsync with the sandbox and a null second argument. Both
        /// TalkToExpiredPasscodeUserAsync and ShowBasicInfoDialogAsync start here.
        /// </summary>
        public static async Task<BasicInfoDialogViewModel> GetBasicInfoAsync(
            SandboxInfo sandboxInfo)
        {
            return await Ioc.DialogService.GetViewModelAsync<BasicInfoDialogViewModel>(
                async basicInfo => await basicInfo.InitializeAsync(sandboxInfo, null));
        }

        /// <summary>
        /// Passes the view model straight to the service and returns its int result unchanged.
        /// </summary>
        public static async Task<int> ShowDialogAsync(DialogViewModelBase dlg)
        {
            return await Ioc.DialogService.ShowDialogAsync(dlg);
        }

        public static async Task ShowAboutDialogAsync()
        {
            // The About window has a fixed width of 600, a height fitted to content, and cannot be
            // resized.
            await Ioc.DialogService.ShowDialogAsync<AboutDialogViewModel>(view =>
            {
                SetWindowTitle(view, UiStrings.MessageBox_TipTitle);
                view.SizeToContent = SizeToContent.Height;
                view.ResizeMode = ResizeMode.NoResize;
                view.Width = 600;
            });
        }

        /// <summary>
        /// Show a dialog in which you can view all locked files which can't be updated
        /// </summary>
        /// <param name="sandboxInfo">The sandbox that you switch to view lock files.
        ///  If null value is given, it will use the default sandbox</param>
        public static async Task ShowLockedFilesDialogAsync(SandboxInfo sandboxInfo)
        {
            var vm = await Ioc.DialogService.GetViewModelAsync<LockedFilesDialogViewModel>();
            // Assigned before InitializeAsync runs, so initialization works on the chosen sandbox;
            // swapping these two steps would initialize with whatever SandboxInfo the view model
            // held before.
            vm.SandboxInfo = sandboxInfo;

            await vm.InitializeAsync();

            // SizeToContent.Manual makes the explicit sizes apply: the window opens at 560x400 and
            // the user can resize it between 450x300 and 1000x800.
            Ioc.DialogService.ShowDialog(vm, view =>
            {
                SetWindowTitle(view, UiStrings.SyncFoldersTab_ViewLockedFiles);
                {
                    view.SizeToContent = SizeToContent.Manual;
                    view.Height = 400;
                    view.Width = 560;
                    view.MinWidth = 450;
                    view.MinHeight = 300;
                    view.MaxWidth = 1000;
                    view.MaxHeight = 800;
                }
            });
        }

        /// <summary>
        /// Confirm if cleanup operation should be applied to the given cache.
        /// <returns>The value that user's operation selected</returns>
        /// </summary>
        public static async Task<MessageBoxResult> ConfirmCleanupPlaceholderAsync(CacheStatus cache)
        {
            var vm = await Ioc.DialogService.GetViewModelAsync<CleanupPlaceholderDialogViewModel>();
            // CacheStatus is set before the dialog is shown so the view can bind to it.
            // CanMinimize allows minimizing but not resizing, and the height follows the content
            // at a width of 410.
            vm.CacheStatus = cache;
            return await Ioc.DialogService.ShowDialogAsync<CleanupPlaceholderDialog>(vm, view =>
            {
                SetWindowTitle(view,
                    UiStrings.CleanupPlaceholderCacheDialog_WindowsTitle);
                view.ResizeMode = ResizeMode.CanMinimize;
                view.Width = 410;
                view.SizeToContent = SizeToContent.Height;
            });
        }

        /// <summary>
        /// Show the dialog which allows user to confirm network configuration changes
        /// with given confirm action
        /// </summary>
        /// <param name="action">The action that you want to confirm with</param>
        public static async Task ConfirmNetworkConfigAsync(Action action)
        {
            // Resolves the confirmation view model and hands it to the internal overload, which
            // shows the dialog and decides whether to run the action.
            var vm = await Ioc.DialogService.GetViewModelAsync<NetworkSwitchNodesConfirmationDialogViewModel>();

            ConfirmNetworkConfigAsync(vm, action);
        }

        /// <summary>
        /// The dialog result is compared with the Save button's display text, so the action runs
        /// only when the result equals vm.SaveBtn.Text. Closing the window or choosing any other
        /// button does nothing.
        /// </summary>
        internal static void ConfirmNetworkConfigAsync(
            NetworkSwitchNodesConfirmationDialogViewModel vm,
            Action action)
        {
            Ioc.DialogService.ShowDialog(vm, view =>
            {
                SetWindowTitle(view, UiStrings.Network_SwitchNodes);
                view.ResizeMode = ResizeMode.NoResize;
                view.Width = 500;
                view.SizeToContent = SizeToContent.Height;
            }, (ret) =>
            {
                if (ret == vm.SaveBtn.Text)
                {
                    action.Invoke();
                }
            });
        }

        /// <summary>
        /// Show the dialog for signing in using the trial user with the reason of why the user needed to sign in again.
        /// </summary>
        /// <returns>Return the user's response.</returns>
        public static async Task<bool> SignInAgainAsync()
        {
            var vm = await Ioc.DialogService.GetViewModelAsync<SignInDialogViewModel>();
            // A fixed 360x438 window with Manual sizing and no resizing. It is shown in the
            // taskbar with a title bar and a close button.
            var ret = Ioc.DialogService.ShowDialog(vm, view =>
            {
                SetWindowTitle(view, UiStrings.SignInDialog_WindowTitle);
                view.SizeToContent = SizeToContent.Manual;
                view.ResizeMode = ResizeMode.NoResize;
                view.ShowInTaskbar = true;
                view.ShowTitleBar = true;
                view.ShowCloseButton = true;
                view.Width = 360;
                view.Height = 438;
            });

            return ret != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Show the Fix disk error dialog with the window title and message.
        /// </summary>
        public static bool ShowFixDiskErrorDialog(FixDiskErrorDialogViewModel dlg, Action action)
        {
            return Ioc.DialogService.ShowDialog(dlg, _ =>
            {
                SetWindowTitle(_, UiStrings.FixDiskErrorDialog_WindowTitle);
                _.ResizeMode = ResizeMode.NoResize;
                _.Topmost = true;
            }, _ =>
            {
                if (_ is IDialogResultable r)
                {
                    if (r.DialogResult == true && r.IsFixed)
                    {
                        action();
                    }
                }
            });
        }

        /// <summary>
        /// Show upload progress dialog
        /// </summary>
        public static async Task ShowUploadProgressDialogAsync(
            UploadingProgressDialogViewModel vm,
            RenleniaPath dest,
            Action action,
            Action<Exception> errHandler)
        {
            // Links the view's Init callbacks to this method's task. On success the task completes
            // with 0; on failure the exception is set, so awaiting tcs.Task rethrows it to the
            // caller. TrySet calls ignore any callback after the first.
            var tcs = new TaskCompletionSource<int>();
            await Ioc.DialogService.ShowDialogAsync(vm, _ =>
            {
                var task = _.Init(dest.ToAbsolutePath(), () =>
                {
                    tcs.TrySetResult(0);
                }, ex =>
                {
                    tcs.TrySetException(ex);
                });
            });

            // Awaited after the dialog call, so the method returns only once Init has reported
            // success or failure; if Init never calls back, this await does not complete.
            await tcs.Task;
        }

        /// <summary>
        /// Show the access denied dialog with the dialog title.
        /// </summary>
        /// <param name="path">path</param>
        public static bool ShowAccessDeniedDialog(string path)
        {
            // The view model is initialized with the path before the window opens; only an OK
            // result gives true, and every other result gives false.
            return Ioc.DialogService.ShowDialog<AccessDeniedDialogViewModel>(_ => _.Initialize(path), _ =>
            {
                SetWindowTitle(_, UiStrings.AccessDeniedDialog_WindowTitle);
                _.ResizeMode = ResizeMode.NoResize;
                _.Topmost = true;
            }) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Progress dialog for a path, optionally a single file; returns the service's int result.
        /// </summary>
        public static async Task<int> ShowDownloadingProgressDialogAsync(
            string path,
            bool isSingleFile = false)
        {
            return await Ioc.DialogService.ShowDialogAsync<DownloadingProgressDialogViewModel>(
                vm =>
                {
                    vm.Init(path, isSingleFile);
                });
        }

        /// <summary>
        /// Same as the overload above but also passes how the file should be opened to Init.
        /// </summary>
        public static async Task<int> ShowDownloadingProgressDialogAsync(
            string path,
            FileOpenType fileOpenType,
            bool isSingleFile = false)
        {
            return await Ioc.DialogService
                .ShowDialogAsync<DownloadingProgressDialogViewModel>(vm =>
                {
                    vm.Init(path, fileOpenType, isSingleFile);
                });
        }

        /// <summary>
        /// Progress dialog driven by a CompressDataModel instead of a path.
        /// </summary>
        public static async Task<int> ShowDownloadingProgressDialogAsync(
            CompressDataModel cdm)
        {
            return await Ioc.DialogService
                .ShowDialogAsync<DownloadingProgressDialogViewModel>(vm =>
                {
                    vm.Init(cdm);
                });
        }

        /// <summary>
        /// Reads TitlePrefixProperty from the window. When it is set, its text is joined to the
        /// title with no separator, so a prefix "[Dev] " and a title "About" give "[Dev] About".
        /// When it is not set, the title is used unchanged.
        /// </summary>
        internal static void SetWindowTitle(MonitorAwareWindow dialog, string title)
        {
            var prefix = dialog.GetValue(MonitorAwareWindow.TitlePrefixProperty)?.ToString();

            if (prefix != null)
            {
                title = $@"{prefix}{title}";
            }

            dialog.Title = title;
        }

        /// <summary>
        /// Resolves a view model of type T and shows it under the given window title, with a height
        /// fitted to content, no resizing and no taskbar entry; the service's int result is
        /// returned.
        /// </summary>
        public static async Task<int> ShowDialog<T>(string windowTitle, string content, string btn1, string btn2, bool showInCenter = false)
            where T : ContentDialogViewModelBase
        {
            var vm = await Ioc.DialogService.GetViewModelAsync<T>();
            return Ioc.DialogService.ShowDialog(vm, view =>
            {
                SetWindowTitle(view, windowTitle);
                view.ResizeMode = ResizeMode.NoResize;
                view.SizeToContent = SizeToContent.Height;
                view.ShowInTaskbar = false;
            });
        }

        /// <summary>
        /// Show syncing exception dialog
        /// </summary>
        public static async Task<MessageBoxResult> ShowSyncExceptionDialogAsync(
            ExceptionAlert exceptionAlert)
        {
            var dlg =
                await Ioc.DialogService.GetViewModelAsync<SyncExceptionDialogViewModel>();
            // Set before ShowDialog so the dialog opens with the alert to display.
            dlg.ExceptionAlert = exceptionAlert;

            return Ioc.DialogService.ShowDialog(dlg, view =>
            {
                SetWindowTitle(view, UiStrings.SyncExceptionDialog_Title);
                view.SizeToContent = SizeToContent.Height;
                view.ResizeMode = ResizeMode.NoResize;
                view.Width = 500;
            });
        }

        public static async Task<MessageBoxResult> ShowMessageWithOptionAsync(
            string msg,
            string optMsg,
            string title)
        {
            var vm = await Ioc.DialogService
                .GetViewModelAsync<MessageBoxWithOptionDialogViewModel>();
            // Both texts are assigned before showing. The window uses the MessageBox_RenleniaTilte
            // string as its title, is 500 wide, stays on top and cannot be resized.
            vm.Msg = msg;
            vm.OptMsg = optMsg;
            return Ioc.DialogService.ShowDialog(vm, view =>
            {
                SetWindowTitle(view, UiStrings.MessageBox_RenleniaTilte);
                view.SizeToContent = SizeToContent.Height;
                view.ResizeMode = ResizeMode.NoResize;
                view.Width = 500;
                view.Topmost = true;
            });
        }

        /// <summary>
        /// Show history view dialog
        /// </summary>
        public static async Task ShowFileHistoryViewerDialog(RenleniaPath path)
        {
            // The initializer awaits InitializeAsync with the path; the window opens at 560x400
            // and can be resized between 450x300 and 1000x800.
            Ioc.DialogService.ShowDialog<FileHistoriesDialogViewModel>(async vm => await vm.InitializeAsync(path), view =>
            {
                SetWindowTitle(view, UiStrings.FileHistoryDialog_HistoryDialogTitle);
                {
                    view.SizeToContent = SizeToContent.Manual;
                    view.Height = 400;
                    view.Width = 560;
                    view.MinWidth = 450;
                    view.MinHeight = 300;
                    view.MaxWidth = 1000;
                    view.MaxHeight = 800;
                }
            });
        }

        /// <summary>
        /// Show conflict files dialog
        /// </summary>
        public static async Task ShowConflictFilesDialog()
        {
            // The view model's InitializeAsync runs as the initializer; the window is 650x400 and
            // can be resized between 600x300 and 1000x800, wider than the locked-files and history
            // dialogs.
            Ioc.DialogService.ShowDialog<ConflictFilesDialogViewModel>(async vm => await vm.InitializeAsync(), _view =>
            {
                SetWindowTitle(_view, UiStrings.ConflictFiles_DialogTitle);
                _view.SizeToContent = SizeToContent.Manual;
                _view.Height = 400;
                _view.Width = 650;
                _view.MinWidth = 600;
                _view.MinHeight = 300;
                _view.MaxWidth = 1000;
                _view.MaxHeight = 800;
            });
        }

        /// <summary>
        /// 显示当前账户的云端文件夹列表
        /// </summary>
        public static async Task ShowCloudFolderListDialogAsync()
        {
            var vm = await Ioc.DialogService.GetViewModelAsync<CloudFolderListDialogViewModel>();

            // The view model is resolved before the window is configured, which lets the
            // configuration callback reach it through the captured vm.
            Ioc.DialogService.ShowDialog(vm, _view =>
            {
                SetWindowTitle(_view, UiStrings.CloudFolderListDialog_Title);
                _view.SizeToContent = SizeToContent.Manual;
                _view.Height = 400;
                _view.Width = 560d;
                _view.MinWidth = 450d;
                _view.MinHeight = 300d;
                _view.MaxWidth = 1000d;
                _view.MaxHeight = 800d;

                // Items are loaded inside the configuration callback, after the window size is
                // set, not before ShowDialog is called as the diff dialog does.
                vm.InitializeItems();
            });
        }

        /// <summary>
        /// Show contacts management dialog
        /// </summary>
        public static async Task ShowContactsDialogAsync()
        {
            // Same sizing as the conflict-files dialog: 650x400, resizable between 600x300 and
            // 1000x800.
            Ioc.DialogService.ShowDialog<ContactsDialogViewModel>(async vm => await vm.InitializeAsync(), _view =>
            {
                SetWindowTitle(_view, UiStrings.Contacts_ContactsDialogTitle);
                _view.SizeToContent = SizeToContent.Manual;
                _view.Height = 400;
                _view.Width = 650;
                _view.MinWidth = 600;
                _view.MinHeight = 300;
                _view.MaxWidth = 1000;
                _view.MaxHeight = 800;
            });
        }

        /// <summary>
        /// Show diff files dialog
        /// </summary>
        public static async Task ShowDiffFilesDialog(AddressModel address)
        {
            var vm = await Ioc.DialogService.GetViewModelAsync<DiffFilesViewModel>();
            // Items are built from the address before the dialog opens, so the window shows them
            // from the start.
            vm.InitializeItems(address);

            // The largest dialog here: it opens at 1000x500 and can be resized between 800x500 and
            // 1200x1000.
            Ioc.DialogService.ShowDialog(vm, _view =>
            {
                SetWindowTitle(_view, UiStrings.Menu_DiffBetweenLocalAndRemote);
                {
                    _view.SizeToContent = SizeToContent.Manual;
                    _view.Height = 500;
                    _view.Width = 1000;
                    _view.MinWidth = 800;
                    _view.MinHeight = 500;
                    _view.MaxWidth = 1200;
                    _view.MaxHeight = 1000;
                }
            });
        }
    }
}
