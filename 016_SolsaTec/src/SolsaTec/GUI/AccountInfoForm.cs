using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// "My account" from the main window: the account panel (plan, quota, expiry) on its own.
    /// </summary>
    public class AccountInfoForm : Form
    {
        public AccountInfoForm()
        {
            Text = LocalizedResources.RENLENIA;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 320);
            Controls.Add(new AccountInfoPanel { Dock = DockStyle.Fill });
        }
    }
}
