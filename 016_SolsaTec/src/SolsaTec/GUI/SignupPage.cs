/*
 * Collects an email, password and optional nickname on a wizard page, checks them locally, and
 * then asks the server on a background thread whether the email can still be registered before the
 * wizard may move on. The first press of Next is always cancelled and starts a BackgroundWorker
 * that calls AccountApi.VerifyEmail. The completion handler either shows an error in infoLabel and
 * re-enables the buttons, or sets alreadyVerifyEmail and presses Next itself. That second
 * WizardNext pass sees the flag and lets navigation go ahead. SignupParam and NeedVerifyPhone hold
 * the checked input and the server's answer for later pages.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System.ComponentModel;

namespace SolsaTec.GUI
{
    public class SignupPage : ExternalPage
    {
        private static ILog logger = LogManager.GetLogger(typeof(SignupPage));

        /// <summary>
        /// Created anew on each verification attempt; only kept so a second Next press can see that
        /// a check is still running.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Set only after the server accepts the email, and cleared by the next WizardNext call, so
        /// it lets exactly one following Next through without another server round trip.
        /// </summary>
        private bool alreadyVerifyEmail = false;

        private IContainer components;
        private Label emailLabel;
        private TextBox emailTextBox;
        private TextBox newPassTextBox;
        private Label newPassLabel;
        private Label nickLabel;
        private TextBox nickTextBox;
        private Label helpLinkLabel;
        private Label infoLabel;
        private TextBox confirmPassTextBox;
        private Label confirmPassLabel;
        private Label proxyConfigLabel;
        private Label tipLabel;
        private Panel shieldPanel;

        /// <summary>
        /// Filled just before the server check starts, so it holds the last input that passed local
        /// validation.
        /// </summary>
        internal SignupInfo SignupParam { get; private set; }

        /// <summary>
        /// Copied from the server response whenever a verification succeeds, including when the
        /// account turns out to already exist.
        /// </summary>
        internal bool NeedVerifyPhone { get; private set; }

        public SignupPage()
        {
            InitializeComponent();
            this.Title = LocalizedResources.SIGNUP_RENLENIA;
            this.Name = "SignupPage";
            // Page names the wizard uses to go back and forward from this page.
            this.BackPageName = "next";
            this.NextPageName = "verify";
        }

        private const int MIN_EMAIL_LEN = 4;
        private const int MAX_EMAIL_LEN = 54;
        private const int MIN_PASS_LEN = 6;
        private const int MAX_PASS_LEN = 54;
        private const int MAX_SCREEN_NAME_LEN = 20;

        /// <summary>
        /// Runs when the page becomes active: sets the wizard banner and offers Back and Next.
        /// </summary>
        private void SignupPage_SetActive(object sender, CancelEventArgs e)
        {
            this.GetWizard().Text = LocalizedResources.WIZARD_SETTING_BANNER;
            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
        }

        private void SignupPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            // These length caps are asserted on every Next press, including the automatic second
            // press after a successful server check.
            SyvoNor.Utils.Preconditions.CheckState(
                emailTextBox.Text.Length <= MAX_EMAIL_LEN,
                "Email reach the max length: " + emailTextBox.Text);
            SyvoNor.Utils.Preconditions.CheckState(
                newPassTextBox.Text.Length <= MAX_PASS_LEN,
                "New pass reach the max length: " + newPassTextBox.Text.Length);
            SyvoNor.Utils.Preconditions.CheckState(
                nickTextBox.Text.Length <= MAX_SCREEN_NAME_LEN,
                "Nick name reach the max length: " + nickTextBox.Text);
            
            // Second pass, triggered by PressButtons in the completion handler: clear the flag and
            // return without cancelling, so the wizard advances.
            if (alreadyVerifyEmail)
            {
                alreadyVerifyEmail = false;
                return;
            }

            if (this.bgWorker != null)
            {
                if (this.bgWorker.IsBusy)
                {
                    logger.Warn("Already checking form");
                    e.Cancel = true;
                    return;
                }
            }

            var email = this.emailTextBox.Text;
            var password = this.newPassTextBox.Text;
            var confirm = this.confirmPassTextBox.Text;
            // Only the nickname is trimmed; the email box already forces lower case, and passwords
            // are used exactly as typed.
            var nickname = this.nickTextBox.Text.Trim();

            // Short-circuits, so the user sees at most one warning box per press, in the order
            // email, password, nickname.
            if (!VerifyEmailInput(email)
                || !VerifyPasswordInput(password, confirm)
                || !VerifyNickNameInput(nickname))
            {
                e.Cancel = true;
                return;
            }

            // An email already known to the local signed-in user list is refused before any
            // network call, and SyncExit(false) is called.
            if (SignedInUsers.Instance.IsUserExisting(email))
            {
                MessageBox.Show(LocalizedResources.ACCOUNT_EXIST_IN_LOCAL,
                        LocalizedResources.TIPS_TITLE);
                e.Cancel = true;
                RenleniaGUI.Instance.SyncExit(false);
                return;
            }

            // Show the verifying messages, block the Next button until the task
            // completed.
            this.SetWizardButtonsEnabled(WizardButtons.None);
            SetInfoLabel(LocalizedResources.CONNECTING);
            this.SignupParam = new SignupInfo(email, password, nickname);
            this.bgWorker = new BackgroundWorker();
            this.bgWorker.DoWork += verifyEmailWorker_DoWork;
            this.bgWorker.RunWorkerCompleted += 
                    verifyEmailWorker_RunWorkerCompleted;
            // The email goes to DoWork as the worker argument rather than being read from the text
            // box on the worker thread.
            this.bgWorker.RunWorkerAsync(email);
            
            // Always cancel here; the page only advances through the alreadyVerifyEmail pass once
            // the server has answered.
            e.Cancel = true;
        }
        
        /// <summary>
        /// Runs on a worker thread and touches no controls; any exception from VerifyEmail reaches
        /// the completion handler as e.Error.
        /// </summary>
        private void verifyEmailWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var email = e.Argument.ToString();
            // VerifyEmailInput has already rejected empty input, so this only guards against a
            // call from another path.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(email),
                    "Trying to verify empty email, WTF??");
            var response = AccountApi.VerifyEmail(email);

            e.Result = response;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so
        /// updating labels and buttons is allowed.
        /// </summary>
        private void verifyEmailWorker_RunWorkerCompleted(object sender, 
                RunWorkerCompletedEventArgs e)
        {
            // The page may be closed while the request is in flight; its controls must not be
            // touched then.
            if (this.IsDisposed)
            {
                return;
            }

            if (e.Error != null)
            {
                var requestException = e.Error as RequestException;
                if (requestException != null)
                {
                    // Handle Error
                    if ((int)requestException.ReturnCode >= 500)
                    {
                        // A return code of 500 or more is shown as a server connection failure.
                        SetInfoLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, true);
                    } 
                    // ErrorCode is compared with entries from StringTable; a match picks a
                    // specific message, and a code matching none of them is logged and rethrown.
                    if (StringTable.DecodeString(116258).Equals(
                        requestException.ErrorCode))
                    {
                        SetInfoLabel(LocalizedResources.NON_SOLSATEC, true);
                    }
                    if (StringTable.DecodeString(86108).Equals(
                        requestException.ErrorCode))
                    {
                        SetInfoLabel(LocalizedResources.EMAIL_VERIFY_TOO_MANY_REQUEST, true);
                    }
                    else if (StringTable.DecodeString(85958).Equals(
                        requestException.ErrorCode)
                        || StringTable.DecodeString(116297).Equals(
                        requestException.ErrorCode))
                    {
                        SetInfoLabel(LocalizedResources.SIGNUP_FAILED_INPUT_INVALID, true);
                    }
                    else
                    {
                        logger.Error("Unhandled an exception", requestException);
                        throw requestException;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    SetInfoLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER, true);
                }
                else
                {
                    logger.Error("Unhandled an exception", e.Error);
                    throw e.Error;
                }

                // Reached only for handled errors, so the user can edit the form and press Next
                // again.
                this.SetWizardButtonsEnabled(
                        WizardButtons.Back | WizardButtons.Next);
                return;
            }

            var response = (VerifyEmailResponse)e.Result;
            this.NeedVerifyPhone = response.needPhone;
            // isNotReg false means the server reports this email as already registered.
            if (!response.isNotReg)
            {
                SetInfoLabel(LocalizedResources.SIGNUP_FAILED_ACCOUNT_ALREADY_EXISTS, true);
                this.SetWizardButtonsEnabled(WizardButtons.Back | WizardButtons.Next);
                return;
            }

            alreadyVerifyEmail = true;
            this.SetWizardButtonsEnabled(WizardButtons.Back | WizardButtons.Next);
            // Pressing Next programmatically fires WizardNext again, where the flag set above
            // skips validation and leaves the navigation uncancelled.
            this.PressButtons(WizardButtons.Next);
        }

        /// <summary>
        /// Shows one warning and returns false at the first failing rule: empty, too short,
        /// trailing backslash, then the StringUtils email format check.
        /// </summary>
        private bool VerifyEmailInput(string email)
        {
            if (String.IsNullOrEmpty(email))
            {
                MessageBox.Show(LocalizedResources.PLEASE_ENTER_EMAIL, 
                        LocalizedResources.INVALID_SIGNUP_INFO,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            // For example "a@b" (3 chars) is rejected here, while "a@bc" (4 chars) goes on to the
            // remaining checks.
            if (email.Length < MIN_EMAIL_LEN)
            {
                var response = MessageBox.Show(LocalizedResources.EMAIL_TOO_SHORT, 
                        LocalizedResources.INVALID_SIGNUP_INFO,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (email.EndsWith(@"\"))
            {
                var response = MessageBox.Show(LocalizedResources.INVALID_EMAIL_SUFFIX,
                        LocalizedResources.INVALID_SIGNUP_INFO,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!StringUtils.IsEmailAddr(email))
            {
                var control = MessageBox.Show(LocalizedResources.INVALID_EMAIL_PLEASE_MODIFY_AND_RETRY, 
                        LocalizedResources.INVALID_SIGNUP_INFO,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects an empty or short password before comparing it with the confirmation, so a
        /// mismatch message appears only for a long enough password.
        /// </summary>
        private bool VerifyPasswordInput(string newPassword, string confirmPassword)
        {
            if (string.IsNullOrEmpty(newPassword))
            {
                var response = MessageBox.Show(LocalizedResources.PLEASE_ENTER_NEW_PASSWROD, 
                        LocalizedResources.INVALID_SIGNUP_INFO,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (newPassword.Length < MIN_PASS_LEN)
            {
                var response = MessageBox.Show(
                    LocalizedResources.PASSWORD_TOO_SHORT, 
                    LocalizedResources.INVALID_SIGNUP_INFO,
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                return false;
            }

            if (!newPassword.Equals(confirmPassword))
            {
                var response = MessageBox.Show(
                        LocalizedResources.TWO_PASSWORD_NOT_MATCH, 
                        LocalizedResources.INVALID_SIGNUP_INFO,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty nickname passes, so the field is optional; only the characters are checked, and
        /// length is capped in WizardNext.
        /// </summary>
        private bool VerifyNickNameInput(string nickname)
        {
            if (!string.IsNullOrEmpty(nickname))
            {
                // Allowed ASCII: [0-9a-zA-Z_- ], non-ASCII characters pass
                for (var i = 0; i < nickname.Length; ++i)
                {
                    var c = nickname[i];
                    // For example '.' (code 46) is ASCII and not in the allowed set, so it fails,
                    // while 'é' (code 233) is above 127 and passes.
                    if (c >= 0 && c <= 127
                        && c != '-'
                        && c != '_'
                        && c != ' '
                        && ! (c >= '0' && c <= '9'
                            || c >= 'a' && c <= 'z'
                            || c >= 'A' && c <= 'Z'))
                    {
                        var response = MessageBox.Show(
                            LocalizedResources.ILLEGAL_CHARACTOR_IN_NICK_NAME,
                            LocalizedResources.INVALID_SIGNUP_INFO,
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);
                        return false;
                    }
                }

            }

            return true;
        }

        private void helpLinkLabel_Click(object sender, EventArgs e)
        {
            WebLinks.OpenHelpLinkC();
        }

        private void proxyConfigLabel_Click(object sender, EventArgs e)
        {
            var confDialog = new ProxyConfigDialog();
            var result = confDialog.ShowDialog();
        }

        /// <summary>
        /// Errors are drawn in red; any other message goes back to the normal control text colour.
        /// </summary>
        private void SetInfoLabel(string text, bool isError = false)
        {
            this.infoLabel.ForeColor = isError ? Color.Red : SystemColors.ControlText;
            this.infoLabel.Text = text;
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
        /// Builds the controls, applies layout and text from the form's resources, and wires the
        /// SetActive and WizardNext handlers that drive the page. Each SetChildIndex(…, 0) moves a
        /// control to the front, so the last one set, shieldPanel, ends up on top.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SignupPage));
            this.emailLabel = new Label();
            this.emailTextBox = new TextBox();
            this.newPassTextBox = new TextBox();
            this.newPassLabel = new Label();
            this.nickLabel = new Label();
            this.nickTextBox = new TextBox();
            this.helpLinkLabel = new Label();
            this.infoLabel = new Label();
            this.confirmPassTextBox = new TextBox();
            this.confirmPassLabel = new Label();
            this.proxyConfigLabel = new Label();
            this.tipLabel = new Label();
            this.shieldPanel = new Panel();
            this.SuspendLayout();
            // 
            // emailLabel
            // 
            resources.ApplyResources(this.emailLabel, StringTable.DecodeString(116334));
            this.emailLabel.Name = StringTable.DecodeString(116334);
            // 
            // emailTextBox
            // 
            this.emailTextBox.CharacterCasing = CharacterCasing.Lower;
            resources.ApplyResources(this.emailTextBox, StringTable.DecodeString(116353));
            this.emailTextBox.Name = StringTable.DecodeString(116353);
            // 
            // newPassTextBox
            // 
            resources.ApplyResources(this.newPassTextBox, StringTable.DecodeString(116372));
            this.newPassTextBox.Name = StringTable.DecodeString(116372);
            this.newPassTextBox.UseSystemPasswordChar = true;
            // 
            // newPassLabel
            // 
            resources.ApplyResources(this.newPassLabel, StringTable.DecodeString(116397));
            this.newPassLabel.Name = StringTable.DecodeString(116397);
            // 
            // nickLabel
            // 
            resources.ApplyResources(this.nickLabel, StringTable.DecodeString(116422));
            this.nickLabel.Name = StringTable.DecodeString(116422);
            // 
            // nickTextBox
            // 
            resources.ApplyResources(this.nickTextBox, StringTable.DecodeString(116447));
            this.nickTextBox.Name = StringTable.DecodeString(116447);
            // 
            // helpLinkLabel
            // 
            resources.ApplyResources(this.helpLinkLabel, StringTable.DecodeString(116472));
            this.helpLinkLabel.Cursor = Cursors.Hand;
            this.helpLinkLabel.ForeColor = Color.DarkGray;
            this.helpLinkLabel.Name = StringTable.DecodeString(116472);
            this.helpLinkLabel.Click += new EventHandler(this.helpLinkLabel_Click);
            // 
            // infoLabel
            // 
            this.infoLabel.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(this.infoLabel, StringTable.DecodeString(116499));
            this.infoLabel.Name = StringTable.DecodeString(116499);
            // 
            // confirmPassTextBox
            // 
            resources.ApplyResources(this.confirmPassTextBox, StringTable.DecodeString(116516));
            this.confirmPassTextBox.Name = StringTable.DecodeString(116516);
            this.confirmPassTextBox.UseSystemPasswordChar = true;
            // 
            // confirmPassLabel
            // 
            resources.ApplyResources(this.confirmPassLabel, StringTable.DecodeString(116553));
            this.confirmPassLabel.Name = StringTable.DecodeString(116553);
            // 
            // proxyConfigLabel
            // 
            resources.ApplyResources(this.proxyConfigLabel, StringTable.DecodeString(115276));
            this.proxyConfigLabel.Cursor = Cursors.Hand;
            this.proxyConfigLabel.ForeColor = Color.Blue;
            this.proxyConfigLabel.Name = StringTable.DecodeString(115276);
            this.proxyConfigLabel.Click += new EventHandler(this.proxyConfigLabel_Click);
            // 
            // tipLabel
            // 
            resources.ApplyResources(this.tipLabel, StringTable.DecodeString(116590));
            this.tipLabel.ForeColor = Color.DarkGray;
            this.tipLabel.Name = StringTable.DecodeString(116590);
            // 
            // shieldPanel
            // 
            this.shieldPanel.BackgroundImage = LocalizedResources.green_shield;
            resources.ApplyResources(this.shieldPanel, StringTable.DecodeString(84509));
            this.shieldPanel.Name = StringTable.DecodeString(84509);
            // 
            // SignupPage
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this.shieldPanel);
            this.Controls.Add(this.tipLabel);
            this.Controls.Add(this.proxyConfigLabel);
            this.Controls.Add(this.confirmPassTextBox);
            this.Controls.Add(this.confirmPassLabel);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.nickTextBox);
            this.Controls.Add(this.helpLinkLabel);
            this.Controls.Add(this.nickLabel);
            this.Controls.Add(this.newPassTextBox);
            this.Controls.Add(this.newPassLabel);
            this.Controls.Add(this.emailTextBox);
            this.Controls.Add(this.emailLabel);
            this.Name = StringTable.DecodeString(116619);
            this.SetActive += new CancelEventHandler(this.SignupPage_SetActive);
            this.WizardNext += new WizardPageEventHandler(this.SignupPage_WizardNext);
            this.Controls.SetChildIndex(this.emailLabel, 0);
            this.Controls.SetChildIndex(this.emailTextBox, 0);
            this.Controls.SetChildIndex(this.newPassLabel, 0);
            this.Controls.SetChildIndex(this.newPassTextBox, 0);
            this.Controls.SetChildIndex(this.nickLabel, 0);
            this.Controls.SetChildIndex(this.helpLinkLabel, 0);
            this.Controls.SetChildIndex(this.nickTextBox, 0);
            this.Controls.SetChildIndex(this.infoLabel, 0);
            this.Controls.SetChildIndex(this.confirmPassLabel, 0);
            this.Controls.SetChildIndex(this.confirmPassTextBox, 0);
            this.Controls.SetChildIndex(this.proxyConfigLabel, 0);
            this.Controls.SetChildIndex(this.tipLabel, 0);
            this.Controls.SetChildIndex(this.shieldPanel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Immutable snapshot of the validated input, created just before the server check starts.
        /// </summary>
        internal class SignupInfo
        {
            public readonly string Email;
            public readonly string Password;
            public readonly string NickName;

            public SignupInfo(string email, string password, string nickName)
            {
                this.Email = email;
                this.Password = password;
                this.NickName = nickName;
            }
        }
    }
}
