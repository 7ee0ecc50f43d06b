using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.ContextMenuHandle.ResourceShare
{
    /// <summary>
    /// Told after PubByEmailWindow has sent the share email (and closed): the email went out.
    /// </summary>
    public class PubEmailSendSuccessDialog : Form
    {
        public PubEmailSendSuccessDialog()
        {
            Text = LocalizedResources.RENLENIA;
            Icon = RenleniaIcons.GetAppIconResource();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 100);
            var message = new Label { Text = LocalizedResources.SUCCESS_TEXT, AutoSize = false, Location = new Point(12, 12), Size = new Size(276, 40) };
            var ok = new Button { Text = LocalizedResources.OK, DialogResult = DialogResult.OK, Location = new Point(213, 65), Size = new Size(75, 25) };
            ok.Click += (s, e) => Close();
            AcceptButton = ok;
            Controls.AddRange(new Control[] { message, ok });
        }
    }
}
