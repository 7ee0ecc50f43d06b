/*
 * A Windows Forms dialog where the user picks a parent directory, and each sandbox in the list
 * passed to the constructor gets its own sync folder under it. The OK button checks the parent
 * path, gives each sandbox that is still readable a child folder name that is unique without
 * regard to case, checks that folder, and opens the wizard dialog only if a check failed. It then
 * binds the sandboxes marked for syncing to disk. Clicking the link-styled label does the same
 * assignment without prompts and always goes through the wizard. The wizard may replace the shared
 * sandbox list before it is bound.
 */
using App.Resources;
using SolsaTec.Common;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using SolsaTec.Shared;

namespace SolsaTec.GUI
{
    public sealed class SyncFolderParentSettingDialog : Form
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof (SyncFolderParentSettingDialog));

        /// <summary>
        /// The list is kept by reference, so SetSyncLocation calls made later change the caller's
        /// SandboxInfo objects. The text box starts with the path from
        /// SandboxManager.ResolveSyncPath.
        /// </summary>
        public SyncFolderParentSettingDialog(List<SandboxInfo> toSyncSandboxes)
        {
            this.InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            this.toSyncSandboxes = toSyncSandboxes;

            Text = LocalizedResources.SYNC_FOLDER;
            sync_folder_text_box.Text = SandboxManager.ResolveSyncPath();
        }

        private void OnSelectDirButtonClicked(object sender, EventArgs e)
        {
            // The folder picker is created on the first click and reused after that; the text box
            // changes only when the picker returns OK.
            if (directory_dialog == null)
            {
                directory_dialog = new FolderPickerDialog();
            }
            string path;
            var re = directory_dialog.PickFolder(out path);
            if (re == DialogResult.OK)
            {
                sync_folder_text_box.Text = path;
            }
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            string parentDir = sync_folder_text_box.Text;

            // An invalid parent path shows a warning and leaves the dialog open, and no sandbox is
            // changed.
            if (!DirectoryUtils.IsDirPathValidAndNormalizedInWindows(parentDir))
            {
                MessageBox.Show(string.Format(LocalizedResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, parentDir),
                                LocalizedResources.CONFIG_ERROR,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Goes true at the first IsFolderUsable failure. Checks before that get true as their
            // last argument, and checks after it get false. Once it is true, failing sandboxes are
            // skipped rather than ending the click.
            bool isExperienceAlert = false;

            // Keys are lowercased folder names and the values are unused. A name is reserved only
            // after its path passes both checks, so a skipped sandbox does not block its name.
            Dictionary<string, object> inUse = new Dictionary<string, object>(toSyncSandboxes.Count);


            foreach (var sandboxInfo in toSyncSandboxes)
            {
                var remoteSandbox = SandboxCache.Instance.FindSandboxById(sandboxInfo.SandboxId);
                if(remoteSandbox == null || !SandboxACL.HasReadCap(remoteSandbox.Caps)) {
                    logger.Info($"no longer has read cap, ignore this {sandboxInfo}");
                    continue;
                }

                string folderNameNew = sandboxInfo.Name;
                int number = 0;
                string folderNameKey = folderNameNew.ToLowerInvariant();

                // Example: for the names "Docs", "docs" and "DOCS", all of which pass, the first
                // takes key "docs". The second moves to number 1, and the third tries 1, finds it
                // taken, and settles on 2.
                while (inUse.ContainsKey(folderNameKey))
                {
                    folderNameKey = DirectoryUtils.GetFolderNameWithNumber(sandboxInfo.Name, ++number).ToLowerInvariant();
                }

                if (number != 0)
                {
                    // The name is rebuilt from the original casing because the key is lowercase.
                    folderNameNew = DirectoryUtils.GetFolderNameWithNumber(sandboxInfo.Name, number);
                }

                string absSyncPath = DirectoryUtils.CombineParentAndName(parentDir, folderNameNew);

                if (!SandboxManager.IsFolderUsable(absSyncPath, folderNameNew, !isExperienceAlert))
                {
                    isExperienceAlert = true;
                    continue;
                }

                // If this check fails before any usability failure, the click ends with the dialog
                // still open. Sandboxes handled earlier in the loop keep the location they were
                // given.
                if (SandboxManager.ValidateSyncPath(absSyncPath, SandboxRegistry.Instance.Sandboxes, !isExperienceAlert) != 0)
                {
                    if (!isExperienceAlert)
                    {
                        return;
                    }
                    continue;
                }

                sandboxInfo.SetSyncLocation(absSyncPath);
                inUse.Add(folderNameKey, null);
            }

            // The wizard is shown only when a usability check failed, and cancelling it leaves the
            // dialog open.
            if(isExperienceAlert) {
                if(WizardOrConfirm() != DialogResult.OK) {
                    return;
                }
            }

            ChangeSyncStatus();

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Binds only sandboxes whose IsSyncToDisk is set, using each one's Sandbox.LocalAbsPath.
        /// After WizardOrConfirm this is the list the wizard returned.
        /// </summary>
        private void ChangeSyncStatus()
        {
            var needSyncToDisk = toSyncSandboxes.FindAll(sandbox => sandbox.IsSyncToDisk);

            foreach (var sandboxInfo in needSyncToDisk)
            {
                SandboxManager.BindSandboxLocation(sandboxInfo, sandboxInfo.Sandbox.LocalAbsPath);
            }
        }

        /// <summary>
        /// Like OnOkClicked, but it has no read-capability filter, passes false to both checks, and
        /// skips failures without prompting. It always asks the wizard before binding.
        /// </summary>
        private void OnSyncFolderLabelClick(object sender, EventArgs e)
        {
            string parentDir = sync_folder_text_box.Text;

            if (!DirectoryUtils.IsDirPathValidAndNormalizedInWindows(parentDir))
            {
                MessageBox.Show(string.Format(LocalizedResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, parentDir),
                                LocalizedResources.CONFIG_ERROR,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Dictionary<string, object> inUse = new Dictionary<string, object>(toSyncSandboxes.Count);

            foreach (var sandboxInfo in toSyncSandboxes)
            {
                string folderNameNew = sandboxInfo.Name;
                int number = 0;
                string folderNameKey = folderNameNew.ToLowerInvariant();

                while (inUse.ContainsKey(folderNameKey))
                {
                    folderNameKey = DirectoryUtils.GetFolderNameWithNumber(sandboxInfo.Name, ++number).ToLowerInvariant();
                }

                if (number != 0)
                {
                    folderNameNew = DirectoryUtils.GetFolderNameWithNumber(sandboxInfo.Name, number);
                }

                string absSyncPath = DirectoryUtils.CombineParentAndName(parentDir, folderNameNew);

                if (!SandboxManager.IsFolderUsable(absSyncPath, folderNameNew, false))
                {
                    continue;
                }

                if (SandboxManager.ValidateSyncPath(absSyncPath, SandboxRegistry.Instance.Sandboxes, false) != 0)
                {
                    continue;
                }

                sandboxInfo.SetSyncLocation(absSyncPath);
                inUse.Add(folderNameKey, null);
            }

            if(WizardOrConfirm() != DialogResult.OK) {
                return;
            }

            ChangeSyncStatus();

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <returns>OK while user continue, Cancel if else.</returns>
	    private DialogResult WizardOrConfirm() {
            // The wizard gets the current list and every registered sandbox. Only an OK result
            // replaces toSyncSandboxes with the wizard's list.
            var sandboxes = SandboxRegistry.Instance.Sandboxes;
            var wizard = new WizardSyncFolderConfigDialog(toSyncSandboxes, sandboxes);
            var sanityResult = wizard.ShowDialog();

            if(sanityResult == DialogResult.OK) {
                toSyncSandboxes = wizard.SandboxInfoList;
            }
            return sanityResult;
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Frees the designer component container when disposing explicitly, then lets the base
        /// Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from resources. The label gets a hand cursor and blue text and acts as
        /// a second action. AcceptButton and CancelButton map Enter to OK and Escape to cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SyncFolderParentSettingDialog));
            this.title_label = new Label();
            this.sync_folder_text_box = new TextBox();
            this.select_sync_folder_button = new Button();
            this.cancel_btn = new Button();
            this.ok_btn = new Button();
            this.sync_folder_text_label = new Label();
            this.SuspendLayout();
            // 
            // title_label
            // 
            resources.ApplyResources(this.title_label, StringTable.DecodeString(84024));
            this.title_label.Name = StringTable.DecodeString(84024);
            // 
            // sync_folder_text_box
            // 
            resources.ApplyResources(this.sync_folder_text_box, StringTable.DecodeString(105361));
            this.sync_folder_text_box.Name = StringTable.DecodeString(105361);
            // 
            // select_sync_folder_button
            // 
            resources.ApplyResources(this.select_sync_folder_button, StringTable.DecodeString(87285));
            this.select_sync_folder_button.Name = StringTable.DecodeString(87285);
            this.select_sync_folder_button.UseVisualStyleBackColor = true;
            this.select_sync_folder_button.Click += new EventHandler(this.OnSelectDirButtonClicked);
            // 
            // cancel_btn
            // 
            resources.ApplyResources(this.cancel_btn, StringTable.DecodeString(83794));
            this.cancel_btn.DialogResult = DialogResult.Cancel;
            this.cancel_btn.Name = StringTable.DecodeString(83794);
            this.cancel_btn.UseVisualStyleBackColor = true;
            this.cancel_btn.Click += new EventHandler(this.OnCancelButtonClicked);
            // 
            // ok_btn
            // 
            resources.ApplyResources(this.ok_btn, StringTable.DecodeString(83781));
            this.ok_btn.Name = StringTable.DecodeString(83781);
            this.ok_btn.UseVisualStyleBackColor = true;
            this.ok_btn.Click += new EventHandler(this.OnOkClicked);
            // 
            // sync_folder_text_label
            // 
            resources.ApplyResources(this.sync_folder_text_label, StringTable.DecodeString(111812));
            this.sync_folder_text_label.Cursor = Cursors.Hand;
            this.sync_folder_text_label.ForeColor = Color.Blue;
            this.sync_folder_text_label.Name = StringTable.DecodeString(111812);
            this.sync_folder_text_label.Click += new EventHandler(this.OnSyncFolderLabelClick);
            // 
            // SyncFolderParentSettingDialog
            // 
            this.AcceptButton = this.ok_btn;
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancel_btn;
            this.Controls.Add(this.sync_folder_text_label);
            this.Controls.Add(this.ok_btn);
            this.Controls.Add(this.cancel_btn);
            this.Controls.Add(this.select_sync_folder_button);
            this.Controls.Add(this.sync_folder_text_box);
            this.Controls.Add(this.title_label);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.DecodeString(111847);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components = null;
        /// <summary>
        /// Null until the select-folder button is first clicked.
        /// </summary>
        private FolderPickerDialog directory_dialog;
        private Label title_label;
        private TextBox sync_folder_text_box;
        private Button select_sync_folder_button;
        private Button cancel_btn;
        private Button ok_btn;
        private Label sync_folder_text_label;

        /// <summary>
        /// Read by the OK and label handlers and by the wizard, and replaced by WizardOrConfirm
        /// when the user confirms.
        /// </summary>
        private List<SandboxInfo> toSyncSandboxes;
    }
}
