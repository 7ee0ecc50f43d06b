using App.Resources;

namespace SolsaTec.GUI
{
    partial class SigninDialog
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SigninDialog));
            this.cancel_btn = new System.Windows.Forms.Button();
            this.login_btn = new System.Windows.Forms.Button();
            this.regist_btn = new System.Windows.Forms.Button();
            this.server_error = new System.Windows.Forms.Label();
            this.verifying_tip = new System.Windows.Forms.Label();
            this.email_field = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.email_pwd_error = new System.Windows.Forms.Label();
            this.pwd_label = new System.Windows.Forms.Label();
            this.email_label = new System.Windows.Forms.Label();
            this.indicator_panel = new System.Windows.Forms.Panel();
            this.password_tip_lbl = new System.Windows.Forms.Label();
            this.rest_link = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // cancel_btn
            // 
            resources.ApplyResources(this.cancel_btn, "cancel_btn");
            this.cancel_btn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_btn.Name = "cancel_btn";
            this.cancel_btn.UseVisualStyleBackColor = true;
            this.cancel_btn.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // login_btn
            // 
            resources.ApplyResources(this.login_btn, "login_btn");
            this.login_btn.Name = "login_btn";
            this.login_btn.UseVisualStyleBackColor = true;
            this.login_btn.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // regist_btn
            // 
            resources.ApplyResources(this.regist_btn, "regist_btn");
            this.regist_btn.Name = "regist_btn";
            this.regist_btn.UseVisualStyleBackColor = true;
            this.regist_btn.Click += new System.EventHandler(this.switchAccoutButton_Click);
            // 
            // server_error
            // 
            resources.ApplyResources(this.server_error, "server_error");
            this.server_error.ForeColor = System.Drawing.Color.Red;
            this.server_error.Name = "server_error";
            // 
            // verifying_tip
            // 
            resources.ApplyResources(this.verifying_tip, "verifying_tip");
            this.verifying_tip.Name = "verifying_tip";
            // 
            // email_field
            // 
            resources.ApplyResources(this.email_field, "email_field");
            this.email_field.Name = "email_field";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // email_pwd_error
            // 
            resources.ApplyResources(this.email_pwd_error, "email_pwd_error");
            this.email_pwd_error.ForeColor = System.Drawing.Color.Red;
            this.email_pwd_error.Name = "email_pwd_error";
            // 
            // pwd_label
            // 
            resources.ApplyResources(this.pwd_label, "pwd_label");
            this.pwd_label.Name = "pwd_label";
            // 
            // email_label
            // 
            resources.ApplyResources(this.email_label, "email_label");
            this.email_label.Name = "email_label";
            // 
            // indicator_panel
            // 
            resources.ApplyResources(this.indicator_panel, "indicator_panel");
            this.indicator_panel.BackgroundImage = LocalizedResources.AuthIndicator;
            this.indicator_panel.Name = "indicator_panel";
            // 
            // password_tip_lbl
            // 
            resources.ApplyResources(this.password_tip_lbl, "password_tip_lbl");
            this.password_tip_lbl.Name = "password_tip_lbl";
            // 
            // rest_link
            // 
            resources.ApplyResources(this.rest_link, "rest_link");
            this.rest_link.Name = "rest_link";
            this.rest_link.TabStop = true;
            this.rest_link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.rest_link_LinkClicked);
            // 
            // SigninDialog
            // 
            this.AcceptButton = this.login_btn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancel_btn;
            this.Controls.Add(this.rest_link);
            this.Controls.Add(this.password_tip_lbl);
            this.Controls.Add(this.indicator_panel);
            this.Controls.Add(this.server_error);
            this.Controls.Add(this.verifying_tip);
            this.Controls.Add(this.email_field);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.email_pwd_error);
            this.Controls.Add(this.pwd_label);
            this.Controls.Add(this.email_label);
            this.Controls.Add(this.regist_btn);
            this.Controls.Add(this.login_btn);
            this.Controls.Add(this.cancel_btn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SigninDialog";
            this.Load += new System.EventHandler(this.SigninDialog_Load);
            this.VisibleChanged += new System.EventHandler(this.SigninDialog_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button cancel_btn;
        private System.Windows.Forms.Button login_btn;
        private System.Windows.Forms.Button regist_btn;
        private System.Windows.Forms.Label server_error;
        private System.Windows.Forms.Label verifying_tip;
        private System.Windows.Forms.Label email_field;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label email_pwd_error;
        private System.Windows.Forms.Label pwd_label;
        private System.Windows.Forms.Label email_label;
        private System.Windows.Forms.Panel indicator_panel;
        private System.Windows.Forms.Label password_tip_lbl;
        private System.Windows.Forms.LinkLabel rest_link;
    }
}
