/*
 * Handles three requests from the external interface server: opening a URL, bringing up the main
 * form, and showing an upload dialog for a shell directory. Before any form is touched, UI work is
 * moved onto the listener's own thread with InvokeRequired and BeginInvoke.
 */
using System;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System.Windows.Forms;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Exe.Upstream;
using SolsaTec.NamedPipeServerImpl;

namespace SolsaTec.Disk
{
    partial class FileSystemListener
    {
        void externalinterfaceServer_OpenCustomUrlEvent(string url)
        {
            if (InvokeRequired) {
                // Re-posts this same method to the UI thread, where InvokeRequired is false and
                // the URL is opened.
                BeginInvoke(new Action<string>(externalinterfaceServer_OpenCustomUrlEvent), url);
                return;
            }

            RenleniaHelper.OpennsUrl(url);
        }

        void externalinterfaceServer_OpenMainFormEvent()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ExternalInterfaceServer.Action(externalinterfaceServer_OpenMainFormEvent));
                return;
            }
            // The main form is only maximized when no modal view is showing.
            if (GUIContext.GetContext().ModalOnView == null) {
                mainFormContext.MaximizeForm();
            }
        }

        void externalinterfaceServer_UploadFilesEvent(string shellFullPath)
        {
            var path = shellFullPath.ToRenleniaPath();
            var node = RuntimeContext.GetContext().GetRenleniaNode(path);
            // Also false when the lookup returns null, so unknown paths end here.
            if (!(node is DirectoryRenleniaNode))
            {
                log.Info("Can not get upload directory");
                return;
            }
            // The dialog opens from the callback given to resyncForShell rather than here, so when
            // it opens depends on that resync with the OnlyUpchannel policy.
            resyncForShell(RenleniaPathHelper.AsDirectoryPath(path), SyncPolicy.OnlyUpchannel,
                delegate()
                {
                    Action showDialog = () =>
                    {
                        FileUploadDialog dialog = new FileUploadDialog(new ExternalUploadController(tempDir), node as DirectoryRenleniaNode);
                        dialog.StartPosition = FormStartPosition.CenterScreen;
                        dialog.ShowDialog();
                    };
                    if (InvokeRequired)
                    {
                        // When the callback runs off the UI thread, it posts the dialog onto the
                        // control's thread.
                        BeginInvoke(showDialog);
                        return;
                    }
                    showDialog();
                });
        }
    }
}
