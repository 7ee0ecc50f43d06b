/*
 * A sign-in dialog that asks again for the password of the account stored in the local properties
 * database, either after authentication has failed or as a periodic check before backup or sync.
 * Login runs AccountApi.Login on a BackgroundWorker, which also saves the encrypted token. On the
 * UI thread, completed_login then turns the outcome into an error tip, a second-factor dialog or
 * an offline check against the locally stored password hash. Every success goes through
 * OnAuthSuccessed, which stamps the static verifyPwdTime that NeedReAuth compares with the
 * 600-second threshold across all instances. After success, Reauth mode closes the dialog, while
 * AuthFailed mode announces and starts a client restart.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.ServiceProcess;
using System.Windows.Forms;
using SyvoNor.Utils;
using SolsaTec.Connection;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Exceptions;
using Renlenia.Common.Exceptions;
using App.Resources;
using log4net;

namespace SolsaTec.GUI
{
    public partial class SigninDialog : Form
    {
        /// <summary>
        /// time of the last successful password verification
        /// </summary>
        private static DateTime verifyPwdTime = new DateTime(0);

        /// <summary>
        /// need re-enter password after 10 minutes
        /// </summary>
        private static long verifyPwdThresholdSeconds = 600;

        /// <summary>
        /// txtPassword_TextChanged compares against this, so a 5-character password leaves login
        /// disabled and a 6-character one enables it.
        /// </summary>
        private const long MinPasswordLength = 6;

        /// <summary>
        /// A new worker is created for each login attempt; only the latest one is checked for
        /// IsBusy, which blocks overlapping submissions.
        /// </summary>
        private BackgroundWorker loginWorker;


        /// <summary>
        /// used to save password hash to local database
        /// </summary>
        private string password;

        /// <summary>
        /// AuthFailed centers on screen, shows the new-password tip and ends in a client restart;
        /// Reauth centers on the parent, hides the switch-account button and just closes with OK.
        /// </summary>
        public enum OpenMode {
            AuthFailed,
            Reauth
        }

        /// <summary>
        /// Read after construction by completed_login and OnAuthSuccessed to choose between the two
        /// flows.
        /// </summary>
        private OpenMode openMode;

        /// <summary>
        /// constuctor
        /// </summary>
        /// <param name="mode">dialog open mode</param>
        public SigninDialog(OpenMode openMode)
        {
            // Must run first, because the following lines set properties on the controls it
            // creates.
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon("renlenia");
            this.StartPosition = openMode == OpenMode.AuthFailed ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            // The predefined email takes precedence and the user email is the fallback; if both
            // are null the constructor throws, so the dialog never opens without an email.
            var email = PropertyDAO.GetString(RenleniaDb.Instance, PropertyDAO.Dirs.Internal, PropertyDAO.Key.predefined_email);
            if (email == null)
            {
                email = PropertyDAO.GetString(RenleniaDb.Instance, PropertyDAO.Dirs.Internal, PropertyDAO.Key.user_email);
            }
            email_field.Text = email ?? throw new ApplicationException("Email address can not be null");

            string title = null;
            this.openMode = openMode;
            switch(openMode)
            {
                case OpenMode.AuthFailed:
                    title = LocalizedResources.AUTH_FAILED_RESIGNIN;
                    password_tip_lbl.Text = LocalizedResources.INPUT_NEW_PASSWORD;
                    break;
                case OpenMode.Reauth:
                    title = LocalizedResources.SAFETY_VERIFICATION;
                    regist_btn.Hide();
                    break;
                default:
                    // Only reachable with a value outside the two declared members, such as a cast
                    // integer.
                    throw new FatalException("Unknown open mode: " + openMode.ToString());
            }
            Text = title;
            // Starts disabled until the password reaches MinPasswordLength.
            login_btn.Enabled = false;
        }

        private static ILog logger = LogManager.GetLogger(typeof(SigninDialog));

        /// <summary>
        /// check if need ask user to input password before start backup/sync
        /// </summary>
        /// <returns></returns>
        public static bool NeedReAuth()
        {
            // A missing need_reauth flag reads as false, so re-authentication is off unless it is
            // set.
            if (!PropertyDAO.GetBool(RenleniaDb.Instance, PropertyDAO.Dirs.Internal, PropertyDAO.Key.need_reauth, false))
            {
                return false;
            }
            // verifyPwdTime starts at DateTime(0), so the first check after process start exceeds
            // the threshold; after a verification at 10:00:00, a check at 10:09:59 gives 599 s
            // (false) and one at 10:10:01 gives 601 s (true).
            return (DateTime.UtcNow - verifyPwdTime).TotalSeconds > verifyPwdThresholdSeconds;
        }

        private void SigninDialog_VisibleChanged(object sender, EventArgs e)
        {
            // Every time the dialog is shown, all tips are hidden and the password is cleared;
            // clearing fires TextChanged, which disables login again.
            if (Visible)
            {
                ResetTip(null);
                txtPassword.Text = "";
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void loginButton_Click(object sender, EventArgs e)
        {
            if (loginWorker != null)
            {
                if (loginWorker.IsBusy)
                {
                    logger.Warn("login button is supposed to be invibile/disabled");
                    return;
                }
            }

            String email = email_field.Text;
            // Kept in a field so OnAuthSuccessed can hash it after the worker finishes; it holds
            // the text of the latest attempt.
            String password = this.password = txtPassword.Text;

            // The password can be empty here after a rejected attempt: that branch clears the
            // field, yet the end of completed_login re-enables the button.
            if (email.Equals("") || password.Equals(""))
            {
                ResetTip(email_pwd_error);
            }
            else
            {
                ResetTip(verifying_tip);
                this.login_btn.Enabled = false;
                // do_login runs on a pool thread; completed_login is raised back on the thread
                // that started the worker.
                loginWorker = new BackgroundWorker();
                loginWorker.DoWork += new DoWorkEventHandler(do_login);
                loginWorker.RunWorkerCompleted += completed_login;
                loginWorker.RunWorkerAsync(new LoginWorkerParam(email, password));
            }
        }

        internal static void SaveToken(UserLoginResponse response)
        {
            string token = response.token;
            // Only the encrypted form of the token is written under login_token.
            Property property = new Property(PropertyDAO.Key.login_token, EncryptedToken.Encrypt(token));
            PropertyDAO.Save(RenleniaDb.Instance, PropertyDAO.Dirs.Internal, property);
        }

        /// <summary>
        /// Exceptions from Login or SaveToken are not caught here; BackgroundWorker hands them to
        /// completed_login as e.Error, and the token is saved only after Login returns.
        /// </summary>
        private void do_login(object sender, DoWorkEventArgs e)
        {
            LoginWorkerParam param = (LoginWorkerParam)e.Argument;
            var response = AccountApi.Login(param.email, param.password, null);
            if (logger.IsDebugEnabled)
            {
                logger.Debug("login success");
            }
            SaveToken(response);
        }
        private void completed_login(object sender, RunWorkerCompletedEventArgs e)
        {
            // The dialog may be closed and disposed while the worker runs, and its controls must
            // not be touched then.
            if (IsDisposed)
            {
                return;
            }
            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    RequestException requestException = (RequestException)e.Error;
                    // Status 500 and above is treated as a server fault, so the password label is
                    // not marked red.
                    if (requestException.ReturnCode >= HttpStatus.INTERNAL_SERVER_ERROR)
                    {
                        ResetTip(server_error);
                        pwd_label.ForeColor = Color.Black;
                    }
                    else
                    {
                        // In AuthFailed mode each second-factor code opens the matching dialog
                        // with the entered credentials, and OK there counts as success here;
                        // cancelling hides the tips and returns to this form. In Reauth mode the
                        // code alone counts as success.
                        if ("TwofactorAuthRequired".Equals(requestException.ErrorCode))
                        {
                            switch(openMode)
                            {
                                case OpenMode.AuthFailed:
                                    {
                                        var dialog = new TwofactorAuthDialog(email_field.Text, txtPassword.Text, false);
                                        if (dialog.ShowDialog() == DialogResult.OK)
                                        {
                                            OnAuthSuccessed();
                                            return;
                                        }
                                        else
                                        {
                                            ResetTip(null);
                                        }
                                    }
                                    break;
                                case OpenMode.Reauth:
                                    {
                                        OnAuthSuccessed();
                                    }
                                    return;
                            }
                        }
                        else if ("NeedSmsAuth".Equals(requestException.ErrorCode))
                        {
                            // The payload supplies the phone number passed to the SMS dialog.
                            var payload = JsonUtils.DeserializeObject<NeedSmsAuthPayload>(requestException.Payload);
                            switch(openMode)
                            {
                                case OpenMode.AuthFailed:
                                    {
                                        var dialog = new SmsAuthDialog(email_field.Text, txtPassword.Text, false, payload.phone);
                                        if (dialog.ShowDialog() == DialogResult.OK)
                                        {
                                            OnAuthSuccessed();
                                            return;
                                        }
                                        else
                                        {
                                            ResetTip(null);
                                        }
                                    }
                                    break;
                                case OpenMode.Reauth:
                                    {
                                        OnAuthSuccessed();
                                    }
                                    return;
                            }
                        }
                        else if ("NeedMfaAuth".Equals(requestException.ErrorCode))
                        {
                            switch (openMode)
                            {
                                case OpenMode.AuthFailed:
                                    {
                                        var dialog = new WeChatAuthDialog(email_field.Text, txtPassword.Text, false);
                                        if (dialog.ShowDialog() == DialogResult.OK)
                                        {
                                            OnAuthSuccessed();
                                            return;
                                        }
                                        else
                                        {
                                            ResetTip(null);
                                        }
                                    }
                                    break;
                                case OpenMode.Reauth:
                                    {                                        
                                        OnAuthSuccessed();
                                    }
                                    return;
                            }
                        }
                        else if("NeedSetupTFAuth".Equals(requestException.ErrorCode))
                        {
                            var payload = JsonUtils.DeserializeObject<NeedSetupTfAuthPayload>(requestException.Payload);
                            var setup = new NeedSetupTfAuthDialog(payload.url);
                            // The setup dialog's result is ignored; control falls through and
                            // re-enables the login button.
                            setup.ShowDialog();
                        }
                        else
                        {
                            // Every remaining code marks the password as wrong, clears it and
                            // refocuses the field; the organisation-limit code shows its message
                            // first.
                            if ("ExceedOrgEditionLimit".Equals(requestException.ErrorCode))
                            {
                                DialogResult result = MessageBox.Show(LocalizedResources.YOUR_ACCOUNT_IS_DISABLED_BY_TEAM_ADMIN, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            ResetTip(email_pwd_error);
                            pwd_label.ForeColor = Color.Red;
                            txtPassword.Clear();
                            txtPassword.Focus();
                        }
                    }
                }
                else if (e.Error is RemoteException)
                {
                    // When the server cannot be reached, a match with the locally stored hash
                    // counts as success, and the stored hash is not rewritten.
                    if (PwdHashHelper.VerifyPasswordAgainstLocalDb(txtPassword.Text))
                    {
                        OnAuthSuccessed(false);
                    }
                    else
                    {
                        ResetTip(server_error);
                        pwd_label.ForeColor = Color.Black;
                    }
                }
                else
                {
                    logger.Error($"exception in login worker", e.Error);
                    // Errors of any other type are logged and rethrown on the UI thread.
                    throw e.Error;
                }
                // Reached by every error branch that does not return, undoing the disable done in
                // loginButton_Click.
                login_btn.Enabled = true;
            }
            else
            {
                // No error means Login returned and the token was saved.
                OnAuthSuccessed();
            }
        }

        /// <summary>
        /// Shared success path for this dialog's login and its second-factor dialogs; updatePwdHash
        /// is false only for the offline hash check.
        /// </summary>
        public void OnAuthSuccessed(bool updatePwdHash = true)
        {
            if(updatePwdHash)
            {
                // Uses the password kept by the latest loginButton_Click.
                PwdHashHelper.StorePwdHashToLocalDbAsync(password);
            }
            // Updating this static stamp makes NeedReAuth return false for the next 600 seconds in
            // every instance.
            verifyPwdTime = DateTime.UtcNow;
            this.DialogResult = DialogResult.OK;
            if (openMode == OpenMode.Reauth)
            {
                // close the dialog, the target function will continue
                this.Close();
            }
            else
            {
                // tell the user the client restarts
                NotifyRestart();
            }
        }

        /// <summary>
        /// tell user the client needs to restart
        /// </summary>
        private void NotifyRestart()
        {
            MessageBox.Show(LocalizedResources.LOGIN_SUCCESS_RENLENIA_WILL_RESTART_AND_IT_MAY_COSTS_SOME_SECONDS,
                LocalizedResources.TO_BE_RESTARTED_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Runs only after the user dismisses the message box.
            RenleniaGUI.Instance.SyncExit(false);
        }

        /// <summary>
        /// Hide all tips and display the name tip
        /// </summary>
        /// <param name="label"></param>
        private void ResetTip(Label label)
        {
            // All three tips are hidden first, so at most one is visible; passing null hides them
            // all.
            server_error.Visible = false;
            email_pwd_error.Visible = false;
            verifying_tip.Visible = false;
            if (label != null)
            {
                label.Visible = true;
            }

        }

        private void switchAccoutButton_Click(object sender, EventArgs e)
        {
            RenleniaGUI.Instance.SyncSwitchAccount();
        }

        private void SigninDialog_Load(object sender, EventArgs e)
        {
            // Brings the form to the foreground when it first loads.
            this.Activate();
        }
        

        private void rest_link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            WebUrlHelper.OpenResetPasswordPage();
        }

        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            login_btn.Enabled = txtPassword.Text.Length >= MinPasswordLength;

        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose, then the base form releases its
            // own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
