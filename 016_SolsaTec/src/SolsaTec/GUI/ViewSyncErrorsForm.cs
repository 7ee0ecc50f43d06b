/*
 * Shows the sync errors held by SyncErrorMgr in a checkable list, or a tick image and a message
 * when there are none. The constructor builds the controls and fills them once, so errors recorded
 * later do not appear while the form is open. Each row keeps its SyncErrorInfo in Tag, which lets
 * the remove button delete checked rows and drop the matching entries from the manager by file
 * path. Links check or uncheck every row, and another link opens a help page.
 */
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.GUI.UI;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    public class ViewSyncErrorsForm : Form
    {
        public const string WhySyncError = "http://help.example/?p=4159";

        private System.ComponentModel.IContainer components;
        private ExListView listErrors;
        private LinkLabel linkLabel2;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ImageList imageList1;
        private LinkLabel linkLabelSelectAll;
        private LinkLabel linkLabelSelectNone;
        private Button buttonAll;
        private Button buttonCancel;
        private ExLabel exLabel1;
        private PictureBox pictureBox1;

        public ViewSyncErrorsForm()
        {
            // Must run before InitializeErrors, which reads the controls created here.
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            InitializeErrors();
        }

        /// <summary>
        /// Caches one icon per file extension in imageList1 and returns the extension as the image
        /// key, so errors for "a.txt" and "b.txt" share the key ".txt" and the icon is fetched only
        /// once.
        /// </summary>
        private string AddIcon(string path)
        {
            var ext = Path.GetExtension(path);
            if (imageList1.Images.IndexOfKey(ext) < 0)
            {
                var ico = WinAPIUtils.GetLargerIcon(ext, false);
                imageList1.Images.Add(ext, ico.ToBitmap()); 
            }
            return ext;
        }

        private void InitializeErrors()
        {
            if (!SyncErrorMgr.Instance.HasError)
            {
                //正常情况
                this.buttonAll.Enabled = false;
                this.linkLabelSelectAll.Visible = false;
                this.linkLabelSelectNone.Visible = false;
                this.listErrors.Visible = false;
                this.pictureBox1.Image = LocalizedResources.Tick;
                this.exLabel1.Text = LocalizedResources.NO_SYNC_ABNORMAL_DETECTED;
            }
            else //具体错误列表
            {
                var errors = SyncErrorMgr.Instance.GetAllSyncErrors();

                this.listErrors.View = View.Details;
                this.listErrors.FullRowSelect = true;

                // Attaching the image list lets the extension keys from AddIcon resolve to icons
                // in the details view.
                this.listErrors.SmallImageList = this.imageList1;
                foreach (var err in errors)
                {
                    var item = new ListViewItem(
                    new string[] { err.FileName, err.FilePath, err.ErrorReason },
                    AddIcon(err.FileName));
                    item.UseItemStyleForSubItems = false;
                    // The stored error is what lets buttonAll_Click reach its FilePath after the
                    // row is removed.
                    item.Tag = err;
                    this.listErrors.Items.Add(item);
                }

                this.pictureBox1.Visible = false;
                this.exLabel1.Visible = false;
            }
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var ret = WebLinks.OpenUrl(ViewSyncErrorsForm.WhySyncError);
        }

        private void buttonAll_Click(object sender, EventArgs e)
        {
            // Walks backward because removing a row shifts the ones after it: going forward with
            // rows 0 and 1 checked, removing row 0 would move row 1 to index 0 and the loop would
            // skip it at i = 1.
            for (int i = this.listErrors.Items.Count - 1; i >= 0; i--)
            {
                var item = this.listErrors.Items[i];
                if (item.Checked)
                {
                    item.Remove();
                    // The removed item object still holds its Tag, so it can be read after Remove.
                    var errorFileInfo = item.Tag as SyncErrorInfo;
                    if (errorFileInfo != null)
                    {
                        var ret = SyncErrorMgr.Instance.Remove(errorFileInfo.FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Sets every row's checkbox to the given value, which serves both the select-all and
        /// select-none links.
        /// </summary>
        private void SelectAll(bool selectAll)
        {
            for (int i = 0; i < this.listErrors.Items.Count; i++)
            {
                this.listErrors.Items[i].Checked = selectAll;
            }
        }

        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SelectAll(true);
        }

        private void linkLabel4_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SelectAll(false);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container also owns imageList1, which was created with it, so the cached
                // icons are released with the form.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewSyncErrorsForm));
            this.linkLabel2 = new LinkLabel();
            this.imageList1 = new ImageList(this.components);
            this.linkLabelSelectAll = new LinkLabel();
            this.linkLabelSelectNone = new LinkLabel();
            this.buttonAll = new Button();
            this.buttonCancel = new Button();
            this.listErrors = new ExListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.exLabel1 = new ExLabel();
            this.pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // linkLabel2
            // 
            resources.ApplyResources(this.linkLabel2, StringTable.DecodeString(110329));
            this.linkLabel2.Name = StringTable.DecodeString(110329);
            this.linkLabel2.TabStop = true;
            this.linkLabel2.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = ColorDepth.Depth24Bit;
            resources.ApplyResources(this.imageList1, StringTable.DecodeString(110003));
            this.imageList1.TransparentColor = Color.Transparent;
            // 
            // linkLabelSelectAll
            // 
            resources.ApplyResources(this.linkLabelSelectAll, StringTable.DecodeString(110362));
            this.linkLabelSelectAll.Name = StringTable.DecodeString(110362);
            this.linkLabelSelectAll.TabStop = true;
            this.linkLabelSelectAll.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
            // 
            // linkLabelSelectNone
            // 
            resources.ApplyResources(this.linkLabelSelectNone, StringTable.DecodeString(110399));
            this.linkLabelSelectNone.Name = StringTable.DecodeString(110399);
            this.linkLabelSelectNone.TabStop = true;
            this.linkLabelSelectNone.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel4_LinkClicked);
            // 
            // buttonAll
            // 
            resources.ApplyResources(this.buttonAll, StringTable.DecodeString(110434));
            this.buttonAll.Name = StringTable.DecodeString(110434);
            this.buttonAll.UseVisualStyleBackColor = true;
            this.buttonAll.Click += new EventHandler(this.buttonAll_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, StringTable.DecodeString(84815));
            this.buttonCancel.Name = StringTable.DecodeString(84815);
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // listErrors
            // 
            resources.ApplyResources(this.listErrors, StringTable.DecodeString(110455));
            this.listErrors.CheckBoxes = true;
            this.listErrors.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listErrors.Name = StringTable.DecodeString(110455);
            this.listErrors.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, StringTable.DecodeString(110492));
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, StringTable.DecodeString(110517));
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, StringTable.DecodeString(110542));
            // 
            // exLabel1
            // 
            resources.ApplyResources(this.exLabel1, StringTable.DecodeString(110175));
            this.exLabel1.Name = StringTable.DecodeString(110175);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = LocalizedResources.loading_detail;
            resources.ApplyResources(this.pictureBox1, StringTable.DecodeString(104692));
            this.pictureBox1.Name = StringTable.DecodeString(104692);
            this.pictureBox1.TabStop = false;
            // 
            // ViewSyncErrorsForm
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.exLabel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAll);
            this.Controls.Add(this.linkLabelSelectNone);
            this.Controls.Add(this.linkLabelSelectAll);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.listErrors);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(110573);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
