using System;
using System.Windows.Forms;
using System.ComponentModel;
using log4net;
using System.Drawing;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Connection;
using System.Web;
using App.Resources;

namespace SolsaTec.GUI
{
    public class AccountInfoPanel : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AccountInfoPanel));
        private bool noNeedRefresh;
        private BackgroundWorker accountInfoRetriever;

        private IContainer components;
        private Label errorMessageLabel;
        private Label accountTitleLabel;
        private Label storageTitleLabel1;
        private Label storageTitleLabel2;
        private Label accountInfo;
        private Label usageTimeLabel;
        private ProgressBar usageProgressBar;
        private Label usageLabel;
        private Label rateTitleLabel2;
        private Label rateTitleLabel1;
        private ProgressBar downloadProgressBar;
        private ProgressBar uploadProgressBar;
        private Panel paidUserPanel;
        private Panel normalUserPanel;
        private Label downloadLabel;
        private Label uploadLabel;
        private Panel normalInfoPanel;
        private Label changeAccoutLinkLabel;
        private Label selectAccoutLinkLabel;
        private Button signInBtn;
        private Label resetRatelabel;
        private LinkLabel retryLinkLabel;

        public AccountInfoPanel()
        {
            InitializeComponent();
            this.VisibleChanged += new EventHandler(this.AccountInfoPanel_VisibleChanged);
        }

        void AccountInfoPanel_VisibleChanged(object sender, EventArgs e)
        {

            // In the designer, the server isn't contacted.
            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            // Fetches only when the panel is shown and hasn't yet loaded successfully.
            if (this.Visible && !(this.noNeedRefresh))
            {
                updateAccountInfo();
            }
        }

        public void AccountInfoPanel_Load(object sender, EventArgs e)
        {

            if (BasicUtils.IsDesignMode())
            {
                return;
            }

            accountInfo.Text = StringUtils.GetFriendlyAccoutName(SyncSession.GetInstance().ApiEndpoint,
                        SyncSession.GetInstance().PendingSetting);
            // On a foreign host the account links are hidden.
            if (EndPointManager.Instance.IsForeignHost)
            {
                this.selectAccoutLinkLabel.Hide();
                this.changeAccoutLinkLabel.Hide();
            }
        }

        private void updateAccountInfo()
        {
            if (this.noNeedRefresh)
                return;

            // A fetch that is still running is left alone. A finished one that failed is replaced
            // by a new worker.
            if (accountInfoRetriever != null)
            {
                if (accountInfoRetriever.IsBusy)
                {
                    log.Warn("account info retriever is busy.");
                    return;
                }
            }

            errorMessageLabel.Text = LocalizedResources.FETCHING_ACCOUNT_INFO;
            // Hidden while fetching. It comes back only if the server rejects the authorization
            // again.
            if (signInBtn.Visible) { signInBtn.Hide(); };

            accountInfoRetriever = new BackgroundWorker();
            accountInfoRetriever.DoWork += new DoWorkEventHandler(accountInfoRetriever_DoWork);
            accountInfoRetriever.RunWorkerCompleted += new RunWorkerCompletedEventHandler(accountInfoRetriever_RunWorkerCompleted);
            accountInfoRetriever.RunWorkerAsync();
        }


        private void accountInfoRetriever_DoWork(object sender, DoWorkEventArgs e)
        {
            UserMeteringBean userMetering = AccountApi.ObtainUserMetering();
            e.Result = userMetering;
        }

        private void accountInfoRetriever_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion handler runs after the fetch returns, and the panel may have been
            // closed and disposed in the meantime.
            if (this.IsDisposed)
                return;
            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    var reqEx = (RequestException)e.Error;
                    if (reqEx.IsInternalServerError)
                    {
                        errorMessageLabel.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    }
                    else if (reqEx.IsUnauthorized)
                    {
                        errorMessageLabel.Text = LocalizedResources.AUTH_FAILED_RESIGNIN;
                        this.signInBtn.Show();
                    }
                    else
                    {
                        log.Error("backgroundWorker1_RunWorkerCompleted ", e.Error);
                        // Request errors that are neither server errors nor authorization failures
                        // are logged and then rethrown from the completion handler.
                        throw e.Error;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    if (log.IsDebugEnabled)
                        log.Debug("remote exception refreshing account info failed.", e.Error);
                    errorMessageLabel.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else
                {
                    log.Error("backgroundWorker1_RunWorkerCompleted ", e.Error);
                    throw e.Error;
                }

                // Every handled error is shown in red.
                errorMessageLabel.ForeColor = Color.Red;
            }
            else
            {
                var m = e.Result as UserMeteringBean;
                errorMessageLabel.Visible = false;
                normalInfoPanel.Visible = true;
                // Accounts that are not paid get the upload/download quota panel; paid accounts
                // get storage usage and the time left on the account.
                if (!m.IsPaidUser)
                {
                    this.paidUserPanel.Visible = true;

                    var usedUpRate = m.UsedUpRate;
                    var upRate = usedUpRate + m.FreeUpRate;
                    // The used share of the quota as a whole percent. For example, 450 MB used
                    // with 50 MB free gives 90, which is still not red because the check is
                    // strictly above 90.
                    var percentage = (int)(usedUpRate * 100 / upRate);
                    // The check runs before the value reaches the progress bar, so a bad ratio
                    // fails with both numbers in its message.
                    Preconditions.CheckState(percentage <= 100, "illegal percentage calculated, " +
                        "{0}/{1}", usedUpRate, upRate);

                    this.uploadProgressBar.Value = percentage;
                    this.uploadLabel.Text =
                            ToShortFormatStorageSize(usedUpRate) + "/" +
                            ToShortFormatStorageSize(upRate);

                    // 更改颜色
                    if (percentage > 90)
                    {
                        this.uploadLabel.ForeColor = Color.Red;
                    }

                    var usedDownRate = m.UsedDownRate;
                    var downRate = usedDownRate + m.FreeDownRate;
                    percentage = (int)(usedDownRate * 100 / downRate);
                    Preconditions.CheckState(percentage <= 100, "illegal percentage calculated, " +
                        "{0}/{1}", usedDownRate, downRate);

                    this.downloadProgressBar.Value = percentage;
                    this.downloadLabel.Text =
                            ToShortFormatStorageSize(usedDownRate) + "/" +
                            ToShortFormatStorageSize(downRate);

                    // 更改颜色
                    if (percentage > 90)
                    {
                        this.downloadLabel.ForeColor = Color.Red;
                    }

                    // Traffic Rate重置倒计时
                    int daysLeft = (int)TimeSpan.FromMilliseconds(m.RateResetLeftMills).TotalDays;
                    resetRatelabel.Text = String.Format(LocalizedResources.TRAFFIC_RATE_RESET_REMAIN_DAYS, daysLeft);
                }
                else
                {
                    this.normalUserPanel.Visible = true;

                    var accountExpireTimeSpan = TimeSpan.FromMilliseconds(m.AccountExpireLeftTime);
                    // Anything over 7300 days is treated as having no expiry.
                    if (accountExpireTimeSpan > TimeSpan.FromDays(7300/*20 years*/))
                    {
                        // 无限期
                        this.usageTimeLabel.Text = LocalizedResources.UNDATED;
                    }
                    else
                    {
                        this.usageTimeLabel.Text = ToShortFormatTime(accountExpireTimeSpan);

                        // 将要过期时变红
                        if (accountExpireTimeSpan < TimeSpan.FromDays(5))
                        {
                            this.usageTimeLabel.ForeColor = Color.Red;
                        }
                    }

                    var usedStorageSize = m.UsedStorageSize;
                    var totalStorageSize = m.TotalStorageSize;
                    var percentage = (int)(usedStorageSize * 100 / totalStorageSize);
                    Preconditions.CheckState(percentage <= 100, "illegal percentage calculated, " +
                        "{0}/{1}", usedStorageSize, totalStorageSize);

                    this.usageProgressBar.Value = percentage;
                    this.usageLabel.Text =
                            ToShortFormatStorageSize(usedStorageSize) + "/" +
                            ToShortFormatStorageSize(totalStorageSize);

                    // 更改颜色
                    if (percentage > 90)
                    {
                        this.usageLabel.ForeColor = Color.Red;
                    }
                }

                // Set only after a successful load, so a failed fetch leaves the flag false and
                // the next time the panel becomes visible it tries again.
                noNeedRefresh = true;
                accountInfoRetriever = null;
            }
        }

        public static string ToShortFormatStorageSize(long size)
        {
            // Whole megabytes, with the remainder dropped. 1536 MB becomes "1.5GB", and anything
            // under 1024 MB stays in MB.
            long m1 = size / (1024 * 1024);
            if (m1 >= 1024)
            {
                double gb = (double)m1 / 1024;
                gb = Math.Round(gb, 2);
                // The decimal separator follows the current culture.
                return gb.ToString() + "GB";
            }

            return (m1).ToString() + "MB";
        }

        public static string ToShortFormatTime(TimeSpan span)
        {
            // Only a span of exactly zero counts as expired. Negative spans go on to the hour
            // branch.
            if (span.Ticks == 0) // already expired
            {
                return LocalizedResources.ALREADY_EXPIRED;
            }

            TimeSpan DAY = TimeSpan.FromDays(1);

            // Chinese text puts no space between the number and the unit.
            var unit = BasicUtils.IsChinese ? "" : " ";

            if (span >= DAY)
            {
                // Rounds up. 1 day and 3 hours shows 2 days, and so does exactly 1 day.
                return string.Format("{0}{1}{2}", span.Days + 1, unit, LocalizedResources.DAY);
            }
            else
            {
                // 30 minutes shows as 1 hour, and 23 hours 59 minutes shows as 24.
                return string.Format("{0}{1}{2}", span.Hours + 1, unit, LocalizedResources.HOUR);
            }
        }

        private void signInBtn_Click(object sender, EventArgs e)
        {
            SigninDialog dialog = new SigninDialog(SigninDialog.OpenMode.AuthFailed);
            var result = dialog.ShowDialog();
        }

        private void selectAccoutLinkLabel_LinkClicked(object sender, EventArgs e)
        {
            bool ok = WebLinks.OpenSignedBaseLinkA();
        }

        private void changeAccoutLinkLabel_LinkClicked(object sender, EventArgs e)
        {
            bool ok = WebLinks.OpenSignedBaseLinkA();
        }

        private void retryLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            bool ok = WebLinks.OpenHelpLinkD();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AccountInfoPanel));
            this.errorMessageLabel = new Label();
            this.normalInfoPanel = new Panel();
            this.paidUserPanel = new Panel();
            this.retryLinkLabel = new LinkLabel();
            this.resetRatelabel = new Label();
            this.changeAccoutLinkLabel = new Label();
            this.downloadLabel = new Label();
            this.uploadLabel = new Label();
            this.uploadProgressBar = new ProgressBar();
            this.downloadProgressBar = new ProgressBar();
            this.rateTitleLabel1 = new Label();
            this.rateTitleLabel2 = new Label();
            this.normalUserPanel = new Panel();
            this.selectAccoutLinkLabel = new Label();
            this.storageTitleLabel2 = new Label();
            this.usageLabel = new Label();
            this.storageTitleLabel1 = new Label();
            this.usageProgressBar = new ProgressBar();
            this.usageTimeLabel = new Label();
            this.accountTitleLabel = new Label();
            this.accountInfo = new Label();
            this.signInBtn = new Button();
            this.normalInfoPanel.SuspendLayout();
            this.paidUserPanel.SuspendLayout();
            this.normalUserPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // errorMessageLabel
            // 
            resources.ApplyResources(this.errorMessageLabel, StringTable.DecodeString(81166));
            this.errorMessageLabel.Name = StringTable.DecodeString(81166);
            // 
            // normalInfoPanel
            // 
            resources.ApplyResources(this.normalInfoPanel, StringTable.DecodeString(81191));
            this.normalInfoPanel.Controls.Add(this.paidUserPanel);
            this.normalInfoPanel.Controls.Add(this.normalUserPanel);
            this.normalInfoPanel.Controls.Add(this.accountTitleLabel);
            this.normalInfoPanel.Controls.Add(this.accountInfo);
            this.normalInfoPanel.Name = StringTable.DecodeString(81191);
            // 
            // paidUserPanel
            // 
            resources.ApplyResources(this.paidUserPanel, StringTable.DecodeString(81218));
            this.paidUserPanel.Controls.Add(this.retryLinkLabel);
            this.paidUserPanel.Controls.Add(this.resetRatelabel);
            this.paidUserPanel.Controls.Add(this.changeAccoutLinkLabel);
            this.paidUserPanel.Controls.Add(this.downloadLabel);
            this.paidUserPanel.Controls.Add(this.uploadLabel);
            this.paidUserPanel.Controls.Add(this.uploadProgressBar);
            this.paidUserPanel.Controls.Add(this.downloadProgressBar);
            this.paidUserPanel.Controls.Add(this.rateTitleLabel1);
            this.paidUserPanel.Controls.Add(this.rateTitleLabel2);
            this.paidUserPanel.Name = StringTable.DecodeString(81218);
            // 
            // retryLinkLabel
            // 
            resources.ApplyResources(this.retryLinkLabel, StringTable.DecodeString(81255));
            this.retryLinkLabel.Name = StringTable.DecodeString(81255);
            this.retryLinkLabel.TabStop = true;
            this.retryLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.retryLinkLabel_LinkClicked);
            // 
            // resetRatelabel
            // 
            resources.ApplyResources(this.resetRatelabel, StringTable.DecodeString(81296));
            this.resetRatelabel.Name = StringTable.DecodeString(81296);
            // 
            // changeAccoutLinkLabel
            // 
            resources.ApplyResources(this.changeAccoutLinkLabel, StringTable.DecodeString(81325));
            this.changeAccoutLinkLabel.Cursor = Cursors.Hand;
            this.changeAccoutLinkLabel.ForeColor = Color.Blue;
            this.changeAccoutLinkLabel.Name = StringTable.DecodeString(81325);
            this.changeAccoutLinkLabel.Click += new EventHandler(this.changeAccoutLinkLabel_LinkClicked);
            // 
            // downloadLabel
            // 
            resources.ApplyResources(this.downloadLabel, StringTable.DecodeString(81364));
            this.downloadLabel.Name = StringTable.DecodeString(81364);
            // 
            // uploadLabel
            // 
            resources.ApplyResources(this.uploadLabel, StringTable.DecodeString(81401));
            this.uploadLabel.Name = StringTable.DecodeString(81401);
            // 
            // uploadProgressBar
            // 
            resources.ApplyResources(this.uploadProgressBar, StringTable.DecodeString(81434));
            this.uploadProgressBar.Name = StringTable.DecodeString(81434);
            this.uploadProgressBar.Style = ProgressBarStyle.Continuous;
            // 
            // downloadProgressBar
            // 
            resources.ApplyResources(this.downloadProgressBar, StringTable.DecodeString(81473));
            this.downloadProgressBar.Name = StringTable.DecodeString(81473);
            this.downloadProgressBar.Style = ProgressBarStyle.Continuous;
            // 
            // rateTitleLabel1
            // 
            resources.ApplyResources(this.rateTitleLabel1, StringTable.DecodeString(81516));
            this.rateTitleLabel1.Name = StringTable.DecodeString(81516);
            // 
            // rateTitleLabel2
            // 
            resources.ApplyResources(this.rateTitleLabel2, StringTable.DecodeString(81555));
            this.rateTitleLabel2.Name = StringTable.DecodeString(81555);
            // 
            // normalUserPanel
            // 
            resources.ApplyResources(this.normalUserPanel, StringTable.DecodeString(81598));
            this.normalUserPanel.Controls.Add(this.selectAccoutLinkLabel);
            this.normalUserPanel.Controls.Add(this.storageTitleLabel2);
            this.normalUserPanel.Controls.Add(this.usageLabel);
            this.normalUserPanel.Controls.Add(this.storageTitleLabel1);
            this.normalUserPanel.Controls.Add(this.usageProgressBar);
            this.normalUserPanel.Controls.Add(this.usageTimeLabel);
            this.normalUserPanel.Name = StringTable.DecodeString(81598);
            // 
            // selectAccoutLinkLabel
            // 
            resources.ApplyResources(this.selectAccoutLinkLabel, StringTable.DecodeString(81633));
            this.selectAccoutLinkLabel.Cursor = Cursors.Hand;
            this.selectAccoutLinkLabel.ForeColor = Color.Blue;
            this.selectAccoutLinkLabel.Name = StringTable.DecodeString(81633);
            this.selectAccoutLinkLabel.Click += new EventHandler(this.selectAccoutLinkLabel_LinkClicked);
            // 
            // storageTitleLabel2
            // 
            resources.ApplyResources(this.storageTitleLabel2, StringTable.DecodeString(81674));
            this.storageTitleLabel2.Name = StringTable.DecodeString(81674);
            // 
            // usageLabel
            // 
            resources.ApplyResources(this.usageLabel, StringTable.DecodeString(81711));
            this.usageLabel.Name = StringTable.DecodeString(81711);
            // 
            // storageTitleLabel1
            // 
            resources.ApplyResources(this.storageTitleLabel1, StringTable.DecodeString(81742));
            this.storageTitleLabel1.Name = StringTable.DecodeString(81742);
            // 
            // usageProgressBar
            // 
            resources.ApplyResources(this.usageProgressBar, StringTable.DecodeString(81775));
            this.usageProgressBar.Name = StringTable.DecodeString(81775);
            this.usageProgressBar.Style = ProgressBarStyle.Continuous;
            this.usageProgressBar.Tag = "";
            // 
            // usageTimeLabel
            // 
            resources.ApplyResources(this.usageTimeLabel, StringTable.DecodeString(81812));
            this.usageTimeLabel.Name = StringTable.DecodeString(81812);
            // 
            // accountTitleLabel
            // 
            resources.ApplyResources(this.accountTitleLabel, StringTable.DecodeString(81853));
            this.accountTitleLabel.Name = StringTable.DecodeString(81853);
            // 
            // accountInfo
            // 
            resources.ApplyResources(this.accountInfo, StringTable.DecodeString(81882));
            this.accountInfo.Name = StringTable.DecodeString(81882);
            // 
            // signInBtn
            // 
            resources.ApplyResources(this.signInBtn, StringTable.DecodeString(81905));
            this.signInBtn.Name = StringTable.DecodeString(81905);
            this.signInBtn.UseVisualStyleBackColor = true;
            this.signInBtn.Click += new EventHandler(this.signInBtn_Click);
            // 
            // AccountInfoPanel
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.errorMessageLabel);
            this.Controls.Add(this.signInBtn);
            this.Controls.Add(this.normalInfoPanel);
            this.Name = StringTable.DecodeString(81926);
            this.Load += new EventHandler(this.AccountInfoPanel_Load);
            this.normalInfoPanel.ResumeLayout(false);
            this.normalInfoPanel.PerformLayout();
            this.paidUserPanel.ResumeLayout(false);
            this.paidUserPanel.PerformLayout();
            this.normalUserPanel.ResumeLayout(false);
            this.normalUserPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
