/*
 * Runs an email second-factor sign-in step in a Windows Forms dialog. On load it shows the target
 * address, asks the server on a thread-pool thread to send the email, and starts a one-second
 * timer that keeps the retry button disabled for 60 seconds. A six-digit passcode is checked on a
 * BackgroundWorker together with the stored email and password. On success the token is saved and,
 * for a first-time sign-in, the sandbox list is fetched into Sandboxes before the dialog closes
 * with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;

namespace SolsaTec.GUI
{
    public class EmailAuthDialog : Form
    {
        private readonly string email;
        private readonly string tfaEmail;
        private readonly string password;
        private readonly bool firstTimeSignin;
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Moved 60 seconds ahead on each send; timer_Tick counts the retry button down against it.
        /// </summary>
        private DateTime deadline;
        private readonly Timer _timer;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(TwofactorAuthDialog));

        private IContainer components = null;
        private Label tip_lbl;
        private TextBox tan_txb;
        private Button auth_btn;
        private Label wait_lbl;
        private Label label1;
        private Label email_lbl;
        private Button retry_btn;
        private Label label2;
        private Label label3;
        private Label error_lbl;
        private Panel panel1;

        public EmailAuthDialog(string email, string password, bool firstTimeSignin, string tfaEmail)
        {
            this.email = email;
            this.tfaEmail = tfaEmail;
            this.password = password;
            this.firstTimeSignin = firstTimeSignin;
            InitializeComponent();

            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            // Starts as Cancel so any close other than a successful authentication reports Cancel;
            // only AuthCompleted sets OK.
            DialogResult = DialogResult.Cancel;
            // A Windows Forms timer raises Tick on the UI thread, so timer_Tick can update the
            // retry button directly.
            _timer = new Timer()
            {
                Interval = 1000,

            };
            _timer.Tick += timer_Tick;
        }

        #region 倒计时重发按钮相关

        private void timer_Tick(object sender, EventArgs e)
        {
            // With 12.7 seconds left the button reads 12, because the cast truncates. Once the
            // value reaches zero or less, the button is re-enabled and the timer stops.
            TimeSpan value = (TimeSpan)(this.deadline - DateTime.Now);
            if (value.TotalSeconds <= 0)
            {
                this.retry_btn.Text = LocalizedResources.RETRY;
                this.retry_btn.Enabled = true;
                _timer.Stop();
            }
            else
            {
                this.retry_btn.Text = string.Format(LocalizedResources.WAIT_TO_RETRY, (int)value.TotalSeconds);
            }
        }

        private void EmailAuthDialog_Load(object sender, EventArgs e)
        {
            email_lbl.Text = this.tfaEmail;
            startRetryTimer();
        }

        private void startRetryTimer()
        {
            this.retry_btn.Enabled = false;
            // Sending runs off the UI thread, and failures are only logged, so the countdown below
            // starts whether or not the email went out.
            var isQueued = System.Threading.ThreadPool.QueueUserWorkItem((_) =>
            {
                try
                {
                    AccountApi.SendExternalAuthEmail(this.email, this.password);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex);
                }
            });
            this.deadline = DateTime.Now.AddSeconds(60);
            _timer.Start();
        }

        #endregion

        private void ConfirmExternalAuth()
        {
            // Refuses a second submit, for example Enter through AcceptButton, while an earlier
            // attempt is still running.
            if (this.backgroundWorker != null)
            {
                if (this.backgroundWorker.IsBusy)
                {
                    logger.Warn("auth thread is busy");
                    return;
                }
            }

            this.error_lbl.Visible = false;
            string passcode = tan_txb.Text;
            // Only the length is checked here; tan_txb_KeyPress filters typed characters to
            // digits.
            if (tan_txb.Text.Length != 6)
            {
                DialogResult result = MessageBox.Show(LocalizedResources.PASSCODE_SHOULD_BE_SIX_NUMBER, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            tan_txb.Enabled = false;
            auth_btn.Text = LocalizedResources.AUTHENTICATING;
            auth_btn.Enabled = false;

            // A new worker is made per attempt. DoAuth runs on a worker thread, and AuthCompleted
            // runs back on the UI thread, where exceptions from DoAuth arrive as e.Error.
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.DoWork += new DoWorkEventHandler(DoAuth);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AuthCompleted);
            this.backgroundWorker.RunWorkerAsync(new LoginWorkerParam(email, password, passcode));
        }

        private void DoAuth(object sender, DoWorkEventArgs e)
        {
            LoginWorkerParam param = (LoginWorkerParam)e.Argument;
            // DoLogin throws on failure, so the user-info fetch below only happens after a
            // successful authentication.
            DoLogin(param.email, param.password, param.passcode);
            if (firstTimeSignin)
            {
                SyncSession.MarkShutdownRequested();
                var userInfo = AccountApi.GetUserInfo();
                // 将连接返回的信息组装为对象，以供调用者使用
                e.Result = userInfo.sandboxes;
            }
        }

        private void DoLogin(string username, string password, string passcode)
        {
            var result = AccountApi.Authenticate(username, password, passcode);

            // A first-time sign-in stores the user name, token and login name; otherwise the whole
            // result is handed to SigninDialog.SaveToken.
            if (firstTimeSignin)
                LoginPage.SaveUser(result.userName, result.token, username);
            else
                SigninDialog.SaveToken(result);
        }
        private void AuthCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The user may have closed the dialog before the worker finished, so no control is
            // touched then.
            if (IsDisposed) return;
            // Check for errors caught in the completion or canncel
            if (e.Error != null)
            {
                var ex = e.Error as RequestException;
                if (ex != null)
                {
                    // Any return code ordered at or above ServerError is reported as a connection
                    // failure rather than a wrong code.
                    if (ex.ReturnCode >= ReturnCode.ServerError)
                    {
                        DialogResult result = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        switch (ex.ErrorCode)
                        {
                            // A wrong passcode shows the inline red label instead of a message
                            // box; ConfirmExternalAuth hides it again on the next attempt.
                            case ErrorCode.AuthFailed:         // 用户名或密码错误
                                this.error_lbl.Visible = true;
                                break;
                            case ErrorCode.TANOutOfCompare:
                                DialogResult tan_result = MessageBox.Show(LocalizedResources.SMS_BLOCK_TEMPORARILY, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                break;
                            default:
                                logger.Error("failed to login", ex);
                                // Unrecognised error codes are rethrown from the UI-thread
                                // handler, so the input reset below does not run for them.
                                throw ex;
                        }
                    }
                }
                else if (e.Error is RemoteException)
                {
                    DialogResult result = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, LocalizedResources.FAILED_TO_AUTHENTICATE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else  // 登录报错
                {
                    logger.Error("failed to authenticate user", e.Error);
                    throw e.Error;
                }

                // Reached only for handled errors: clears the code and lets the user type a new
                // one.
                this.tan_txb.Enabled = true;
                this.tan_txb.Text = "";
                this.tan_txb.Focus();
                auth_btn.Text = LocalizedResources.AUTHENTICATE;
                auth_btn.Enabled = true;
            }
            else
            {
                if (firstTimeSignin)
                {
                    // Filled only on first-time sign-in; otherwise Sandboxes keeps its previous
                    // value, null unless set.
                    Sandboxes = (List<SandboxInfo>)e.Result;
                }

                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void confirm_btn_Click(object sender, EventArgs e)
        {
            ConfirmExternalAuth();
        }


        private void wait_lbl_Click(object sender, EventArgs e)
        {
            // open user devices management page in default browser
            var isOpened = WebLinks.OpenUrl(Config.USER_DEVICES_MANAGE_URL);
        }

        /// <summary>
        /// Non-digit printable characters are swallowed; control characters such as Backspace still
        /// pass through.
        /// </summary>
        private void tan_txb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Read by the caller after the dialog returns OK.
        /// </summary>
        public List<SandboxInfo> Sandboxes { get; private set; }

        /// <summary>
        /// Re-sends the email and restarts the 60-second countdown with the button disabled.
        /// </summary>
        private void retry_btn_Click(object sender, EventArgs e)
        {
            startRetryTimer();
        }

        /// <summary>
        /// Stopping and unhooking the timer keeps a late tick from writing to a closing form.
        /// </summary>
        private void EmailAuthDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= timer_Tick;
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Also makes auth_btn the AcceptButton, so Enter in the passcode box submits it.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EmailAuthDialog));
            this.tip_lbl = new Label();
            this.tan_txb = new TextBox();
            this.auth_btn = new Button();
            this.wait_lbl = new Label();
            this.label1 = new Label();
            this.email_lbl = new Label();
            this.retry_btn = new Button();
            this.label2 = new Label();
            this.label3 = new Label();
            this.error_lbl = new Label();
            this.panel1 = new Panel();
            this.SuspendLayout();
            // 
            // tip_lbl
            // 
            resources.ApplyResources(this.tip_lbl, "tip_lbl");
            this.tip_lbl.Name = "tip_lbl";
            // 
            // tan_txb
            // 
            resources.ApplyResources(this.tan_txb, "tan_txb");
            this.tan_txb.Name = "tan_txb";
            this.tan_txb.KeyPress += new KeyPressEventHandler(this.tan_txb_KeyPress);
            // 
            // auth_btn
            // 
            resources.ApplyResources(this.auth_btn, "auth_btn");
            this.auth_btn.Name = "auth_btn";
            this.auth_btn.UseVisualStyleBackColor = true;
            this.auth_btn.Click += new EventHandler(this.confirm_btn_Click);
            // 
            // wait_lbl
            // 
            resources.ApplyResources(this.wait_lbl, "wait_lbl");
            this.wait_lbl.BackColor = Color.White;
            this.wait_lbl.Cursor = Cursors.Hand;
            this.wait_lbl.ForeColor = Color.Blue;
            this.wait_lbl.Name = "wait_lbl";
            this.wait_lbl.Click += new EventHandler(this.wait_lbl_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // email_lbl
            // 
            resources.ApplyResources(this.email_lbl, "email_lbl");
            this.email_lbl.Name = "email_lbl";
            // 
            // retry_btn
            // 
            resources.ApplyResources(this.retry_btn, "retry_btn");
            this.retry_btn.Name = "retry_btn";
            this.retry_btn.UseVisualStyleBackColor = true;
            this.retry_btn.Click += new EventHandler(this.retry_btn_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // error_lbl
            // 
            resources.ApplyResources(this.error_lbl, "error_lbl");
            this.error_lbl.ForeColor = Color.Red;
            this.error_lbl.Name = "error_lbl";
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = LocalizedResources.email1;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // EmailAuthDialog
            // 
            this.AcceptButton = this.auth_btn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.error_lbl);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.retry_btn);
            this.Controls.Add(this.email_lbl);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.wait_lbl);
            this.Controls.Add(this.auth_btn);
            this.Controls.Add(this.tan_txb);
            this.Controls.Add(this.tip_lbl);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EmailAuthDialog";
            this.FormClosing += new FormClosingEventHandler(this.EmailAuthDialog_FormClosing);
            this.Load += new EventHandler(this.EmailAuthDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

}
