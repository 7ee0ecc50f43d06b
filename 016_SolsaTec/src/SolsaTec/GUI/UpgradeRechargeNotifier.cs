/*
 * Shows a taskbar popup that warns about rate or account limits, or reports a finished upgrade,
 * with one action button. The Content value given to the constructor is kept for the popup's life.
 * ShowNotifier reads it to fill the title, detail, button text and panel image, then passes the
 * size and a stay time to the base class. The button's click handler reads it again to choose
 * which web link to open. InitializeComponent runs in the constructor before ShowNotifier, since
 * every case writes into controls it creates.
 */
using System;
using App.Resources;
using SolsaTec.GUI.UI;
using System.Windows.Forms;
using System.Drawing;

namespace SolsaTec.GUI
{
    public class UpgradeRechargeNotifier : TaskbarNotifier
    {
        public enum Content
        {
            RateNearlyExhaust,
            RateExhausted,
            ProAccountNearlyExpired,
            ProAccountExpired,
            UpgradeSuccess
        }

        /// <summary>
        /// Fixed at construction; both ShowNotifier and btUpgradeRechargeClick switch on it, so
        /// what the popup shows and what its button does always match.
        /// </summary>
        private readonly Content content;
        /// <summary>
        /// Read only for ProAccountNearlyExpired, where Convert.ToInt32 turns it into an index into
        /// expiredImages; null converts to 0.
        /// </summary>
        private readonly object extraInfo;

        System.ComponentModel.IContainer components;
        private Button upgradeRechargeButton;
        private Label alertTitle;
        private Label alertDetail;
        private PicButton btnClose;
        private PicButton btnSettings;
        private PictureBox pbPanel;

        /// <summary>
        /// Six panel images for the nearly-expired case, indexed 0 to 5 by extraInfo; any other
        /// index throws IndexOutOfRangeException in ShowNotifier. expired00 is also the image for
        /// the expired case.
        /// </summary>
        private static readonly Image[]
            expiredImages =
            {
                LocalizedResources.expired00,
                LocalizedResources.expired01,
                LocalizedResources.expired02,
                LocalizedResources.expired03,
                LocalizedResources.expired04,
                LocalizedResources.expired05
            };

        /// <summary>
        /// Leaves extraInfo null, so a ProAccountNearlyExpired popup built this way shows
        /// expired00.
        /// </summary>
        public UpgradeRechargeNotifier(Content content)
        {
            this.content = content;
            this.InitializeComponent();
        }

        public UpgradeRechargeNotifier(Content content, object extraInfo)
        {
            this.content = content;
            this.extraInfo = extraInfo;
            this.InitializeComponent();
        }

        /// <summary>
        /// Every case replaces the title, detail, button text and panel image set by
        /// InitializeComponent. The stay time is 10000 except for UpgradeSuccess, which gets
        /// int.MaxValue; either value goes to the base ShowNotifier as its second argument.
        /// </summary>
        public override void ShowNotifier(Rectangle workAreaRectangle)
        {
            int stayTime = 10000;
            switch (this.content)
            {
                case Content.RateExhausted:
                    this.alertTitle.Text = LocalizedResources.RATE_EXHAUSTED_TITLE;
                    this.alertDetail.Text = LocalizedResources.RATE_EXHAUSTED_DETAIL;
                    this.upgradeRechargeButton.Text = LocalizedResources.UPGRADE_BUTTON_TEXT;
                    this.pbPanel.BackgroundImage = LocalizedResources._100percentPanel;
                    break;

                case Content.RateNearlyExhaust:
                    this.alertTitle.Text = LocalizedResources.RATE_NEARLY_EXHAUSTED_TITLE;
                    this.alertDetail.Text = LocalizedResources.RATE_NEARLY_EXHAUSTED_DETAIL;
                    this.upgradeRechargeButton.Text = LocalizedResources.UPGRADE_BUTTON_TEXT;
                    pbPanel.BackgroundImage = LocalizedResources._90percentPanel;
                    break;

                case Content.ProAccountExpired:
                    // Metered sessions get the team-account title; either way the detail is the
                    // chosen title followed by the shared expired detail text.
                    if (SyncSession.GetInstance().IsMetered)
                    {
                        alertTitle.Text = LocalizedResources.TEAM_ACCOUNT_EXPIREED;
                    }
                    else
                    {
                        alertTitle.Text = LocalizedResources.PROACCOUNT_EXPIRED_TITLE;
                    }
                    alertDetail.Text = alertTitle.Text + LocalizedResources.PROACCOUNT_EXPIRED_DETAIL;
                    upgradeRechargeButton.Text = LocalizedResources.RECHARGE_BUTTON_TEXT;
                    pbPanel.BackgroundImage = LocalizedResources.expired00;
                    break;

                case Content.ProAccountNearlyExpired:
                    if (SyncSession.GetInstance().IsMetered)
                    {
                        alertTitle.Text = LocalizedResources.TEAM_ACCOUNT_NEAR_EXPIRE;
                        alertDetail.Text = LocalizedResources.TEAM_ACCOUNT_NEARLY_EXPIRED_DETAIL;
                    }
                    else
                    {
                        alertTitle.Text = LocalizedResources.PROACCOUNT_NEARLY_EXPIRED_TITLE;
                        alertDetail.Text = LocalizedResources.PROACCOUNT_NEARLY_EXPIRED_DETAIL;
                    }

                    // For example, an extraInfo of 3, or the string "3", shows expired03.
                    var index = Convert.ToInt32(extraInfo);
                    pbPanel.BackgroundImage = expiredImages[index];
                    this.upgradeRechargeButton.Text = LocalizedResources.RECHARGE_BUTTON_TEXT;
                    break;

                case Content.UpgradeSuccess:
                    this.InitOnUpgradeComplete();
                    stayTime = int.MaxValue;
                    break;
            }

            // Uses the form's current Width and Height; InitOnUpgradeComplete resizes only child
            // controls, not the form.
            InitParam(workAreaRectangle, Width, Height);
            ShowNotifier(300, stayTime, 2000);
        }

