/*
 * Collects a phone number and SMS passcode on a signup wizard page, and runs two jobs on one
 * BackgroundWorker: sending the pin and registering the account. The text-change handlers keep
 * `phone` (the country code plus digits) and `email` (the passcode box's text) up to date, and
 * they enable the send button. `sendButton_Click` runs the SendPin step. The wizard's Next, or
 * activating the page without phone verification, runs Register through `handleTaskAsync`. The
 * shared `taskType` field tells DoWork and RunWorkerCompleted which step ran, so it is set just
 * before `RunWorkerAsync`, and each entry point returns early while the worker is busy. A
 * successful SendPin starts a 60-second countdown before the pin can be resent; a successful
 * Register saves the user's properties locally, raises `SignupCompleted` with the sandbox list and
 * advances the wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.Upgrade;
using SyvoNor.Utils;

namespace App.Resources
{
    internal class PhoneVerificationPage : ExternalPage
    {
        /// <summary>
        /// Signature of `SignupCompleted`; the list is the `sandboxes` value returned by
        /// `AccountApi.GetUserInfo` after a successful Register.
        /// </summary>
        public delegate void SandboxListHandler(List<SandboxInfo> sandboxInfoList);

        /// <summary>
        /// Tells the shared worker which job to run; it is read on the worker thread in DoWork and
        /// again on completion.
        /// </summary>
        private enum SignupStep
        {
            SendPin,
            Register
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ticks once a second and rewrites the send button's text until `retryEndTime` passes.
        /// </summary>
        private readonly System.Windows.Forms.Timer retryCountDownTimer;
        private DateTime retryEndTime;
        /// <summary>
        /// Holds the country code followed by the digits of a valid number, or empty while the
        /// input is invalid; when phone verification is needed, an empty value stops Register.
        /// </summary>
        private string phone = String.Empty;
        /// <summary>
        /// Holds the passcode box's text, and only while both the passcode and the phone number
        /// pass their checks; otherwise it is empty.
        /// </summary>
        private string email = String.Empty;
        private string countryCode;

        private readonly BackgroundWorker backgroundWorker;
        private SignupStep taskType;
        private readonly SignupPage signupPage;
        private SignupPage.SignupInfo param;
        /// <summary>
        /// Copied from `signupPage` each time the page activates; when false, the inputs are
        /// disabled and Register sends null for phone and passcode.
        /// </summary>
        private bool needVerifyPhone;
        /// <summary>
        /// Stays true until Register succeeds; while true, Next is intercepted to run Register, and
        /// once cleared, the completion handler's Next press goes through.
        /// </summary>
        private bool needResendPin = true;

        private IContainer components;
        private Panel logoPanel;
        private ComboBox phoneCountryCodeBox;
        private Label countryCodeLabel;
        private Label tipsLabel;
        private LinkLabel termLabel;
        private Button sendButton;
        private TextBox emailEditBox;
        private TextBox phoneEditBox;
        private Label phoneLabel;
        private Label passcodeLabel;
        private ExLabel hintLabel;

        public event SandboxListHandler SignupCompleted;

        internal PhoneVerificationPage(SignupPage page)
        {
            InitializeComponent();
            Title = LocalizedResources.SIGNUP_RENLENIA;
            this.signupPage = page;
            this.Name = "SignupPage";
            this.BackPageName = "EmailAddressPage";
            this.NextPageName = "ActivatePage";
            clearTextLabel();
            retryCountDownTimer = new System.Windows.Forms.Timer()
            {
                Interval = 1000
            };
            //Connect your Timer to its Tick event handler.
            retryCountDownTimer.Tick += new EventHandler(retryTimerTickEventProcessor);
            // populate combobox with dictionary's keys
            foreach (var key in StringUtils.CountryCodeMap.Keys)
            {
                this.phoneCountryCodeBox.Items.Add(key);
            }
            // select china
            this.phoneCountryCodeBox.SelectedIndex = 42;
            // Assigning `SelectedIndex` above already raises `SelectedIndexChanged`, which looks
            // the code up in `CountryCodeMap`; this line then sets the constant directly.
            countryCode = StringUtils.CHINA_COUNTRY_CODE;
            // set send button unavailable
            sendButton.Enabled = false;
            sendButton.BackColor = SystemColors.ControlDark;
            // DoWork runs off the UI thread, and RunWorkerCompleted comes back on the thread that
            // started the worker, so only the completion handler touches controls.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorkerDoWorkEventProcessor);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerRunWorkerCompletedEventProcessor);
        }

        /// <summary>
        /// Runs on each activation and re-reads the signup parameters, which may change when the
        /// user goes back. Without phone verification it registers at once with all buttons
        /// disabled, so the page only shows progress.
        /// </summary>
        private void pageSetActiveEventProcessor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            param = signupPage.SignupParam;
            needVerifyPhone = signupPage.NeedVerifyPhone;
            setEnabled(needVerifyPhone);
            GetWizard().Text = LocalizedResources.WIZARD_SETTING_BANNER;
            if (!needVerifyPhone)
            {
                SetWizardButtonsEnabled(WizardButtons.None);
                handleTaskAsync();
            }
        }

        /// <summary>
        /// Cancelling keeps the wizard on this page while Register runs in the background; the
        /// completion handler later presses Next itself after clearing `needResendPin`.
        /// </summary>
        private void pageWizardNextEventProcessor(object sender, WizardPageEventArgs e)
        {
            if (needResendPin)
            {
                handleTaskAsync();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Needs `param` from `signupPage` with an email and a password. When phone verification is
        /// on, an empty `phone` or `email` shows a warning and returns before the worker starts,
        /// leaving the buttons as they were.
        /// </summary>
        private void handleTaskAsync()
        {
            Preconditions.CheckNotNull(param, "notice param is null");
            Preconditions.CheckArgument(!String.IsNullOrEmpty(param.Email), "username is null");
            Preconditions.CheckArgument(!String.IsNullOrEmpty(param.Password), "password is null");
            // verify input
            if (needVerifyPhone)
            {
                if (String.IsNullOrEmpty(phone))
                {
                    MessageBox.Show(LocalizedResources.PHONE_NUMBER_INVALID, LocalizedResources.WARNING,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (String.IsNullOrEmpty(email))
                {
                    MessageBox.Show(LocalizedResources.PASSCODE_INVALID, LocalizedResources.WARNING,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
            }

            // This is always Register. SendPin is only set by sendButton_Click. If the worker is
            // still busy, the request is dropped and not queued, and the buttons and status text
            // are left as they are.
            if (backgroundWorker.IsBusy) return;
            // Must be set before `RunWorkerAsync`, because DoWork reads it on the worker thread.
            taskType = SignupStep.Register;
            backgroundWorker.RunWorkerAsync();
            SetWizardButtonsEnabled(WizardButtons.None);
            setForeColorAndText(LocalizedResources.CONNECTING);
        }

        /// <summary>
        /// Any exception thrown here reaches the completion handler as `e.Error`, and `e.Result` is
        /// set only by Register.
        /// </summary>
        private void backgroundWorkerDoWorkEventProcessor(object sender, DoWorkEventArgs e)
        {
            switch (taskType)
            {
                case SignupStep.SendPin:
                {
                    // Sends to the full number, the country code plus digits, built by the text
                    // handlers.
                    AccountApi.SendPin(phone);
                    break;
                }
                case SignupStep.Register:
                {
                    // The value `Signup` returns is stored below as the encrypted token.
                    var passcode = needVerifyPhone ? AccountApi.Signup(param.Email, param.Password, param.NickName, phone, email) : AccountApi.Signup(param.Email, param.Password, param.NickName, null, null);
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Signuped, Save Property and Password Hash!");
                    }
                    // A new random device id is made from a fresh GUID on every signup, encoded as
                    // Base64.
                    var apiSecret = StringUtils.BytesToBase64String(Guid.NewGuid().ToByteArray());
                    // Switching to the user's data path comes before the databases are
                    // overwritten, so the new store and the properties belong to this email.
                    UserDataPathHelper.SwitchToUser(param.Email);
                    RenleniaDb.Instance.OverwriteDatabase();
                    EventDb.Instance.OverwriteDatabase();
                    var propertyList = new List<Property>
                    {
                        new Property(Const.PROPERTY_USER, param.Email),
                        new Property(Const.PROPERTY_TOKEN, EncryptedToken.Encrypt(passcode)),
                        new Property(Const.PROPERTY_DEVICE_ID, apiSecret),
                        new Property(Const.PROPERTY_CURRENT_VERSION, UpgradeThread.CURRENT_VERSION.ToString())
                    };
                    PropertyDAO.BatchSave(RenleniaDb.Instance, Const.USER_RELATED_PROPERTIES, propertyList);
                    SyncSession.MarkShutdownRequested();
                    // The properties are already saved when this call runs; if it throws, the
                    // error path still runs.
                    var info = AccountApi.GetUserInfo();
                    TeaHelper.SendSignUpSuccessEventAsync();
                    e.Result = info.sandboxes;
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown task type: {0}", taskType));
            }
        }

        /// <summary>
        /// Returns first if the page was disposed while the worker ran, because the code below
        /// touches its controls.
        /// </summary>
        private void backgroundWorkerRunWorkerCompletedEventProcessor(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed) return;
            if (e.Error != null)
            {
                String message;
                // Known server error codes map to localized messages; any other code, or an
                // InvalidParameter with an unknown detail, shows the server's `DetailMsg`
                // unchanged.
                if (e.Error is RequestException)
                {
                    var requestError = (RequestException)e.Error;
                    if ("InvalidParameter".Equals(requestError.ErrorCode))
                    {
                        if ("SMSCode".Equals(requestError.DetailMsg))
                        {
                            message = LocalizedResources.PASSCODE_INVALID;
                        }
                        else if ("Mobile".Equals(requestError.DetailMsg))
                        {
                            message = LocalizedResources.PHONE_NUMBER_INVALID;
                        }
                        else if ("Blacklist".Equals(requestError.DetailMsg))
                        {
                            message = LocalizedResources.PHONE_ON_BLACKLIST;
                        }
                        else
                        {
                            message = requestError.DetailMsg;
                        }
                    }
                    else if ("SMSBlockTemporarily".Equals(requestError.ErrorCode))
                    {
                        message = LocalizedResources.SMS_BLOCK_TEMPORARILY;
                    }
                    else if ("inviter_ubunlimit_plan_only".Equals(requestError.ErrorCode))
                    {
                        message = LocalizedResources.INTERNATIONAL_SMS_ONLY_FOR_PAID_USER;
                    }
                    else if ("EmailAddressedRegistered".Equals(requestError.ErrorCode))
                    {
                        message = LocalizedResources.EMAIL_HAS_BEEN_REGISTERED;
                    }
                    else if ("SMSAndEmailConflict".Equals(requestError.ErrorCode))
                    {
                        message = LocalizedResources.PHONE_NUMBER_CONFLICT;
                    }
                    else
                    {
                        message = requestError.DetailMsg;
                    }
                }
                else if (e.Error is ConnectionException)
                {
                    message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else
                {
                    // Only exceptions that are neither request nor connection errors are logged,
                    // together with the phone number.
                    message = e.Error.Message;
                    Log.Warn("failed to verify phone " + phone, e.Error);
                }
                // Re-enabling Back and Next lets the user retry; `needResendPin` is still true, so
                // Next runs Register again.
                SetWizardButtonsEnabled(WizardButtons.Back | WizardButtons.Next);
                setForeColorAndText(message, true);
            }
            else
            {
                switch (taskType)
                {
                    case SignupStep.SendPin:
                        {
                            // For example, a pin sent at 10:00:00 sets the end to 10:01:00, and
                            // the timer counts down to it.
                            retryEndTime = DateTime.Now.AddSeconds(60);
                            // start retry timer
                            retryCountDownTimer.Start();
                            SetWizardButtons(WizardButtons.Next);
                            break;
                        }
                    case SignupStep.Register:
                        {
                            // The timer is stopped and its handler detached, so a pending
                            // countdown can no longer re-enable or relabel the send button.
                            if (retryCountDownTimer != null)
                            {
                                retryCountDownTimer.Stop();
                                retryCountDownTimer.Tick -= new EventHandler(retryTimerTickEventProcessor);
                            }
                            var sandboxInfoList = (List<SandboxInfo>)e.Result;
                            // Subscribers get the sandbox list before the wizard moves on.
                            if (null != SignupCompleted) SignupCompleted(sandboxInfoList);
                            // This must be cleared before `PressButtons`, or the Next handler
                            // would cancel again and start another Register.
                            needResendPin = false;
                            PwdHashHelper.StorePwdHashToLocalDbAsync(param.Password);

                            SetWizardButtonsEnabled(WizardButtons.Back | WizardButtons.Next);
                            PressButtons(WizardButtons.Next);
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException(String.Format("Unknown task type: {0}", taskType));
                }
            }
        }

        /// <summary>
        /// Shows the whole seconds left: 59.6 seconds remaining shows 59, because the cast
        /// truncates. At zero or below it stops, shows RETRY, and re-enables the button only if the
        /// current phone text is valid.
        /// </summary>
        private void retryTimerTickEventProcessor(object sender, EventArgs e)
        {
            var span = retryEndTime - DateTime.Now;
            if (span.TotalSeconds <= 0)
            {
                retryCountDownTimer.Stop();
                sendButton.Text = LocalizedResources.RETRY;
                if (phoneNumberValid(phoneEditBox.Text))
                {
                    sendButton.Enabled = true;
                    sendButton.BackColor = SystemColors.Highlight;
                }
            }
            else
            {
                sendButton.Text = String.Format(LocalizedResources.WAIT_TO_RETRY, (int)span.TotalSeconds);
            }
        }

        /// <summary>
        /// Ignored while either job runs. Disabling the button prevents a second send; it comes
        /// back when the countdown ends, or on a phone text change while no countdown runs.
        /// </summary>
        private void sendButton_Click(object sender, EventArgs e)
        {
            if (backgroundWorker.IsBusy) return;
            clearTextLabel();
            sendButton.Enabled = false;
            sendButton.BackColor = SystemColors.ControlDark;
            taskType = SignupStep.SendPin;
            backgroundWorker.RunWorkerAsync();
        }

        private void termLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var success = WebLinks.OpenUrl(LocalizedResources.TERMINATION);
        }

        /// <summary>
        /// Index 42 is the constructor's default entry; for it the raw input goes to the Chinese
        /// cell-phone check. Any other entry prefixes the extracted digits with `countryCode`, so
        /// "12 34" is checked as the code followed by "1234".
        /// </summary>
        private bool phoneNumberValid(String inputStr)
        {
            if (String.IsNullOrEmpty(inputStr)) { return false; }
            var number = StringUtils.ExtractDigitsFromString(inputStr);
            if (phoneCountryCodeBox.SelectedIndex != 42)
            {
                return StringUtils.IsInternationalPhoneNumValid(countryCode + number);
            }
            else
            {
                return StringUtils.IsChineseCellPhoneNumValid(inputStr);
            }
        }

        private bool isPasscodeValid(String str)
        {
            return StringUtils.IsPasscodeValid(str);
        }

        private void phoneEditBox_TextChanged(object sender, EventArgs e)
        {
            var inputStr = phoneEditBox.Text;
            if (phoneNumberValid(inputStr))
            {
                // Only digits are kept, so spaces or dashes typed in the box never reach the
                // server.
                phone = countryCode + StringUtils.ExtractDigitsFromString(inputStr);
                // A running timer means a countdown is in progress, so a valid number must not
                // re-enable sending early.
                if (!retryCountDownTimer.Enabled)
                {
                    sendButton.Enabled = true;
                    sendButton.BackColor = SystemColors.Highlight;
                }
            }
            else
            {
                sendButton.Enabled = false;
                sendButton.BackColor = SystemColors.ControlDark;
                phone = String.Empty;
            }
        }

        /// <summary>
        /// `email` is set only when the passcode and the current phone text are both valid, and
        /// cleared in every other case, so `handleTaskAsync` rejects an incomplete pair.
        /// </summary>
        private void emailEditBox_TextChanged(object sender, EventArgs e)
        {
            var pwdStr = emailEditBox.Text;
            var phoneStr = phoneEditBox.Text;
            if (isPasscodeValid(pwdStr))
            {
                if (phoneNumberValid(phoneStr)) email = pwdStr;
                else { email = String.Empty; }
            }
            else
            {
                email = String.Empty;
            }
        }

        /// <summary>
        /// Attached to the passcode box only. Control characters such as backspace pass, and every
        /// other non-digit key is dropped.
        /// </summary>
        private void editBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // if the input char is not digit, then discard it.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
                e.Handled = true;
        }

        /// <summary>
        /// The looked-up code replaces `countryCode` first, so the rebuilt `phone` uses the new
        /// prefix; validity is judged against the new selection.
        /// </summary>
        private void phoneCountryCodeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedCountry = phoneCountryCodeBox.SelectedItem.ToString();
            StringUtils.CountryCodeMap.TryGetValue(selectedCountry, out this.countryCode);
            if (phoneNumberValid(phoneEditBox.Text))
            {
                phone = countryCode + StringUtils.ExtractDigitsFromString(phoneEditBox.Text);
            }
        }

        /// <summary>
        /// Red marks errors from the completion handler; the default color is used for progress
        /// text such as CONNECTING.
        /// </summary>
        private void setForeColorAndText(string message, bool isRed = false)
        {
            tipsLabel.ForeColor = isRed ? Color.Red : SystemColors.ControlText;
            tipsLabel.Text = message;
        }

        private void clearTextLabel()
        {
            tipsLabel.Text = string.Empty;
        }

        /// <summary>
        /// Driven by `needVerifyPhone`, so the phone and passcode inputs can't be edited when
        /// registration skips verification.
        /// </summary>
        private void setEnabled(bool isEnabled)
        {
            this.phoneCountryCodeBox.Enabled = isEnabled;
            this.phoneEditBox.Enabled = isEnabled;
            this.emailEditBox.Enabled = isEnabled;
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
        /// Creates the controls, applies their layout from resources, and wires every handler,
        /// including the page's SetActive and WizardNext events that drive the signup flow.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(PhoneVerificationPage));
            this.logoPanel = new Panel();
            this.phoneCountryCodeBox = new ComboBox();
            this.countryCodeLabel = new Label();
            this.tipsLabel = new Label();
            this.termLabel = new LinkLabel();
            this.sendButton = new Button();
            this.emailEditBox = new TextBox();
            this.phoneEditBox = new TextBox();
            this.phoneLabel = new Label();
            this.passcodeLabel = new Label();
            this.hintLabel = new ExLabel();
            this.logoPanel.SuspendLayout();
            this.SuspendLayout();
            // logoPanel
            this.logoPanel.Controls.Add(this.phoneCountryCodeBox);
            this.logoPanel.Controls.Add(this.countryCodeLabel);
            this.logoPanel.Controls.Add(this.tipsLabel);
            this.logoPanel.Controls.Add(this.termLabel);
            this.logoPanel.Controls.Add(this.sendButton);
            this.logoPanel.Controls.Add(this.emailEditBox);
            this.logoPanel.Controls.Add(this.phoneEditBox);
            this.logoPanel.Controls.Add(this.phoneLabel);
            this.logoPanel.Controls.Add(this.passcodeLabel);
            this.logoPanel.Controls.Add(this.hintLabel);
            resources.ApplyResources(this.logoPanel, "logoPanel");
            this.logoPanel.Name = "logoPanel";
            // phoneCountryCodeBox
            this.phoneCountryCodeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.phoneCountryCodeBox, "phoneCountryCodeBox");
            this.phoneCountryCodeBox.FormattingEnabled = true;
            this.phoneCountryCodeBox.Name = "phoneCountryCodeBox";
            this.phoneCountryCodeBox.SelectedIndexChanged += new EventHandler(this.phoneCountryCodeBox_SelectedIndexChanged);
            // countryCodeLabel
            resources.ApplyResources(this.countryCodeLabel, "countryCodeLabel");
            this.countryCodeLabel.Name = "countryCodeLabel";
            // tipsLabel
            resources.ApplyResources(this.tipsLabel, "tipsLabel");
            this.tipsLabel.ForeColor = SystemColors.ControlText;
            this.tipsLabel.Name = "tipsLabel";
            // termLabel
            resources.ApplyResources(this.termLabel, "termLabel");
            this.termLabel.Name = "termLabel";
            this.termLabel.TabStop = true;
            this.termLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.termLabel_LinkClicked);
            // sendButton
            this.sendButton.BackColor = SystemColors.Highlight;
            resources.ApplyResources(this.sendButton, "sendButton");
            this.sendButton.ForeColor = Color.White;
            this.sendButton.Name = "sendButton";
            this.sendButton.UseVisualStyleBackColor = false;
            this.sendButton.Click += new EventHandler(this.sendButton_Click);
            // emailEditBox
            resources.ApplyResources(this.emailEditBox, "emailEditBox");
            this.emailEditBox.Name = "emailEditBox";
            this.emailEditBox.TextChanged += new EventHandler(this.emailEditBox_TextChanged);
            this.emailEditBox.KeyPress += new KeyPressEventHandler(this.editBox_KeyPress);
            // phoneEditBox
            resources.ApplyResources(this.phoneEditBox, "phoneEditBox");
            this.phoneEditBox.Name = "phoneEditBox";
            this.phoneEditBox.TextChanged += new EventHandler(this.phoneEditBox_TextChanged);
            // phoneLabel
            resources.ApplyResources(this.phoneLabel, "phoneLabel");
            this.phoneLabel.Name = "phoneLabel";
            // passcodeLabel
            resources.ApplyResources(this.passcodeLabel, "passcodeLabel");
            this.passcodeLabel.Name = "passcodeLabel";
            // hintLabel
            resources.ApplyResources(this.hintLabel, "hintLabel");
            this.hintLabel.ForeColor = SystemColors.GrayText;
            this.hintLabel.Name = "hintLabel";
            // PhoneVerificationPage
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this.logoPanel);
            this.Name = "PhoneVerificationPage";
            this.SetActive += new CancelEventHandler(this.pageSetActiveEventProcessor);
            this.WizardNext += new WizardPageEventHandler(this.pageWizardNextEventProcessor);
            this.Controls.SetChildIndex(this.logoPanel, 0);
            this.logoPanel.ResumeLayout(false);
            this.logoPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
