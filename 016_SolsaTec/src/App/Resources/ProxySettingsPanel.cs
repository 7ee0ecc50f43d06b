/*
 * Binds ten caller-supplied WinForms controls into a proxy settings form backed by the Proxy entry
 * of the shared NsConfig instance. The constructor clears and disables the fields, then wires the
 * two checkboxes so that checking one enables its fields and fills them from the saved values, and
 * unchecking clears them. LoadSettings copies the stored proxy into the saved fields and
 * repopulates the form. TrySaveSettings reads the form back, returns false when nothing changed,
 * and validates the port and address with warning dialogs and ProxySettingsException. It then
 * writes the new values to both the saved fields and the config.
 */
using System;
using System.Windows.Forms;
using System.Net;
using SyvoNor.Utils;
using log4net;

namespace App.Resources
{
    class ProxySettingsPanel
    {
        private readonly CheckBox proxyEnabledCheckBox;
        private readonly Label addressLabel;
        private readonly TextBox addressTextBox;

        private readonly Label portLabel;
        private readonly TextBox portTextBox;

        private readonly CheckBox credentialsCheckBox;
        private readonly Label userNameLabel;
        private readonly TextBox userNameTextBox;

        private readonly Label passwordLabel;
        private readonly TextBox passwordTextBox;

        /// <summary>
        /// These five fields are the last loaded or saved values, and they serve two roles: they
        /// refill the boxes when a checkbox is re-checked, and they are the baseline
        /// TrySaveSettings compares against. Unchecking clears the boxes but not these fields, so
        /// re-checking shows the last saved values rather than what the user had typed.
        /// </summary>
        private Boolean savedEnabled;
        private string savedAddress = "";
        private string savedPort = "";
        private string savedUserName = "";
        private string savedPassword = "";

        /// <summary>
        /// Raised by TrySaveSettings only after the user has already seen a warning dialog; its
        /// message is a short fixed English text.
        /// </summary>
        public class ProxySettingsException : Exception
        {
            public ProxySettingsException(String message) : base(message)
            {
            }
        }

        public ProxySettingsPanel(CheckBox proxyEnabledCheckBox,
                                           Label addressLabel,
                                           TextBox addressTextBox,
                                           Label portLabel,
                                           TextBox portTextBox,
                                           CheckBox credentialsCheckBox,
                                           Label userNameLabel,
                                           TextBox userNameTextBox,
                                           Label passwordLabel,
                                           TextBox passwordTextBox)
        {
            this.proxyEnabledCheckBox = proxyEnabledCheckBox;
            this.addressLabel = addressLabel;
            this.addressTextBox = addressTextBox;
            this.portLabel = portLabel;
            this.portTextBox = portTextBox;
            this.credentialsCheckBox = credentialsCheckBox;
            this.userNameLabel = userNameLabel;
            this.userNameTextBox = userNameTextBox;
            this.passwordLabel = passwordLabel;
            this.passwordTextBox = passwordTextBox;

            // Runs before the handlers below are attached, so unchecking the boxes here triggers
            // no Enable or Disable call.
            ResetWidgets();

            // Setting Checked from code also raises this event, so the assignment in LoadSettings
            // already runs EnableProxy before that method's own explicit call.
            proxyEnabledCheckBox.CheckStateChanged += delegate(Object sender,
                                           EventArgs e)
                                    {
                                        if (proxyEnabledCheckBox.Checked)
                                            EnableProxy();
                                        else
                                            DisableProxy();
                                    };

            credentialsCheckBox.CheckStateChanged += delegate(Object sender,
                                           EventArgs e)
                                    {
                                        if (credentialsCheckBox.Checked)
                                            EnableProxyCredentials();
                                        else
                                            DisableProxyCredentials();
                                    };
        }

        /// <summary>
        /// Only the proxy checkbox is left usable; every other control is disabled and emptied.
        /// </summary>
        void ResetWidgets()
        {
            proxyEnabledCheckBox.Enabled = true;
            proxyEnabledCheckBox.Checked = false;

            addressLabel.Enabled = false;
            addressTextBox.Enabled = false;
            addressTextBox.Text = "";

            portLabel.Enabled = false;
            portTextBox.Enabled = false;
            portTextBox.Text = "";

            credentialsCheckBox.Enabled = false;
            credentialsCheckBox.Checked = false;
            userNameLabel.Enabled = false;
            userNameTextBox.Enabled = false;
            userNameTextBox.Text = "";
            
            passwordLabel.Enabled = false;
            passwordTextBox.Enabled = false;
            passwordTextBox.Text = "";
        }

        public void LoadSettings()
        {
            // Saved values are copied even when the proxy is disabled, so a user who later checks
            // the box sees the stored address and port.
            SolsaTec.Connection.ProxyInfo proxy = SolsaTec.Common.NsConfig.Instance.Proxy;
            savedEnabled = proxy.IsEnabled;
            savedAddress = proxy.Address;
            savedPort = proxy.Port;
            savedUserName = proxy.UserName;
            savedPassword = proxy.Password;

            // When the stored proxy is disabled, the form stays in the cleared state set by the
            // constructor.
            if (savedEnabled)
            {
                proxyEnabledCheckBox.Checked = true;
                EnableProxy();
            }
        }

