/*
 * Final wizard page that decides where each readable sandbox is stored on disk and then sets the
 * sandboxes up. SetSyncFolderInfoList must be called before the page becomes active: it keeps only
 * sandboxes with read capability, sorts them, and assigns each a default location under a shared
 * parent folder. The SetActive handler picks single-sandbox or multi-sandbox presentation from
 * m_bFolderDialogDisplayed. The user can then change the location with Browse, or edit each folder
 * in a dialog, which sets m_bSyncFolderInfoEdited. Both finish buttons run
 * TryToInitSyncFolderAndSubfolders, which validates, creates directories, initializes sandboxes
 * and raises ApplyConfigCompleted, or keeps the wizard open on failure.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Pri.LongPath;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SolsaTec.Shared.DAO;
using SyvoNor.Utils;

namespace SolsaTec.GUI {
    public class CompletePage : WizardPage {

        /// <summary>
        /// `new` hides a log field inherited from the base page, and this logger is named after
        /// this type.
        /// </summary>
        private new readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private FolderPickerDialog m_folderCommonDialog;

        /// <summary>
        /// True when exactly one readable sandbox was supplied; SetActive and btnBrowse_Click then
        /// act on that single sandbox instead of a shared parent folder.
        /// </summary>
        private bool m_bFolderDialogDisplayed = false;

        /// <summary>
        /// Updated on every ConfigSyncFolderInfoList call, including when that method returns
        /// early, and compared against the path picked in multi-sandbox mode.
        /// </summary>
        private string m_strDefaultFolderDefaultLocation; // 默认固定文件夹的路径

        /// <summary>
        /// Once set, finishing skips the name-conflict prompt and the folder usability checks, and
        /// the browse controls are hidden.
        /// </summary>
        private bool m_bSyncFolderInfoEdited = false;

        /// <summary>
        /// Set when a folder name had to be numbered to avoid a case-insensitive clash, and cleared
        /// after the user is sent to the edit dialog.
        /// </summary>
        private bool m_bSyncFolderNameConflict = false;

        /// <summary>
        /// Read once at construction; when true, ConfigSyncFolderInfoList records the parent folder
        /// but assigns no sandbox locations.
        /// </summary>
        private readonly bool m_userGivenSyncFolderPath;

        private List<SandboxInfo> m_sandboxInfoList;

        private IContainer components = null;

        private Button btnBrowse;

        private TextBox textBoxSyncFolder;

        private Label labelSyncFolder;

        private Label labelSecurityTip;

        private Panel panelSecurityIcon;

        private Label labelSyncFolderInfo;

        private Label linkLabelChooseSyncFolder;

        private Label labelTitle;

        public event Action<string> ApplyConfigCompleted;

        public CompletePage() {
            InitializeComponent();
            this.Name = "completePage";
            m_userGivenSyncFolderPath = CustomizationManager.Instance.Bean.DoNotSyncToLocal;

            // Both finish routes share the same setup work; only the close route also hides the
            // wizard.
            this.WizardFinishWithoutHelp += CButtonClose_Click;
            this.WizardFinishAndViewHelp += CButtonFinish_Click;
        }

        // Call this method before setting this page as active page
        public void SetSyncFolderInfoList(List<SandboxInfo> list) {
            // The capacity is an upper bound, since sandboxes without read capability are dropped.
            m_sandboxInfoList = new List<SandboxInfo>(list.Count);

            foreach (var item in list) {
                if (SandboxACL.HasReadCap(item.Caps)) {
                    this.m_sandboxInfoList.Add(item);
                }
            }

            this.m_sandboxInfoList.Sort();

            // With exactly one readable sandbox, the page switches to single-folder mode.
            if (this.m_sandboxInfoList.Count == 1) {
                m_bFolderDialogDisplayed = true;
            }

            // Default locations are computed at once, so the page is ready before it is shown.
            ConfigSyncFolderInfoList(SandboxManager.ResolveSyncPath());
        }

        private void CompletePage_SetActive(object sender, CancelEventArgs e) {
            // Throws when no sandbox is readable, so the list must have been supplied with at
            // least one readable entry first.
            Preconditions.CheckState(m_sandboxInfoList.Count > 0);
            this.GetWizard().Text = LocalizedResources.WIZARD_SETTING_BANNER;

            if (m_bFolderDialogDisplayed) {
                // Sandbox may be null or have no path yet, so the resolved default sync path is
                // shown instead.
                var path = this.m_sandboxInfoList[0].Sandbox?.LocalAbsPath;
                this.textBoxSyncFolder.Text = string.IsNullOrEmpty(path) ? SandboxManager.ResolveSyncPath() : path;
                this.textBoxSyncFolder.ReadOnly = true;
                this.linkLabelChooseSyncFolder.Visible = false;
            } else {
                this.labelSyncFolderInfo.Text = string.Format(LocalizedResources.YOU_HAVE_N_SYNC_FOLDERS_PUT_THEM_AT, this.m_sandboxInfoList.Count);
                this.textBoxSyncFolder.Text = m_strDefaultFolderDefaultLocation;
                this.textBoxSyncFolder.ReadOnly = true;
                this.linkLabelChooseSyncFolder.Visible = true;
            }

            // Only the two finish buttons are offered, so this page cannot go back.
            this.SetWizardButtons(WizardButtons.FinishWithoutHelp | WizardButtons.FinishAndReadHelp);
        }

        private void btnBrowse_Click(object sender, EventArgs e) {
            if (m_bFolderDialogDisplayed) {
                SandboxInfo info = this.m_sandboxInfoList[0];
                if (m_folderCommonDialog == null) {
                    m_folderCommonDialog = new FolderPickerDialog();
                }

                // The picked folder becomes the parent and the sandbox name is appended, e.g.
                // picking D:\Work for sandbox Docs gives D:\Work\Docs; a cancel or an invalid path
                // changes nothing.
                if (DialogResult.OK == m_folderCommonDialog.PickFolder(out var path)) {
                    if (SandboxManager.ValidateNewSyncPath(path) == SandboxManager.PathCheckResult.Valid) {
                        var myPath = Path.Combine(path, info.Name);
                        this.textBoxSyncFolder.Text = myPath;
                        info.SetSyncLocation(myPath);
                        return;
                    }
                }
            } else {
                // The browse controls are hidden after editing, so reaching this with the flag set
                // breaks the page's state rules.
                Preconditions.CheckState(!m_bSyncFolderInfoEdited, $"{nameof(m_bSyncFolderInfoEdited)} is not available on multiple sandbox.");
                if (m_folderCommonDialog == null) {
                    m_folderCommonDialog = new FolderPickerDialog();
                }

                if (DialogResult.OK == m_folderCommonDialog.PickFolder(out var path)) {
                    // Picking the current parent again skips recomputing; otherwise every sandbox
                    // location is rebuilt under the new parent.
                    if (!m_strDefaultFolderDefaultLocation.Equals(path)) {
                        if (SandboxManager.ValidateNewSyncPath(path) == SandboxManager.PathCheckResult.Valid) {
                            this.textBoxSyncFolder.Text = path;
                            ConfigSyncFolderInfoList(path);
                        }
                    }
                }
            }
        }

        private void btnModify_Click(object sender, EventArgs e) {
            ShowSyncFolderListModifyDialog();
        }

        /// <summary>
        /// Controls are disabled while folders are created so a second click cannot start the work
        /// again; e.Cancel keeps the wizard open when setup fails.
        /// </summary>
        private void CButtonClose_Click(object sender, CancelEventArgs e) {
            DisableButtonsAndControlsInFinishStage();

            if (TryToInitSyncFolderAndSubfolders()) {
                this.GetWizard().Hide();
            } else {
                e.Cancel = true;
            }

            EnableButtonsAndControlsInFinishStage();
        }

        /// <summary>
        /// Same sequence as CButtonClose_Click, but the wizard is not hidden here.
        /// </summary>
        private void CButtonFinish_Click(object sender, WizardPageEventArgs e) {
            DisableButtonsAndControlsInFinishStage();

            if (!TryToInitSyncFolderAndSubfolders()) {
                e.Cancel = true;
            }

            EnableButtonsAndControlsInFinishStage();
        }

        /// <summary>
        /// Sandboxes marked DoNotSync are skipped. The default sync folder may use the customized
        /// DefaultSandboxPath; every other sandbox gets parent plus its name, numbered on a
        /// case-insensitive clash, so Team and team end up in different folders.
        /// </summary>
        private void ConfigSyncFolderInfoList(string fixedFolderLocation) {
            this.m_strDefaultFolderDefaultLocation = fixedFolderLocation;

            // The parent folder is stored before this return, so it still appears in the text box.
            if (this.m_userGivenSyncFolderPath) {
                return;
            }

            Dictionary<string, object> folderPaths = new Dictionary<string, object>(this.m_sandboxInfoList.Count);
            foreach (var sandboxInfo in this.m_sandboxInfoList) {
                if (!sandboxInfo.DoNotSync) {
                    String newPath = null;
                    String pathKey = null;
                    if (sandboxInfo.IsDefaultSyncFolder && !string.IsNullOrEmpty(CustomizationManager.Instance.Bean.DefaultSandboxPath)) {
                        newPath = CustomizationManager.Instance.Bean.DefaultSandboxPath;
                    } else {
                        String folderName = sandboxInfo.Name;
                        int folderIndex = 0;
                        pathKey = folderName.ToLowerInvariant();
                        // Tries numbers 1, 2, … until an unused lowercase key is found, and marks
                        // the conflict so the user is warned on finish.
                        while (folderPaths.ContainsKey(pathKey)) {
                            pathKey = DirectoryUtils.GetFolderNameWithNumber(folderName, ++folderIndex).ToLowerInvariant();
                            m_bSyncFolderNameConflict = true;
                        }

                        if (folderIndex != 0) {
                            folderName = DirectoryUtils.GetFolderNameWithNumber(folderName, folderIndex);
                        }

                        newPath = DirectoryUtils.CombineParentAndName(fixedFolderLocation, folderName);
                    }
                    // An invalid path keeps the sandbox's previous location and records no key, so
                    // a later sandbox with the same name may take that name.
                    if (DirectoryUtils.IsDirPathValidAndNormalizedInWindows(newPath)) {
                        sandboxInfo.SetSyncLocation(newPath);
                        if (!string.IsNullOrEmpty(pathKey)) {
                            folderPaths.Add(pathKey, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On OK the dialog's list replaces the page's list entirely and the shared-folder controls
        /// are hidden; the dialog is disposed whether or not OK was chosen.
        /// </summary>
        private void ShowSyncFolderListModifyDialog() {
            WizardSyncFolderConfigDialog dialog = new WizardSyncFolderConfigDialog(this.m_sandboxInfoList);

            if (DialogResult.OK == dialog.ShowDialog(this)) {
                this.m_sandboxInfoList = dialog.SandboxInfoList;
                this.m_bSyncFolderInfoEdited = true;

                this.labelSyncFolderInfo.Visible = false;
                this.textBoxSyncFolder.Visible = false;
                this.btnBrowse.Visible = false;
            }
            dialog.Dispose();
        }

        /// <summary>
        /// Returns false to keep the wizard open; on true, all sandboxes are initialized and the
        /// rest of the app has been notified.
        /// </summary>
        private bool TryToInitSyncFolderAndSubfolders() {
            // Check Sync File Location
            String location = null;
            if (!m_bSyncFolderInfoEdited) {
                // Accepting the warning opens the edit dialog and returns false even if that
                // dialog is cancelled; the flag is cleared so the next finish proceeds. Declining
                // keeps the numbered names.
                if (this.m_bSyncFolderNameConflict) {
                    if (MessageBox.Show(LocalizedResources.SYNC_FOLDER_NAME_CONFLICT_MESSAGE, LocalizedResources.SYNC_FOLDER_NAME_CONFLICT,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) {
                        ShowSyncFolderListModifyDialog();
                        m_bSyncFolderNameConflict = false;
                        return false;
                    }
                }
            }
            List<SandboxInfo> syncToDiskSandboxInfoList = new List<SandboxInfo>();
            List<SandboxInfo> notSyncToDiskSandboxInfoList = new List<SandboxInfo>();
            foreach (var item in this.m_sandboxInfoList) {
                if (item.IsSyncToDisk) {
                    syncToDiskSandboxInfoList.Add(item);
                } else {
                    notSyncToDiskSandboxInfoList.Add(item);
                }
            }

            // Folders chosen in the edit dialog are not checked again here.
            if (!m_bSyncFolderInfoEdited) {
                foreach (var sandboxInfo in syncToDiskSandboxInfoList) {
                    if (!SandboxManager.IsFolderUsable(sandboxInfo.Sandbox.LocalAbsPath, sandboxInfo.Name)) {
                        return false;
                    }
                }
            }

            foreach (var sandboxInfo in syncToDiskSandboxInfoList) {
                String path = sandboxInfo.Sandbox.LocalAbsPath;
                // location becomes the path of the first default sync folder that is synced to
                // disk, or stays null if there is none, and is passed to ApplyConfigCompleted.
                if (string.IsNullOrEmpty(location)) {
                    if (sandboxInfo.IsDefaultSyncFolder) {
                        location = path;
                    }
                }
                // A directory that cannot be created stops the whole finish; directories created
                // earlier in this loop are left in place.
                if (!Pri.LongPath.Directory.Exists(path)) {
                    try {
                        DirectoryInfo info = Pri.LongPath.Directory.CreateDirectory(path);
                    } catch (Exception) {
                        var result = MessageBox.Show(string.Format(LocalizedResources.CAN_NOT_CREATE_DIRECTORY_PLEASE_TRY_ANOTHER_LOCATION, path), LocalizedResources.MEETS_PROBLEM, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }

            // Handle default initial sandbox
            Dictionary<string, object> sandboxFolderNames = new Dictionary<string, object>(notSyncToDiskSandboxInfoList.Count);
            // Sandboxes not synced to disk get a mirror folder, with the same case-insensitive
            // numbering; folders are made only on NTFS, and a failure is only logged, leaving that
            // sandbox's location unchanged.
            foreach (var sandboxInfo in notSyncToDiskSandboxInfoList) {
                String folderName = sandboxInfo.Name;
                int folderIndex = 0;
                String folderKey = folderName.ToLowerInvariant();
                while (sandboxFolderNames.ContainsKey(folderKey)) {
                    folderKey = DirectoryUtils.GetFolderNameWithNumber(folderName, ++folderIndex).ToLowerInvariant();
                }
                if (folderIndex != 0) {
                    folderName = DirectoryUtils.GetFolderNameWithNumber(folderName, folderIndex);
                }
                String location2 = MirrorHelper.GetSandboxMirrorLocation(folderName);
                if (DirectoryUtils.IsOnNTFSPartition(location2, false)) {
                    try {
                        location2 = DirectoryUtils.GetUniqueNewFolderPath(location2);
                        var info = Pri.LongPath.Directory.CreateDirectory(location2);
                        sandboxInfo.SetSyncLocation(location2);
                        sandboxFolderNames.Add(folderKey, null);
                    } catch (Exception e) {
                        log.Error("Can not create default sandbox folder.", e);
                    }
                }
            }

            // Initialization starts only after every directory step above has succeeded.
            foreach (var sandboxInfo in syncToDiskSandboxInfoList) {
                DAO.NSSandboxDAO.InitSandbox(sandboxInfo.Sandbox, sandboxInfo.PathPerms);
            }
            foreach (var sandboxInfo in notSyncToDiskSandboxInfoList) {
                // A sandbox with no Sandbox object cannot be initialized and is skipped.
                if (sandboxInfo.Sandbox == null) {
                    continue;
                } else {
                    DAO.NSSandboxDAO.InitSandbox(sandboxInfo.Sandbox, sandboxInfo.PathPerms);
                }
            }
            // The registry is reloaded before listeners and the GUI are told that setup has
            // finished.
            SandboxRegistry.ReloadIfCreated();
            ManageAutoStartSetting();
            ApplyConfigCompleted?.Invoke(location);
            RenleniaGUI.Instance.InitFinished(false);
            return true;
        }

        private void ManageAutoStartSetting() {
            // Auto-start is enabled only if the registry does not already enable it, and the
            // result of enabling it is saved as a property.
            if (!AutoStarter.IsAutoStartEnabledInReg) {
                PropertyDAO.Save(RenleniaDb.Instance, NSPropertyKey.RenleniaApp,
                    NSPropertyKey.RenleniaApp_IsAutoStart, AutoStarter.SetAutoStart());
            }
        }

        /// <summary>
        /// Only the controls that can start finishing or change folders are disabled.
        /// </summary>
        private void DisableButtonsAndControlsInFinishStage() {
            this.SetWizardButtonsEnabled(WizardButtons.None);
            this.linkLabelChooseSyncFolder.Enabled = false;
            this.btnBrowse.Enabled = false;
        }

        private void EnableButtonsAndControlsInFinishStage() {
            this.SetWizardButtonsEnabled(WizardButtons.FinishWithoutHelp | WizardButtons.FinishAndReadHelp);
            this.linkLabelChooseSyncFolder.Enabled = true;
            this.btnBrowse.Enabled = true;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The choose-folder link is a plain Label styled blue with a hand cursor; clicking it
        /// opens the edit dialog, and SetActive is hooked here.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CompletePage));
            this.btnBrowse = new Button();
            this.textBoxSyncFolder = new TextBox();
            this.labelSyncFolder = new Label();
            this.labelSecurityTip = new Label();
            this.panelSecurityIcon = new Panel();
            this.labelSyncFolderInfo = new Label();
            this.linkLabelChooseSyncFolder = new Label();
            this.labelTitle = new Label();
            this.SuspendLayout();

            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);

            resources.ApplyResources(this.textBoxSyncFolder, "textBoxSyncFolder");
            this.textBoxSyncFolder.Name = "textBoxSyncFolder";
            this.textBoxSyncFolder.ReadOnly = true;

            resources.ApplyResources(this.labelSyncFolder, "labelSyncFolder");
            this.labelSyncFolder.Name = "labelSyncFolder";

            resources.ApplyResources(this.labelSecurityTip, "labelSecurityTip");
            this.labelSecurityTip.Name = "labelSecurityTip";

            this.panelSecurityIcon.BackgroundImage = LocalizedResources.security_20px;
            resources.ApplyResources(this.panelSecurityIcon, "panelSecurityIcon");
            this.panelSecurityIcon.Name = "panelSecurityIcon";

            resources.ApplyResources(this.labelSyncFolderInfo, "labelSyncFolderInfo");
            this.labelSyncFolderInfo.Name = "labelSyncFolderInfo";

            resources.ApplyResources(this.linkLabelChooseSyncFolder, "linkLabelChooseSyncFolder");
            this.linkLabelChooseSyncFolder.Cursor = Cursors.Hand;
            this.linkLabelChooseSyncFolder.ForeColor = Color.Blue;
            this.linkLabelChooseSyncFolder.Name = "linkLabelChooseSyncFolder";
            this.linkLabelChooseSyncFolder.Click += new EventHandler(this.btnModify_Click);

            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.linkLabelChooseSyncFolder);
            this.Controls.Add(this.labelSyncFolderInfo);
            this.Controls.Add(this.panelSecurityIcon);
            this.Controls.Add(this.labelSecurityTip);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.textBoxSyncFolder);
            this.Controls.Add(this.labelSyncFolder);
            this.Name = "CompletePage";
            this.SetActive += new CancelEventHandler(this.CompletePage_SetActive);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
