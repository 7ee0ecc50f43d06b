/*
 * Drives a dialog where the user picks an upload destination folder. Reload sets the file name and
 * builds one lazy tree root for each sandbox the user can write to. UploadCommand validates the
 * selected folder before storing it as the dialog result and confirming.
 */
using log4net;
using MahApps.Metro.Controls;
using SolsaTec.Wpf.Controls.Dialogs;
using SolsaTec.Wpf.Infrastructure.Commands;
using SolsaTec.Wpf.Languages;
using SolsaTec.Wpf.Models;
using Renlenia.Common;
using SolsaTec.Application;
using SolsaTec.Helpers;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity;
using static Renlenia.Common.PathHelper;

namespace SolsaTec.Wpf.ViewModels.Dialogs.Transferring
{
    internal class UploadDestinationSelectionDialogViewModel : DialogViewModel
    {
        private IReadOnlyList<LazyFolderTreeNode> _folderRootCollection;
        public IReadOnlyList<LazyFolderTreeNode> FolderRootCollection
        {
            get => _folderRootCollection;
            set => SetProperty(ref _folderRootCollection, value);
        }

        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        private string _error;
        public string Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }


        public ICommand UploadCommand { get; }

        public UploadDestinationSelectionDialogViewModel(IUnityContainer container) : base(container)
        {
        UploadCommand = new RelayCommand<FolderItem>(selected =>
            {
                // Result is set before ConfirmCommand, so the dialog confirms with the chosen
                // folder already recorded.
                Result = selected;
                ConfirmCommand.Invoke();
            }, folderItem =>
            {
                // The can-execute check also sets Error, so the shown message follows each
                // re-evaluation. Checks run in order and the first failure wins: a null selection
                // reports the empty-path text without checking permissions.
                if (folderItem == null)
                {
                    Error = StringResource.DIR_SELECTOR_EMPTY_PATH_TEXT;
                    return false;
                }

                // 检查是否有可写权限
                if (!SandboxACL.HasWriteCap(folderItem.Caps))
                {
                    Error = StringResource.DONT_HAVE_PERMISSION_TO_UPLOAD;
                    return false;
                }

                // 检查路径是否正确
                if (!RenleniaPathHelper.IsServerAcceptable(folderItem.Path))
                {
                    Error = StringResource.DIR_SELECTOR_WRONG_PATH_TEXT;
                    return false;
                }

                Error = null;
                return true;
            });
        }

        public Task Reload(string fileName)
        {
            // Both assignments run on a thread-pool thread, so fetching the sandbox list does not
            // block the caller.
            return Task.Run(() =>
            {
                FileName = fileName;
                FolderRootCollection = LoadSandboxes();
            });
        }


        private static IReadOnlyList<LazyFolderTreeNode> LoadSandboxes()
        {
            // Sandboxes without write capability are dropped; each remaining one becomes a root
            // node at SandboxRootDir.
            return RenleniaSandbox.GetSandboxList().AsList().Where(i => SandboxACL.HasWriteCap(i.Caps))
                .Select(sandboxInfo => new LazyFolderTreeNode(new FolderItem(sandboxInfo, SandboxRootDir))).ToList()
                .AsReadOnly();
        }
    }
}
