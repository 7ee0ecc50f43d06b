/*
 * Lets the user name a new sync folder, creates a sandbox for it on the server and binds it to a
 * same-named directory under the mirror root. The name box enables the OK button only for names
 * that pass local checks. The click handler re-checks the path through SandboxManager, stores
 * folderName and localPath, then starts a BackgroundWorker whose DoWork reads those fields off the
 * UI thread. The completion handler runs back on the UI thread: on success it refreshes the main
 * form and shows a balloon, and on failure it maps the exception to a message box.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using Pri.LongPath;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaTec.GUI {
  public class CreatePlaceholderSandboxForm : Form {
    static readonly ILog logger = LogManager.GetLogger(typeof(SyncFolderWizardForm));
    private string folderName;
    private string localPath;

    public CreatePlaceholderSandboxForm() {
      InitializeComponent();
      this.BtnEntryFolderName.Enabled = false;
      this.Focus();

      this.ActiveControl = FolderNameBox;
      this.AcceptButton = BtnEntryFolderName;

      // The handlers are attached once here, and the same worker is reused for every attempt.
      worker.DoWork += this.OnDoWork;
      worker.RunWorkerCompleted += this.OnCreateSyncFolderCompleted;
    }

    private void OnExitButtonClicked(object sender, EventArgs e) {
      this.Close();
    }

    private void BtnEntryFolderName_Click(object sender, EventArgs e) {
      folderName = this.FolderNameBox.Text;
      localPath = Path.Combine(UserDataPathHelper.RENLENIA_MIRROR_DIR, folderName);
      // 检查文件夹规则
      var sandboxes = SandboxRegistry.Instance.Sandboxes;
      // A nonzero result returns silently here, leaving the form open so the user can try another
      // name.
      if (SandboxManager.ValidateSyncPath(localPath, sandboxes, true) != 0) {
        return;
      }

      // IsBusy blocks a second click or Enter press while a creation is still running, since
      // RunWorkerAsync throws on a busy worker.
      if (!worker.IsBusy) {
        worker.RunWorkerAsync();
      }
    }

    private readonly BackgroundWorker worker = new BackgroundWorker();

    /// <summary>
    /// Exceptions from CreateSandbox or BindSandboxLocation are not caught here, so they reach the
    /// completion handler as e.Error.
    /// </summary>
    private void OnDoWork(object sender, DoWorkEventArgs e) {
      logger.Info(@"==> adding new sync folder: " + folderName);
      SandboxManager.BindSandboxLocation(
        AccountApi.CreateSandbox(
          folderName,
          "",
          SandboxACL.GetDefaultPerm(),
          true),
        localPath);
    }

    private void OnCreateSyncFolderCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // The user may close the form while the worker runs; in that case this handler returns
      // without notifying or showing errors.
      if (this.IsDisposed) return;
      if (e.Error == null) {
        RenleniaGUI.Instance.AsyncNotifyMainFormUpdateSandbox();
        RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info,
            LocalizedResources.NEW_SYNC_FOLDER_TITLE,
            String.Format(LocalizedResources.NEW_SYNC_FOLDER_CREATE, folderName),
            (s, args) => {
              ShellHelper.OpenFolderInExplorer(localPath);
            });

        this.Close();
        return;
      }
      // add folder failed
      string errorMsg;
      if (e.Error is RequestException) {
        RequestException re = (RequestException)e.Error;
        if (re.IsInternalServerError) {
          errorMsg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
        } else if (re.IsUnauthorized) {
          errorMsg = LocalizedResources.AUTH_FAILED;
        } else if (re.ErrorCode.Equals(StringTable.DecodeString(84632))) {
          errorMsg = LocalizedResources.TOO_MANY_SYNC_FOLDERS;
        } else {
          logger.Error(@"Create sync folder failed: " + folderName, re);
          errorMsg = re.DetailMsg + @" " + re.Payload;
        }
      } else if (e.Error is RemoteException) {
        errorMsg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
      } else {
        logger.Error(@"Create sync folder failed: " + folderName, e.Error);
        errorMsg = e.Error.Message;
      }
      // An empty message skips the dialog entirely.
      if (!string.IsNullOrEmpty(errorMsg)) {
        MessageBox.Show(errorMsg, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void FolderNameBox_TextChanged(object sender, EventArgs e) {
      string name = this.FolderNameBox.Text;
      // For example, "Docs" enables the button only if no file or folder named Docs exists under
      // the mirror root, while a 31-character name always disables it.
      bool enabled = !string.IsNullOrEmpty(name)
          && name.Length <= 30
          && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
          && !Directory.Exists(Path.Combine(UserDataPathHelper.RENLENIA_MIRROR_DIR, name))
          && !File.Exists(Path.Combine(UserDataPathHelper.RENLENIA_MIRROR_DIR, name));

      this.BtnEntryFolderName.Enabled = enabled;
    }

    private IContainer components;
    private Label LabelFolderName;
    private TextBox FolderNameBox;
    private Panel PanelContent;
    private Button BtnEntryFolderName;
    private Button BtnExit;

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(CreatePlaceholderSandboxForm));
      this.LabelFolderName = new Label();
      this.FolderNameBox = new TextBox();
      this.PanelContent = new Panel();
      this.BtnEntryFolderName = new Button();
      this.BtnExit = new Button();
      this.PanelContent.SuspendLayout();
      this.SuspendLayout();
      resources.ApplyResources(this.LabelFolderName, StringTable.DecodeString(84744));
      this.LabelFolderName.Name = StringTable.DecodeString(84744);
      resources.ApplyResources(this.FolderNameBox, StringTable.DecodeString(84773));
      this.FolderNameBox.Name = StringTable.DecodeString(84773);
      this.FolderNameBox.TextChanged += new EventHandler(this.FolderNameBox_TextChanged);
      this.PanelContent.BackColor = Color.White;
      this.PanelContent.Controls.Add(this.LabelFolderName);
      this.PanelContent.Controls.Add(this.FolderNameBox);
      resources.ApplyResources(this.PanelContent, StringTable.DecodeString(84509));
      this.PanelContent.Name = StringTable.DecodeString(84509);
      resources.ApplyResources(this.BtnEntryFolderName, StringTable.DecodeString(84802));
      this.BtnEntryFolderName.Name = StringTable.DecodeString(84802);
      this.BtnEntryFolderName.UseVisualStyleBackColor = true;
      this.BtnEntryFolderName.Click += new EventHandler(this.BtnEntryFolderName_Click);
      resources.ApplyResources(this.BtnExit, StringTable.DecodeString(84815));
      this.BtnExit.Name = StringTable.DecodeString(84815);
      this.BtnExit.UseVisualStyleBackColor = true;
      this.BtnExit.Click += new EventHandler(this.OnExitButtonClicked);
      resources.ApplyResources(this, StringTable.DecodeString(80455));
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.BtnExit);
      this.Controls.Add(this.BtnEntryFolderName);
      this.Controls.Add(this.PanelContent);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = StringTable.DecodeString(84836);
      this.TopMost = true;
      this.PanelContent.ResumeLayout(false);
      this.PanelContent.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
