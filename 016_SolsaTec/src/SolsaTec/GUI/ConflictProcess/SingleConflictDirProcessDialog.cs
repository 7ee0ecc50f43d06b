/*
 * A modal dialog that resolves one conflicting directory target, either by merging every conflict
 * directory into the target path or by sending them all to the recycle bin. The OK button starts a
 * background worker whose work method picks the action from a flag that the two radio buttons set.
 * The completion handler closes the dialog with an OK result only when the work did not throw.
 * Cancel requests cancellation and closes at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using App.Resources;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using Pri.LongPath;

namespace SolsaTec.GUI.ConflictProcess
{
    public class SingleConflictDirProcessDialog : Form
    {
        /// <summary>
        /// Supplies the conflict directories to merge or remove; the target path comes from the
        /// same pair's key.
        /// </summary>
        private readonly ConflictDirEntry _conflictDirEntry;
        private readonly string _newPath;
        private readonly bool _isFromBalloon;
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Starts true to match the rename radio button, which the designer code checks by default.
        /// It is written on the UI thread and read on the worker thread.
        /// </summary>
        private bool _renameConflict = true;

        private IContainer components;
        private PictureBox _folderPictureBox;
        private GroupBox _optionsGroupBox;
        private RadioButton _renameRadioButton;
        private RadioButton _removeRadioButton;
        private Button _okButton;
        private Button _cancelButton;
        private LinkLabel _descriptionLink;
        private Label ParentPathLabel;

        public SingleConflictDirProcessDialog(
            KeyValuePair<string, ConflictDirEntry> pair,
            bool isFromBalloon)
        {
            _conflictDirEntry = pair.Value;
            _newPath = pair.Key;
            _isFromBalloon = isFromBalloon;
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            InitializeBgWorker();
        }

        private void InitializeBgWorker()
        {
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += new DoWorkEventHandler(this.DealConflictDir);
            // Runs back on the UI thread. An exception from the work is logged and shown, and the
            // dialog stays open so the user can retry or cancel.
            _backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                // The form may already be gone if Cancel closed it while the work was running.
                if (this.IsDisposed) return;
                if (e.Error != null)
                {
                    log.Error(e.Error);
                    MessageBox.Show(this, e.Error.Message);
                    return;
                }
                this.DialogResult = DialogResult.OK;
                this.Close();
            };
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SingleConflictDirProcessDialog));

        private void DealConflictDir(object sender, DoWorkEventArgs e)
        {
            if (_renameConflict)
            {
                RenameConflictDirs();
            }
            else
            {
                RemoveDirsToRecycleBin();
            }
        }

        #region click event handlers

        private void DealConflict(object sender, EventArgs e)
        {
            // RunWorkerAsync throws if the worker is still running, so a second OK click while it
            // works is ignored.
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        private void Cancel(object sender, EventArgs e)
        {
            if (_backgroundWorker.IsBusy)
            {
                // This only sets CancellationPending. The rename loop checks it between
                // directories, and the remove path never checks it.
                _backgroundWorker.CancelAsync();
            }
            this.Close();
        }

        private void RenameConflicts(object sender, EventArgs e)
        {
            if (!_renameConflict)
            {
                _renameConflict = true;
            }
        }

        private void RemoveConflicts(object sender, EventArgs e)
        {
            if (_renameConflict)
            {
                _renameConflict = false;
            }
        }

        #endregion

        private void RemoveDirsToRecycleBin()
        {
            ConflictsProcessor.RemoveDirsToRecycleBin(_conflictDirEntry.ConflictDirs);
        }
        /// <summary>
        /// Directory here is the Pri.LongPath type, since System.IO is not imported, so paths past
        /// the usual length limit still work.
        /// </summary>
        private void RenameConflictDirs()
        {
            if (!Directory.Exists(_newPath))
            {
                Directory.CreateDirectory(_newPath);
            }

            foreach (var conflictDir in _conflictDirEntry.ConflictDirs)
            {
                // The check runs before each directory. For example, with three conflict
                // directories and a cancel during the second, the second is still merged and
                // deleted, and the third is left untouched.
                if (this.IsDisposed || _backgroundWorker.CancellationPending) return;
                ConflictsProcessor.MergeDirectories(conflictDir, _newPath);
                // The conflict directory is deleted only after its merge returns, so a throwing
                // merge leaves it in place.
                ConflictsProcessor.DeleteDirectoryToRecycleBin(conflictDir);
            }
        }

        private void SingleConflictDirProcessDialog_Load(object sender, EventArgs e)
        {
            // The link to the full conflicts form is offered only when the dialog was opened from
            // the balloon.
            _descriptionLink.Visible = _isFromBalloon;
            // Paths inside the mirror are shown relative to it; other paths are shown in full.
            ParentPathLabel.Text = !MirrorHelper.IsPathInMirror(_newPath) ? _newPath :
                    MirrorHelper.ToRelativeParentPath(_newPath);
        }

        private void descriptionLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Switching forms is refused while the work is running.
            if (_backgroundWorker.IsBusy)
            {
                return;
            }

            this.Close();
            RenleniaGUI.Instance.AsyncShowConflictsProcessForm();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SingleConflictDirProcessDialog));
            this._folderPictureBox = new PictureBox();
            this._optionsGroupBox = new GroupBox();
            this._renameRadioButton = new RadioButton();
            this._removeRadioButton = new RadioButton();
            this._okButton = new Button();
            this._cancelButton = new Button();
            this._descriptionLink = new LinkLabel();
            this.ParentPathLabel = new Label();
            ((ISupportInitialize)this._folderPictureBox).BeginInit();
            this._optionsGroupBox.SuspendLayout();
            this.SuspendLayout();
            //
            // _folderPictureBox
            //
            this._folderPictureBox.Image = LocalizedResources.folder_24x24;
            resources.ApplyResources(this._folderPictureBox, StringTable.DecodeString(122394));
            this._folderPictureBox.Name = StringTable.DecodeString(122394);
            this._folderPictureBox.TabStop = false;
            //
            // _optionsGroupBox
            //
            resources.ApplyResources(this._optionsGroupBox, StringTable.DecodeString(121630));
            this._optionsGroupBox.Controls.Add(this._renameRadioButton);
            this._optionsGroupBox.Controls.Add(this._removeRadioButton);
            this._optionsGroupBox.Name = StringTable.DecodeString(121630);
            this._optionsGroupBox.TabStop = false;
            //
            // _renameRadioButton
            //
            resources.ApplyResources(this._renameRadioButton, StringTable.DecodeString(122429));
            this._renameRadioButton.Checked = true;
            this._renameRadioButton.Name = StringTable.DecodeString(122429);
            this._renameRadioButton.TabStop = true;
            this._renameRadioButton.UseVisualStyleBackColor = true;
            this._renameRadioButton.CheckedChanged += new EventHandler(this.RenameConflicts);
            //
            // _removeRadioButton
            //
            resources.ApplyResources(this._removeRadioButton, StringTable.DecodeString(122458));
            this._removeRadioButton.Name = StringTable.DecodeString(122458);
            this._removeRadioButton.UseVisualStyleBackColor = true;
            this._removeRadioButton.CheckedChanged += new EventHandler(this.RemoveConflicts);
            //
            // _okButton
            //
            resources.ApplyResources(this._okButton, StringTable.DecodeString(83781));
            this._okButton.Name = StringTable.DecodeString(83781);
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new EventHandler(this.DealConflict);
            //
            // _cancelButton
            //
            resources.ApplyResources(this._cancelButton, StringTable.DecodeString(113376));
            this._cancelButton.Name = StringTable.DecodeString(113376);
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new EventHandler(this.Cancel);
            //
            // _descriptionLink
            //
            resources.ApplyResources(this._descriptionLink, StringTable.DecodeString(122489));
            this._descriptionLink.Name = StringTable.DecodeString(122489);
            this._descriptionLink.TabStop = true;
            this._descriptionLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.descriptionLink_LinkClicked);
            //
            // ParentPathLabel
            //
            resources.ApplyResources(this.ParentPathLabel, StringTable.DecodeString(122520));
            this.ParentPathLabel.MaximumSize = new System.Drawing.Size(411, 0);
            this.ParentPathLabel.Name = StringTable.DecodeString(122520);
            //
            // SingleConflictDirProcessDialog
            //
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.ParentPathLabel);
            this.Controls.Add(this._descriptionLink);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._optionsGroupBox);
            this.Controls.Add(this._folderPictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(122543);
            this.Load += new EventHandler(this.SingleConflictDirProcessDialog_Load);
            ((ISupportInitialize)this._folderPictureBox).EndInit();
            this._optionsGroupBox.ResumeLayout(false);
            this._optionsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
