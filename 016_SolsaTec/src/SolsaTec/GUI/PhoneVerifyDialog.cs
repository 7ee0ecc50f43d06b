/*
 * A dialog that verifies a phone number in two steps: send a passcode to the number, then confirm
 * the passcode the user types back. Text and country-code handlers check the input, store the
 * number with its country code and the passcode, and turn the two buttons on or off to match. A
 * button click sets mMode and starts mWorker. DoWork calls the matching AccountApi method off the
 * UI thread, and the completion handler shows the outcome. A passcode sent successfully starts a
 * 60-second countdown before another can be requested. A successful verification closes the form
 * with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using App.Resources;
using log4net;
using SolsaTec.Connection;
using SolsaTec.GUI.UI;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Callers read DialogResult after the dialog closes: OK only after the server accepts the
    /// passcode, Cancel otherwise.
    /// </summary>
    public class PhoneVerifyDialog : Form
    {
        /// <summary>
        /// Only errors that are neither RequestException nor ConnectionException are logged.
        /// </summary>
        private static readonly ILog mLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Ticks once a second, and only while a resend cooldown is running.
        /// </summary>
        private readonly Timer _countDownTimer;
        /// <summary>
        /// Set 60 seconds ahead after a passcode is sent successfully; each tick measures the time
        /// left from it.
        /// </summary>
        private DateTime mRetryTime;

        /// <summary>
        /// Country code followed by the digits of the typed number. It is set to empty whenever the
        /// number fails validation, and it is the value both server calls send.
        /// </summary>
        private string mValidPhoneNumWithCC;
        /// <summary>
        /// Holds the typed passcode only while both the passcode and the phone number pass
        /// validation; otherwise it is empty.
        /// </summary>
        private string mPasscode;
        private string mCountryCode;
        private readonly BackgroundWorker mWorker;
        /// <summary>
        /// Written by a click handler just before RunWorkerAsync. It is read by DoWork on the
        /// worker thread and by the completion handler, so it must not change while the worker is
        /// busy.
        /// </summary>
        private VerifyStep mMode;

        private System.ComponentModel.IContainer components;
        private ExLabel mTitleLabel;
        private Label mTeploPhoneNumLabel;
        private Label mPasscodeLabel;
        private TextBox mPhoneNumInput;
        private TextBox mPasscodeInput;
        private Button mGetPasscodeBtn;
        private Button mVerifyPhoneBtn;
        private LinkLabel mErrorInfoLink;
        private Label mErrorInfo;
        private Label mCountryCodeLabel;
        private ComboBox mCountryCodeCombo;

        public PhoneVerifyDialog()
        {
            mPasscode = string.Empty;
            mCountryCode = string.Empty;

            InitializeComponent();

            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));

            mErrorInfo.Text = string.Empty;
            _countDownTimer = new Timer()
                { Interval = 1000 };
            _countDownTimer.Tick += new EventHandler(countDownTick);

            // Default result, so closing the form any way other than a successful verification
            // reports Cancel.
            DialogResult = DialogResult.Cancel;

            // Items are added in the map's enumeration order, so index 42 below means the 43rd key
            // of that order. The map needs at least 43 entries, or setting SelectedIndex throws
            // ArgumentOutOfRangeException.
            foreach (string name in StringUtils.CountryCodeMap.Keys)
            {
                int key = mCountryCodeCombo.Items.Add(name);
            }
            // Index 42 is also the one IsPhoneNumValid checks with the Chinese cell-phone rule, so
            // the two must stay paired with the code set next.
            mCountryCodeCombo.SelectedIndex = 42;
            mCountryCode = "86";

            // Both actions start greyed out, overriding the Highlight colour set in
            // InitializeComponent, until the input handlers find valid text.
            mGetPasscodeBtn.Enabled = false;
            mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.ControlDark;
            mVerifyPhoneBtn.Enabled = false;
            mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.ControlDark;
            mWorker = new BackgroundWorker();
            mWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            mWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on the UI thread after DoWork; exceptions thrown by AccountApi arrive here as
        /// e.Error.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            // if user cancelled, just do nothing
            if (e.Cancelled)
                return;

            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    RequestException error = (RequestException)e.Error;
                    // Error code "302" carries a detail string that picks the message; detail
                    // strings it does not recognise are shown as received.
                    if ("302".Equals(error.ErrorCode))
                    {
                        if ("INVALID_PHONE_NUM".Equals(error.DetailMsg))
                        {
                            mErrorInfo.Text = LocalizedResources.PHONE_NUMBER_INVALID;
                        }
                        else if ("INVALID_PASSCODE".Equals(error.DetailMsg))
                        {
                            mErrorInfo.Text = LocalizedResources.PASSCODE_INVALID;
                        }
                        else if ("PHONE_NUMBER_BLOCKED".Equals(error.DetailMsg))
                        {
                            mErrorInfo.Text = LocalizedResources.PHONE_ON_BLACKLIST;
                        }
                        else
                        {
                            mErrorInfo.Text = error.DetailMsg;
                        }
                    }
                    else if ("20022".Equals(error.ErrorCode))
                    {
                        mErrorInfo.Text = LocalizedResources.SMS_BLOCK_TEMPORARILY;
                    }
                    else if ("6623".Equals(error.ErrorCode))
                    {
                        mErrorInfo.Text = LocalizedResources.INTERNATIONAL_SMS_ONLY_FOR_PAID_USER;
                    }
                    else
                    {
                        mErrorInfo.Text = error.DetailMsg;
                    }
                }
                else if (e.Error is ConnectionException)
                {
                    mErrorInfo.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else
                {
                    mErrorInfo.Text = e.Error.Message;
                    mLogger.Warn("PhoneVerifyDlg: " + mValidPhoneNumWithCC, e.Error);
                }

                // user can only resend the passcode if server return error
                if (mMode == VerifyStep.VerifyCode)
                {
                    mVerifyPhoneBtn.Enabled = true;
                    mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.Highlight;
                }
                else
                {
                    mGetPasscodeBtn.Enabled = true;
                    mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.Highlight;
                    mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.Highlight;
                }
            }
            else
            {
                switch (mMode)
                {
                    case VerifyStep.SendCode:   // this indicates our work is passcode request
                        // The send button stays disabled from the click until countDownTick finds
                        // this time reached.
                        mRetryTime = DateTime.Now.AddSeconds(60);
                        _countDownTimer.Start();
                        break;
                    case VerifyStep.VerifyCode:   // this indicates our work is phone verification
                        // Set before Close so the caller sees OK rather than the Cancel default.
                        this.DialogResult = DialogResult.OK;
                        Close();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(string.Format(
                            "mMode of PhoneVerifyDlg was not recognized: {0}", mMode));
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread; any exception propagates to the completion handler instead of
        /// being caught here.
        /// </summary>
        private void backgroundWorker_DoWork(
            object sender, DoWorkEventArgs e)
        {
            switch (mMode)
            {
                case VerifyStep.SendCode:
                    AccountApi.RequestPasscode(mValidPhoneNumWithCC);
                    break;
                case VerifyStep.VerifyCode:
                    AccountApi.VerifyPhoneNum(mValidPhoneNumWithCC, mPasscode);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(
                        "mMode of PhoneVerifyDlg was not recognized: {0}", mMode));
            }
        }

        /// <summary>
        /// Example: about one second after a successful send, 59.x seconds remain, and the button
        /// shows the wait text with 59, because the cast truncates.
        /// </summary>
        private void countDownTick(object sender, EventArgs e)
        {
            TimeSpan intervalTime = mRetryTime - DateTime.Now;

            if (intervalTime.TotalSeconds <= 0)
            {
                _countDownTimer.Stop();
                mGetPasscodeBtn.Text = LocalizedResources.RETRY;

                // The send button is re-enabled only if the number currently typed is still valid;
                // otherwise it stays disabled with the retry text.
                if (IsPhoneNumValid(mPhoneNumInput.Text))
                {
                    mGetPasscodeBtn.Enabled = true;
                    mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.Highlight;
                }
                return;
            }

            mGetPasscodeBtn.Text = string.Format(LocalizedResources.WAIT_TO_RETRY, (int)intervalTime.TotalSeconds);
        }

        private void getPasscodeBtn_Click(object sender, EventArgs e)
        {
            // A click while the worker is busy is ignored, so mMode keeps matching the running
            // request.
            if (mWorker.IsBusy)
            {
                return;
            }

            mErrorInfo.Text = string.Empty;
            mGetPasscodeBtn.Enabled = false;
            mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.ControlDark;

            mMode = VerifyStep.SendCode;                           // now we are in passcode request mode
            mWorker.RunWorkerAsync();
        }

        private void verifyPhoneBtn_Click(object sender, EventArgs e)
        {
            // Same busy guard as the send button, for the same reason.
            if (mWorker.IsBusy)
            {
                return;
            }

            mErrorInfo.Text = string.Empty;
            mVerifyPhoneBtn.Enabled = false;
            mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.ControlDark;

            mMode = VerifyStep.VerifyCode;                           // now we are verification mode
            mWorker.RunWorkerAsync();
        }

        private void errorInfoLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            WebLinks.OpenUrl("http://support.example/");
        }

        /// <summary>
        /// Empty or null input is invalid.
        /// </summary>
        private bool IsPhoneNumValid(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            String digitsInString = StringUtils.ExtractDigitsFromString(text);

            // At index 42 the raw text is checked without a country code. Any other country checks
            // mCountryCode joined to the extracted digits; for example, code "12" with text "3456"
            // is checked as "123456".
            if (mCountryCodeCombo.SelectedIndex == 42)
            {
                return StringUtils.IsChineseCellPhoneNumValid(text);
            }

            return StringUtils.IsInternationalPhoneNumValid(mCountryCode + digitsInString);
        }

        private bool IsPasscodeValid(string text)
        {
            return StringUtils.IsPasscodeValid(text);
        }

        private void phoneNumInput_TextChanged(object sender, EventArgs e)
        {
            string inputText = mPhoneNumInput.Text;

            if (IsPhoneNumValid(inputText))
            {
                mValidPhoneNumWithCC = mCountryCode + StringUtils.ExtractDigitsFromString(inputText);

                // During the cooldown the number is still stored, but the button stays disabled;
                // countDownTick enables it when the cooldown ends.
                if (_countDownTimer.Enabled)
                {
                    return;
                }

                mGetPasscodeBtn.Enabled = true;
                mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.Highlight;
            }
            else
            {
                mGetPasscodeBtn.Enabled = false;
                mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.ControlDark;
                mValidPhoneNumWithCC = string.Empty;
            }
        }

        private void passcodeInput_TextChanged(object sender, EventArgs e)
        {
            string inputText = mPasscodeInput.Text;
            string inputNumText = mPhoneNumInput.Text;

            // The verify button needs both a valid passcode and a valid phone number.
            if (IsPasscodeValid(inputText))
            {
                if (IsPhoneNumValid(inputNumText))
                {
                    mVerifyPhoneBtn.Enabled = true;
                    mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.Highlight;
                    mPasscode = inputText;
                    return;
                }
            }

            mVerifyPhoneBtn.Enabled = false;
            mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.ControlDark;
            mPasscode = string.Empty;

        }

        /// <summary>
        /// Attached only to the passcode box in InitializeComponent. Control characters such as
        /// Backspace pass through so editing still works.
        /// </summary>
        private void phoneNumInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only Number is acceptable
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shown fires once, the first time the form is displayed.
        /// </summary>
        private void PhoneVerifyDlg_Shown(object sender, EventArgs e)
        {
            RenleniaGUI.ForceTopAndStealFocus(this);
        }

        private void countryCodeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selected = mCountryCodeCombo.SelectedItem.ToString();

            StringUtils.CountryCodeMap.TryGetValue(selected, out mCountryCode);

            // Rechecked as on a text edit, so a country change after typing the number is reflected
            // in the value sent to the server and in the send button.
            phoneNumInput_TextChanged(sender, e);
        }

        /// <summary>
        /// Stops the countdown and detaches its handler so no tick touches controls of a closed
        /// form.
        /// </summary>
        private void PhoneVerifyDialog_FormClosing(
            object sender, FormClosingEventArgs e)
        {
            if (_countDownTimer != null)
            {
                _countDownTimer.Stop();
                _countDownTimer.Tick -= this.countDownTick;
            }
        }

        /// <summary>
        /// disposing is true on an explicit Dispose call and false from the finalizer, where only
        /// base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their layout and text from the form's resources, and wires
        /// every event handler. The constructor changes button state only after this has run. The
        /// verify button is the AcceptButton, so Enter triggers a verification.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhoneVerifyDialog));
            mTeploPhoneNumLabel = new Label();
            mPasscodeLabel = new Label();
            mPhoneNumInput = new TextBox();
            mPasscodeInput = new TextBox();
            mGetPasscodeBtn = new Button();
            mVerifyPhoneBtn = new Button();
            mErrorInfoLink = new LinkLabel();
            mErrorInfo = new Label();
            mCountryCodeLabel = new Label();
            mCountryCodeCombo = new ComboBox();
            mTitleLabel = new ExLabel();
            SuspendLayout();

            resources.ApplyResources(mTeploPhoneNumLabel, StringTable.DecodeString(84364));
            mTeploPhoneNumLabel.Name = StringTable.DecodeString(84364);

            resources.ApplyResources(mPasscodeLabel, StringTable.DecodeString(84941));
            mPasscodeLabel.Name = StringTable.DecodeString(84941);

            resources.ApplyResources(mPhoneNumInput, StringTable.DecodeString(86507));
            mPhoneNumInput.Name = StringTable.DecodeString(86507);
            mPhoneNumInput.TextChanged += new EventHandler(phoneNumInput_TextChanged);

            resources.ApplyResources(mPasscodeInput, StringTable.DecodeString(86480));
            mPasscodeInput.Name = StringTable.DecodeString(86480);
            mPasscodeInput.TextChanged += new EventHandler(passcodeInput_TextChanged);
            mPasscodeInput.KeyPress += new KeyPressEventHandler(phoneNumInput_KeyPress);

            resources.ApplyResources(mGetPasscodeBtn, StringTable.DecodeString(86447));
            mGetPasscodeBtn.BackColor = System.Drawing.SystemColors.Highlight;
            mGetPasscodeBtn.ForeColor = System.Drawing.Color.White;
            mGetPasscodeBtn.Name = StringTable.DecodeString(86447);
            mGetPasscodeBtn.UseVisualStyleBackColor = false;
            mGetPasscodeBtn.Click += new EventHandler(getPasscodeBtn_Click);

            resources.ApplyResources(mVerifyPhoneBtn, StringTable.DecodeString(82920));
            mVerifyPhoneBtn.BackColor = System.Drawing.SystemColors.Highlight;
            mVerifyPhoneBtn.ForeColor = System.Drawing.Color.White;
            mVerifyPhoneBtn.Name = StringTable.DecodeString(82920);
            mVerifyPhoneBtn.UseVisualStyleBackColor = false;
            mVerifyPhoneBtn.Click += new EventHandler(verifyPhoneBtn_Click);

            resources.ApplyResources(mErrorInfoLink, StringTable.DecodeString(86426));
            mErrorInfoLink.Name = StringTable.DecodeString(86426);
            mErrorInfoLink.TabStop = true;
            mErrorInfoLink.LinkClicked += new LinkLabelLinkClickedEventHandler(errorInfoLink_LinkClicked);

            resources.ApplyResources(mErrorInfo, StringTable.DecodeString(95875));
            mErrorInfo.ForeColor = System.Drawing.Color.Red;
            mErrorInfo.Name = StringTable.DecodeString(95875);

            resources.ApplyResources(mCountryCodeLabel, StringTable.DecodeString(86390));
            mCountryCodeLabel.Name = StringTable.DecodeString(86390);

            resources.ApplyResources(mCountryCodeCombo, StringTable.DecodeString(86369));
            mCountryCodeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            mCountryCodeCombo.FormattingEnabled = true;
            mCountryCodeCombo.Name = StringTable.DecodeString(86369);
            mCountryCodeCombo.SelectedIndexChanged += new EventHandler(countryCodeCombo_SelectedIndexChanged);

            resources.ApplyResources(mTitleLabel, StringTable.DecodeString(82486));
            mTitleLabel.Name = StringTable.DecodeString(82486);

            AcceptButton = mVerifyPhoneBtn;
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(mCountryCodeCombo);
            Controls.Add(mCountryCodeLabel);
            Controls.Add(mErrorInfo);
            Controls.Add(mErrorInfoLink);
            Controls.Add(mVerifyPhoneBtn);
            Controls.Add(mGetPasscodeBtn);
            Controls.Add(mPasscodeInput);
            Controls.Add(mPhoneNumInput);
            Controls.Add(mPasscodeLabel);
            Controls.Add(mTeploPhoneNumLabel);
            Controls.Add(mTitleLabel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodeString(95892);
            FormClosing += new FormClosingEventHandler(PhoneVerifyDialog_FormClosing);
            Shown += new EventHandler(PhoneVerifyDlg_Shown);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The request the worker performs: send a passcode, or verify the typed one.
        /// </summary>
        private enum VerifyStep
        {
            SendCode = 0,
            VerifyCode = 1,
        }
    }
}
