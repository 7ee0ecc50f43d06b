using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using Pri.LongPath;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Asks where a sync folder goes on this computer: the parent folder is picked with
    /// SyncFolderHomeSelector and SelectedPath is that parent plus the folder's name. The callers
    /// bind and check the chosen path.
    /// </summary>
    public class SyncFolderHomeSettingDialog : Form
    {
        private readonly string folderName;
        private readonly TextBox parentTextBox;

        public SyncFolderHomeSettingDialog(string folderName, IEnumerable<object> syncedSandboxes)
            : this(folderName, null, syncedSandboxes)
        {
        }

        public SyncFolderHomeSettingDialog(string folderName, string currentPath, IEnumerable<object> syncedSandboxes)
        {
            this.folderName = folderName;
            Text = folderName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 110);

            var parent = string.IsNullOrEmpty(currentPath)
                ? DirectoryUtils.GetDefaultSyncPath()
                : Path.GetDirectoryName(currentPath);
            parentTextBox = new TextBox { Text = parent, Location = new Point(12, 14), Size = new Size(350, 20) };
            var browse = new Button { Text = "...", Location = new Point(370, 12), Size = new Size(78, 24) };
            browse.Click += (s, e) =>
            {
                string selected;
                if (new SyncFolderHomeSelector(parentTextBox.Text).SelectSyncFolderParent(out selected) == DialogResult.OK)
                {
                    parentTextBox.Text = selected;
                }
            };
            var ok = new Button { Text = LocalizedResources.OK, DialogResult = DialogResult.OK, Location = new Point(292, 74), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(373, 74), Size = new Size(75, 25) };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { parentTextBox, browse, ok, cancel });
        }

        public string SelectedPath
        {
            get { return Path.Combine(parentTextBox.Text, folderName); }
        }
    }
}
