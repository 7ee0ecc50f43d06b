/*
 * Shows a dialog that lists the version history of one remote path and lets the user save or diff
 * a chosen version. When the form is shown, a BackgroundWorker fetches the history off the UI
 * thread. Its completion handler either turns the error into a localized message box and closes
 * the form, or fills the list view. The Load handler attaches the worker's handlers, and WinForms
 * raises Load before Shown, so they are in place before Shown starts the worker. Clicking a row
 * enables Save and Diff. Both open download forms for the version stored in the focused row's Tag.
 */
using Renlenia.Common.Exceptions;
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.GUI;
using SolsaTec.GUI.UI;
using SolsaTec.Placeholder;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Path = Pri.LongPath.Path;

namespace SolsaTec.ContextMenuHandle.FileHistory
{
    public class FileHistoryForm : Form
    {
        /// <summary>
        /// Created in the constructor and given its handlers in Load. Shown starts it with nsPath
        /// as the argument that DoWork reads.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// The path whose history is listed. Save and diff use it as the default download target.
        /// </summary>
        private RenleniaPath nsPath;
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FileHistoryForm));
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private GroupBox groupBox1;
        private Label label1;
        private TextBox nameTextbox;
        private ListView listView;
        private Button exitButton;
        private EtchedLine etchedLine1;
        private Button saveButton;
        private Button refreshButton;
        private Button diffButton;
        private ColumnHeader opCol;
        private ColumnHeader accountNameCol;
        private ColumnHeader timeCol;
        private ColumnHeader sizeCol;
        private Label label2;
        private Button moveButton;

        public FileHistoryForm(RenleniaPath nsPath)
        {
            // Checks that the path is not null before the worker and controls are built.
            RenleniaPath path = Preconditions.CheckNotNull(nsPath);
            backgroundWorker = new BackgroundWorker();
            this.nsPath = nsPath;
            InitializeComponent();
            Icon = RenleniaIcons.FILEHISTORY;
        }

        private void FileHistory_Load(object sender, EventArgs e)
        {
            nameTextbox.Text = nsPath.GetName();
            // Diff is only offered when a diff tool is registered for the file's extension.
            // Otherwise the button keeps its designer visibility.
            if (DiffToolLookup.IsSupported(Path.GetExtension(nameTextbox.Text)))
            {
                this.diffButton.Visible = true;
            }

            // Shown starts the worker only after Load has run, so both handlers are attached
            // before any work begins.
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The user can close the form while the fetch is still running, so a late completion
            // must not touch disposed controls.
            if (this.IsDisposed)
            {
                return;
            }
            if (e.Error != null)
            {
                string msg = null;
                // Specific server error codes are checked before the general status flags. A
                // "section_is_not_syncing" code therefore shows the not-synced message even if it
                // also carries an error status.
                if (e.Error is RequestException)
                {
                    RequestException re = (RequestException)e.Error;
                    if ("section_is_not_syncing".Equals(re.ErrorCode))
                    {
                        msg = LocalizedResources.FILE_IS_NOT_SYNCED;
                    }
                    else if ("permission_denided".Equals(re.ErrorCode))
                    {
                        msg = LocalizedResources.NO_LONGER_HAVE_READ_ACCESS;
                    }
                    else if (re.IsInternalServerError)
                    {
                        msg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    }
                    else if (re.IsUnauthorized)
                    {
                        msg = LocalizedResources.AUTH_FAILED;
                    }
                    else
                    {
                        // Any request error not matched above is thrown again from the completion
                        // handler instead of being shown in the dialog.
                        throw re;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug("Error occured while fetching version history of file", e.Error);
                    }
                    msg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else
                {
                    LOG.Error("Error occurred while load files", e.Error);
                    throw e.Error;
                }
                if (msg != null)
                {
                    // The message box is modal, so Close runs only after the user dismisses it.
                    MessageBox.Show(msg, LocalizedResources.RENLENIA, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    return;
                }
            }
            else
            {
                // DoWork's result comes back here on the UI side. If it is not a version list,
                // `as` yields null, which LoadFileTable's not-null check rejects.
                LoadFileTable(e.Result as List<FileVersionObjectInfo>);
            }
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. Any exception thrown here reaches the completion handler as
            // e.Error rather than propagating directly.
            e.Result = AccountApi.FetchFileHistory(e.Argument as RenleniaPath);
        }

        private void LoadFileTable(List<FileVersionObjectInfo> histories)
        {
            List<FileVersionObjectInfo> vos = Preconditions.CheckNotNull(histories);
            // label2 stays visible until the history has loaded.
            label2.Visible = false;
            ListViewItem[] items = new ListViewItem[histories.Count];
            // The session's ApiEndpoint is compared with each editor account so that the current
            // user's own edits are labelled MYSELF.
            String accountName = SyncSession.GetInstance().ApiEndpoint;
            for (int i = 0; i < items.Length; i++)
            {
                FileVersionObjectInfo vo = histories[i];
                String accountArg = null;
                // Label choice per row: a matching account gives MYSELF; else a friendly name when
                // a nickname exists; else the raw account string.
                if (vo.EditorAccount.Equals(accountName))
                {
                    accountArg = LocalizedResources.MYSELF;
                }
                else if (vo.HasNickname)
                {
                    accountArg = StringUtils.GetFriendlyAccoutName(vo.EditorAccount, vo.EditorNickname);
                }
                else
                {
                    accountArg = vo.EditorAccount;
                }
                // Cell order matches the columns opCol, accountNameCol, timeCol and sizeCol. Time
                // is Unix epoch milliseconds converted to local time.
                ListViewItem item = new ListViewItem(new string[] { vo.Operation,
                            accountArg,
                            DateTimeUtils.UnixEpochMillisToLocalTime(vo.Time).ToString(),
                            BasicUtils.ToShortFormatSize(vo.FileSize)});
                // The row keeps its version object so the button handlers can read it back from
                // the focused item.
                item.Tag = vo;
                items[i] = item;
            }
            // All rows are built first and added in one batch between BeginUpdate and EndUpdate,
            // so the list redraws once. The list is enabled only after that.
            listView.BeginUpdate();
            listView.Items.AddRange(items);
            listView.EndUpdate();
            listView.Enabled = true;
        }

        private void exitButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            FileVersionObjectInfo target = GetSelectedFileVersionObjectInfo();
            if (target == null)
            {
                return;
            }
            RenleniaPath nsPath = this.nsPath;
            // A version with an AltPath is saved from that path in the same sandbox instead of the
            // current one.
            if (!String.IsNullOrEmpty(target.AltPath))
            {
                nsPath = RenleniaPath.FromRenleniaPath(this.nsPath.Sandbox, target.AltPath);
            }
            new FileDownloadForm(nsPath, target.Version, target.FileSize, FileDownloadForm.ActionType.Save).Show();
        }

        private FileVersionObjectInfo GetSelectedFileVersionObjectInfo()
        {
            // Uses the focused row, not the selection. The result is null when the Tag is not a
            // FileVersionObjectInfo.
            ListViewItem targetItem = listView.FocusedItem;
            Preconditions.CheckNotNull(targetItem);
            Preconditions.CheckNotNull(targetItem.Tag);
            return targetItem.Tag as FileVersionObjectInfo;
        }

        private void diffButton_Click(object sender, EventArgs e)
        {
            String absPath = this.nsPath.ToAbsolutePath();
            // Diffing needs the current content on disk. For a placeholder file, that content is
            // downloaded first and DownloadAndDiff is handed to the download form.
            if (EvroTorPlaceholder.IsPlaceholder(absPath))
            {
                EvroTorPlaceholder placeholder;
                try
                {
                    placeholder = EvroTorPlaceholder.Read(absPath);
                }
                catch (PlaceholderDataCorruptedException)
                {
                    LOG.Warn("Failed to restore " + absPath + ", maybe there is an existing placehoder turns to a normal file");
                    // When the stored placeholder data is corrupted, it is rebuilt from the path.
                    // A null result means diffing is abandoned.
                    placeholder = RewriteToPlaceholderTask.RestorePlaceholderData(
                        this.nsPath);
                }
                if (placeholder == null)
                {
                    LOG.Warn("Failed to restore " + absPath + ", maybe there is an existing normal file turns to a placeholder.");
                    return;
                }
                // The placeholder's version and size identify the current content to fetch before
                // the historical version is compared.
                DownstreamObjectEntityBean cmdBean = placeholder.CmdBean;
                new FileDownloadForm(this.nsPath, null, cmdBean.version, cmdBean.size,
                    FileDownloadForm.ActionType.DownloadOnly,
                    new Action(DownloadAndDiff)).Show();
                return;
            }
            // A regular local file already holds the current content, so the diff download starts
            // at once.
            DownloadAndDiff();
        }

        private void DownloadAndDiff()
        {
            FileVersionObjectInfo target = GetSelectedFileVersionObjectInfo();
            if (target == null)
            {
                return;
            }
            // Unlike Save, this keeps nsPath and passes AltPath separately to the download form,
            // with the Diff action and no follow-up callback.
            new FileDownloadForm(nsPath, target.AltPath, target.Version, target.FileSize, FileDownloadForm.ActionType.Diff, null).Show();
        }

        private void moveButton_Click(object sender, EventArgs e)
        {
            bool signed = WebLinks.IsPathLinkSigned(nsPath);
        }

        private void FileHistory_Shown(object sender, EventArgs e)
        {
            // The fetch starts only once the form is visible, and the form is then forced to the
            // front.
            backgroundWorker.RunWorkerAsync(nsPath);
            RenleniaGUI.ForceTopAndStealFocus(this);
        }

        private void listView_Click(object sender, EventArgs e)
        {
            ListViewItem item = listView.FocusedItem;
            // Save and Diff are disabled when no row has focus, for the first row (index 0), and
            // for any version whose size is zero or less.
            if (item == null || item.Index == 0 || ((FileVersionObjectInfo)item.Tag).FileSize <= 0)
            {
                diffButton.Enabled = false;
                saveButton.Enabled = false;
                return;
            }
            diffButton.Enabled = true;
            saveButton.Enabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileHistoryForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.nameTextbox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listView = new System.Windows.Forms.ListView();
            this.opCol = new System.Windows.Forms.ColumnHeader();
            this.accountNameCol = new System.Windows.Forms.ColumnHeader();
            this.timeCol = new System.Windows.Forms.ColumnHeader();
            this.sizeCol = new System.Windows.Forms.ColumnHeader();
            this.exitButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.diffButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.moveButton = new System.Windows.Forms.Button();
            this.etchedLine1 = new SolsaTec.GUI.UI.EtchedLine();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.nameTextbox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // nameTextbox
            // 
            resources.ApplyResources(this.nameTextbox, "nameTextbox");
            this.nameTextbox.BackColor = System.Drawing.SystemColors.Control;
            this.nameTextbox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.nameTextbox.Name = "nameTextbox";
            this.nameTextbox.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listView
            // 
            resources.ApplyResources(this.listView, "listView");
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.opCol,
            this.accountNameCol,
            this.timeCol,
            this.sizeCol});
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.HideSelection = false;
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.Click += new System.EventHandler(this.listView_Click);
            // 
            // opCol
            // 
            resources.ApplyResources(this.opCol, "opCol");
            // 
            // accountNameCol
            // 
            resources.ApplyResources(this.accountNameCol, "accountNameCol");
            // 
            // timeCol
            // 
            resources.ApplyResources(this.timeCol, "timeCol");
            // 
            // sizeCol
            // 
            resources.ApplyResources(this.sizeCol, "sizeCol");
            // 
            // exitButton
            // 
            resources.ApplyResources(this.exitButton, "exitButton");
            this.exitButton.Name = "exitButton";
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.Name = "saveButton";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // diffButton
            // 
            resources.ApplyResources(this.diffButton, "diffButton");
            this.diffButton.Name = "diffButton";
            this.diffButton.Click += new System.EventHandler(this.diffButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // moveButton
            // 
            resources.ApplyResources(this.moveButton, "moveButton");
            this.moveButton.Name = "moveButton";
            this.moveButton.UseVisualStyleBackColor = true;
            this.moveButton.Click += new System.EventHandler(this.moveButton_Click);
            // 
            // etchedLine1
            // 
            resources.ApplyResources(this.etchedLine1, "etchedLine1");
            this.etchedLine1.Name = "etchedLine1";
            // 
            // FileHistoryForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.moveButton);
            this.Controls.Add(this.diffButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.etchedLine1);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label2);
            this.Name = "FileHistoryForm";
            this.Load += new System.EventHandler(this.FileHistory_Load);
            this.Shown += new System.EventHandler(this.FileHistory_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
