namespace SolsaTec.ContextMenuHandle.ResourceShare
{
    partial class PubByLinkWindow
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PubByLinkWindow));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.copyBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.saveToDirectory = new System.Windows.Forms.Label();
            this.modify = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.privacyExplain = new System.Windows.Forms.Label();
            this.accessPerson = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBox3 = new System.Windows.Forms.Label();
            this.copySettingPanel = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.copySettingPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // copyBtn
            // 
            resources.ApplyResources(this.copyBtn, "copyBtn");
            this.copyBtn.Name = "copyBtn";
            this.copyBtn.UseVisualStyleBackColor = true;
            this.copyBtn.Click += new System.EventHandler(this.OnCopyShareLinkButtonClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // saveToDirectory
            // 
            resources.ApplyResources(this.saveToDirectory, "saveToDirectory");
            this.saveToDirectory.Cursor = System.Windows.Forms.Cursors.Hand;
            this.saveToDirectory.ForeColor = System.Drawing.Color.Blue;
            this.saveToDirectory.Name = "saveToDirectory";
            this.saveToDirectory.Click += new System.EventHandler(this.DoSkipVerification);
            // 
            // modify
            // 
            resources.ApplyResources(this.modify, "modify");
            this.modify.Cursor = System.Windows.Forms.Cursors.Hand;
            this.modify.ForeColor = System.Drawing.Color.Blue;
            this.modify.Name = "modify";
            this.modify.Click += new System.EventHandler(this.Modify_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.privacyExplain);
            this.panel1.Controls.Add(this.accessPerson);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.linkLabel1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.textBox3);
            this.panel1.Controls.Add(this.modify);
            this.panel1.Controls.Add(this.saveToDirectory);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.copyBtn);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Name = "panel1";
            // 
            // privacyExplain
            // 
            resources.ApplyResources(this.privacyExplain, "privacyExplain");
            this.privacyExplain.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(188)))), ((int)(((byte)(188)))), ((int)(((byte)(188)))));
            this.privacyExplain.Name = "privacyExplain";
            // 
            // accessPerson
            // 
            resources.ApplyResources(this.accessPerson, "accessPerson");
            this.accessPerson.Name = "accessPerson";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::App.Resources.LocalizedResources.Tick;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // textBox3
            // 
            resources.ApplyResources(this.textBox3, "textBox3");
            this.textBox3.Name = "textBox3";
            // 
            // copySettingPanel
            // 
            resources.ApplyResources(this.copySettingPanel, "copySettingPanel");
            this.copySettingPanel.Controls.Add(this.pictureBox2);
            this.copySettingPanel.Controls.Add(this.label3);
            this.copySettingPanel.Name = "copySettingPanel";
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Image = global::App.Resources.LocalizedResources.loading_detail;
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // PubByLinkWindow
            // 
            this.AcceptButton = this.copyBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.copySettingPanel);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PubByLinkWindow";
            this.Load += new System.EventHandler(this.PubByLink_Load);
            this.Shown += new System.EventHandler(this.OnShown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.copySettingPanel.ResumeLayout(false);
            this.copySettingPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button copyBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label modify;
        private System.Windows.Forms.Label saveToDirectory;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label textBox3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label accessPerson;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label privacyExplain;
        private System.Windows.Forms.Panel copySettingPanel;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label3;

    }
}
