using System.Drawing;
using System.Windows.Forms;
using SolsaTec.Wpf.Languages;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Asked when a sync folder is to be placed in a folder that already holds files: "merge"
    /// keeps the folder and its content (DialogResult.No), "change path" goes back to choosing
    /// another location (DialogResult.Yes).
    /// </summary>
    public class FolderExistsNoticeDialog : Form
    {
        public FolderExistsNoticeDialog(string localPath, string sandboxName)
        {
            Text = UiStringResource.FolderExistsNoticeDialog_Title;
            Icon = RenleniaIcons.GetAppIconResource();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 150);
            var subtitle = new Label { Text = UiStringResource.FolderExistsNoticeDialog_Subtitle, AutoSize = false, Location = new Point(12, 12), Size = new Size(376, 20) };
            var content = new Label
            {
                Text = string.Format(UiStringResource.FolderExistsNoticeDialog_ContentFormat, localPath, sandboxName),
                AutoSize = false,
                Location = new Point(12, 38),
                Size = new Size(376, 60)
            };
            var merge = new Button { Text = UiStringResource.FolderExistsNoticeDialog_ButtonMerge, DialogResult = DialogResult.No, Location = new Point(182, 113), Size = new Size(100, 25) };
            var changePath = new Button { Text = UiStringResource.FolderExistsNoticeDialog_ButtonChangePath, DialogResult = DialogResult.Yes, Location = new Point(288, 113), Size = new Size(100, 25) };
            AcceptButton = changePath;
            CancelButton = changePath;
            Controls.AddRange(new Control[] { subtitle, content, merge, changePath });
        }
    }
}
