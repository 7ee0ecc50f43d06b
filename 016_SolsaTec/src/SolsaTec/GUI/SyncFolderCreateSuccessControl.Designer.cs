
namespace SolsaTec.GUI
{
    partial class SyncFolderCreateSuccessControl
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(
                typeof(SyncFolderCreateSuccessControl));
            this._shareBySlashLable = new System.Windows.Forms.Label();
            this._privateShareUrlTextBox = new System.Windows.Forms.TextBox();
            this._privateCopyShareUrlButton = new System.Windows.Forms.Button();
            this._privateNotifyPanel = new System.Windows.Forms.Panel();
            this._privateCopiedLabel = new System.Windows.Forms.Label();
            this._emailNotifyPanel = new System.Windows.Forms.Panel();
            this._emailSendFailLabel = new SolsaTec.GUI.UI.ExLabel();
            this._emailResultPink = new System.Windows.Forms.Panel();
            this._emailSendSuccessLabel = new System.Windows.Forms.Label();
            this._emptyNotifyPanel = new System.Windows.Forms.Panel();
            this._emptySyncedToLabel = new SolsaTec.GUI.UI.ExLabel();
            this._emptyResultPink = new System.Windows.Forms.Panel();
            this._emptyFolderCreatedLabel = new System.Windows.Forms.Label();
            this._privateNotifyPanel.SuspendLayout();
            this._emailNotifyPanel.SuspendLayout();
            this._emptyNotifyPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // _shareBySlashLable
            //
            resources.ApplyResources(this._shareBySlashLable, "_shareBySlashLable");
            this._shareBySlashLable.Name = "_shareBySlashLable";
            //
            // _privateShareUrlTextBox
            //
            resources.ApplyResources(this._privateShareUrlTextBox, "_privateShareUrlTextBox");
            this._privateShareUrlTextBox.Name = "_privateShareUrlTextBox";
            this._privateShareUrlTextBox.ReadOnly = true;
            //
            // _privateCopyShareUrlButton
            //
            resources.ApplyResources(this._privateCopyShareUrlButton, "_privateCopyShareUrlButton");
            this._privateCopyShareUrlButton.Name = "_privateCopyShareUrlButton";
            this._privateCopyShareUrlButton.UseVisualStyleBackColor = true;
            this._privateCopyShareUrlButton.Click += _copyPrivateShareClick;
            //
            // _privateNotifyPanel
            //
            this._privateNotifyPanel.Controls.Add(this._privateCopiedLabel);
            this._privateNotifyPanel.Controls.Add(this._shareBySlashLable);
            this._privateNotifyPanel.Controls.Add(this._privateShareUrlTextBox);
            this._privateNotifyPanel.Controls.Add(this._privateCopyShareUrlButton);
            resources.ApplyResources(this._privateNotifyPanel, "_privateNotifyPanel");
            this._privateNotifyPanel.Name = "_privateNotifyPanel";
            //
            // _privateCopiedLabel
            //
            resources.ApplyResources(this._privateCopiedLabel, "_privateCopiedLabel");
            this._privateCopiedLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this._privateCopiedLabel.Name = "_privateCopiedLabel";
            //
            // _emailNotifyPanel
            //
            this._emailNotifyPanel.Controls.Add(this._emailSendFailLabel);
            this._emailNotifyPanel.Controls.Add(this._emailResultPink);
            this._emailNotifyPanel.Controls.Add(this._emailSendSuccessLabel);
            resources.ApplyResources(this._emailNotifyPanel, "_emailNotifyPanel");
            this._emailNotifyPanel.Name = "_emailNotifyPanel";
            //
            // _emailSendFailLabel
            //
            this._emailSendFailLabel.ForeColor = System.Drawing.Color.Gray;
            resources.ApplyResources(this._emailSendFailLabel, "_emailSendFailLabel");
            this._emailSendFailLabel.Name = "_emailSendFailLabel";
            //
            // _emailResultPink
            //
            this._emailResultPink.BackgroundImage = global::App.Resources.LocalizedResources.email_success;
            resources.ApplyResources(this._emailResultPink, "_emailResultPink");
            this._emailResultPink.Name = "_emailResultPink";
            //
            // _emailSendSuccessLabel
            //
            resources.ApplyResources(this._emailSendSuccessLabel, "_emailSendSuccessLabel");
            this._emailSendSuccessLabel.Name = "_emailSendSuccessLabel";
            //
            // _emptyNotifyPanel
            //
            this._emptyNotifyPanel.Controls.Add(this._emptySyncedToLabel);
            this._emptyNotifyPanel.Controls.Add(this._emptyResultPink);
            this._emptyNotifyPanel.Controls.Add(this._emptyFolderCreatedLabel);
            resources.ApplyResources(this._emptyNotifyPanel, "_emptyNotifyPanel");
            this._emptyNotifyPanel.Name = "_emptyNotifyPanel";
            //
            // _emptySyncedToLabel
            //
            this._emptySyncedToLabel.ForeColor = System.Drawing.Color.Gray;
            resources.ApplyResources(this._emptySyncedToLabel, "_emptySyncedToLabel");
            this._emptySyncedToLabel.Name = "_emptySyncedToLabel";
            //
            // _emptyResultPink
            //
            this._emptyResultPink.BackgroundImage = global::App.Resources.LocalizedResources.folder_sync;
            resources.ApplyResources(this._emptyResultPink, "_emptyResultPink");
            this._emptyResultPink.Name = "_emptyResultPink";
            //
            // _emptyFolderCreatedLabel
            //
            resources.ApplyResources(this._emptyFolderCreatedLabel, "_emptyFolderCreatedLabel");
            this._emptyFolderCreatedLabel.Name = "_emptyFolderCreatedLabel";
            //
            // SyncFolderCreateSuccessControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._emailNotifyPanel);
            this.Controls.Add(this._privateNotifyPanel);
            this.Controls.Add(this._emptyNotifyPanel);
            this.Name = "SyncFolderCreateSuccessControl";
            this._privateNotifyPanel.ResumeLayout(false);
            this._privateNotifyPanel.PerformLayout();
            this._emailNotifyPanel.ResumeLayout(false);
            this._emailNotifyPanel.PerformLayout();
            this._emptyNotifyPanel.ResumeLayout(false);
            this._emptyNotifyPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label _shareBySlashLable;
        private System.Windows.Forms.TextBox _privateShareUrlTextBox;
        private System.Windows.Forms.Button _privateCopyShareUrlButton;
        private System.Windows.Forms.Panel _privateNotifyPanel;
        private System.Windows.Forms.Label _privateCopiedLabel;
        private System.Windows.Forms.Panel _emailNotifyPanel;
        private UI.ExLabel _emailSendFailLabel;
        private System.Windows.Forms.Panel _emailResultPink;
        private System.Windows.Forms.Label _emailSendSuccessLabel;
        private System.Windows.Forms.Panel _emptyNotifyPanel;
        private UI.ExLabel _emptySyncedToLabel;
        private System.Windows.Forms.Panel _emptyResultPink;
        private System.Windows.Forms.Label _emptyFolderCreatedLabel;
    }
}
