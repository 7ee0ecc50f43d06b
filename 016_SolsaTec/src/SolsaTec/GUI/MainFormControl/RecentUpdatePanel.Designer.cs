namespace SolsaTec.GUI.MainFormControl
{
    partial class RecentUpdatePanel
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecentUpdatePanel));
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.dragDropPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.dragDropPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox1.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.comboBox1_MouseWheel);
            // 
            // leftPanel
            // 
            this.leftPanel.AllowDrop = true;
            resources.ApplyResources(this.leftPanel, "leftPanel");
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.VisibleChanged += new System.EventHandler(this.leftPanel_VisibleChanged);
            this.leftPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.leftPanel_DragDrop);
            this.leftPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.leftPanel_DragEnter);
            // 
            // dragDropPanel
            // 
            this.dragDropPanel.AllowDrop = true;
            this.dragDropPanel.BackColor = System.Drawing.Color.LightGray;
            this.dragDropPanel.Controls.Add(this.label1);
            resources.ApplyResources(this.dragDropPanel, "dragDropPanel");
            this.dragDropPanel.Name = "dragDropPanel";
            this.dragDropPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.leftPanel_DragDrop);
            this.dragDropPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.leftPanel_DragEnter);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.AutoEllipsis = true;
            this.label1.Name = "label1";
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // RecentUpdatePanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.dragDropPanel);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.leftPanel);
            this.Name = "RecentUpdatePanel";
            resources.ApplyResources(this, "$this");
            this.SizeChanged += new System.EventHandler(this.RecentUpdatePanel_SizeChanged);
            this.dragDropPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer m_timer;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.Panel dragDropPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox3;
    }
}
