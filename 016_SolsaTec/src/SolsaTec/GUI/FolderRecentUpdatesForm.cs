using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using Pri.LongPath;
using SolsaTec.GUI.MainFormControl;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The most recent updates inside one sync folder, shown by the recent-updates panel of the
    /// main window with that folder selected.
    /// </summary>
    public class FolderRecentUpdatesForm : Form
    {
        public FolderRecentUpdatesForm(string folderPath)
        {
            Text = Path.GetFileName(folderPath) + " - " + LocalizedResources.RENLENIA;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 480);
            BackColor = MainForm.COLOR_BG;
            Controls.Add(new RecentUpdatePanel(folderPath) { Dock = DockStyle.Fill });
        }
    }
}
