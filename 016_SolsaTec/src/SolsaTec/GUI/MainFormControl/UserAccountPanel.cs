/*
 * Shows a user's icon, name label and a dropdown triangle. Clicking any of the three opens a
 * context menu of account actions just below the panel. Hovering any of them swaps all three to
 * hover images and the active color. The menu items open an account-info dialog, open a signed web
 * link, or switch accounts. InitializeComponent wires every child event to these handlers, so the
 * handlers are shared by the icon, label and triangle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SyvoNor.Utils;
using SolsaTec.GUI.UI;
using System.Drawing;
using App.Resources;

namespace SolsaTec.GUI.MainFormControl
{
    public class UserAccountPanel : UserControl
    {
        MainForm form;
        /// <summary>
        /// Horizontal pixel offset of the menu from the panel's left edge. The menu opens at (3,
        /// Height), which is just under the panel.
        /// </summary>
        private const int offset = 3;

        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;
        private Label lblUsername;
        private ContextMenuStrip menuAccountInfo;
        private ToolStripMenuItem accountInfoToolStripMenuItem;
        private ToolStripMenuItem upgradeToolStripMenuItem;
        private ToolStripMenuItem switchAccountToolStripMenuItem;
        private PicButton picButton1;

        public UserAccountPanel()
        {
            InitializeComponent();
        }
        public void SetMainForm(MainForm form)
        {
            this.form = form;
        }
        private void OnLoad(object sender, EventArgs e)
        {
            // In the designer, this returns before any runtime singleton is touched.
            if (BasicUtils.IsDesignMode()) return;
            if (EndPointManager.Instance.IsForeignHost)
            {
                upgradeToolStripMenuItem.Visible = false;
            }
            // Resizes the menu to its preferred height, so the height matches the items that
            // remain visible.
            menuAccountInfo.Height = menuAccountInfo.PreferredSize.Height;
        }
        public String Title
        {
            get
            {
                return lblUsername.Text;
            }
            set
            {
                lblUsername.Text = value;
            }
        }

        /// <summary>
        /// The base handler runs first to compute the hit result. Only HTCLIENT, the panel's own
        /// background, becomes HTTRANSPARENT, so the mouse passes through the bare panel. Child
        /// controls get their own messages, and other results such as borders stay unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            int WM_NCHITTEST = 0x0084;
            if (m.Msg == WM_NCHITTEST)
            {
                base.WndProc(ref m);
                if (m.Result == MessageParam.HTCLIENT)
                    m.Result = MessageParam.HTTRANSPARENT;
                return;
            }
            base.WndProc(ref m);
        }

        private void OnSwitchRenleniaAccount(object sender, EventArgs e)
        {
            RenleniaGUI.Instance.SyncSwitchAccount();
        }

        private void OnGotoMyAccount(object sender, EventArgs e)
        {
            new AccountInfoForm().ShowDialog();
        }

        private void OnGotoUpgrade(object sender, EventArgs e)
        {
            WebLinks.OpenSignedBaseLinkA();
        }

        private void OnClick(object sender, EventArgs e)
        {
            // The icon, label and triangle all route here, so this check stops a second Show while
            // the menu is already open.
            if (this.menuAccountInfo.Visible == true) return;
            menuAccountInfo.Show(this, offset, Height);
        }

        private void OnTitleSizeChanged(object sender, EventArgs e)
        {
            // The label is auto-ellipsed with a maximum width of 300. When its width changes, this
            // moves the triangle so it stays flush against the label's right edge.
            this.picButton1.Left = this.lblUsername.Right;
        }

        private void OnAccountInfoMenuSizeChanged(object sender, EventArgs e)
        {
            // Every item is stretched to one pixel less than the menu's client width. For example,
            // a client width of 120 gives items 119 wide.
            int width = menuAccountInfo.ClientSize.Width - 1;
            foreach (var item in menuAccountInfo.Items)
            {
                ((ToolStripItem)item).Width = width;
            }
        }

        private void OnMenuAccountInfoOpening(object sender, EventArgs e)
        {
            int menuAccountInfoWidth = menuAccountInfo.PreferredSize.Width;
            if (menuAccountInfoWidth > 0) return;
            if (picButton1.Right >= menuAccountInfoWidth)
            {
                menuAccountInfoWidth = picButton1.Right;
            }
            menuAccountInfo.Width = menuAccountInfoWidth;
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            this.pictureBox1.BackgroundImage = LocalizedResources.user_head_hover_icon;
            this.lblUsername.ForeColor = MainForm.COLOR_ACTIVE;
            this.picButton1.BackgroundImage = LocalizedResources.menu_triangle_hover_icon;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            this.pictureBox1.BackgroundImage = LocalizedResources.user_head_icon;
            // Restores the normal images and colors, undoing OnMouseEnter.
            lblUsername.ForeColor = SystemColors.ControlText;
            this.picButton1.BackgroundImage = LocalizedResources.menu_triangle_icon;
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the context menu, so disposing the container also
            // frees the menu.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserAccountPanel));
            this.pictureBox1 = new PictureBox();
            this.menuAccountInfo = new ContextMenuStrip(this.components);
            this.accountInfoToolStripMenuItem = new ToolStripMenuItem();
            this.upgradeToolStripMenuItem = new ToolStripMenuItem();
            this.switchAccountToolStripMenuItem = new ToolStripMenuItem();
            this.lblUsername = new Label();
            this.picButton1 = new PicButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.menuAccountInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = LocalizedResources.user_head_icon;
            resources.ApplyResources(this.pictureBox1, StringTable.DecodeString(119919));
            this.pictureBox1.Name = StringTable.DecodeString(119919);
            this.pictureBox1.TabStop = false;
            this.pictureBox1.DoubleClick += new EventHandler(this.OnGotoMyAccount);
            this.pictureBox1.MouseLeave += new EventHandler(this.OnMouseLeave);
            this.pictureBox1.Click += new EventHandler(this.OnClick);
            this.pictureBox1.MouseEnter += new EventHandler(this.OnMouseEnter);
            // 
            // menuAccountInfo
            // 
            this.menuAccountInfo.DropShadowEnabled = false;
            this.menuAccountInfo.Items.AddRange(new ToolStripItem[] {
                this.accountInfoToolStripMenuItem,
                this.upgradeToolStripMenuItem,
                this.switchAccountToolStripMenuItem});
            this.menuAccountInfo.MinimumSize = new Size(96, 0);
            this.menuAccountInfo.Name = StringTable.DecodeString(119944);
            resources.ApplyResources(this.menuAccountInfo, StringTable.DecodeString(119979));
            this.menuAccountInfo.ClientSizeChanged += new EventHandler(this.OnAccountInfoMenuSizeChanged);
            // 
            // accountInfoToolStripMenuItem
            // 
            this.accountInfoToolStripMenuItem.Image = LocalizedResources.user_head_icon;
            this.accountInfoToolStripMenuItem.Name = StringTable.DecodeString(120012);
            resources.ApplyResources(this.accountInfoToolStripMenuItem, StringTable.DecodeString(120012));
            this.accountInfoToolStripMenuItem.Click += new EventHandler(this.OnGotoMyAccount);
            // 
            // upgradeToolStripMenuItem
            // 
            this.upgradeToolStripMenuItem.Image = LocalizedResources.upgrade_icon;
            this.upgradeToolStripMenuItem.Name = StringTable.DecodeString(120069);
            resources.ApplyResources(this.upgradeToolStripMenuItem, StringTable.DecodeString(120069));
            this.upgradeToolStripMenuItem.Click += new EventHandler(this.OnGotoUpgrade);
            // 
            // switchAccountToolStripMenuItem
            // 
            this.switchAccountToolStripMenuItem.Image = LocalizedResources.switch_account_icon;
            this.switchAccountToolStripMenuItem.Name = StringTable.DecodeString(120132);
            resources.ApplyResources(this.switchAccountToolStripMenuItem, StringTable.DecodeString(120132));
            this.switchAccountToolStripMenuItem.Click += new EventHandler(this.OnSwitchRenleniaAccount);
            // 
            // lblUsername
            // 
            this.lblUsername.AutoEllipsis = true;
            resources.ApplyResources(this.lblUsername, StringTable.DecodeString(84328));
            this.lblUsername.MaximumSize = new Size(300, 16);
            this.lblUsername.Name = StringTable.DecodeString(84328);
            this.lblUsername.MouseLeave += new EventHandler(this.OnMouseLeave);
            this.lblUsername.DoubleClick += new EventHandler(this.OnGotoMyAccount);
            this.lblUsername.Click += new EventHandler(this.OnClick);
            this.lblUsername.MouseEnter += new EventHandler(this.OnMouseEnter);
            this.lblUsername.ClientSizeChanged += new EventHandler(this.OnTitleSizeChanged);
            // 
            // picButton1
            // 
            this.picButton1.BackColor = Color.Transparent;
            this.picButton1.BackgroundImage = LocalizedResources.menu_triangle_icon;
            resources.ApplyResources(this.picButton1, StringTable.DecodeString(120193));
            this.picButton1.FlatAppearance.BorderSize = 0;
            this.picButton1.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.picButton1.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.picButton1.HoverImage = null;
            this.picButton1.Name = StringTable.DecodeString(120193);
            this.picButton1.NormalImage = null;
            this.picButton1.PressImage = null;
            this.picButton1.TabStop = false;
            this.picButton1.UseVisualStyleBackColor = false;
            this.picButton1.LocationChanged += new EventHandler(this.OnMenuAccountInfoOpening);
            this.picButton1.MouseLeave += new EventHandler(this.OnMouseLeave);
            this.picButton1.Click += new EventHandler(this.OnClick);
            this.picButton1.MouseEnter += new EventHandler(this.OnMouseEnter);
            // 
            // UserAccountPanel
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.picButton1);
            this.Controls.Add(this.lblUsername);
            this.Name = StringTable.DecodeString(120218);
            this.Load += new EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.menuAccountInfo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
