/*
 * Loads a sync folder's settings from the server, lets the user edit them in a Windows Forms
 * dialog, and sends the changes back. When the form is shown, a background worker fetches one of
 * two things: the full folder detail when the owner is at the sandbox root, or only the sub-path
 * ACL otherwise. The completion handler then fills the description and ACL controls and enables
 * OK. OK checks the ACL and text lengths, and a second worker sends either a full folder update or
 * an ACL change for the sub-path; on success DialogResult becomes OK and UpdateResult exposes the
 * refreshed SandboxInfo. The owner/root decision made in the constructor steers every later
 * handler, and the shared worker field blocks a save while an earlier worker is still busy.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SolsaTec.Common;
using SolsaTec.Shared;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Connection;
using SolsaTec.Extensions;
using log4net;
using System.Drawing;
using Pri.LongPath;
using App.Resources;

namespace SolsaTec.GUI
{
    public class SyncFolderConfigDialog : Form
    {
        /// <summary>
        /// Bundles the name and description read on the UI thread and hands them to the update
        /// worker as its argument.
        /// </summary>
        private class SyncFolderRequest
        {
            public string Name;
            public string Description;
            public SyncFolderRequest(string name, string description)
            {
                this.Name = name;
                this.Description = description;
            }
        }

        private static ILog log = LogManager.GetLogger(typeof(SyncFolderConfigDialog));
        /// <summary>
        /// Path inside the sandbox being configured; null when the owner edits the sandbox root.
        /// </summary>
        private readonly RenleniaPath mNsPath;
        /// <summary>
        /// Holds the latest fetch or update worker; okButton_Click checks IsBusy on it before
        /// starting a save.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Set only after a successful owner root update; UpdateResult returns it, so it is null in
        /// every other case.
        /// </summary>
        private SandboxInfo mSandbox;
        /// <summary>
        /// Filled only from the owner root detail and false otherwise; when true, OK skips the ACL
        /// control's FinishSetup step.
        /// </summary>
        private bool exclusive;
        private bool isDefaultSyncFolder;
        private bool isOwner;
        /// <summary>
        /// Combined with isOwner, chooses between the full detail API and the sub-path ACL API in
        /// both the fetch and the update.
        /// </summary>
        private bool isRootPath;
        private bool doNotSync;

        private SandboxIdentifier mSid;

        private ToolTip toolTip1;
        private string owner;
        private string ownerNick;

        private IContainer components;
        private TabControl configTabs;
        private TabPage aclTab;
        private Button cancelButton;
        private Button okButton;
        private SyncFolderACLControl aclControl;
        private TabPage descTab;
        private SyncFolderDescControl descControl;
        private Label loadingLabel;
        private Label whatIsThis;
        private CheckBox doNotSyncCheckBox;

        private void SetToolTips()
        {
            toolTip1 = new ToolTip();
            toolTip1.IsBalloon = true;
            toolTip1.ShowAlways = true;
            toolTip1.SetToolTip(whatIsThis, LocalizedResources.NOT_SYNC_TO_LOCAL_HOVER_TEXT);
        }

        /// <summary>
        /// Opens the dialog on the sandbox root; the other constructor then throws unless the
        /// caller is the owner.
        /// </summary>
        public SyncFolderConfigDialog(SandboxInfo info) : this(info, null)
        {
        }

        public SyncFolderConfigDialog(SandboxInfo info, RenleniaPath nsPath)
        {
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            mSid = new SandboxIdentifier(info.SandboxId, info.SandboxMagic);
            this.mNsPath = nsPath;
            this.isDefaultSyncFolder = info.IsDefaultSyncFolder;
            this.isOwner = info.IsOwner;
            this.owner = info.Owner;
            this.ownerNick = info.OwnerNick;
            this.doNotSync = info.DoNotSync;
            // A null path means the root view, which CheckArgument allows only for the owner.
            if (nsPath == null)
            {
                Preconditions.CheckArgument(isOwner, "owner dialog should not display for non-owner");
                isRootPath = true;
            }
            else
            {
                /* Assert nsPath is in the same sandbox with sandboxInfo */
                Preconditions.CheckArgument(nsPath.Sandbox.Identifier.Equals(mSid));
                isRootPath = nsPath.IsRoot;
            }
            // Starts as Cancel, so any close other than a successful save reports Cancel.
            DialogResult = DialogResult.Cancel;
        }

        public void FocusACLSettings()
        {
            configTabs.SelectTab(aclTab);
        }

        /// <summary>
        /// The fetch starts on Shown rather than in the constructor, so the loading state is
        /// visible while the server call runs; in design mode no fetch is made.
        /// </summary>
        private void SyncFolderConfigDialog_Shown(object sender, EventArgs e)
        {
            if (BasicUtils.IsDesignMode())
            {
                return;
            }
            SetToolTips();
            /* fetch exclusive status & acl from server */
            this.worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(StartFetch_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartFetch_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        private void StartFetch_DoWork(object sender, DoWorkEventArgs e)
        {
            // The owner at the root gets the full detail from AccountApi.Get; a non-owner, or an
            // owner on a sub-path, gets GetSubPathAcl. The result type must match the cast in
            // StartFetch_RunWorkerCompleted.
            if (isOwner && isRootPath)
            {
                var detail = AccountApi.Get(mSid);
                e.Result = detail;
            }
            else
            {
                var subPathAcl = AccountApi.GetSubPathAcl(mNsPath);
                e.Result = subPathAcl;
            }
        }

        private void StartFetch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form may have been closed while the call ran, so its controls must not be
            // touched.
            if (IsDisposed)
            {
                return;
            }
            // Server and remote errors show a message and close the dialog; any other error is
            // logged and rethrown on the UI thread.
            if (e.Error != null)
            {
                if (e.Error is RequestException)
                {
                    RequestException error = (RequestException)e.Error;
                    if (error.IsInternalServerError)
                    {
                        MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                    }
                    else if (error.IsUnauthorized)
                    {
                        MessageBox.Show(LocalizedResources.INVALID_USER_ACCOUNT);
                    }
                    else
                    {
                        log.Error("Failed to get sync folder detail from server", e.Error);
                        throw e.Error;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                }
                else
                {
                    log.Error("Failed to get sync folder detail from server", e.Error);
                    throw e.Error;
                }
                Close();
                return;
            }
            // The same condition as in StartFetch_DoWork, so the cast matches what the worker
            // stored.
            if (isOwner && isRootPath)
            {
                var detail = (SyncFolderDetailBean)e.Result;
                descControl.LoadForDefaultSandbox(this.isDefaultSyncFolder);
                // Only the default folder falls back to a localized name when the server name is
                // null or empty; other folders show the name as returned.
                if (isDefaultSyncFolder)
                {
                    if (String.IsNullOrEmpty(detail.Name))
                    {
                        descControl.SyncFolderName = LocalizedResources.DEFAULT_SYNC_FOLDER_NAME;
                    }
                    else
                    {
                        descControl.SyncFolderName = detail.Name;
                    }
                }
                else
                {
                    descControl.SyncFolderName = detail.Name;
                }
                descControl.SyncFolderDesc = detail.Desc;
                exclusive = detail.Exclusive;
                var acl = detail.Acl;
                aclControl.IsRootPath = isRootPath;
                aclControl.LoadACL(acl);
            }
            else
            {
                var subPathAcl = (SubPathAcl)e.Result;
                // A sub-path has no name or description to edit, so its tab is removed and the ACL
                // control gets the owner details instead.
                configTabs.Controls.Remove(descTab);
                aclControl.IsRootPath = false;
                aclControl.LoadACL(subPathAcl.acl, isOwner, owner, ownerNick);
            }
            // The tabs and OK become usable only after the data has loaded.
            loadingLabel.Visible = false;
            configTabs.Visible = true;
            okButton.Enabled = true;
            doNotSyncCheckBox.Checked = doNotSync;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Unless the folder is exclusive, FinishSetup must return true or the dialog stays
            // open without sending anything.
            if (!exclusive)
            {
                if (!aclControl.FinishSetup())
                {
                    return;
                }
            }
            string displayName = descControl.SyncFolderName;
            string description = descControl.SyncFolderDesc;
            // CheckState throws when the name exceeds 30 characters or the description 300; a
            // 31-character name, for example, throws before any request is made.
            Preconditions.CheckState(displayName.Length <= 30, "Expected name length <= 30, got " + displayName.Length);
            Preconditions.CheckState(description.Length <= 300, "Expected name length <= 300, got " + description.Length);
            // Refuses to start a second worker while the previous one is still running.
            if (worker != null)
            {
                if (worker.IsBusy)
                {
                    log.Warn("Trying to save sync folder's info while worker is busy, do nothing");
                    return;
                }
            }
            configTabs.Visible = false;
            loadingLabel.Visible = true;
            loadingLabel.Text = LocalizedResources.SENDING_REQUEST;

            // The new worker replaces the fetch worker in the field; the request object carries
            // the values read above.
            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(StartUpdate_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartUpdate_RunWorkerCompleted);
            worker.RunWorkerAsync(new SyncFolderRequest(displayName, description));
        }

        private void StartUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only the owner at the root sends the full update, including the do-not-sync flag,
            // and gets a SandboxInfo back; every other case sends only the ACL for the sub-path
            // and leaves Result null.
            if (isOwner)
            {
                if (isRootPath)
                {
                    SyncFolderRequest args = (SyncFolderRequest)e.Argument;
                    SandboxACL acl = aclControl.SandboxACL;
                    e.Result = AccountApi.UpdateSyncFolder(mSid, args.Name, args.Description, acl, doNotSyncCheckBox.Checked);
                    return;
                }
            }
            AccountApi.AddToSandbox(mNsPath, aclControl.SandboxACL);
        }

        private void StartUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            // Restores the editable view so the user can change the settings and press OK again
            // after a handled error.
            if (e.Error != null)
            {
                loadingLabel.Visible = false;
                okButton.Enabled = true;
                configTabs.Visible = true;
                if (e.Error is RequestException)
                {
                    RequestException error = (RequestException)e.Error;
                    log.Warn("Failed to updated sync folder's info", e.Error);
                    if (error.IsInternalServerError)
                    {
                        MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                        return;
                    }
                    else if (error.IsUnauthorized)
                    {
                        MessageBox.Show(LocalizedResources.INVALID_USER_ACCOUNT);
                        return;
                    }
                    else if (error.ErrorCode.Equals("sync_folder_exceed_max_members"))
                    {
                        string payload = String.Empty;
                        if (!String.IsNullOrEmpty(error.Payload))
                        {
                            if (error.Payload.Equals("TEAM_MEMBERS_LIMIT"))
                            {
                                payload = LocalizedResources.YOU_HAVE_INVITED_TOO_MANY_FRIENDS_UPGRADE_TO_TEAM_EDITION;
                            }
                            else
                            {
                                payload = LocalizedResources.EXCEED_COLLABORATORS_LIMITS;
                            }
                        }
                        else
                        {
                            payload = LocalizedResources.EXCEED_COLLABORATORS_LIMITS;
                        }
                        DialogResult result = MessageBox.Show(payload, LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    else if (error.ErrorCode.Equals("sync_folder_only_team_can_share"))
                    {
                        MessageBox.Show(LocalizedResources.ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS);
                        return;
                    }
                    else if (error.ErrorCode.Equals("sync_folder_exceed_max_rules"))
                    {
                        // Adds the server's detail text below the rule-limit message.
                        MessageBox.Show(LocalizedResources.TOO_MANY_RULES_IN_ACL_LIST + Environment.NewLine + error.DetailMsg);
                        return;
                    }
                    else
                    {
                        // Any other error code is rethrown to the UI thread.
                        throw e.Error;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    DialogResult result = MessageBox.Show(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                    return;
                }
                else
                {
                    log.Error("Failed to updated sync folder's info", e.Error);
                    throw e.Error;
                }
            }
            // The dialog is hidden before the invitation notice; the notice text depends on
            // whether the session is metered.
            if (aclControl.HasNewInvitees)
            {
                String invitateMsg = SyncSession.GetInstance().IsMetered ?
                    LocalizedResources.WE_WILL_SEND_EMAIL_TO_INVITEE_FOR_TEAM
                    : LocalizedResources.WE_WILL_SEND_EMAIL_TO_INVITEE;
                this.Hide();
                MessageBox.Show(invitateMsg, LocalizedResources.MAIL_NOTIFY, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Only the owner root update returns a SandboxInfo, and its local sandbox state is
            // loaded before UpdateResult exposes it.
            if (isOwner && isRootPath)
            {
                mSandbox = (SandboxInfo)e.Result;
                mSandbox.LoadLocalSandbox();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Null unless an owner root update succeeded; read it after the dialog closes with OK.
        /// </summary>
        public SandboxInfo UpdateResult
        {
            get { return mSandbox; }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The phone check is skipped for a foreign host or when IsCompactView is already set.
        /// Otherwise PhoneVerifyDialog is shown modally: OK sets IsCompactView so later dialogs
        /// skip the check, and any other result closes this dialog.
        /// </summary>
        private void SyncFolderConfigDialog_Load(object sender, EventArgs e)
        {
            if (EndPointManager.Instance.IsForeignHost)
            {
                return;
            }
            if (SyncSession.GetInstance().IsCompactView)
            {
                return;
            }
            PhoneVerifyDialog p = new PhoneVerifyDialog();
            var dr = p.ShowDialog();
            if (p.DialogResult == DialogResult.OK)
            {
                SyncSession.GetInstance().IsCompactView = true;
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Disposes the designer's component container before the base form cleans up.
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
        /// Builds the controls and applies resources; cancelButton is set as CancelButton, so Esc
        /// closes the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SyncFolderConfigDialog));
            this.configTabs = new TabControl();
            this.descTab = new TabPage();
            this.whatIsThis = new Label();
            this.doNotSyncCheckBox = new CheckBox();
            this.aclTab = new TabPage();
            this.loadingLabel = new Label();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.descControl = new SyncFolderDescControl();
            this.aclControl = new SyncFolderACLControl();
            this.configTabs.SuspendLayout();
            this.descTab.SuspendLayout();
            this.aclTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // configTabs
            // 
            resources.ApplyResources(this.configTabs, "configTabs");
            this.configTabs.Controls.Add(this.descTab);
            this.configTabs.Controls.Add(this.aclTab);
            this.configTabs.Name = "configTabs";
            this.configTabs.SelectedIndex = 0;
            // 
            // descTab
            // 
            resources.ApplyResources(this.descTab, "descTab");
            this.descTab.Controls.Add(this.whatIsThis);
            this.descTab.Controls.Add(this.doNotSyncCheckBox);
            this.descTab.Controls.Add(this.descControl);
            this.descTab.Name = "descTab";
            this.descTab.UseVisualStyleBackColor = true;
            // 
            // whatIsThis
            // 
            resources.ApplyResources(this.whatIsThis, "whatIsThis");
            this.whatIsThis.Image = LocalizedResources.whats_this;
            this.whatIsThis.Name = "whatIsThis";
            // 
            // doNotSyncCheckBox
            // 
            resources.ApplyResources(this.doNotSyncCheckBox, "doNotSyncCheckBox");
            this.doNotSyncCheckBox.Name = "doNotSyncCheckBox";
            this.doNotSyncCheckBox.UseVisualStyleBackColor = true;
            // 
            // aclTab
            // 
            resources.ApplyResources(this.aclTab, "aclTab");
            this.aclTab.Controls.Add(this.loadingLabel);
            this.aclTab.Controls.Add(this.aclControl);
            this.aclTab.Name = "aclTab";
            this.aclTab.UseVisualStyleBackColor = true;
            // 
            // loadingLabel
            // 
            resources.ApplyResources(this.loadingLabel, "loadingLabel");
            this.loadingLabel.BackColor = SystemColors.Control;
            this.loadingLabel.Name = "loadingLabel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // descControl
            // 
            resources.ApplyResources(this.descControl, "descControl");
            this.descControl.BackColor = Color.White;
            this.descControl.Name = "descControl";
            this.descControl.SyncFolderDesc = "";
            this.descControl.SyncFolderName = "";
            // 
            // aclControl
            // 
            resources.ApplyResources(this.aclControl, "aclControl");
            this.aclControl.BackColor = Color.White;
            this.aclControl.IsRootPath = false;
            this.aclControl.Name = "aclControl";
            // 
            // SyncFolderConfigDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.configTabs);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncFolderConfigDialog";
            this.Load += new EventHandler(this.SyncFolderConfigDialog_Load);
            this.Shown += new EventHandler(this.SyncFolderConfigDialog_Shown);
            this.configTabs.ResumeLayout(false);
            this.descTab.ResumeLayout(false);
            this.descTab.PerformLayout();
            this.aclTab.ResumeLayout(false);
            this.aclTab.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
