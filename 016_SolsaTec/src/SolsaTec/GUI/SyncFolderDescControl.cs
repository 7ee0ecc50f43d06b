/*
 * Edits a sync folder's name and description; the description box starts with gray text that acts
 * as a placeholder. _descIsPlaceholder tracks that state. Entering the box the first time clears
 * the text and turns it black, and setting a non-empty value from code does the same. While the
 * flag stays true, SyncFolderDesc reads as an empty string, so the placeholder text never reaches
 * callers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    public class SyncFolderDescControl : UserControl
    {
        public const int MAX_SYNC_FOLDER_DESC_LENGTH = 300;

        private bool _descIsPlaceholder = true;

        private IContainer components;

        private Label label1;

        private Label label2;

        private Label label3;

        private TextBox nameTextBox;

        private TextBox descTextBox;

        private Label label4;

        public SyncFolderDescControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing true locks the name box so the default sandbox's name cannot be edited; passing
        /// false unlocks it.
        /// </summary>
        public void LoadForDefaultSandbox(bool defaultSandbox)
        {
            nameTextBox.Enabled = !defaultSandbox;
        }


        private void OnDescEnter(object sender, EventArgs e)
        {
            if (_descIsPlaceholder)
            {
                descTextBox.Text = "";

                descTextBox.ForeColor = Color.Black;

                _descIsPlaceholder = false;
            }
        }

        public string SyncFolderName { get { return nameTextBox.Text; } set { nameTextBox.Text = value; } }

        public string SyncFolderDesc
        {
            get
            {
                if (_descIsPlaceholder)
                    return "";
                else
                    return descTextBox.Text;
            }

            // Null or empty input is ignored. For example, setting "" after the user has typed
            // text does not clear that text.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    descTextBox.Text = value;

                    descTextBox.ForeColor = Color.Black;

                    _descIsPlaceholder = false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SyncFolderDescControl));

            label1 = new Label();

            label2 = new Label();

            label3 = new Label();

            nameTextBox = new TextBox();

            descTextBox = new TextBox();

            label4 = new Label();

            SuspendLayout();

            resources.ApplyResources(label1, StringTable.DecodeString(100267));

            label1.Name = StringTable.DecodeString(100267);

            resources.ApplyResources(label2, StringTable.DecodeString(90330));

            label2.Name = StringTable.DecodeString(90330);

            resources.ApplyResources(label3, StringTable.DecodeString(100290));

            label3.Name = StringTable.DecodeString(100290);

            resources.ApplyResources(nameTextBox, StringTable.DecodeString(100307));

            nameTextBox.Name = StringTable.DecodeString(100307);

            descTextBox.ForeColor = Color.Gray;

            resources.ApplyResources(descTextBox, StringTable.DecodeString(100324));

            descTextBox.Name = StringTable.DecodeString(100324);

            descTextBox.Enter += OnDescEnter;

            resources.ApplyResources(label4, StringTable.DecodeString(100341));

            label4.Name = StringTable.DecodeString(100341);

            resources.ApplyResources(this, StringTable.DecodeString(80455));

            AutoScaleMode = AutoScaleMode.Font;

            BackColor = Color.White;

            Controls.Add(label4);

            Controls.Add(descTextBox);

            Controls.Add(nameTextBox);

            Controls.Add(label3);

            Controls.Add(label2);

            Controls.Add(label1);

            Name = StringTable.DecodeString(100366);

            ResumeLayout(false);

            PerformLayout();
        }
    }
}