        private void InitOnUpgradeComplete()
        {
            // Leaves a tenth of the width on each side of the content. For a width of 277,
            // leftMargin is 27 and contentWidth is 221, after truncation from 27.7 and 221.6.
            int leftMargin = (int)(0.1 * this.Width);
            int contentWidth = (int)(0.8 * this.Width);

            alertTitle.Text = LocalizedResources.UPGRADE_COMPLETE_TITLE;
            alertTitle.Location = new Point(10, alertTitle.Location.Y);
            alertTitle.TextAlign = ContentAlignment.MiddleCenter;
            alertTitle.Font = new Font(StringTable.DecodeString(101009), 12, FontStyle.Bold);
            // This must run before the button's BackColor is changed below, so the title takes the
            // button's original color from InitializeComponent rather than the new lighter one.
            alertTitle.ForeColor = upgradeRechargeButton.BackColor;
            alertDetail.Font = new Font(StringTable.DecodeString(101009), 9, FontStyle.Regular);
            alertDetail.Text = LocalizedResources.UPGRADE_COMPLETE_TEXT;
            alertDetail.ForeColor = System.Drawing.Color.Black;
            alertDetail.Location = new Point(leftMargin, alertDetail.Location.Y);
            alertDetail.TextAlign = ContentAlignment.MiddleLeft;
            alertDetail.Width = contentWidth;

            upgradeRechargeButton.Text = LocalizedResources.VIEW_DETAILS;
            upgradeRechargeButton.Location = new Point(leftMargin, upgradeRechargeButton.Location.Y);
            upgradeRechargeButton.TextAlign = ContentAlignment.MiddleCenter;
            upgradeRechargeButton.Width = contentWidth;
            upgradeRechargeButton.BackColor = System.Drawing.Color.FromArgb(51, 153, 255);
            pbPanel.BackgroundImage = LocalizedResources.upgraded_pic;
        }

