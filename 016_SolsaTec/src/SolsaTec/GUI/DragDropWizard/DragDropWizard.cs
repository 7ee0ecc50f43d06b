using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Helpers;

namespace SolsaTec.GUI.DragDropWizard
{
    /// <summary>
    /// A small window into which the user drags a file or folder from a sync folder; the
    /// dropped item is handed to SelectComplete. Items outside the sync folders are refused.
    /// </summary>
    public abstract class DragDropWizard : Form
    {
        protected Label label1;
        protected Label label2;
        protected PictureBox pic_Tips;
        protected Panel pan_DragDrop;

        protected DragDropWizard()
        {
            label1 = new Label { Location = new Point(12, 12), AutoSize = true };
            label2 = new Label { Location = new Point(12, 200), AutoSize = true };
            pic_Tips = new PictureBox { Location = new Point(12, 36), Size = new Size(64, 64), SizeMode = PictureBoxSizeMode.Zoom };
            pan_DragDrop = new Panel { Location = new Point(12, 36), Size = new Size(360, 160), BorderStyle = BorderStyle.FixedSingle, AllowDrop = true };
            pan_DragDrop.Controls.Add(pic_Tips);
            pic_Tips.Location = new Point(148, 48);
            pan_DragDrop.DragEnter += OnDragEnter;
            pan_DragDrop.DragDrop += OnDragDrop;
            ClientSize = new Size(384, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { label1, pan_DragDrop, label2 });
        }

        protected abstract void SelectComplete(RenleniaPath nsPath);

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null || paths.Length == 0)
            {
                return;
            }
            var nsPath = RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(paths[0]);
            if (nsPath == null)
            {
                MessageBox.Show(LocalizedResources.FILE_IS_NOT_SYNCED, LocalizedResources.TIPS_TITLE);
                return;
            }
            SelectComplete(nsPath);
        }
    }
}
