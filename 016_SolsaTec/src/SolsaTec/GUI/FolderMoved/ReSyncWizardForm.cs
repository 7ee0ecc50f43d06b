/*
 * Rebinds an existing sync folder to a local folder the user picks, as a two-step wizard. The
 * constructor shows the selection step. When the embedded control reports a path, it is validated
 * on the UI thread, the analysis step is shown and a worker loads the folder's info from the
 * cache. That info enables OK. OK starts a second worker that, for an owned non-default folder,
 * creates a server folder named after the chosen directory, copying the description and ACL. When
 * that worker completes, the info is bound to the chosen path and the form closes with Retry; the
 * first step's button closes it with Cancel.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using Renlenia.Common.Exceptions;
using SyvoNor.Utils;
using SolsaTec.GUI.DragDropWizard;
using Pri.LongPath;

#endregion Using Directives

namespace SolsaTec.GUI.FolderMoved
{
    public class ReSyncWizardForm : Form
    {
        /// <summary>
        /// The step decides which controls SwitchMode shows and what btn_OK and btn_Previous do.
        /// </summary>
        private enum ResyncStep
        {
            SelectFolder,
            Analyzing,
            Finished,
        } 

        private readonly ILog log;
        private ResyncStep mode;
        /// <summary>
        /// Set by GetSandboxInfoComplete and possibly replaced by MergeProcedureComplete. OK stays
        /// disabled until it is set, so the merge can read its Caps.
        /// </summary>
        private SandboxInfo sandboxInfo;
        private NSSandbox sandbox;
        /// <summary>
        /// Loads the folder info each time a valid path moves the wizard into the analysis step.
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// 文件夹的本地绝对路径
        /// </summary>
        private string localPath;
        /// <summary>
        /// Written by SelectComplete, then read by SelectLocalCompeleteCore on the UI thread and by
        /// the merge worker.
        /// </summary>
        private string selectLocalPath;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btn_OK;
        private SyncFolderCreateControl synFolderCreateControl;
        private System.Windows.Forms.Button btn_Previous;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.TextBox txt_LocalPath;
        private System.Windows.Forms.Label lbl_LocalPath;

        private ReSyncWizardForm()
        {
            log = LogManager.GetLogger(typeof(ReSyncWizardForm));
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            this.TopMost = true;
            synFolderCreateControl.SetSyncMode(SyncFolderCreateControl.Mode.Resync);
            // The path panel takes the folder control's place, so the two steps share one spot and
            // SwitchMode shows only one of them.
            this.panel.Location = this.synFolderCreateControl.Location;
            this.synFolderCreateControl.SelectCompleted += SelectComplete;
            this.bw = new BackgroundWorker();
            this.bw.DoWork += OnGetSandboxInfo;
            this.bw.RunWorkerCompleted += GetSandboxInfoComplete;
        }
        
        /// <summary>
        /// The sandbox supplies the ID used for the cache lookup and the local path it is currently
        /// bound to.
        /// </summary>
        public ReSyncWizardForm(NSSandbox sandbox):this()
        {
            this.sandbox = sandbox;
            this.localPath = sandbox.LocalAbsPath;
            SwitchMode(ResyncStep.SelectFolder);
        }

        
        private void OnGetSandboxInfo(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; the result reaches GetSandboxInfoComplete through e.Result,
            // where null means the folder was not found.
            e.Result = GetSandboxInfo(sandbox.ID);
        }

        private void GetSandboxInfoComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form may have been closed while the lookup was running.
            if(IsDisposed) return;
            if(e.Error != null)
            {
                string message = null;
                // Only request and remote failures show the connection error; other errors are
                // logged and the form closes without a message.
                if (e.Error is RequestException || e.Error is RemoteException)
                {
                    if (log.IsDebugEnabled)
                        log.Debug("Failed to get sync folder info", e.Error);
                    message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else
                {
                    log.Warn("Failed to get sync folder info", e.Error);
                }
                if (message!=null)
                {
                    MessageBox.Show(message, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                this.Close();
                return;
            }
            var sandboxInfo = e.Result as SandboxInfo;
            if(sandboxInfo==null)
            {
                log.Info("get sync folder info failed. path=" + sandbox?.ToString());
                var r = MessageBox.Show(LocalizedResources.CAN_NOT_FOUND_THE_SYNC_FOLDER,
                                        LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }
            this.sandboxInfo = sandboxInfo;
            this.btn_OK.Enabled = true;
        }

        private SandboxInfo GetSandboxInfo(long id)
        {
            return SandboxCache.Instance.FindSandboxById(id);
        }

        private void SelectComplete(string path)
        {
            selectLocalPath = path;
            // BeginInvoke posts validation and the step change to the form's message loop instead
            // of running them inside the control's event.
            BeginInvoke(new EventHandler(SelectLocalCompeleteCore));
        }

        private void btn_Previous_Click(object sender, EventArgs e)
        {
            // Previous is shown only in the analysis step, where it returns to folder selection.
            switch (mode)
            {
                case ResyncStep.SelectFolder:
                    throw new FatalException("Should not reach here");
                case ResyncStep.Analyzing:
                    SwitchMode(ResyncStep.SelectFolder);
                    break;
                case ResyncStep.Finished:
                    throw new FatalException("Should not reach here");
                default:
                    throw new FatalException("enum mode caseUnreachablere");
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            switch (mode)
            {
                case ResyncStep.SelectFolder:
                    // In the selection step, this button is labelled BACK and cancels the whole
                    // wizard.
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    break;
                case ResyncStep.Analyzing:
                    SELECT_LOCAL_MODE_ActionPerformed();
                    break;
                case ResyncStep.Finished:
                    throw new FatalException("Should not reach here");
                default:
                    throw new FatalException("enum mode caseUnreachablere");
            }
        }

        /// <summary>
        /// All four step controls are hidden first, so each step starts from an empty layout and
        /// shows only its own controls. Finished shows nothing and closes the form with Retry.
        /// </summary>
        private void SwitchMode(ResyncStep mode)
        {
            this.mode = mode;
            foreach (Control control in
                new Control[] {this.synFolderCreateControl, this.panel, this.btn_Previous, this.btn_OK})
            {
                if (control.Visible)
                    control.Hide();
            }
            switch (mode)
            {
                case ResyncStep.SelectFolder:
                    btn_Previous.Hide();
                    btn_OK.Text = LocalizedResources.BACK;
                    btn_OK.Show();
                    this.synFolderCreateControl.Show();
                    break;
                case ResyncStep.Analyzing:
                    btn_Previous.Text = LocalizedResources.PREVIOUS_STEP;
                    btn_OK.Text = LocalizedResources.OK;
                    // OK is re-enabled only when the lookup worker has stored the folder info.
                    btn_OK.Enabled = false;
                    btn_Previous.Show();
                    btn_OK.Show();
                    this.panel.Show();
                    break;
                case ResyncStep.Finished:
                    this.DialogResult = DialogResult.Retry;
                    this.Close();
                    break;
                default:
                    throw new FatalException("enum mode caseUnreachablere");
            }
        }

        private void SELECT_LOCAL_MODE_ActionPerformed()
        {
            // The folder must grant read capability before the merge is started.
            Preconditions.CheckState(SandboxACL.HasReadCap(sandboxInfo.Caps));
            this.btn_OK.Text = LocalizedResources.ANALYZING;
            this.btn_OK.Enabled = false;
            // The disabled OK button and the hidden Previous button keep the step from changing
            // while the merge runs.
            this.btn_Previous.Hide();
            // This worker is separate from the lookup worker field, so each merge attempt gets a
            // fresh one.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += MergeProcedure;
            bw.RunWorkerCompleted += MergeProcedureComplete;
            bw.RunWorkerAsync();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReSyncWizardForm));
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Previous = new System.Windows.Forms.Button();
            this.synFolderCreateControl = new SyncFolderCreateControl();
            this.panel = new System.Windows.Forms.Panel();
            this.txt_LocalPath = new System.Windows.Forms.TextBox();
            this.lbl_LocalPath = new System.Windows.Forms.Label();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_OK
            // 
            resources.ApplyResources(this.btn_OK, StringTable.DecodeString(107930));
            this.btn_OK.Name = StringTable.DecodeString(107930);
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Previous
            // 
            resources.ApplyResources(this.btn_Previous, StringTable.DecodeString(107949));
            this.btn_Previous.Name = StringTable.DecodeString(107949);
            this.btn_Previous.UseVisualStyleBackColor = true;
            this.btn_Previous.Click += new System.EventHandler(this.btn_Previous_Click);
            // 
            // synFolderCreateControl
            // 
            this.synFolderCreateControl.AllowDrop = true;
            resources.ApplyResources(this.synFolderCreateControl, StringTable.DecodeString(108146));
            this.synFolderCreateControl.Name = StringTable.DecodeString(108146);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.txt_LocalPath);
            this.panel.Controls.Add(this.lbl_LocalPath);
            resources.ApplyResources(this.panel, StringTable.DecodeString(121118));
            this.panel.Name = StringTable.DecodeString(121118);
            // 
            // txt_LocalPath
            // 
            resources.ApplyResources(this.txt_LocalPath, StringTable.DecodeString(121141));
            this.txt_LocalPath.Name = StringTable.DecodeString(121141);
            this.txt_LocalPath.ReadOnly = true;
            // 
            // lbl_LocalPath
            // 
            resources.ApplyResources(this.lbl_LocalPath, StringTable.DecodeString(121166));
            this.lbl_LocalPath.Name = StringTable.DecodeString(121166);
            // 
            // ReSyncWizardForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.btn_Previous);
            this.Controls.Add(this.synFolderCreateControl);
            this.Controls.Add(this.btn_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = StringTable.DecodeString(121189);
            this.TopMost = true;
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
        }

        private void SelectLocalCompeleteCore(object sender, EventArgs e)
        {
            // Any nonzero result rejects the path, and the wizard stays on the selection step so
            // another folder can be chosen.
            if (SandboxManager.ValidateSyncPath(selectLocalPath, SandboxRegistry.Instance.Sandboxes, true) != 0)
            {
                return;
            }
            this.txt_LocalPath.Text = selectLocalPath;
            SwitchMode(ResyncStep.Analyzing);
            // The lookup runs after the step switch, so OK is already disabled when
            // GetSandboxInfoComplete enables it.
            bw.RunWorkerAsync();
        }

        private void MergeProcedure(object sender, DoWorkEventArgs e)
        {
            // Non-owners and the default sync folder keep their existing info, and nothing is
            // created on the server.
            if (!sandboxInfo.IsOwner || sandboxInfo.IsDefaultSyncFolder)
            {
                e.Result = this.sandboxInfo;
                return;
            }
            
            // The detail is fetched only so its ACL can be copied onto the new folder.
            SyncFolderDetailBean syncFolderDetailBean = AccountApi.GetSyncFolderDetailBean(sandboxInfo.ToIdentifier());
            
            // The new folder takes the selected directory's name: for C:\Work\Docs, the name is
            // Docs.
            SandboxInfo newSandboxInfo = AccountApi.CreateSyncFolder(sandboxInfo.ToIdentifier(),
                                 Path.GetFileName(selectLocalPath),
                                 sandboxInfo.Desc,
                                 syncFolderDetailBean.Acl);
            e.Result = newSandboxInfo;
        }

        private void MergeProcedureComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                log.Warn("Failed to merge sync folder", e.Error);
            }
            // On an error or a null result, the info loaded earlier is kept and binding still goes
            // ahead with it.
            if (e.Error == null && e.Result != null)
            {
                this.sandboxInfo = e.Result as SandboxInfo;
            }
            if (this.sandboxInfo == null)
            {
                throw new ArgumentNullException("null sandbox info");
            }
            // The chosen local path is bound to whichever info survived: the new folder or the
            // original one.
            SandboxManager.BindSandboxLocation(this.sandboxInfo, this.selectLocalPath);
            // Without write capability, the user is warned that the folder is read-only, but the
            // binding is kept.
            if (!SandboxACL.HasWriteCap(sandboxInfo.Caps))
            {
                MessageBox.Show(String.Format(LocalizedResources.SYNC_FOLDER_IS_READ_ONLY_YOU_CAN_ONLY_READ_FILES_IN_THE_FOLDER, sandboxInfo.Name),
                    LocalizedResources.READ_ONLY_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Closing with Retry tells the caller that the folder was rebound.
            SwitchMode(ResyncStep.Finished);
        }
    }
}