        /// <summary>
        /// The close button's handler: it only closes the popup.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// UpgradeSuccess opens its link but returns without closing the popup; the other four
        /// cases open a link and then close it. The default branch is reached only by a value
        /// outside the enum.
        /// </summary>
        private void btUpgradeRechargeClick(object sender, EventArgs e)
        {
            switch (this.content)
            {
                case Content.ProAccountExpired:
                    WebLinks.OpenSignedUrl(WebLinks.GetDefaultPageUrl());
                    break;

                case Content.ProAccountNearlyExpired:
                    WebLinks.OpenSignedUrl(WebLinks.GetDefaultPageUrl());
                    break;

                case Content.RateExhausted:
                    WebLinks.OpenSignedBaseLinkA();
                    break;

                case Content.RateNearlyExhaust:
                    WebLinks.OpenSignedBaseLinkA();
                    break;

                case Content.UpgradeSuccess:
                    WebLinks.OpenConfiguredUrl();
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.Close();
        }

        /// <summary>
        /// When called with disposing true, releases the components container if it has been set,
        /// then lets the base class dispose the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates and lays out the six child controls on a 277 by 346 client area and wires the
        /// action and close buttons to their Click handlers. ShowNotifier overwrites the texts and
        /// panel image set here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeRechargeNotifier));
            this.upgradeRechargeButton = new System.Windows.Forms.Button();
            this.alertTitle = new System.Windows.Forms.Label();
            this.alertDetail = new System.Windows.Forms.Label();
            this.btnClose = new SolsaTec.GUI.UI.PicButton();
            this.btnSettings = new SolsaTec.GUI.UI.PicButton();
            this.pbPanel = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // upgradeRechargeButton
            // 
            this.upgradeRechargeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(120)))), ((int)(((byte)(215)))));
            this.upgradeRechargeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.upgradeRechargeButton.Font = new System.Drawing.Font("DroidSansFallback", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.upgradeRechargeButton.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.upgradeRechargeButton.Location = new System.Drawing.Point(69, 292);
            this.upgradeRechargeButton.Name = "upgradeRechargeButton";
            this.upgradeRechargeButton.Size = new System.Drawing.Size(130, 38);
            this.upgradeRechargeButton.TabIndex = 16;
            this.upgradeRechargeButton.Text = "升级";
            this.upgradeRechargeButton.UseVisualStyleBackColor = false;
            this.upgradeRechargeButton.Click += new System.EventHandler(this.btUpgradeRechargeClick);
            // 
            // alertTitle
            // 
            this.alertTitle.Font = new System.Drawing.Font("DroidSansFallback", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.alertTitle.Location = new System.Drawing.Point(10, 181);
            this.alertTitle.Name = "alertTitle";
            this.alertTitle.Size = new System.Drawing.Size(262, 44);
            this.alertTitle.TabIndex = 17;
            this.alertTitle.Text = "您当前的账号下行流量已超额";
            // 
            // alertDetail
            // 
            this.alertDetail.BackColor = System.Drawing.Color.White;
            this.alertDetail.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.alertDetail.Font = new System.Drawing.Font("DroidSansFallback", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.alertDetail.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.alertDetail.Location = new System.Drawing.Point(11, 225);
            this.alertDetail.Name = "alertDetail";
            this.alertDetail.Size = new System.Drawing.Size(261, 55);
            this.alertDetail.TabIndex = 18;
            this.alertDetail.Text = "中文标签测试";
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.White;
            this.btnClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnClose.BackgroundImage")));
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.HoverImage = null;
            this.btnClose.Location = new System.Drawing.Point(259, 8);
            this.btnClose.Name = "btnClose";
            this.btnClose.NormalImage = null;
            this.btnClose.PressImage = null;
            this.btnClose.Size = new System.Drawing.Size(13, 13);
            this.btnClose.TabIndex = 19;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.BackColor = System.Drawing.Color.White;
            this.btnSettings.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnSettings.BackgroundImage")));
            this.btnSettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnSettings.FlatAppearance.BorderSize = 0;
            this.btnSettings.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnSettings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSettings.HoverImage = null;
            this.btnSettings.Location = new System.Drawing.Point(10, 8);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.NormalImage = null;
            this.btnSettings.PressImage = null;
            this.btnSettings.Size = new System.Drawing.Size(68, 17);
            this.btnSettings.TabIndex = 20;
            this.btnSettings.UseVisualStyleBackColor = false;
            // 
            // pbPanel
            // 
            this.pbPanel.BackgroundImage = LocalizedResources._90percentPanel;
            this.pbPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbPanel.InitialImage = null;
            this.pbPanel.Location = new System.Drawing.Point(0, 27);
            this.pbPanel.Name = "pbPanel";
            this.pbPanel.Size = new System.Drawing.Size(277, 151);
            this.pbPanel.TabIndex = 21;
            this.pbPanel.TabStop = false;
            // 
            // UpgradeRechargeNotifier
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(277, 346);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.pbPanel);
            this.Controls.Add(this.alertDetail);
            this.Controls.Add(this.alertTitle);
            this.Controls.Add(this.upgradeRechargeButton);
            this.Font = new System.Drawing.Font("DroidSansFallback", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UpgradeRechargeNotifier";
            this.ShowIcon = false;
            ((System.ComponentModel.ISupportInitialize)(this.pbPanel)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
