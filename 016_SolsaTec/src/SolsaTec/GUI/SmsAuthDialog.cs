/*
 * Windows Forms dialog that finishes a sign-in by checking a passcode sent by SMS. When the form
 * loads, it shows the phone number and asks the server for an SMS on a thread-pool thread. A
 * one-second timer then keeps the retry button disabled for 60 seconds. Clicking sign-in checks
 * that the passcode has six characters and runs the sign-in on a BackgroundWorker, which saves the
 * token. On a first-time sign-in the worker also fetches the sandbox list. The completion handler
 * runs on the UI thread. On failure it shows the error and re-enables input; on success it sets OK
 * and closes, so callers read DialogResult and Sandboxes.
 */
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SolsaTec.GUI
{
    public class SmsAuthDialog : Form
    {
        readonly string _email;
        readonly string _password;
        readonly string _phone;
        readonly bool _firstTimeSignin;
        private BackgroundWorker _authenticationWorker;
        /// <summary>
        /// Deadline after which retry is allowed again; each SMS request sets it 60 seconds ahead.
        /// </summary>
        private DateTime _storedTime;
        /// <summary>
        /// Windows Forms timer, so Tick runs on the UI thread and may update controls directly.
        /// </summary>
        private readonly System.Windows.Forms.Timer _countDownTimer;

        private IContainer components;
        private Label label1;
        private TextBox tbPasscode;
        private Button btnSignIn;
        private Label tvSmsAccount;
        private Label label2;
        private Label tvPhoneNumber;
        private Button tvRetry;
        private Label label3;
        private Label label4;
        private Label tvFormatError;
        private Panel panel1;

        public SmsAuthDialog(string email, string password, bool firstTimeSignin, string phone)
        {
            _email = email;
            _password = password;
            _phone = phone;
            _firstTimeSignin = firstTimeSignin;

            InitializeComponent();

            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            // Cancel is the default result, so any close other than a successful sign-in reports
            // Cancel; only login_Completed sets OK.
            DialogResult = DialogResult.Cancel;

            _countDownTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            _countDownTimer.Tick += countDownTimer_Tick;
        }

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(TwofactorAuthDialog));

        void countDownTimer_Tick(object sender, EventArgs e)
        {
            // Remaining wait time; for example, with 42.7 seconds left, the int cast below shows
            // 42.
            var diff = _storedTime - DateTime.Now;

            // Once the deadline has passed, the retry button is restored and the timer stopped
            // until the next request.
            if (diff.TotalSeconds <= 0)
            {

                this.tvRetry.Text = LocalizedResources.RETRY;
                tvRetry.Enabled = true;
                _countDownTimer.Stop();
            }
            else
            {
                this.tvRetry.Text = string.Format(LocalizedResources.WAIT_TO_RETRY, (int)diff.TotalSeconds);
            }
        }

        private void SmsAuthDialog_Load(object sender, EventArgs e)
        {
            tvPhoneNumber.Text = _phone;
            RequestSMSViaAuthForm();
        }

        private void RequestSMSViaAuthForm()
        {
            // Retry is disabled before the request is queued, and the 60-second countdown starts
            // at once without waiting for the server call.
            tvRetry.Enabled = false;
            ThreadPool.QueueUserWorkItem(requestSMSCallback);
            _storedTime = DateTime.Now.AddSeconds(60);
            _countDownTimer.Start();
        }

        private void requestSMSCallback(object state)
        {
            try
            {
                AccountApi.RequestSMSViaAuthForm(_email, _password);
            }
            catch(Exception exp)
            {
                // Failures are only logged, so the user sees no error and can retry once the
                // countdown ends.
                _log.Warn(exp);
            }
            
        }


        private void confirmAuthentication()
        {
            // Guards against a second submission while one is in flight, for example pressing
            // Enter twice, since btnSignIn is the AcceptButton.
            if (_authenticationWorker != null)
            {
                if (_authenticationWorker.IsBusy)
                {
                    _log.Warn("Authentication is busy");
                    return;
                }
            }

            tvFormatError.Visible = false;
            string passcode = this.tbPasscode.Text;
            if (this.tbPasscode.Text.Length != 6)
            {
                DialogResult r = MessageBox.Show(LocalizedResources.PASSCODE_SHOULD_BE_SIX_NUMBER,
                            LocalizedResources.FAILED_TO_AUTHENTICATE,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // These controls stay disabled until login_Completed restores them after a handled
            // error.
            tbPasscode.Enabled = false;
            btnSignIn.Text = LocalizedResources.AUTHENTICATING;
            btnSignIn.Enabled = false;
            this._authenticationWorker = new BackgroundWorker();
            _authenticationWorker.DoWork += new DoWorkEventHandler(login_DoWork);
            _authenticationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(login_Completed);
            // A new worker is created for each attempt. Its values travel in LoginWorkerParam, so
            // DoWork never reads controls off the UI thread.
            _authenticationWorker.RunWorkerAsync(new LoginWorkerParam(_email, _password, passcode));
        }

        /// <summary>
        /// Runs on a worker thread; any exception thrown here reaches login_Completed as e.Error.
        /// </summary>
        private void login_DoWork(object sender, DoWorkEventArgs ev)
        {
            var arg = (LoginWorkerParam)ev.Argument;
            LoginRequest(arg.email, arg.password, arg.passcode);

            // Only on a first-time sign-in is the sandbox list fetched and returned as the Result
            // for login_Completed.
            if (_firstTimeSignin == true)
            {
                SyncSession.MarkShutdownRequested();
                UserInfoBean info = AccountApi.GetUserInfo();
                ev.Result = info.sandboxes;
            }
        }

        private void LoginRequest(string email, string password, string passcode)
        {
            // A first-time sign-in saves the user name, token and email; otherwise the whole
            // response is handed to SigninDialog.SaveToken.
            UserLoginResponse response = AccountApi.SignInViaPasscode(email, password, passcode);

            if (_firstTimeSignin == true)
            {
                LoginPage.SaveUser(response.userName, response.token, email);
            }
            else
            {
                SigninDialog.SaveToken(response);
            }
        }

        private void login_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker can finish after the dialog was closed and disposed, and touching its
            // controls then would throw.
            if (this.IsDisposed)
            {
                return;
            }

            if (e.Error != null)
            {
                var error = e.Error as RequestException;
                if (null != error)
                {
                    // Status codes of 500 and above are reported as a server connection failure,
                    // for example 503. Lower codes are handled by their ErrorCode.
                    if ((int)error.ReturnCode >= 500)
                    {
                        MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER,
                    LocalizedResources.FAILED_TO_AUTHENTICATE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        switch (error.ErrorCode)
                        {
                            case ErrorCode.SMS_INVALID_PASSCODE:
                                tvFormatError.Visible = true;
                                break;
                            case ErrorCode.TEMP_ERRORCODE_SMS_BLOCKED:
                                DialogResult r = MessageBox.Show(LocalizedResources.SMS_BLOCK_TEMPORARILY,
                                    LocalizedResources.FAILED_TO_AUTHENTICATE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                break;
                            default:
                                _log.Error("Invalid Error Code", error);
                                // Unknown codes are logged and rethrown on the UI thread, so the
                                // input reset below is not reached.
                                throw error;
                        }
                    }
                }
                else if (e.Error is RemoteException)
                {
                    DialogResult r = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER,
                    LocalizedResources.FAILED_TO_AUTHENTICATE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    _log.Error("An error occured when try to login ", e.Error);
                    throw e.Error;
                }
                // clear password text box
                this.tbPasscode.Enabled = true;
                this.tbPasscode.Text = "";
                this.tbPasscode.Focus();
                this.btnSignIn.Text = LocalizedResources.AUTHENTICATE;
                this.btnSignIn.Enabled = true;
                return;
            }

            if (_firstTimeSignin == true)
            {
                // Result is only set in DoWork's first-time branch, so it is only read here under
                // the same condition.
                this.Sandboxes = (List<SandboxInfo>)e.Result;
            }


            DialogResult = DialogResult.OK;

            this.Close();
        }

        private void btnSignIn_Click(object sender, EventArgs e)
        {
            confirmAuthentication();
        }

        private void tvSmsAccount_Click(object sender, EventArgs e)
        {
            bool result = WebLinks.OpenUrl("/accounts/sms/");
        }

        private void tbPasscode_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control keys such as Backspace pass through; any other key that is not a digit is
            // discarded.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stays null unless a first-time sign-in succeeded.
        /// </summary>
        public List<SandboxInfo> Sandboxes { get; private set; }

        private void tvRetry_Click(object sender, EventArgs e)
        {
            // Sends a new SMS and restarts the 60-second countdown.
            RequestSMSViaAuthForm();
        }

        private void SmsAuthDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopping and unhooking the timer prevents a later tick from updating controls of a
            // closed form.
            if (_countDownTimer != null)
            {
                _countDownTimer.Stop();
                _countDownTimer.Tick -= countDownTimer_Tick;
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
        /// Text, sizes and positions come from the form's resources; this method also wires every
        /// event handler, including Load and FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SmsAuthDialog));
            this.label1 = new Label();
            this.tbPasscode = new TextBox();
            this.btnSignIn = new Button();
            this.tvSmsAccount = new Label();
            this.label2 = new Label();
            this.tvPhoneNumber = new Label();
            this.tvRetry = new Button();
            this.label3 = new Label();
            this.label4 = new Label();
            this.tvFormatError = new Label();
            this.panel1 = new Panel();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbPasscode
            // 
            resources.ApplyResources(this.tbPasscode, "tbPasscode");
            this.tbPasscode.Name = "tbPasscode";
            this.tbPasscode.KeyPress += new KeyPressEventHandler(this.tbPasscode_KeyPress);
            // 
            // btnSignIn
            // 
            resources.ApplyResources(this.btnSignIn, "btnSignIn");
            this.btnSignIn.Name = "btnSignIn";
            this.btnSignIn.UseVisualStyleBackColor = true;
            this.btnSignIn.Click += new EventHandler(this.btnSignIn_Click);
            // 
            // tvSmsAccount
            // 
            resources.ApplyResources(this.tvSmsAccount, "tvSmsAccount");
            this.tvSmsAccount.BackColor = Color.White;
            this.tvSmsAccount.Cursor = Cursors.Hand;
            this.tvSmsAccount.ForeColor = Color.Blue;
            this.tvSmsAccount.Name = "tvSmsAccount";
            this.tvSmsAccount.Click += new EventHandler(this.tvSmsAccount_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tvPhoneNumber
            // 
            resources.ApplyResources(this.tvPhoneNumber, "tvPhoneNumber");
            this.tvPhoneNumber.Name = "tvPhoneNumber";
            // 
            // tvRetry
            // 
            resources.ApplyResources(this.tvRetry, "tvRetry");
            this.tvRetry.Name = "tvRetry";
            this.tvRetry.UseVisualStyleBackColor = true;
            this.tvRetry.Click += new EventHandler(this.tvRetry_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tvFormatError
            // 
            resources.ApplyResources(this.tvFormatError, "tvFormatError");
            this.tvFormatError.ForeColor = Color.Red;
            this.tvFormatError.Name = "tvFormatError";
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = (Image)LocalizedResources.SMS;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // SmsAuthDialog
            // 
            this.AcceptButton = this.btnSignIn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tvFormatError);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tvRetry);
            this.Controls.Add(this.tvPhoneNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tvSmsAccount);
            this.Controls.Add(this.btnSignIn);
            this.Controls.Add(this.tbPasscode);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SmsAuthDialog";
            this.FormClosing += new FormClosingEventHandler(this.SmsAuthDialog_FormClosing);
            this.Load += new EventHandler(this.SmsAuthDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
