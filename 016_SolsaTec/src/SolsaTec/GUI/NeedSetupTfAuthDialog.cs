using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The server requires two-factor sign-in for this account and it is not set up yet: the
    /// dialog says so and opens the server's setup page.
    /// </summary>
    public class NeedSetupTfAuthDialog : Form
    {
        public NeedSetupTfAuthDialog(string setupUrl)
        {
            Text = LocalizedResources.NEED_TF_AUTH;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 120);
            var message = new Label { Text = LocalizedResources.NEED_TF_AUTH_MSG, Location = new Point(12, 12), Size = new Size(376, 60) };
            var open = new Button { Text = LocalizedResources.OK, DialogResult = DialogResult.OK, Location = new Point(232, 84), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(313, 84), Size = new Size(75, 25) };
            open.Click += (s, e) => WebLinks.OpenUrl(setupUrl);
            AcceptButton = open;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { message, open, cancel });
        }
    }
}
