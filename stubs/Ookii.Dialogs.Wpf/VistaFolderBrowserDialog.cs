// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog (the package is not served here):
// hands on to the Windows Forms folder browser.
namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        /// <summary>True when a folder was chosen, false when cancelled.</summary>
        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SelectedPath ?? "" })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
