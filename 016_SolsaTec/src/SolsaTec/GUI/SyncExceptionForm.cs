/*
 * Shows a fixed-size, always-on-top dialog about a path that could not be deleted, with one
 * explanation label picked by a DeleteErrorReason. The constructor stores the path and reason,
 * builds the controls, and then hides all three reason labels. The Load handler later makes only
 * the matching label visible. The buttons open the path in Explorer, close the dialog, or post a
 * balloon message, call the pause routine with both flags false, and then close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;

namespace SolsaTec.GUI
{
    public class SyncExceptionForm : Form
    {
        private readonly string _path;

        private readonly DeleteErrorReason _reason;

        private IContainer components;

        private ExButton openFolderButton;

        private ExButton closeButton;

        private ExButton continueButton;

        private Panel contentPanel;

        private ExLabel cantDeleteLabel;

        private ExLabel pathTooLongLabel;

        private Panel iconPanel;

        private Panel buttonPanel;

        private ExLabel noWriteAccessLabel;

        /// <summary>
        /// InitializeComponent must run before HideReasonLabels, because the labels do not exist
        /// until it creates them.
        /// </summary>
        public SyncExceptionForm(string path, DeleteErrorReason reason)
        {
            _path = path;
            _reason = reason;
            InitializeComponent();
            HideReasonLabels();
        }


        private void HideReasonLabels()
        {
            pathTooLongLabel.Visible = false;
            noWriteAccessLabel.Visible = false;
            cantDeleteLabel.Visible = false;
        }


        /// <summary>
        /// Runs on Load, after the constructor has hidden every label. A reason with no case here
        /// leaves all three labels hidden, so the content panel shows only the icon.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            switch (_reason)
            {
                case DeleteErrorReason.PathTooLong:
                    pathTooLongLabel.Visible = true;
                    break;
                case DeleteErrorReason.NoWriteAccess:
                    noWriteAccessLabel.Visible = true;
                    break;
                case DeleteErrorReason.CantDelete:
                    cantDeleteLabel.Visible = true;
                    break;
            }
        }


        private void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }


        private void OnOpenFolderClick(object sender, EventArgs e)
        {
            ShellHelper.OpenFolderInExplorer(_path);
        }


        /// <summary>
        /// The steps run in this order: message, sync call, close. Both calls go through the shared
        /// RenleniaGUI.Instance.
        /// </summary>
        private void OnContinueClick(object sender, EventArgs e)
        {
            RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.None, LocalizedResources.SYNC_IS_ABOUT_TO_CONTINUE,
                LocalizedResources.SYNC_WILL_RESUME_MSG, null);
            RenleniaGUI.Instance.AsyncPauseSync(false, false);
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
            var resources = new ComponentResourceManager(typeof(SyncExceptionForm));
            openFolderButton = new ExButton();
            closeButton = new ExButton();
            continueButton = new ExButton();
            contentPanel = new Panel();
            cantDeleteLabel = new ExLabel();
            noWriteAccessLabel = new ExLabel();
            pathTooLongLabel = new ExLabel();
            iconPanel = new Panel();
            buttonPanel = new Panel();
            contentPanel.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();

            resources.ApplyResources(openFolderButton, StringTable.DecodeString(99986));

            openFolderButton.Name = StringTable.DecodeString(99986);

            openFolderButton.UseVisualStyleBackColor = true;

            openFolderButton.Click += OnOpenFolderClick;

            resources.ApplyResources(closeButton, StringTable.DecodeString(100011));

            closeButton.Name = StringTable.DecodeString(100011);

            closeButton.UseVisualStyleBackColor = true;

            closeButton.Click += OnCloseClick;

            resources.ApplyResources(continueButton, StringTable.DecodeString(100030));

            continueButton.Name = StringTable.DecodeString(100030);

            continueButton.UseVisualStyleBackColor = true;

            continueButton.Click += OnContinueClick;

            resources.ApplyResources(contentPanel, StringTable.DecodeString(84509));

            contentPanel.BackColor = Color.White;

            contentPanel.CausesValidation = false;

            contentPanel.Controls.Add(cantDeleteLabel);

            contentPanel.Controls.Add(noWriteAccessLabel);

            contentPanel.Controls.Add(pathTooLongLabel);

            contentPanel.Controls.Add(iconPanel);

            contentPanel.Name = StringTable.DecodeString(84509);

            resources.ApplyResources(cantDeleteLabel, StringTable.DecodeString(100051));

            cantDeleteLabel.BackColor = Color.White;

            cantDeleteLabel.CausesValidation = false;

            cantDeleteLabel.Name = StringTable.DecodeString(100051);

            resources.ApplyResources(noWriteAccessLabel, StringTable.DecodeString(100090));

            noWriteAccessLabel.CausesValidation = false;

            noWriteAccessLabel.Name = StringTable.DecodeString(100090);

            resources.ApplyResources(pathTooLongLabel, StringTable.DecodeString(100139));

            pathTooLongLabel.CausesValidation = false;

            pathTooLongLabel.Name = StringTable.DecodeString(100139);

            resources.ApplyResources(iconPanel, StringTable.DecodeString(85493));

            iconPanel.BackColor = Color.White;

            iconPanel.BackgroundImage = LocalizedResources.SYNC_EXCEPTION_ICON;

            iconPanel.Name = StringTable.DecodeString(85493);

            resources.ApplyResources(buttonPanel, StringTable.DecodeString(100172));

            buttonPanel.BackColor = SystemColors.Control;

            buttonPanel.Controls.Add(continueButton);

            buttonPanel.Controls.Add(closeButton);

            buttonPanel.Controls.Add(openFolderButton);

            buttonPanel.Name = StringTable.DecodeString(100172);

            resources.ApplyResources(this, StringTable.DecodeString(80455));

            AutoScaleMode = AutoScaleMode.Font;

            BackColor = Color.White;

            Controls.Add(buttonPanel);

            Controls.Add(contentPanel);

            FormBorderStyle = FormBorderStyle.FixedSingle;

            MaximizeBox = false;

            MinimizeBox = false;

            Name = StringTable.DecodeString(100185);

            TopMost = true;

            Load += OnFormLoad;

            contentPanel.ResumeLayout(false);

            buttonPanel.ResumeLayout(false);

            ResumeLayout(false);
        }
    }
}
