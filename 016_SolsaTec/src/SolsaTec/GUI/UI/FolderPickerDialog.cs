using System.Windows.Forms;

namespace SolsaTec.GUI {
    /// <summary>
    /// Lets the user pick a local folder; the chosen path comes back through PickFolder.
    /// </summary>
    public class FolderPickerDialog {
        public string SelectedPath { get; set; }

        public DialogResult PickFolder(out string path) {
            using (var dialog = new FolderBrowserDialog()) {
                dialog.ShowNewFolderButton = true;
                if (!string.IsNullOrEmpty(SelectedPath)) {
                    dialog.SelectedPath = SelectedPath;
                }
                var result = dialog.ShowDialog();
                path = result == DialogResult.OK ? dialog.SelectedPath : null;
                if (path != null) {
                    SelectedPath = path;
                }
                return result;
            }
        }
    }
}
