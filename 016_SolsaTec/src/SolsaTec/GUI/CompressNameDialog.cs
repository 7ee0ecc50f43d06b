using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Resources;
using Pri.LongPath;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Asks for the name of the zip to make from the chosen files and folders; it starts as the
    /// first item's name. FileName holds the name when the dialog closes with OK.
    /// </summary>
    public class CompressNameDialog : Form
    {
        private readonly TextBox nameTextBox;

        public CompressNameDialog(List<string> compressFiles, List<string> compressFolders)
        {
            Text = LocalizedResources.RENLENIA;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 80);
            var first = (compressFiles ?? new List<string>()).Concat(compressFolders ?? new List<string>()).FirstOrDefault();
            var name = first == null ? "" : Path.GetFileNameWithoutExtension(first.TrimEnd('\\', '/'));
            nameTextBox = new TextBox { Text = name + ".zip", Location = new Point(12, 12), Size = new Size(336, 20) };
            var ok = new Button { Text = LocalizedResources.OK, DialogResult = DialogResult.OK, Location = new Point(192, 44), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(273, 44), Size = new Size(75, 25) };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { nameTextBox, ok, cancel });
        }

        public string FileName
        {
            get { return nameTextBox.Text.Trim(); }
        }
    }
}
