namespace SolsaTec.GUI.FolderMoved {
    partial class ConfirmDeleteOnServerForm {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmDeleteOnServerForm));
            this.mDesc = new System.Windows.Forms.Label();
            this.mCancel = new System.Windows.Forms.Button();
            this.mOk = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mDesc
            // 
            resources.ApplyResources(this.mDesc, "mDesc");
            this.mDesc.ForeColor = System.Drawing.Color.Red;
            this.mDesc.Name = "mDesc";
            // 
            // mCancel
            // 
            resources.ApplyResources(this.mCancel, "mCancel");
            this.mCancel.Name = "mCancel";
            this.mCancel.UseVisualStyleBackColor = true;
            this.mCancel.Click += new System.EventHandler(this.CancelClicked);
            // 
            // mOk
            // 
            resources.ApplyResources(this.mOk, "mOk");
            this.mOk.Name = "mOk";
            this.mOk.UseVisualStyleBackColor = true;
            this.mOk.Click += new System.EventHandler(this.RemoveClicked);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackgroundImage = global::App.Resources.LocalizedResources.alarm;
            this.panel1.Name = "panel1";
            // 
            // mCheckBox
            // 
            resources.ApplyResources(this.mCheckBox, "mCheckBox");
            this.mCheckBox.Name = "mCheckBox";
            this.mCheckBox.UseVisualStyleBackColor = true;
            this.mCheckBox.CheckedChanged += new System.EventHandler(this.OnCheckBoxCheckedChanged);
            // 
            // ConfirmDeleteOnServerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mCheckBox);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.mOk);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mDesc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmDeleteOnServerForm";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label mDesc;
        private System.Windows.Forms.Button mCancel;
        private System.Windows.Forms.Button mOk;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox mCheckBox;
    }
}
