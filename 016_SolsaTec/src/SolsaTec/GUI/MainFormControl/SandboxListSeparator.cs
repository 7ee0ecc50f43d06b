/*
 * A transparent, double-buffered strip that draws a one-pixel line along its top edge and shows a
 * caption plus a clickable label that opens the sync folder wizard in a modal dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI.MainFormControl
{
    public class SandboxListSeparator : UserControl
    {
        private IContainer components;
        private Label labelCaption;
        private Label labelAddNewSyncFolder;

        public SandboxListSeparator()
        {
            InitializeComponent();
        }

        private void SandboxListSeparator_Paint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            using (Pen pen = new Pen(MainForm.COLOR_SEPARATOR_LINE))
            {
                // The line spans x=0 to the current Width at y=0, so it follows resizing on each
                // repaint.
                graphics.DrawLine(pen, 0, 0, Width, 0);
            }
        }

        private void labelAddNewSyncFolder_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the wizard closes.
            var result = new SyncFolderWizardForm(SyncFolderWizardForm.SyncFolderWizardMode.SELECT_INVITE).ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            // The base UserControl disposes the child labels; this step releases only the
            // components container.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SandboxListSeparator));
            labelCaption = new Label();
            labelAddNewSyncFolder = new Label();
            SuspendLayout();
            // 
            // labelCaption
            // 
            resources.ApplyResources(labelCaption, StringTable.DecodeString(87433));
            labelCaption.ForeColor = Color.FromArgb(196, 196, 196);
            labelCaption.Name = StringTable.DecodeString(87433);
            // 
            // labelAddNewSyncFolder
            // 
            resources.ApplyResources(labelAddNewSyncFolder, StringTable.DecodeString(118791));
            labelAddNewSyncFolder.Cursor = Cursors.Hand;
            labelAddNewSyncFolder.ForeColor = Color.FromArgb(73, 170, 219);
            labelAddNewSyncFolder.Name = StringTable.DecodeString(118791);
            labelAddNewSyncFolder.Click += new EventHandler(labelAddNewSyncFolder_Click);
            // 
            // SandboxListSeparator
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = Color.Transparent;
            Controls.Add(labelAddNewSyncFolder);
            Controls.Add(labelCaption);
            DoubleBuffered = true;
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            Name = StringTable.DecodeString(118826);
            Paint += new PaintEventHandler(SandboxListSeparator_Paint);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
