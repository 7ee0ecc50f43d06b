using System;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The proxy settings as a dialog of their own (opened from the sign-in and sign-up pages);
    /// ProxyConfigDelegate loads them from the database and saves them on OK.
    /// </summary>
    public class ProxyConfigDialog : Form
    {
        private readonly ProxyConfigPage page = new ProxyConfigPage { Dock = DockStyle.Fill };

        public ProxyConfigDialog()
        {
            Text = LocalizedResources.RENLENIA;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 230);
            var ok = new Button { Text = LocalizedResources.OK, DialogResult = DialogResult.OK, Location = new Point(190, 195), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(275, 195), Size = new Size(75, 25) };
            ok.Click += (s, e) => page.Delegate.ApplyIfChanged();
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(ok);
            Controls.Add(cancel);
            Controls.Add(page);
        }
    }

    /// <summary>
    /// The proxy fields ProxyConfigDelegate works on, shared by ProxyConfigDialog and the
    /// network tab of ConfigurationForm.
    /// </summary>
    internal class ProxyConfigPage : UserControl
    {
        public ProxyConfigPage()
        {
            var useProxy = new CheckBox { Text = "Proxy", Location = new Point(12, 12), AutoSize = true };
            var addressLabel = new Label { Text = "Address", Location = new Point(30, 42), AutoSize = true };
            var address = new TextBox { Location = new Point(130, 40), Size = new Size(210, 20) };
            var portLabel = new Label { Text = "Port", Location = new Point(30, 70), AutoSize = true };
            var port = new TextBox { Location = new Point(130, 68), Size = new Size(80, 20) };
            var useCredentials = new CheckBox { Text = "Authentication", Location = new Point(30, 98), AutoSize = true };
            var userNameLabel = new Label { Text = "User", Location = new Point(48, 128), AutoSize = true };
            var userName = new TextBox { Location = new Point(130, 126), Size = new Size(210, 20) };
            var passwordLabel = new Label { Text = "Password", Location = new Point(48, 156), AutoSize = true };
            var password = new TextBox { Location = new Point(130, 154), Size = new Size(210, 20), UseSystemPasswordChar = true };
            Controls.AddRange(new Control[] { useProxy, addressLabel, address, portLabel, port, useCredentials,
                userNameLabel, userName, passwordLabel, password });
            Delegate = new ProxyConfigDelegate(useProxy, addressLabel, address, portLabel, port,
                useCredentials, userNameLabel, userName, passwordLabel, password);
            Delegate.InitFromDB();
        }

        public ProxyConfigDelegate Delegate { get; private set; }
    }
}
