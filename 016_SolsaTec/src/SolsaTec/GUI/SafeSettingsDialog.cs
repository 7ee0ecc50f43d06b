/*
 * Prompts for a password, checks it with a server login on a background worker, and closes with OK
 * when the check passes. A click copies the text into passwordTxt, disables the button and starts
 * the worker. The completion handler closes the dialog and stores a hash on success or on any of
 * four listed error codes. On a RemoteException it compares against a locally stored hash instead.
 * Other handled failures show a red status and re-enable the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using App.Resources;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.Connection;

namespace SolsaTec.GUI
{
    public class SafeSettingsDialog : Form
    {
        /// <summary>
        /// True keeps the panel visible and hides label2. False hides the panel and shrinks the
        /// form.
        /// </summary>
        public bool isEnableAction;
        public BackgroundWorker bgWorker;
        /// <summary>
        /// Captured at click time and read again on completion, to store or to check the hash,
        /// since the worker only receives it as its argument.
        /// </summary>
        private string passwordTxt;
        private IContainer components;
        private Button button;
        private Button cancelBtn;
        private Label label1;
        private TextBox textBox;
        private Panel panel;
        private Label label2;
        private Label status;
        private ExLabel exLabel1;

        public SafeSettingsDialog(bool isEnableAction)
            :base()
        {
            InitializeComponent();

            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            this.isEnableAction = isEnableAction;

            if (isEnableAction)
                label2.Hide();
            else
            {
                panel.Hide();
                // Removes the height between label2's bottom and the panel's bottom. For example,
                // a panel bottom of 120 and a label2 bottom of 40 trims the form by 80 pixels.
                this.Height -= panel.Bottom - label2.Bottom;
            }

            // Handlers are attached once here. ButtonClick disables the button while the worker
            // runs, so a second start cannot be requested from it.
            this.bgWorker = new BackgroundWorker();
            bgWorker.DoWork += this.bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += this.bgWorker_RunWorkerCompleted;
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SafeSettingsDialog));

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            String password = e.Argument as String;
            // Any exception from Login arrives in the completion handler as e.Error. Returning
            // normally counts as success.
            UserLoginResponse res = AccountApi.Login(SyncSession.GetInstance().ApiEndpoint, password, null);
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The dialog can be closed by Cancel while the login is still running. In that case
            // the result is ignored.
            if (this.IsDisposed)
                return;

            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    RequestException reqEx = (RequestException)e.Error;
                    // Return codes of 500 and above are reported as a server connection failure.
                    if ((int)reqEx.ReturnCode >= 500)
                        StatusUpdate(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, true);
                    else if ("020004".Equals(reqEx.ErrorCode) || "020003".Equals(reqEx.ErrorCode) || "020005".Equals(reqEx.ErrorCode) || "020006".Equals(reqEx.ErrorCode))
                    {
                        // These four error codes end the dialog exactly like a successful login.
                        SafeSettingsComplete(true);
                        return;
                    }
                    else
                    {
                        StatusUpdate(LocalizedResources.INVALID_USER_ACCOUNT, true);
                        this.textBox.Clear();
                        this.textBox.Focus();
                    }
                }
                else if (e.Error is RemoteException)
                {
                    // Passing the local check closes the dialog without rewriting the stored hash.
                    if (PwdHashHelper.VerifyPasswordAgainstLocalDb(this.passwordTxt))
                        SafeSettingsComplete(false);
                    else
                        StatusUpdate(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, true);
                }
                else
                {
                    logger.Error("Unknown response of login: ", e.Error);
                    // Other exception types are logged and rethrown on the UI thread, so the
                    // button below is not re-enabled for them.
                    throw e.Error;
                }

                // Lets the user retry after a handled failure that left the dialog open.
                button.Enabled = true;
            }
            else {
                SafeSettingsComplete(true);
            }
        }

        /// <summary>
        /// True stores a hash of passwordTxt asynchronously before closing with OK. False closes
        /// without storing.
        /// </summary>
        private void SafeSettingsComplete(bool clearPasswordHash = true) {
            if (clearPasswordHash)
                PwdHashHelper.StorePwdHashToLocalDbAsync(this.passwordTxt);

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void CancelBtnClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ButtonClick(object sender, EventArgs e)
        {
            passwordTxt = textBox.Text;
            // Empty input is rejected here and never reaches the worker.
            if (string.IsNullOrEmpty(passwordTxt))
            {
                StatusUpdate(LocalizedResources.INVALID_INPUT_DATA, true);
                return;
            }

            StatusUpdate(LocalizedResources.AUTHENTICATING, false);
            button.Enabled = false;
            bgWorker.RunWorkerAsync(passwordTxt);
        }

        private void StatusUpdate(string message, bool highlight)
        {
            this.status.Text = message;
            // Errors are shown in red, and progress messages in the default text color.
            this.status.ForeColor = highlight ? Color.Red : SystemColors.ControlText;
        }

        /// <summary>
        /// Wired to Shown, so the caret starts in the password box.
        /// </summary>
        private void UpdatePasswordPoint(object sender, EventArgs e)
        {
            textBox.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SafeSettingsDialog));
            this.button = new Button();
            this.cancelBtn = new Button();
            this.label1 = new Label();
            this.textBox = new TextBox();
            this.panel = new Panel();
            this.exLabel1 = new ExLabel();
            this.label2 = new Label();
            this.status = new Label();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            //
            // button
            //
            resources.ApplyResources(this.button, StringTable.DecodeString(83781));
            this.button.Name = StringTable.DecodeString(83781);
            this.button.UseVisualStyleBackColor = true;
            this.button.Click += new EventHandler(this.ButtonClick);
            //
            // cancelBtn
            //
            resources.ApplyResources(this.cancelBtn, StringTable.DecodeString(83794));
            this.cancelBtn.DialogResult = DialogResult.Cancel;
            this.cancelBtn.Name = StringTable.DecodeString(83794);
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new EventHandler(this.CancelBtnClick);
            //
            // label1
            //
            resources.ApplyResources(this.label1, StringTable.DecodeString(83258));
            this.label1.Name = StringTable.DecodeString(83258);
            //
            // textBox
            //
            resources.ApplyResources(this.textBox, StringTable.DecodeString(111906));
            this.textBox.Name = StringTable.DecodeString(111906);
            //
            // panel
            //
            this.panel.Controls.Add(this.exLabel1);
            this.panel.Controls.Add(this.label1);
            resources.ApplyResources(this.panel, StringTable.DecodeString(83237));
            this.panel.Name = StringTable.DecodeString(83237);
            //
            // exLabel1
            //
            resources.ApplyResources(this.exLabel1, StringTable.DecodeString(82486));
            this.exLabel1.Name = StringTable.DecodeString(82486);
            //
            // label2
            //
            resources.ApplyResources(this.label2, StringTable.DecodeString(83279));
            this.label2.Name = StringTable.DecodeString(83279);
            //
            // status
            //
            resources.ApplyResources(this.status, StringTable.DecodeString(87433));
            this.status.Name = StringTable.DecodeString(87433);
            //
            // SafeSettingsDialog
            //
            this.AcceptButton = this.button;
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = this.cancelBtn;
            this.Controls.Add(this.status);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.button);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(111931);
            this.Shown += new EventHandler(this.UpdatePasswordPoint);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
