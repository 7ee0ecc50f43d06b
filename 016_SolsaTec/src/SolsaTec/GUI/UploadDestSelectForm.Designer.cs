namespace SolsaTec.GUI {
    partial class UploadDestSelectForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploadDestSelectForm));
            this.mTreeView = new System.Windows.Forms.TreeView();
            this.mImageList = new System.Windows.Forms.ImageList(this.components);
            this.mFolderLabel1 = new System.Windows.Forms.Label();
            this.mFolderLabel2 = new System.Windows.Forms.Label();
            this.mInputFolderTextBox = new System.Windows.Forms.TextBox();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mStatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mTreeView
            // 
            resources.ApplyResources(this.mTreeView, "mTreeView");
            this.mTreeView.ImageList = this.mImageList;
            this.mTreeView.Name = "mTreeView";
            this.mTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnMTreeViewBeforeExpand);
            this.mTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnMTreeViewAfterSelect);
            // 
            // mImageList
            // 
            this.mImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mImageList.ImageStream")));
            this.mImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mImageList.Images.SetKeyName(0, "FolderIcon.ico");
            // 
            // mFolderLabel1
            // 
            resources.ApplyResources(this.mFolderLabel1, "mFolderLabel1");
            this.mFolderLabel1.Name = "mFolderLabel1";
            // 
            // mFolderLabel2
            // 
            resources.ApplyResources(this.mFolderLabel2, "mFolderLabel2");
            this.mFolderLabel2.Name = "mFolderLabel2";
            // 
            // mInputFolderTextBox
            // 
            resources.ApplyResources(this.mInputFolderTextBox, "mInputFolderTextBox");
            this.mInputFolderTextBox.Name = "mInputFolderTextBox";
            this.mInputFolderTextBox.ReadOnly = true;
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = true;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mOKButton
            // 
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler(this.mOKbutton_Click);
            // 
            // mStatusLabel
            // 
            resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
            this.mStatusLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mStatusLabel.Name = "mStatusLabel";
            // 
            // UploadDestSelectForm
            // 
            this.AcceptButton = this.mOKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.mCancelButton;
            this.Controls.Add(this.mStatusLabel);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mInputFolderTextBox);
            this.Controls.Add(this.mFolderLabel2);
            this.Controls.Add(this.mFolderLabel1);
            this.Controls.Add(this.mTreeView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UploadDestSelectForm";
            this.TopMost = true;
            this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.TreeView mTreeView;
        private System.Windows.Forms.Label mFolderLabel1;
        private System.Windows.Forms.Label mFolderLabel2;
        private System.Windows.Forms.TextBox mInputFolderTextBox;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mOKButton;
        private System.Windows.Forms.Label mStatusLabel;
        private System.Windows.Forms.ImageList mImageList;
    }
}
