/*
 * Shows a progress window with a marquee bar while the cache migrates, and refuses every close
 * until a flag is cleared. OnComplete swaps the progress picture and bar for a tick, a completion
 * text and an OK button that closes the window. CloseDialog lets the caller close it without that
 * step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The dialog shown to the user while the cache is being migrated
    /// </summary>
    public class MigrateCacheProgressDialog : Form
    {
        /// <summary>
        /// Starts true. OnComplete, OKButton_Click and CloseDialog set it to false.
        /// </summary>
        private bool _disableClosingOnUserAttempt;

        private IContainer components;
        private ProgressBar _bar;
        private Label _progressLabel;
        private PictureBox _progressPictureBox;
        private PictureBox _tickPic;
        private Button _okButton;

        public MigrateCacheProgressDialog()
        {
            _disableClosingOnUserAttempt = true;
            InitializeComponent();

            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
        }

        private void MigrateCacheProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_disableClosingOnUserAttempt)
            {
                // This also cancels programmatic Close calls, so every path that closes the form
                // clears the flag first.
                e.Cancel = true;
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            _disableClosingOnUserAttempt = false;
            Close();
        }

        /// <summary>
        /// Hide the progress, show check mark and OK button, indicating
        /// the completed operation to the user.
        /// </summary>
        public void OnComplete()
        {
            // From here the title-bar close button also works, not only OK.
            _disableClosingOnUserAttempt = false;

            _progressPictureBox.Hide();
            _bar.Hide();
            _progressLabel.Text = LocalizedResources.CACHE_MIGRATION_COMPLETED;
            _tickPic.Show();
            _okButton.Show();
        }

        /// <summary>
        /// Forcefully close the dialog
        /// </summary>
        public void CloseDialog()
        {
            // Clearing the flag before Close is required, or the FormClosing handler would cancel
            // this close as well.
            _disableClosingOnUserAttempt = false;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MigrateCacheProgressDialog));
            _bar = new ProgressBar();
            _progressLabel = new Label();
            _progressPictureBox = new PictureBox();
            _tickPic = new PictureBox();
            _okButton = new Button();
            ((ISupportInitialize)_progressPictureBox).BeginInit();
            ((ISupportInitialize)_tickPic).BeginInit();
            SuspendLayout();

            resources.ApplyResources(_bar, StringTable.DecodeString(82660));
            _bar.Name = StringTable.DecodeString(82660);
            _bar.Style = ProgressBarStyle.Marquee;

            resources.ApplyResources(_progressLabel, StringTable.DecodeString(85593));
            _progressLabel.Name = StringTable.DecodeString(85593);

            resources.ApplyResources(_progressPictureBox, StringTable.DecodeString(82463));
            _progressPictureBox.Image = (Image)LocalizedResources.MigrationInProgress;
            _progressPictureBox.Name = StringTable.DecodeString(82463);
            _progressPictureBox.TabStop = false;

            resources.ApplyResources(_tickPic, StringTable.DecodeString(85606));
            _tickPic.Image = (Image)LocalizedResources.MigrationDone;
            _tickPic.Name = StringTable.DecodeString(85606);
            _tickPic.TabStop = false;

            resources.ApplyResources(_okButton, StringTable.DecodeString(85629));
            _okButton.BackColor = Color.FromArgb(6, 176, 37);
            _okButton.ForeColor = Color.White;
            _okButton.Name = StringTable.DecodeString(85629);
            _okButton.UseVisualStyleBackColor = false;
            _okButton.Click += OKButton_Click;

            resources.ApplyResources(this, StringTable.DecodeString(80455));
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_progressPictureBox);
            Controls.Add(_progressLabel);
            Controls.Add(_bar);
            Controls.Add(_tickPic);
            Controls.Add(_okButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodeString(85640);
            FormClosing += MigrateCacheProgressDialog_FormClosing;
            ((ISupportInitialize)_progressPictureBox).EndInit();
            ((ISupportInitialize)_tickPic).EndInit();
            ResumeLayout(false);
        }
    }
}
