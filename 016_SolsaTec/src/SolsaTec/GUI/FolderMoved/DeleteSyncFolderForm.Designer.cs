namespace SolsaTec.GUI.FolderMoved {
    partial class DeleteSyncFolderForm {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteSyncFolderForm));
            this.mDesc = new System.Windows.Forms.Label();
            this.mDetail = new System.Windows.Forms.Label();
            this.mOk = new System.Windows.Forms.Button();
            this.mCancel = new System.Windows.Forms.Button();
            this.mDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mDesc
            // 
            resources.ApplyResources(this.mDesc, "mDesc");
            this.mDesc.MaximumSize = new System.Drawing.Size(408, 34);
            this.mDesc.Name = "mDesc";
            // 
            // mDetail
            // 
            resources.ApplyResources(this.mDetail, "mDetail");
            this.mDetail.Name = "mDetail";
            // 
            // mOk
            // 
            resources.ApplyResources(this.mOk, "mOk");
            this.mOk.Name = "mOk";
            this.mOk.UseVisualStyleBackColor = true;
            this.mOk.Click += new System.EventHandler(this.DeleteClicked);
            // 
            // mCancel
            // 
            resources.ApplyResources(this.mCancel, "mCancel");
            this.mCancel.Name = "mCancel";
            this.mCancel.UseVisualStyleBackColor = true;
            this.mCancel.Click += new System.EventHandler(this.CancelClicked);
            // 
            // mDelete
            // 
            resources.ApplyResources(this.mDelete, "mDelete");
            this.mDelete.Name = "mDelete";
            this.mDelete.UseVisualStyleBackColor = true;
            this.mDelete.Click += new System.EventHandler(this.RemoveFolderClicked);
            // 
            // DeleteSyncFolderForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mDelete);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOk);
            this.Controls.Add(this.mDetail);
            this.Controls.Add(this.mDesc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "DeleteSyncFolderForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label mDesc;
        private System.Windows.Forms.Label mDetail;
        private System.Windows.Forms.Button mOk;
        private System.Windows.Forms.Button mCancel;
        private System.Windows.Forms.Button mDelete;
    }
}
