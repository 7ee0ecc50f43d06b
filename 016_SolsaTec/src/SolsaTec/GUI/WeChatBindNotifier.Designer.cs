using App.Resources;

namespace SolsaTec.GUI
{
    partial class WeChatBindNotifier
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox_background;
        private System.Windows.Forms.Label label_title;
        private System.Windows.Forms.Label label_desc;
        private System.Windows.Forms.Label label_never_remind;
        private System.Windows.Forms.PictureBox pictureBox_close;
        private System.Windows.Forms.Button button_bind;
        private System.Windows.Forms.PictureBox pictureBox_logo;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeChatBindNotifier));
            this.pictureBox_background = new System.Windows.Forms.PictureBox();
            this.label_title = new System.Windows.Forms.Label();
            this.label_desc = new System.Windows.Forms.Label();
            this.label_never_remind = new System.Windows.Forms.Label();
            this.pictureBox_close = new System.Windows.Forms.PictureBox();
            this.button_bind = new System.Windows.Forms.Button();
            this.pictureBox_logo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_background)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_close)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_logo)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox_background
            // 
            this.pictureBox_background.Image = LocalizedResources.bind_wechat_background;
            resources.ApplyResources(this.pictureBox_background, StringTable.DecodeString(82044));
            this.pictureBox_background.Name = StringTable.DecodeString(82044);
            this.pictureBox_background.TabStop = false;
            // 
            // label_title
            // 
            resources.ApplyResources(this.label_title, StringTable.DecodeString(111083));
            this.label_title.ForeColor = System.Drawing.Color.FromArgb(51, 153, 255);
            this.label_title.Name = StringTable.DecodeString(111083);
            // 
            // label_desc
            // 
            this.label_desc.AutoEllipsis = true;
            resources.ApplyResources(this.label_desc, StringTable.DecodeString(111104));
            this.label_desc.ForeColor = System.Drawing.Color.FromArgb(87, 87, 87);
            this.label_desc.Name = StringTable.DecodeString(111104);
            // 
            // label_never_remind
            // 
            resources.ApplyResources(this.label_never_remind, StringTable.DecodeString(111127));
            this.label_never_remind.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label_never_remind.ForeColor = System.Drawing.Color.FromArgb(142, 142, 142);
            this.label_never_remind.Name = StringTable.DecodeString(111127);
            this.label_never_remind.Click += new System.EventHandler(this.label_never_remind_Click);
            this.label_never_remind.MouseEnter += new System.EventHandler(this.LinkLabel_MouseEnter);
            this.label_never_remind.MouseLeave += new System.EventHandler(this.LinkLabel_MouseLeave);
            // 
            // pictureBox_close
            // 
            this.pictureBox_close.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pictureBox_close, StringTable.DecodeString(82255));
            this.pictureBox_close.Name = StringTable.DecodeString(82255);
            this.pictureBox_close.TabStop = false;
            this.pictureBox_close.Click += new System.EventHandler(this.pictureBox_close_Click);
            // 
            // button_bind
            // 
            this.button_bind.BackColor = System.Drawing.Color.FromArgb(51, 153, 255);
            this.button_bind.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(87, 166, 255);
            this.button_bind.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(87, 166, 255);
            resources.ApplyResources(this.button_bind, StringTable.DecodeString(111160));
            this.button_bind.ForeColor = System.Drawing.Color.White;
            this.button_bind.Name = StringTable.DecodeString(111160);
            this.button_bind.UseVisualStyleBackColor = false;
            this.button_bind.Click += new System.EventHandler(this.button_bind_Click);
            // 
            // pictureBox_logo
            // 
            this.pictureBox_logo.Image = LocalizedResources.renlenia_logo;
            resources.ApplyResources(this.pictureBox_logo, StringTable.DecodeString(80315));
            this.pictureBox_logo.Name = StringTable.DecodeString(80315);
            this.pictureBox_logo.TabStop = false;
            // 
            // WeChatBindNotifier
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox_logo);
            this.Controls.Add(this.pictureBox_close);
            this.Controls.Add(this.label_never_remind);
            this.Controls.Add(this.button_bind);
            this.Controls.Add(this.label_desc);
            this.Controls.Add(this.label_title);
            this.Controls.Add(this.pictureBox_background);
            this.Name = StringTable.DecodeString(111187);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_background)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_close)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
