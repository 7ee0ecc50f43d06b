using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Lists the sync folders newly shared with the user; the button opens the sync folder
    /// manager, where they are joined or declined.
    /// </summary>
    public class NewSyncFolderNotifyWindow : Form
    {
        private readonly ListBox folderList;

        public NewSyncFolderNotifyWindow(List<SandboxInfo> newSyncFolders)
        {
            Text = LocalizedResources.NEW_SYNC_FOLDER_TITLE;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 240);
            var message = new Label { Text = LocalizedResources.NEW_SYNC_FOLDER_MSG, Location = new Point(12, 12), Size = new Size(336, 36) };
            folderList = new ListBox { Location = new Point(12, 52), Size = new Size(336, 140) };
            var manage = new Button { Text = LocalizedResources.MANAGE, Location = new Point(192, 203), Size = new Size(75, 25) };
            var close = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(273, 203), Size = new Size(75, 25) };
            manage.Click += (s, e) =>
            {
                Close();
                RenleniaGUI.Instance.SyncOpenSyncFolderMngForm(-1L);
            };
            close.Click += (s, e) => Close();
            CancelButton = close;
            Controls.AddRange(new Control[] { message, folderList, manage, close });
            UpdateUI(newSyncFolders);
        }

        public void UpdateUI(List<SandboxInfo> newSyncFolders)
        {
            folderList.BeginUpdate();
            folderList.Items.Clear();
            foreach (var info in newSyncFolders)
            {
                folderList.Items.Add(info.Name);
            }
            folderList.EndUpdate();
        }
    }
}
