namespace SolsaTec.GUI {
    partial class IgnoreDirSelectForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IgnoreDirSelectForm));
            this.treeView_RenleniaPath = new System.Windows.Forms.TreeView();
            this.imageList_TreeIcons = new System.Windows.Forms.ImageList(this.components);
            this.lbl_Tip = new System.Windows.Forms.Label();
            this.lbl_DirPath = new System.Windows.Forms.Label();
            this.txt_DirsPath = new System.Windows.Forms.TextBox();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_AddSelected = new System.Windows.Forms.Button();
            this.lbl_Notify = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // treeView_RenleniaPath
            // 
            resources.ApplyResources(this.treeView_RenleniaPath, "treeView_RenleniaPath");
            this.treeView_RenleniaPath.ImageList = this.imageList_TreeIcons;
            this.treeView_RenleniaPath.Name = "treeView_RenleniaPath";
            this.treeView_RenleniaPath.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_RenleniaPath_BeforeExpand);
            this.treeView_RenleniaPath.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_RenleniaPath_AfterSelect);
            // 
            // imageList_TreeIcons
            // 
            this.imageList_TreeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_TreeIcons.ImageStream")));
            this.imageList_TreeIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_TreeIcons.Images.SetKeyName(0, "folder_16x16.png");
            // 
            // lbl_Tip
            // 
            resources.ApplyResources(this.lbl_Tip, "lbl_Tip");
            this.lbl_Tip.Name = "lbl_Tip";
            // 
            // lbl_DirPath
            // 
            resources.ApplyResources(this.lbl_DirPath, "lbl_DirPath");
            this.lbl_DirPath.Name = "lbl_DirPath";
            // 
            // txt_DirsPath
            // 
           resources.ApplyResources(this.txt_DirsPath, "txt_DirsPath");
            this.txt_DirsPath.Name = "txt_DirsPath";
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_AddSelected
            // 
            resources.ApplyResources(this.btn_AddSelected, "btn_AddSelected");
            this.btn_AddSelected.Name = "btn_AddSelected";
            this.btn_AddSelected.UseVisualStyleBackColor = true;
            this.btn_AddSelected.Click += new System.EventHandler(this.btn_AddSelected_Click);
            // 
            // lbl_Notify
            // 
            resources.ApplyResources(this.lbl_Notify, "lbl_Notify");
            this.lbl_Notify.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbl_Notify.Name = "lbl_Notify";
            // 
            // IgnoreDirSelectForm
            //
            this.AcceptButton = this.btn_AddSelected;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.lbl_Notify);
            this.Controls.Add(this.btn_AddSelected);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.txt_DirsPath);
            this.Controls.Add(this.lbl_DirPath);
            this.Controls.Add(this.lbl_Tip);
            this.Controls.Add(this.treeView_RenleniaPath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IgnoreDirSelectForm";
            this.ShowInTaskbar = false;
            this.VisibleChanged += new System.EventHandler(this.RenleniaDirSelectForm_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.TreeView treeView_RenleniaPath;
        private System.Windows.Forms.Label lbl_Tip;
        private System.Windows.Forms.Label lbl_DirPath;
        private System.Windows.Forms.TextBox txt_DirsPath;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_AddSelected;
        private System.Windows.Forms.Label lbl_Notify;
        private System.Windows.Forms.ImageList imageList_TreeIcons;
        private RenleniaPathDisplayItem selectedRenleniaPath = null;
        private System.ComponentModel.BackgroundWorker bgWorker;
    }
}
