using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.DAO;
using SolsaTec.Helpers;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Pop-up above the tray asking whether the client should start with the system: Yes turns
    /// autostart on and stores it; No stops the prompt from coming back.
    /// </summary>
    public class AutoStartPromptNotifier : UI.TaskbarNotifier
    {
        private const int NotifierWidth = 300;
        private const int NotifierHeight = 130;

        public AutoStartPromptNotifier()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            var title = new Label { Text = LocalizedResources.AUTO_START, Font = new Font(Font, FontStyle.Bold), Location = new Point(12, 10), AutoSize = true };
            var detail = new Label { Text = LocalizedResources.AUTO_START_DETAIL, Location = new Point(12, 34), Size = new Size(276, 50) };
            var yes = new Button { Text = LocalizedResources.OK, Location = new Point(132, 94), Size = new Size(75, 25) };
            var no = new Button { Text = LocalizedResources.CANCEL, Location = new Point(213, 94), Size = new Size(75, 25) };
            yes.Click += (s, e) =>
            {
                PropertyDAO.Save(RenleniaDb.Instance, NSPropertyKey.RenleniaApp, NSPropertyKey.RenleniaApp_IsAutoStart,
                    AutoStarter.SetAutoStart());
                Close();
            };
            no.Click += (s, e) =>
            {
                PropertyDAO.Save(RenleniaDb.Instance, NSPropertyKey.RenleniaApp, NSPropertyKey.RenleniaApp_IsPromptAutoStart, false);
                Close();
            };
            Controls.AddRange(new Control[] { title, detail, yes, no });
        }

        /// <summary>
        /// Shows the prompt in the corner of the primary screen's work area.
        /// </summary>
        public void ShowNotifier()
        {
            ShowNotifier(Screen.PrimaryScreen.WorkingArea);
        }

        public override void ShowNotifier(Rectangle workingArea)
        {
            InitParam(workingArea, NotifierWidth, NotifierHeight);
            ShowNotifier(500, 15000, 500);
        }
    }
}
