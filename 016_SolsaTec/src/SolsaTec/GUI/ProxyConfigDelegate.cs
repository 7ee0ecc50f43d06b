/*
 * Drives the proxy section of a settings form. It takes the use-proxy and credentials checkboxes
 * with their labels and text boxes, resets them all to disabled and empty, and then enables or
 * clears the address, port and credential fields as each checkbox changes. The saved values are
 * held in private fields and copied into the text boxes whenever a section is enabled, so
 * unchecking and rechecking shows the stored values rather than what was typed. InitFromDB loads
 * those values after construction. ApplyIfChanged reads the form, compares it with the fields,
 * validates the address and port, writes the config properties and then moves the fields to the
 * new values.
 */
using System;
using System.Windows.Forms;
using SolsaTec.Common;
using SyvoNor.Utils;
using SolsaTec.DAO;
using System.Collections.Generic;
using System.Net;
using Resources = App.Resources.LocalizedResources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// 处理代理设置界面的事件
    /// </summary>
    class ProxyConfigDelegate
    {
        private readonly CheckBox checkBox_useProxy;
        private readonly Label lbl_proxyAddress;
        private readonly TextBox txt_proxyAddress;
        private readonly Label lbl_proxyPort;
        private readonly TextBox txt_proxyPort;
        private readonly CheckBox checkBox_proxyUseCredentials;
        private readonly Label lbl_proxyUserName;
        private readonly TextBox txt_proxyUserName;
        private readonly Label lbl_proxyPassword;
        private readonly TextBox txt_proxyPassword;
        /// <summary>
        /// Last loaded or saved proxy setting. It fills the text boxes when a section is enabled
        /// and is the baseline ApplyIfChanged compares against. Until InitFromDB runs it means
        /// disabled with empty strings.
        /// </summary>
        private bool enabled;
        private String address = "";
        private String port = "";
        private String userName = "";
        private String password = "";

        public ProxyConfigDelegate(CheckBox checkBox_useProxy, Label lbl_proxyAddress, TextBox txt_proxyAddress, Label lbl_proxyPort, TextBox txt_proxyPort,
            CheckBox checkBox_proxyUseCredentials, Label lbl_proxyUserName, TextBox txt_proxyUserName, Label lbl_proxyPassword, TextBox txt_proxyPassword)
        {
            this.checkBox_useProxy = checkBox_useProxy;
            this.lbl_proxyAddress = lbl_proxyAddress;
            this.txt_proxyAddress = txt_proxyAddress;
            this.lbl_proxyPort = lbl_proxyPort;
            this.txt_proxyPort = txt_proxyPort;
            this.checkBox_proxyUseCredentials = checkBox_proxyUseCredentials;
            this.lbl_proxyUserName = lbl_proxyUserName;
            this.txt_proxyUserName = txt_proxyUserName;
            this.lbl_proxyPassword = lbl_proxyPassword;
            this.txt_proxyPassword = txt_proxyPassword;
            // The reset runs before the handlers are attached, so clearing Checked here does not
            // call OnUseProxyUnchecked.
            InitUIItems();
            checkBox_useProxy.CheckStateChanged += checkBox_useProxy_CheckStateChanged;
            checkBox_proxyUseCredentials.CheckStateChanged += checkBox_proxyUseCredentials_CheckStateChanged;
        }

        /// <summary>
        /// 初始化界面控件的状态
        /// </summary>
        private void InitUIItems()
        {
            checkBox_useProxy.Enabled = true;
            checkBox_useProxy.Checked = false;
            lbl_proxyAddress.Enabled = false;
            txt_proxyAddress.Enabled = false;
            txt_proxyAddress.Text = "";
            lbl_proxyPort.Enabled = false;
            txt_proxyPort.Enabled = false;
            txt_proxyPort.Text = "";
            checkBox_proxyUseCredentials.Enabled = false;
            checkBox_proxyUseCredentials.Checked = false;
            lbl_proxyUserName.Enabled = false;
            txt_proxyUserName.Enabled = false;
            txt_proxyUserName.Text = "";
            lbl_proxyPassword.Enabled = false;
            txt_proxyPassword.Enabled = false;
            txt_proxyPassword.Text = "";
        }

        /// <summary>
        /// 从数据库中初始化代理配置信息
        /// </summary>
        public void InitFromDB()
        {
            var setting = ProxySetting.LoadFromDB(true);
            enabled = setting.Enabled;
            address = setting.Address;
            port = setting.Port;
            userName = setting.UserName;
            password = setting.Password;

            // When the stored setting is disabled the controls are left unchanged. Otherwise,
            // checking the box also fills the address, port and, if a user name was stored, the
            // credential fields from the values just loaded.
            if (enabled)
            {
                checkBox_useProxy.Checked = true;
                OnUseProxyChecked();
            }
        }

        /// <summary>
        /// 是否使用代理发生改变
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private void checkBox_useProxy_CheckStateChanged(Object sender, EventArgs e)
        {
            if (checkBox_useProxy.Checked)
            {
                OnUseProxyChecked();
            }
            else
            {
                OnUseProxyUnchecked();
            }

        }

        /// <summary>
        /// "代理使用密码"发生变化时触发
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        private void checkBox_proxyUseCredentials_CheckStateChanged(Object sender, EventArgs e)
        {
            if (checkBox_proxyUseCredentials.Checked)
            {
                OnUseCredentialsChecked();
            }
            else
            {
                OnUseCredentialsUnchecked();
            }
        }

        /// <summary>
        /// “使用代理” 选框被选中时触发
        /// </summary>
        private void OnUseProxyChecked()
        {
            lbl_proxyAddress.Enabled = true;
            txt_proxyAddress.Enabled = true;
            txt_proxyAddress.Text = address;
            lbl_proxyPort.Enabled = true;
            txt_proxyPort.Enabled = true;
            txt_proxyPort.Text = port;
            checkBox_proxyUseCredentials.Enabled = true;
            // A stored non-empty user name checks the credentials box and fills both credential
            // fields. With an empty name the box is only enabled and keeps its current state.
            if (userName.Length > 0)
            {
                checkBox_proxyUseCredentials.Checked = true;
                OnUseCredentialsChecked();
            }
        }

        /// <summary>
        /// "使用代理" 未被选中时触发
        /// </summary>
        private void OnUseProxyUnchecked()
        {
            lbl_proxyAddress.Enabled = false;
            txt_proxyAddress.Enabled = false;
            txt_proxyAddress.Text = "";
            lbl_proxyPort.Enabled = false;
            txt_proxyPort.Enabled = false;
            txt_proxyPort.Text = "";
            checkBox_proxyUseCredentials.Enabled = false;
            // The direct call below clears the credential fields even when the box was already
            // unchecked and changing Checked raises no event.
            checkBox_proxyUseCredentials.Checked = false;
            OnUseCredentialsUnchecked();
        }

        /// <summary>
        /// “使用用户名、密码” 被选中时触发
        /// </summary>
        private void OnUseCredentialsChecked()
        {
            // Throws if reached while the use-proxy box is unchecked. The credentials box is
            // disabled in that state, so only a programmatic call can hit this.
            Preconditions.CheckState(checkBox_useProxy.Checked, "The use proxy check box is not checked");

            lbl_proxyUserName.Enabled = true;
            txt_proxyUserName.Enabled = true;
            txt_proxyUserName.Text = userName;
            lbl_proxyPassword.Enabled = true;
            txt_proxyPassword.Enabled = true;
            txt_proxyPassword.Text = password;
        }

        /// <summary>
        /// “使用用户名、密码” 未被选中时触发
        /// </summary>
        private void OnUseCredentialsUnchecked()
        {
            lbl_proxyUserName.Enabled = false;
            txt_proxyUserName.Enabled = false;
            txt_proxyUserName.Text = "";
            lbl_proxyPassword.Enabled = false;
            txt_proxyPassword.Enabled = false;
            txt_proxyPassword.Text = "";
        }

        /// <summary>
        /// 如果设置发生变化则将设置保存到数据库
        /// </summary>
        /// <returns>设置已更改则返回true</returns>
        public bool ApplyIfChanged()
        {
            // Builds the new setting from the form. A checked proxy box with an empty address
            // counts as disabled. User name and password are kept only when the credentials box is
            // checked and both are non-empty; otherwise both are stored empty.
            bool new_enabled = false;
            String new_address = "";
            String new_port = "";
            String new_userName = "";
            String new_password = "";
            if (checkBox_useProxy.Checked && txt_proxyAddress.Text.Length > 0)
            {
                new_enabled = true;
                new_address = txt_proxyAddress.Text;
                new_port = txt_proxyPort.Text;
                if (checkBox_proxyUseCredentials.Checked && txt_proxyUserName.Text.Length > 0 && txt_proxyPassword.Text.Length > 0)
                {
                    new_userName = txt_proxyUserName.Text;
                    new_password = txt_proxyPassword.Text;
                }
            }

            // Disabled both before and after means nothing to save, whatever the text boxes hold.
            if (!new_enabled && !enabled)
            {
                return false;
            }

            // Each value is compared with the stored field. For example, changing only the port
            // from 8080 to 3128 fails this test and goes on to validation and saving.
            if (new_enabled == enabled
                && new_address.Equals(address)
                && new_port.Equals(port)
                && new_userName.Equals(userName)
                && new_password.Equals(password))
            {
                return false;
            }

            // Validation runs before any write. On failure a warning dialog is shown, the
            // exception goes to the caller, and both the database and the fields stay unchanged.
            if (new_enabled)
            {
                // validate port
                if (new_port.Length == 0)
                {
                    MessageBox.Show(Resources.PROXY_PORT_IS_EMPTY,
                        Resources.PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    throw new InvalidProxySettingException("Empty proxy port");
                }

                try
                {
                    // The WebProxy object is discarded. Its constructor only parses the joined
                    // text, so host and 8080 become host:8080, and a malformed result throws
                    // UriFormatException.
                    new WebProxy(new_address + ":" + new_port, true);
                }
                catch (UriFormatException)
                {
                    MessageBox.Show(Resources.PROXY_CONFIGUATION_WARNING_WRONG_URI_TEXT,
                         Resources.PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE,
                         MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    throw new InvalidProxySettingException("Invalid proxy address or port!");
                }
            }

            // When the proxy is disabled only proxy_enabled=false is written, so the earlier
            // address, port and credentials stay in the config table while the fields below are
            // cleared to empty.
            List<Property> list = new List<Property>();
            if (new_enabled)
            {
                list.Add(new Property("proxy_enabled", "true"));
                list.Add(new Property("proxy_address", new_address));
                list.Add(new Property("proxy_port", new_port));
                list.Add(new Property("proxy_user_name", new_userName));
                list.Add(new Property("proxy_password", new_password));
            }
            else
            {
                list.Add(new Property("proxy_enabled", "false"));
            }
            // If the save throws, the fields below are not updated and the next call compares
            // against the old values again.
            PropertyDAO.BatchSave(RenleniaDb.Instance, "config", list);

            // Fields change only after a successful save, so later calls detect changes relative
            // to what was stored.
            enabled = new_enabled;
            address = new_address;
            port = new_port;
            userName = new_userName;
            password = new_password;

            return true;
        }

        /// <summary>
        /// 检测到配置错误异常
        /// </summary>
        public class InvalidProxySettingException : Exception
        {
            /// <summary>
            /// Carries the reason text. ApplyIfChanged throws it after showing the matching warning
            /// dialog.
            /// </summary>
            public InvalidProxySettingException(String msg)
                : base(msg)
            {
            }
        }
    }
}
