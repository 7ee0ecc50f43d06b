using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Shown when a self-upgrade could not install: it explains and shows the downloaded
    /// installer (TargetFile) in its folder so the user can run it by hand. One instance is
    /// reused; closing only hides it.
    /// </summary>
    public class UpgradeMeetsProblemDialog : Form
    {
        private static UpgradeMeetsProblemDialog instance;

        public static UpgradeMeetsProblemDialog Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                {
                    instance = new UpgradeMeetsProblemDialog();
                }
                return instance;
            }
        }

        public string TargetFile { get; set; }

        private UpgradeMeetsProblemDialog()
        {
            Text = LocalizedResources.MEETS_PROBLEM;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 120);
            var message = new Label { Text = LocalizedResources.UPGRADE_MEETS_PROBLEM_DESC, Location = new Point(12, 12), Size = new Size(376, 60) };
            var show = new Button { Text = LocalizedResources.OK, DialogResult = DialogResult.OK, Location = new Point(232, 84), Size = new Size(75, 25) };
            var close = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(313, 84), Size = new Size(75, 25) };
            show.Click += (s, e) =>
            {
                if (!string.IsNullOrEmpty(TargetFile))
                {
                    ShellHelper.OpenFileInExplorer(TargetFile);
                }
            };
            AcceptButton = show;
            CancelButton = close;
            Controls.AddRange(new Control[] { message, show, close });
        }
    }
}
