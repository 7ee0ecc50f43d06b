/*
 * Asks the user to confirm cancelling a sync. Yes closes with DialogResult.OK and No closes with
 * DialogResult.Cancel, so a caller using ShowDialog gets the choice back. The link opens the
 * RenleniaHelpDesk.SmartSync address.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    public class ConfirmCancelSyncDialog : Form
    {
        private System.ComponentModel.IContainer components = null;

        private Label label1;

        private LinkLabel linkLabel1;

        private Button buttonYes;

        private Button buttonNo;

        private PictureBox pictureBox1;

        public ConfirmCancelSyncDialog()
        {
            InitializeComponent();
            RenleniaGUI.ForceTopAndStealFocus(this);
        }

        private void ConfirmCancelSyncDialog_linkLabel_linkClicked(
            object sender, LinkLabelLinkClickedEventArgs e)
        {
            WebLinks.OpenUrl(RenleniaHelpDesk.SmartSync);
        }

        /// <summary>
        /// The buttons also carry DialogResult from the designer, but that only closes a modal
        /// form; setting the result here and calling Close ends the dialog either way.
        /// </summary>
        private void ConfirmCancelSyncDialog_Yes_Button_Click(
            object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void ConfirmCancelSyncDialog_No_Button_Click(
            object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The alarm image is assigned before the resources are applied, and the picture box's
        /// BeginInit/EndInit brackets the whole setup.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources =
                new ComponentResourceManager(typeof(ConfirmCancelSyncDialog));
            this.label1 = new Label();
            this.linkLabel1 = new LinkLabel();
            this.buttonYes = new Button();
            this.buttonNo = new Button();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // linkLabel1
            //
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(
                this.ConfirmCancelSyncDialog_linkLabel_linkClicked);
            //
            // buttonYes
            //
            resources.ApplyResources(this.buttonYes, "buttonYes");
            this.buttonYes.DialogResult = DialogResult.OK;
            this.buttonYes.Name = "buttonYes";
            this.buttonYes.UseVisualStyleBackColor = true;
            this.buttonYes.Click += new EventHandler(
                this.ConfirmCancelSyncDialog_Yes_Button_Click);
            //
            // buttonNo
            //
            resources.ApplyResources(this.buttonNo, "buttonNo");
            this.buttonNo.DialogResult = DialogResult.Cancel;
            this.buttonNo.Name = "buttonNo";
            this.buttonNo.UseVisualStyleBackColor = true;
            this.buttonNo.Click += new EventHandler(
                this.ConfirmCancelSyncDialog_No_Button_Click);
            //
            // pictureBox1
            //
            this.pictureBox1.Image = LocalizedResources.alarm;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            //
            // ConfirmCancelSyncDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonNo);
            this.Controls.Add(this.buttonYes);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmCancelSyncDialog";
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
