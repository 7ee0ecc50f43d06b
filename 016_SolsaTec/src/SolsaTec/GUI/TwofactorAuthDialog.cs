/*
 * Modal dialog that asks for a six-digit passcode and finishes a sign-in started with the email
 * and password given to the constructor. Submitting runs the login on a BackgroundWorker, which
 * calls the account API and saves the result through LoginPage or SigninDialog depending on
 * firstTimeSignin. On a first sign-in the worker also fetches the user's sandboxes. The completion
 * handler runs back on the UI thread: it either reports the error and re-enables input for another
 * try, or sets DialogResult to OK and closes. Callers read Sandboxes after an OK result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SolsaTec.GUI;
using SolsaTec.Connection;
using SolsaTec.Exceptions;
using System.Web;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Common;
using App.Resources;
using log4net;
namespace SolsaTec.GUI
{
    public class TwofactorAuthDialog : Form
    {
        private readonly string email;
        private readonly string password;
        private readonly bool firstTimeSignin;
        private readonly static ILog logger = LogManager.GetLogger(typeof(TwofactorAuthDialog));
        /// <summary>
        /// Created anew on each submit and kept so that a second submit can see the first is still
        /// running.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Set only on a successful first sign-in; stays null otherwise.
        /// </summary>
        private List<SandboxInfo> sandboxes;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label title_label;
        private System.Windows.Forms.Label description_label;
        private System.Windows.Forms.Label hint_label;
        private System.Windows.Forms.Label passcode_label;
        private System.Windows.Forms.TextBox passcode_input;
        private System.Windows.Forms.Button submit_btn;
        private System.Windows.Forms.Label cancel_link;
        private System.Windows.Forms.Panel logo_panel;

        public TwofactorAuthDialog(string email, string password, bool firstTimeSignin)
        {
            this.email = email;
            this.password = password;
            this.firstTimeSignin = firstTimeSignin;
            this.InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            // Default result, so closing from the title bar or the cancel link reports Cancel;
            // only a successful login changes it to OK.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Checks for a running worker, validates the passcode and starts the background login.
        /// Input and button are disabled before the worker starts and are re-enabled only in the
        /// error branch of worker_RunWorkerCompleted.
        /// </summary>
        private void login()
        {
            if (this.worker != null)
            {
                if (this.worker.IsBusy)
                {
                    logger.Warn("阻止重复提交");
                    return;
                }
            }

            var passcode = this.passcode_input.Text;
            // Only the length is checked here; passcode_input_KeyPress keeps typed characters to
            // digits.
            if (this.passcode_input.Text.Length != 6)
            {
                MessageBox.Show(LocalizedResources.PASSCODE_SHOULD_BE_SIX_NUMBER, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            this.passcode_input.Enabled = false;
            this.submit_btn.Text = LocalizedResources.AUTHENTICATING;
            this.submit_btn.Enabled = false;
            this.worker = new BackgroundWorker();
            this.worker.DoWork += this.worker_DoWork;
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
            this.worker.RunWorkerAsync(new LoginWorkerParam(this.email, this.password, passcode));
        }

        /// <summary>
        /// Runs off the UI thread; an exception from the API calls arrives in e.Error of the
        /// completion handler instead of propagating here.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var param = (LoginWorkerParam)e.Argument;
            this.executeLogin(param.email, param.password, param.passcode);
            // First sign-in only: marks the sync session for shutdown, then loads the user info so
            // the sandbox list becomes the worker result.
            if (this.firstTimeSignin)
            {
                SyncSession.MarkShutdownRequested();
                var user = AccountApi.GetUserInfoBean();
                e.Result = user.sandboxes;
            }
        }

        /// <summary>
        /// A first sign-in stores the user name, token and email through LoginPage; any other
        /// sign-in stores the response through SigninDialog.SaveToken.
        /// </summary>
        private void executeLogin(string email, string pass, string passcode)
        {
            var resp = AccountApi.TrySessionLogin(email, pass, passcode);
            if (this.firstTimeSignin)
            {
                LoginPage.SaveUser(resp.userName, resp.token, email);
                return;
            }

            SigninDialog.SaveToken(resp);
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The dialog may be closed while the worker runs; touching the controls of a disposed
            // form would throw, so the result is dropped.
            if (IsDisposed)
            {
                return;
            }
            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    var exception = (RequestException)e.Error;
                    // Return codes of 500 and above are reported as a server connection failure,
                    // the same message RemoteException gets.
                    if ((int)exception.ReturnCode >= 500)
                    {
                        var dialogResult = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if ("_passcode_wrong_".Equals(exception.ErrorCode))
                    {
                        // Payload holds Unix epoch milliseconds, converted to local time and
                        // formatted into the message.
                        var releaseTime = DateTimeUtils.UnixEpochMillisToLocalTime(long.Parse(exception.Payload));
                        var dr = MessageBox.Show(string.Format(LocalizedResources.PASSCODE_WRONG_TEXT, releaseTime.ToString("yyyy-MM-dd HH:mm:ss")), LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        logger.Error("Login send wechat error", e.Error);
                        // Unrecognized errors are logged and rethrown on the UI thread, so they
                        // leave the handler without resetting the input.
                        throw e.Error;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    var dlr = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    logger.Error("Login send wechat error", e.Error);
                    throw e.Error;
                }
                // Reached only after a message box was shown: clears the field and hands control
                // back for another attempt.
                this.passcode_input.Enabled = true;
                this.passcode_input.Text = "";
                var b = this.passcode_input.Focus();
                this.submit_btn.Text = LocalizedResources.AUTHENTICATE;
                this.submit_btn.Enabled = true;
                return;
            }

            if (this.firstTimeSignin)
            {
                // worker_DoWork sets Result only when firstTimeSignin, so the cast is done only
                // then.
                this.sandboxes = (List<SandboxInfo>)e.Result;
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        public List<SandboxInfo> Sandboxes
        {
            get
            {
                return this.sandboxes;
            }
        }

        private void submit_btn_Click(object sender, System.EventArgs e)
        {
            this.login();
        }

        /// <summary>
        /// Opens a link from WebLinks and closes the dialog, leaving DialogResult at Cancel.
        /// </summary>
        private void cancel_Click(object sender, System.EventArgs e)
        {
            var result = WebLinks.OpenBaseLinkA();
            Close();
        }

        /// <summary>
        /// Lets digits and control characters such as Backspace through; every other typed key is
        /// swallowed.
        /// </summary>
        private void passcode_input_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsControl(e.KeyChar))
            {
                if (!Char.IsDigit(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; control names and resources come from StringTable lookups. AcceptButton
        /// makes Enter trigger submit_btn_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TwofactorAuthDialog));
            this.title_label = new System.Windows.Forms.Label();
            this.description_label = new System.Windows.Forms.Label();
            this.hint_label = new System.Windows.Forms.Label();
            this.passcode_label = new System.Windows.Forms.Label();
            this.passcode_input = new System.Windows.Forms.TextBox();
            this.submit_btn = new System.Windows.Forms.Button();
            this.cancel_link = new System.Windows.Forms.Label();
            this.logo_panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            resources.ApplyResources(this.title_label, StringTable.DecodeString(86916));
            this.title_label.Name = StringTable.DecodeString(86916);
            resources.ApplyResources(this.description_label, StringTable.DecodeString(84347));
            this.description_label.Name = StringTable.DecodeString(84347);
            resources.ApplyResources(this.hint_label, StringTable.DecodeString(84492));
            this.hint_label.Name = StringTable.DecodeString(84492);
            resources.ApplyResources(this.passcode_label, StringTable.DecodeString(108604));
            this.passcode_label.Name = StringTable.DecodeString(108604);
            resources.ApplyResources(this.passcode_input, StringTable.DecodeString(86971));
            this.passcode_input.Name = StringTable.DecodeString(86971);
            this.passcode_input.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.passcode_input_KeyPress);
            resources.ApplyResources(this.submit_btn, StringTable.DecodeString(86996));
            this.submit_btn.Name = StringTable.DecodeString(86996);
            this.submit_btn.UseVisualStyleBackColor = true;
            this.submit_btn.Click += new System.EventHandler(this.submit_btn_Click);
            resources.ApplyResources(this.cancel_link, StringTable.DecodeString(87029));
            this.cancel_link.BackColor = System.Drawing.Color.White;
            this.cancel_link.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cancel_link.ForeColor = System.Drawing.Color.Blue;
            this.cancel_link.Name = StringTable.DecodeString(87029);
            this.cancel_link.Click += new System.EventHandler(this.cancel_Click);
            this.logo_panel.BackgroundImage = (System.Drawing.Image)LocalizedResources.google_authenticator_logo;
            resources.ApplyResources(this.logo_panel, StringTable.DecodeString(84509));
            this.logo_panel.Name = StringTable.DecodeString(84509);
            this.AcceptButton = this.submit_btn;
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.logo_panel);
            this.Controls.Add(this.cancel_link);
            this.Controls.Add(this.submit_btn);
            this.Controls.Add(this.passcode_input);
            this.Controls.Add(this.passcode_label);
            this.Controls.Add(this.hint_label);
            this.Controls.Add(this.description_label);
            this.Controls.Add(this.title_label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(108621);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
