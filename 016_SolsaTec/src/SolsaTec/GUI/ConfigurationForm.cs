using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The settings window: account (plan, quota, expiry), storage (cache) and network (proxy)
    /// tabs; OK saves the storage and proxy settings.
    /// </summary>
    public class ConfigurationForm : Form
    {
        private readonly StorageConfigPanel storagePanel = new StorageConfigPanel { Dock = DockStyle.Fill };
        private readonly ProxyConfigPage proxyPage = new ProxyConfigPage { Dock = DockStyle.Fill };

        public ConfigurationForm()
        {
            Text = LocalizedResources.RENLENIA_GUI_SETUP;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 400);

            var tabs = new TabControl { Location = new Point(8, 8), Size = new Size(464, 346) };
            tabs.TabPages.Add(NewTab("Account", new AccountInfoPanel { Dock = DockStyle.Fill }));
            tabs.TabPages.Add(NewTab("Storage", storagePanel));
            tabs.TabPages.Add(NewTab("Network", proxyPage));

            var ok = new Button { Text = LocalizedResources.OK, Location = new Point(316, 364), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(397, 364), Size = new Size(75, 25) };
            ok.Click += (s, e) =>
            {
                // A storage setting that can not be saved keeps the window open.
                if (!storagePanel.TrySave())
                {
                    return;
                }
                proxyPage.Delegate.ApplyIfChanged();
                DialogResult = DialogResult.OK;
                Close();
            };
            cancel.Click += (s, e) => Close();
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { tabs, ok, cancel });
        }

        private static TabPage NewTab(string title, Control content)
        {
            var tab = new TabPage(title);
            tab.Controls.Add(content);
            return tab;
        }
    }
}
