/*
 * Runs a modal passcode check for a sign-in: on load it asks the server to send a passcode, then
 * counts down 60 seconds before the refresh button may request another. A six-digit passcode is
 * submitted through a BackgroundWorker, which logs in and saves the token. On a first-time sign-in
 * it also fetches the user's sandboxes. Success sets DialogResult to OK and closes the form. Known
 * server errors show a message and re-enable input, while other errors are logged and rethrown on
 * the UI thread. The timer, refresh button and resendNextMoment together form the retry throttle.
 */
using App.Resources;
using log4net;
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
    public class WeChatAuthDialog : Form
    {
        private readonly String email;
        private readonly String password;
        /// <summary>
        /// Chooses where the login token is saved and whether sandboxes are fetched after login.
        /// </summary>
        private readonly bool firstTimeSignin;
        /// <summary>
        /// A new worker is created for each submission, and its IsBusy flag blocks overlapping
        /// logins.
        /// </summary>
        private BackgroundWorker worker;
        private readonly System.Windows.Forms.Timer refreshTokenTimer;
        /// <summary>
        /// Set 60 seconds ahead by RefreshToken and read on every timer tick.
        /// </summary>
        private DateTime resendNextMoment;
        private List<SandboxInfo> sandboxes;

        private IContainer components;
        private Label errorLabel;
        private Label refreshHintLabel;
        private Button refreshButton;
        private Label passcodeLabel;
        private Button authenticateButton;
        private TextBox passcodeTextBox;
        private Label promptLabel;
        private PictureBox wechatLogoPictureBox;

        public WeChatAuthDialog(String email, String password, bool firstTimeSignin)
        {
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            this.email = email;
            this.password = password;
            this.firstTimeSignin = firstTimeSignin;
            // Starts as Cancel so that closing the form any other way reports Cancel; only a
            // successful login sets OK.
            this.DialogResult = DialogResult.Cancel;
            refreshTokenTimer = new System.Windows.Forms.Timer
            {
                Interval = 1000 // ms
            };
            // The timer is not started here; RefreshToken starts it each time a passcode is
            // requested.
            refreshTokenTimer.Tick += new EventHandler(OnRefreshTokenTimerTick);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(WeChatAuthDialog));

        /// <summary>
        /// Counts down until another passcode may be requested.
        /// </summary>
        private void OnRefreshTokenTimerTick(Object sender, EventArgs e)
        {
            // The displayed value truncates, so 42.7 seconds remaining shows as 42; at zero or
            // below the button is re-enabled and the timer stops.
            TimeSpan remain = resendNextMoment - DateTime.Now;
            if (remain.TotalSeconds <= 0)
            {
                refreshButton.Text = LocalizedResources.RETRY;
                refreshButton.Enabled = true;
                refreshTokenTimer.Stop();
            }
            else
            {
                refreshButton.Text = String.Format(LocalizedResources.WAIT_TO_RETRY, (int)remain.TotalSeconds);
            }
        }

        private void WeChatAuthDialog_Load(object sender, EventArgs e)
        {
            // The first passcode is requested as soon as the form is shown, without user action.
            RefreshToken();
        }

        private void RefreshToken()
        {
            refreshButton.Enabled = false;
            // The request runs on a thread-pool thread and the UI does not wait for it, so the
            // countdown starts whether or not the request succeeds.
            bool queued = ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshTokenThread));
            resendNextMoment = DateTime.Now.AddSeconds(60);
            refreshTokenTimer.Start();
        }

        private void SigninWithWeChatPasscode()
        {
            // Prevents a second login from starting while the previous worker is still running.
            if (worker != null && worker.IsBusy)
            {
                log.Warn(PreviousLoginTaskNotFinishYet);
                return;
            }
            errorLabel.Visible = false;
            String passcode = passcodeTextBox.Text;
            // Together with the KeyPress filter, this requires exactly six characters, so "12345"
            // is rejected before any request is sent.
            if (passcodeTextBox.Text.Length != 6)
            {
                DialogResult dr = MessageBox.Show(LocalizedResources.PASSCODE_SHOULD_BE_SIX_NUMBER,
                                LocalizedResources.FAILED_TO_AUTHENTICATE,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return;
            }
            // Input stays disabled until OnRunWorkerCompleted either re-enables it after a handled
            // error or closes the form.
            passcodeTextBox.Enabled = false;
            authenticateButton.Text = LocalizedResources.AUTHENTICATING;
            authenticateButton.Enabled = false;
            worker = new BackgroundWorker();
            worker.DoWork += OnDoWork;
            worker.RunWorkerCompleted += OnRunWorkerCompleted;
            worker.RunWorkerAsync(new LoginWorkerParam(email, password, passcode));
        }

        private void OnDoWork(Object sender, DoWorkEventArgs e)
        {
            LoginWorkerParam arg = (LoginWorkerParam)e.Argument;
            // Runs off the UI thread; any exception from the login or the user-info call reaches
            // OnRunWorkerCompleted as e.Error.
            LoginWithWeChatPasscode(arg.email, arg.password, arg.passcode);
            if (firstTimeSignin)
            {
                // Only a first-time sign-in marks shutdown requested and then returns the
                // sandboxes list as the worker result.
                SyncSession.MarkShutdownRequested();
                UserInfoBean userInfo = AccountApi.GetUserInfo();
                e.Result = userInfo.sandboxes;
            }
        }

        static String PreviousLoginTaskNotFinishYet = "loginWithWeChatPasscodeToken is executing, try again later.";

        private void OnRunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion handler runs on the UI thread, and touching controls of a disposed
            // form would throw, so it returns early.
            if (this.IsDisposed)
            {
                // the form is closed by user.
                return;
            }
            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    RequestException re = e.Error as RequestException;
                    // Any status of 500 or above counts as a server failure, whatever the error
                    // code; for example, 503 shows the connection-failure message.
                    if ((int)re.ReturnCode >= 500)
                    {
                        DialogResult dr = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER,
                            LocalizedResources.FAILED_TO_AUTHENTICATE,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if ("E_INVALID_PASSCODE".Equals(re.ErrorCode))
                    {
                        // An invalid passcode is reported with the inline red label instead of a
                        // message box.
                        errorLabel.Visible = true;
                    }
                    else if ("E_SMS_BLOCK_TEMP".Equals(re.ErrorCode))
                    {
                        DialogResult dr = MessageBox.Show(LocalizedResources.SMS_BLOCK_TEMPORARILY,
                                        LocalizedResources.FAILED_TO_AUTHENTICATE,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }
                    else
                    {
                        log.Error("Catch sign in error.", re);
                        // Unrecognised request errors propagate on the UI thread, so the
                        // input-reset steps below are skipped.
                        throw re;
                    }
                }
                else if (e.Error is SolsaTec.Connection.RemoteException)
                {
                    DialogResult dr = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER,
                            LocalizedResources.FAILED_TO_AUTHENTICATE,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    log.Error("Catch login error.", e.Error);
                    throw e.Error;
                }
                // Reached only for handled errors: clears the field so a fresh passcode can be
                // typed.
                passcodeTextBox.Enabled = true;
                passcodeTextBox.Text = "";
                passcodeTextBox.Focus();
                authenticateButton.Text = LocalizedResources.AUTHENTICATE;
                authenticateButton.Enabled = true;
            }
            else
            {
                if (firstTimeSignin)
                {
                    // Matches the list that OnDoWork stored; when firstTimeSignin is false,
                    // Sandboxes stays null.
                    this.Sandboxes = (List<SandboxInfo>)e.Result;
                }
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void LoginWithWeChatPasscode(String email, String password, String passcode)
        {
            // The response supplies the user name and token, which are saved one way for a first
            // sign-in and another way otherwise.
            UserLoginResponse lr = AccountApi.LoginWithWeChatPasscode(email, password, passcode);
            if (firstTimeSignin)
            {
                LoginPage.SaveUser(lr.userName, lr.token, email);
            }
            else
            {
                SigninDialog.SaveToken(lr);
            }
        }

        private void authenticateButton_Click(object sender, EventArgs e)
        {
            SigninWithWeChatPasscode();
        }

        private void passcodeTextBox_KeyPress(Object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass through, while letters and symbols are
            // swallowed.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sandboxes of the user, set after a first-time sign-in.
        /// </summary>
        public List<SandboxInfo> Sandboxes
        {
            get
            {
                return this.sandboxes;
            }
            private set
            {
                sandboxes = value;
            }
        }


        private void refreshButton_Click(object sender, EventArgs e)
        {
            RefreshToken();
        }

        private void OnClosing(Object sender, FormClosingEventArgs e)
        {
            if (refreshTokenTimer != null)
            {
                // Stopping the timer and detaching the handler keeps ticks from updating a form
                // that is closing.
                refreshTokenTimer.Stop();
                refreshTokenTimer.Tick -= new EventHandler(OnRefreshTokenTimerTick);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the events: AcceptButton makes Enter submit, Load sends
        /// the first passcode request, and FormClosing stops the countdown.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WeChatAuthDialog));
            this.errorLabel = new Label();
            this.refreshHintLabel = new Label();
            this.refreshButton = new Button();
            this.passcodeLabel = new Label();
            this.authenticateButton = new Button();
            this.passcodeTextBox = new TextBox();
            this.promptLabel = new Label();
            this.wechatLogoPictureBox = new PictureBox();
            ((ISupportInitialize)(this.wechatLogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // errorLabel
            // 
            resources.ApplyResources(this.errorLabel, StringTable.DecodeString(87102));
            this.errorLabel.ForeColor = Color.Red;
            this.errorLabel.Name = StringTable.DecodeString(87102);
            // 
            // refreshHintLabel
            // 
            resources.ApplyResources(this.refreshHintLabel, StringTable.DecodeString(84981));
            this.refreshHintLabel.Name = StringTable.DecodeString(84981);
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, StringTable.DecodeString(87083));
            this.refreshButton.Name = StringTable.DecodeString(87083);
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new EventHandler(this.refreshButton_Click);
            // 
            // passcodeLabel
            // 
            resources.ApplyResources(this.passcodeLabel, StringTable.DecodeString(84024));
            this.passcodeLabel.Name = StringTable.DecodeString(84024);
            // 
            // authenticateButton
            // 
            resources.ApplyResources(this.authenticateButton, StringTable.DecodeString(86996));
            this.authenticateButton.Name = StringTable.DecodeString(86996);
            this.authenticateButton.UseVisualStyleBackColor = true;
            this.authenticateButton.Click += new EventHandler(this.authenticateButton_Click);
            // 
            // passcodeTextBox
            // 
            resources.ApplyResources(this.passcodeTextBox, StringTable.DecodeString(86971));
            this.passcodeTextBox.Name = StringTable.DecodeString(86971);
            this.passcodeTextBox.KeyPress += new KeyPressEventHandler(this.passcodeTextBox_KeyPress);
            // 
            // promptLabel
            // 
            resources.ApplyResources(this.promptLabel, StringTable.DecodeString(86916));
            this.promptLabel.Name = StringTable.DecodeString(86916);
            // 
            // wechatLogoPictureBox
            // 
            resources.ApplyResources(this.wechatLogoPictureBox, StringTable.DecodeString(82463));
            this.wechatLogoPictureBox.Image = LocalizedResources.wechat_logo;
            this.wechatLogoPictureBox.Name = StringTable.DecodeString(82463);
            this.wechatLogoPictureBox.TabStop = false;
            // 
            // WeChatAuthDialog
            // 
            this.AcceptButton = this.authenticateButton;
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.wechatLogoPictureBox);
            this.Controls.Add(this.errorLabel);
            this.Controls.Add(this.refreshHintLabel);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.passcodeLabel);
            this.Controls.Add(this.authenticateButton);
            this.Controls.Add(this.passcodeTextBox);
            this.Controls.Add(this.promptLabel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(111050);
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            this.Load += new EventHandler(this.WeChatAuthDialog_Load);
            ((ISupportInitialize)(this.wechatLogoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Exceptions are caught and logged here because an unhandled exception on a thread-pool
        /// thread would end the process.
        /// </summary>
        private void RefreshTokenThread(Object state)
        {
            try
            {
                AccountApi.Retry(email, password);
            }
            catch (Exception ex)
            {
                log.Warn(ex);
            }
        }
    }
}