        private void EnableProxy()
        {
            addressLabel.Enabled = true;
            addressTextBox.Enabled = true;
            addressTextBox.Text = savedAddress;

            portLabel.Enabled = true;
            portTextBox.Enabled = true;
            portTextBox.Text = savedPort;

            credentialsCheckBox.Enabled = true;

            // The credentials box is checked automatically only when a user name was saved; its
            // handler fires on that change and also fills the credential fields.
            if (!String.IsNullOrEmpty(savedUserName))
            {
                credentialsCheckBox.Checked = true;
                EnableProxyCredentials();
            }
        }

        private void DisableProxy()
        {
            addressLabel.Enabled = false;
            addressTextBox.Enabled = false;
            addressTextBox.Text = "";

            portLabel.Enabled = false;
            portTextBox.Enabled = false;
            portTextBox.Text = "";
            
            credentialsCheckBox.Enabled = false;
            // If the box was already unchecked, no event fires, so the explicit call below still
            // clears the credential fields in that case.
            credentialsCheckBox.Checked = false;

            DisableProxyCredentials();
        }

        private void EnableProxyCredentials()
        {
            // Credentials are filled only while the proxy box is checked; both callers in this
            // class reach this point only in that state.
            Preconditions.CheckState(proxyEnabledCheckBox.Checked, "");
            userNameLabel.Enabled = true;
            userNameTextBox.Enabled = true;
            userNameTextBox.Text = savedUserName;

            passwordLabel.Enabled = true;
            passwordTextBox.Enabled = true;
            passwordTextBox.Text = savedPassword;
            
        }

        private void DisableProxyCredentials()
        {
            userNameLabel.Enabled = false;
            userNameTextBox.Enabled = false;
            userNameTextBox.Text = "";

            passwordLabel.Enabled = false;
            passwordTextBox.Enabled = false;
            passwordTextBox.Text = "";
     
        }

        public Boolean TrySaveSettings()
        {
            // The defaults describe a disabled proxy, and a value is taken only when every
            // enclosing check passes. For example, with credentials checked, user "bob" and an
            // empty password, both credential values stay empty. A checked proxy with an empty
            // address is saved as disabled.
            Boolean proxyEnable = false;
            string proxyAddr = "";
            string proxyPort = "";
            string proxyUsername = "";
            string proxyPassword = "";

            if(proxyEnabledCheckBox.Checked)
            {
                if(addressTextBox.Text.Length > 0)
                {
                    proxyEnable = true;
                    proxyAddr = addressTextBox.Text;
                    proxyPort = portTextBox.Text;

                    if(credentialsCheckBox.Checked)
                    {
                        if(userNameTextBox.Text.Length > 0)
                        {
                            if(passwordTextBox.Text.Length > 0)
                            {
                                proxyUsername = userNameTextBox.Text;
                                proxyPassword = passwordTextBox.Text;
                            }
                        }
                    }
                }
            }

            // Disabled both before and after, so there is nothing to write.
            if (!proxyEnable && !savedEnabled)
            {
                return false;
            }

            // All five values match the baseline, so the change is reported as none and the config
            // is not touched.
            if (proxyEnable == savedEnabled)
            {
                if (proxyAddr.Equals(savedAddress))
                {
                    if (proxyPort.Equals(savedPort))
                    {
                        if (proxyUsername.Equals(savedUserName) &&
                            proxyPassword.Equals(savedPassword))
                        {
                            return false;
                        }
                    }
                }
            }

            // Validation runs only when enabling; switching the proxy off skips it.
            if (proxyEnable)
            {
                if (proxyPort.Length == 0)
                {
                    DialogResult result = MessageBox.Show(
                        LocalizedResources.PROXY_PORT_IS_EMPTY,
                        LocalizedResources.PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    throw new ProxySettingsException("empty port");
                }

                try
                {
                    // The WebProxy is built only to test whether "address:port" parses, for
                    // example "proxy.local:8080", and the instance is discarded; a malformed value
                    // raises UriFormatException.
                    new WebProxy(proxyAddr + ":" + proxyPort, true);
                }
                catch (UriFormatException)
                {
                    MessageBox.Show(
                        LocalizedResources.PROXY_CONFIGUATION_WARNING_WRONG_URI_TEXT,
                        LocalizedResources.PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    throw new ProxySettingsException("uri format invalid");
                }
            }

            // The baseline is updated only after validation passes, so a thrown exception leaves
            // both these fields and the config unchanged.
            savedEnabled = proxyEnable;
            savedAddress = proxyAddr;
            savedPort = proxyPort;
            savedUserName = proxyUsername;
            savedPassword = proxyPassword;


            // A fresh ProxyInfo replaces the config entry, and true tells the caller the settings
            // were changed.
            SolsaTec.Connection.ProxyInfo newProxyInfo = new SolsaTec.Connection.ProxyInfo();
            newProxyInfo.IsEnabled = savedEnabled;
            newProxyInfo.Address = savedAddress;
            newProxyInfo.Port = savedPort;
            newProxyInfo.UserName = savedUserName;
            newProxyInfo.Password = savedPassword;

            SolsaTec.Common.NsConfig.Instance.Proxy = newProxyInfo;

            return true;
        }
    }
}
