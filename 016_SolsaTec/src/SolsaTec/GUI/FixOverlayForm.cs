/*
 * Shows a topmost dialog that offers an automatic and a manual way to deal with icon overlays. The
 * constructor makes exactly one of two checkboxes visible: the disable-app box when an app name is
 * given, otherwise the reminder box. The auto button may first disable the named app on boot, then
 * attempts the fix and re-checks the overlay state through the registry to choose between a
 * success balloon that closes the form and a failure balloon that keeps it open. The manual button
 * only closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    public class FixOverlayForm : Form
    {
        /// <summary>
        /// Stays null unless the constructor receives a non-empty name, which is also the only case
        /// where the checkbox that leads to reading it is shown.
        /// </summary>
        private readonly string _disableAppName = null;

        private IContainer components;
        private Panel _iconPanel;
        private Button _autoButton;
        private Button _manualButton;
        private LinkLabel _linkLabel;
        private Label _descriptionLabel;
        private Panel _contentPanel;
        private CheckBox _disableOtherAppCheckBox;
        private CheckBox _autoRemindFixOverlayCheckBox;

        public FixOverlayForm(string disableAppName)
        {
            InitializeComponent();
            // Runs after InitializeComponent because the form's Icon is set there from resources
            // and is replaced here.
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));

            _disableOtherAppCheckBox.Visible = false;
            _autoRemindFixOverlayCheckBox.Visible = false;
            if (!string.IsNullOrEmpty(disableAppName))
            {
                _disableOtherAppCheckBox.Visible = true;
                _disableAppName = disableAppName;
                // The resource text serves as a format string, so its {0} placeholder receives the
                // app name.
                _disableOtherAppCheckBox.Text = string.Format(_disableOtherAppCheckBox.Text, disableAppName);
            }
            else
            {
                _autoRemindFixOverlayCheckBox.Visible = true;
            }
        }

        private void ManualButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AutoButton_Click(object sender, EventArgs e)
        {
            // Attempt to fix overlays regardless of success or failure
            if (_disableOtherAppCheckBox.Checked)
            {
                IntegrityDetectionHelper.DisableOtherAppOnBoot(_disableAppName);
            }

            // Runs whether or not the disable step ran.
            IntegrityDetectionHelper.TryFixIconOverlay();

            // Success is judged by reading the overlay state again after the attempt. On failure
            // the form stays open so the user can still choose the manual method.
            if (RegistryUtils.IsRenleniaOverlaysOnTop())
            {
                RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info,
                    LocalizedResources.SUCCESS_TEXT, LocalizedResources.AUTO_FIX_TEXT, null);
                Close();
            }
            else
            {
                RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info,
                    LocalizedResources.FAILED_TEXT, LocalizedResources.SUGGEST_YOU_CLICK_MANUAL_METHOD, null);
            }
        }

        private void _linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var launched = WebLinks.OpenUrl(StringTable.DecodeString(85334));
        }

        private void _autoRemindFixOverlayCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Each toggle is written to the registry at once, so the setting holds without any
            // other button being pressed.
            var changed = RegistryUtils.SetAutoRemindFixOverlay(_autoRemindFixOverlayCheckBox.Checked);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each control first takes its layout and text from resources keyed by its name, and then
        /// gets code-set properties and event handlers. The checkboxes sit inside the white content
        /// panel. TopMost keeps the form above other windows.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FixOverlayForm));
            _iconPanel = new Panel();
            _autoButton = new Button();
            _manualButton = new Button();
            _linkLabel = new LinkLabel();
            _descriptionLabel = new Label();
            _contentPanel = new Panel();
            _autoRemindFixOverlayCheckBox = new CheckBox();
            _disableOtherAppCheckBox = new CheckBox();
            _contentPanel.SuspendLayout();
            SuspendLayout();

            resources.ApplyResources(_iconPanel, StringTable.DecodeString(84509));
            _iconPanel.BackgroundImage = (Image)LocalizedResources.SYNC_EXCEPTION_ICON;
            _iconPanel.Name = StringTable.DecodeString(84509);

            resources.ApplyResources(_autoButton, StringTable.DecodeString(85403));
            _autoButton.Name = StringTable.DecodeString(85403);
            _autoButton.UseVisualStyleBackColor = true;
            _autoButton.Click += AutoButton_Click;

            resources.ApplyResources(_manualButton, StringTable.DecodeString(85418));
            _manualButton.Name = StringTable.DecodeString(85418);
            _manualButton.UseVisualStyleBackColor = true;
            _manualButton.Click += ManualButton_Click;

            resources.ApplyResources(_linkLabel, StringTable.DecodeString(85431));
            _linkLabel.Name = StringTable.DecodeString(85431);
            _linkLabel.TabStop = true;
            _linkLabel.LinkClicked += _linkLabel_LinkClicked;

            resources.ApplyResources(_descriptionLabel, StringTable.DecodeString(85470));
            _descriptionLabel.Name = StringTable.DecodeString(85470);

            resources.ApplyResources(_contentPanel, StringTable.DecodeString(85493));
            _contentPanel.BackColor = Color.White;
            _contentPanel.Controls.Add(_autoRemindFixOverlayCheckBox);
            _contentPanel.Controls.Add(_disableOtherAppCheckBox);
            _contentPanel.Controls.Add(_iconPanel);
            _contentPanel.Controls.Add(_descriptionLabel);
            _contentPanel.Name = StringTable.DecodeString(85493);

            resources.ApplyResources(_autoRemindFixOverlayCheckBox, StringTable.DecodeString(85506));
            _autoRemindFixOverlayCheckBox.Name = StringTable.DecodeString(85506);
            _autoRemindFixOverlayCheckBox.UseVisualStyleBackColor = true;
            _autoRemindFixOverlayCheckBox.CheckedChanged += _autoRemindFixOverlayCheckBox_CheckedChanged;

            resources.ApplyResources(_disableOtherAppCheckBox, StringTable.DecodeString(85531));
            _disableOtherAppCheckBox.Name = StringTable.DecodeString(85531);
            _disableOtherAppCheckBox.UseVisualStyleBackColor = true;

            resources.ApplyResources(this, StringTable.DecodeString(80455));
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_contentPanel);
            Controls.Add(_linkLabel);
            Controls.Add(_manualButton);
            Controls.Add(_autoButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodeString(85564);
            TopMost = true;
            _contentPanel.ResumeLayout(false);
            _contentPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
