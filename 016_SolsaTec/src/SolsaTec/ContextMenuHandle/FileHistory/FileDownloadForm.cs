/*
 * Downloads one version of a remote file into a private temp file on a background worker, then
 * copies it to a target path and opens it, diffs it, keeps it, or copies it back onto the item's
 * local path, depending on the chosen action. The constructor wires the worker. The Load handler
 * picks the target path and clears stale files. The Shown handler starts the worker. The worker
 * streams the bytes and reports percentages. The completion handler sorts out failures, retrying
 * on a 503 response by restarting the worker, or else finishes the copy and the follow-up step.
 * Closing the form while the worker is busy asks for confirmation and then requests cancellation.
 */
using log4net;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SolsaTec.Connection;
using App.Resources;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Common;
using Path = Pri.LongPath.Path;
using FileInfo = Pri.LongPath.FileInfo;
using LongPathFile = Pri.LongPath.File;
using SolsaTec.Shared;
using System.Net;

namespace SolsaTec.ContextMenuHandle.FileHistory
{
    public class FileDownloadForm : Form
    {
        /// <summary>
        /// Selects where the download lands and what follows it. Save keeps the form open with an
        /// Open button. Open and Diff use a versioned name in the app temp folder. SaveAndOpen
        /// defaults to the item's own absolute path. DownloadOnly also goes to the temp folder,
        /// then is copied onto the item's absolute path.
        /// </summary>
        public enum ActionType
        {
            Save,

            Open,

            Diff,

            SaveAndOpen,

            DownloadOnly
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(FileDownloadForm));
        /// <summary>
        /// Identifies the item for naming, the fingerprint, the shell notification and the diff's
        /// second file, even when the bytes come from alternativeNsPath.
        /// </summary>
        private readonly RenleniaPath nsPath;
        /// <summary>
        /// Set only when the constructor gets a non-empty altPath. In that case
        /// isAlternativeDownload is true and DoWork downloads from this path instead of nsPath.
        /// </summary>
        private readonly RenleniaPath alternativeNsPath;
        private readonly bool isAlternativeDownload;
        private readonly long fileVer;
        /// <summary>
        /// Expected byte count. It is the divisor for the progress percentage and decides the
        /// smallFile flag passed to the download call.
        /// </summary>
        private readonly long size;
        /// <summary>
        /// When true, DoWork writes a fingerprint into the temp file's alternate data stream, and
        /// the completion handler runs the shortcut suffix step on the final file.
        /// </summary>
        private readonly bool byEvroTorShortcut;
        private readonly ExAttribute exAttr;
        /// <summary>
        /// Optional callback run after the action-specific step in the completion handler. It runs
        /// for every action, after the form is hidden.
        /// </summary>
        private readonly Action continueWithAction;
        /// <summary>
        /// Fixed per instance, with a fresh name under the app temp folder. The worker writes only
        /// here. The file is deleted on cancel, on failure, or after it is copied to fileSavePath.
        /// </summary>
        private readonly string tempFileSavePath;
        /// <summary>
        /// Counts 503 retries. It is never reset, so MAX_DOWNLOAD_RETRY caps the retries over the
        /// whole life of the form: at most four attempts in total.
        /// </summary>
        private int downloadRetryCounter;
        private const int MAX_DOWNLOAD_RETRY = 3;
        /// <summary>
        /// Milliseconds DoWork sleeps before a retry attempt, in other words three seconds.
        /// </summary>
        private const int REDOWNLOAD_SLEEP_PERIOD = 3000;

        private readonly ActionType action;
        /// <summary>
        /// Null unless the third constructor supplies it. The Load handler fills it according to
        /// the action before the worker starts.
        /// </summary>
        private string fileSavePath;
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Ticks taken at the end of Load. ProgressChanged measures elapsed time from here to
        /// estimate the time remaining.
        /// </summary>
        private long time;

        private IContainer components = null;
        private Label l_source;
        private Label l_target;
        private ProgressBar pb_download;
        private Button btn_cancel;
        private SaveFileDialog saveFileDialog;
        private Label l_hint;
        private Label l_status;
        private Button btn_open;

        /// <summary>
        /// Passes no save path, no shortcut flag and no extended attribute, so Load chooses the
        /// target and no modified time is applied.
        /// </summary>
        public FileDownloadForm(RenleniaPath nsPath,
            long ver,
            long size,
            ActionType action)
            : this(nsPath, null, ver, size, false, null, action)
        {
        }

        /// <summary>
        /// Chains to the four-argument constructor first, then adds the alternative source and the
        /// continuation. The alternative path is resolved inside the same sandbox as nsPath.
        /// </summary>
        public FileDownloadForm(RenleniaPath nsPath,
            string altPath,
            long ver,
            long size,
            ActionType actionTpe,
            Action continueWithAction)
            : this(nsPath, ver, size, actionTpe)
        {
            Preconditions.CheckNotNull(nsPath);
            if (!string.IsNullOrEmpty(altPath))
            {
                this.alternativeNsPath = RenleniaPath.FromRenleniaPath(nsPath.Sandbox, altPath);
                this.isAlternativeDownload = true;
            }
            this.continueWithAction = continueWithAction;
        }

        public FileDownloadForm(RenleniaPath nsPath,
            string fileSavePath,
            long ver,
            long size,
            bool byEvroTorShortcut,
            ExAttribute exAttr,
            ActionType actionType)
        {
            // Computed before anything else, so every later step, including a cancel during Load,
            // refers to the same temp file.
            tempFileSavePath = Pri.LongPath.Path.Combine(UserDataPathHelper.PATH_APP_TEMP, UserDataPathHelper.GetNewTempFileName());
            this.nsPath = nsPath;
            this.fileVer = ver;
            this.size = size;
            this.action = actionType;
            this.byEvroTorShortcut = byEvroTorShortcut;
            this.fileSavePath = fileSavePath;
            this.exAttr = exAttr;

            // Cancellation and progress reporting must be enabled here. FormClosing relies on
            // CancelAsync, and DoWork relies on ReportProgress.
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
            InitializeComponent();
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
        }

        /// <summary>
        /// Builds a default name from FILE_SAVE_NAME, filled with the base name, the extension and
        /// fileVer, then resolves fileSavePath by action. The source and target labels show the
        /// file name and the folder.
        /// </summary>
        private void FileDownloadForm_Load(object sender, EventArgs e)
        {
            Text = LocalizedResources.DOWNLOADING;
            var fileName = nsPath.GetName();
            var defSaveName = String.Format(
                LocalizedResources.FILE_SAVE_NAME,
                Path.GetFileNameWithoutExtension(fileName),
                Path.GetExtension(fileName),
                fileVer);
            if (action == ActionType.SaveAndOpen)
            {
                // With no explicit path, SaveAndOpen writes over the item's own local file.
                // PreCandidatePaths skips deleting it in advance.
                if (this.fileSavePath == null)
                {
                    this.fileSavePath = nsPath.ToAbsolutePath();
                }
                l_source.Text += Path.GetFileName(this.fileSavePath);
                l_target.Text += Path.GetDirectoryName(this.fileSavePath);
            }
            else if (action != ActionType.Save)
            {
                // Open, Diff and DownloadOnly land in the app temp folder under the versioned
                // default name, overwriting any earlier copy there.
                fileSavePath = Path.Combine(UserDataPathHelper.PATH_APP_TEMP, defSaveName);
                this.l_source.Text += defSaveName;
                this.l_target.Text += LocalizedResources.TEMP_DIR;
            }
            else
            {
                if (fileSavePath == null)
                {
                    // Save with no preset path asks the user, starting in the Desktop folder with
                    // the default name. Cancelling the dialog closes the form before any download
                    // is attempted.
                    string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    saveFileDialog.InitialDirectory = desktopFolder;
                    saveFileDialog.FileName = Preconditions.CheckNotNull(defSaveName);
                    if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    {
                        Close();
                        return;
                    }
                    fileSavePath = saveFileDialog.FileName;
                }
                l_source.Text += Path.GetFileName(fileSavePath);
                l_target.Text += Path.GetDirectoryName(fileSavePath);
            }
            // Clears stale files at the temp path and, except for SaveAndOpen, the target. If either
            // delete fails, the download never starts.
            if (!PreCandidatePaths())
            {
                Close();
                return;
            }
            pb_download.Style = ProgressBarStyle.Continuous;
            time = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Sets the file's last write time from the Unix-seconds modified time, converted to local
        /// time. A null attribute or a non-positive value leaves the time unchanged. Failures are
        /// only logged, so the copy that follows still runs.
        /// </summary>
        private void SetLOcalFileLastModifiedTime(string tempFilePath, ExAttribute exAttribute)
        {
            if (exAttribute == null || exAttribute.ModifiedTimeInSeconds <= 0)
            {
                return;
            }
            try
            {
                Pri.LongPath.File.SetLastWriteTime(tempFilePath, DateTimeUtils.UnixEpochSecondsToLocalTime(exAttribute.ModifiedTimeInSeconds));
            }
            catch (Exception ex)
            {
                logger.Info("修改本地临时文件的最后修改时间失败", ex);
            }
        }


        /// <summary>
        /// Runs on the UI thread after each worker run. On a cancelled run, or if the form is
        /// already disposed, only the temp file is removed. Errors are mapped to a message, and
        /// success leads to the copy and the action step.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            if (this.IsDisposed || e.Cancelled)
            {
                IOUtils.DeleteFileQuietly(tempFileSavePath);
                return;
            }
            if (e.Error != null)
            {
                string message;
                if (e.Error is ServerException)
                {
                    var se = (ServerException)e.Error;
                    // Example: 503 responses with the counter at 0, 1 and 2 each restart the
                    // worker. A fourth 503 with the counter at 3 falls through to the
                    // connection-failure message.
                    if (se.StatusCode == HttpStatusCode.ServiceUnavailable
                        && this.downloadRetryCounter < MAX_DOWNLOAD_RETRY)
                    {
                        this.downloadRetryCounter++;
                        // Passing true makes DoWork sleep REDOWNLOAD_SLEEP_PERIOD before
                        // connecting again.
                        this.bgWorker.RunWorkerAsync(true);
                        return;
                    }
                    message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else if (e.Error is RequestException)
                {
                    RequestException re = (RequestException)e.Error;
                    if (re.IsInternalServerError)
                    {
                        message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    }
                    else if (re.IsUnauthorized)
                    {
                        message = LocalizedResources.AUTH_FAILED;
                    }
                    else if ("E_TRAFFIC_RATE_EXHAUST".Equals(re.ErrorCode))
                    {
                        // The traffic-exhausted text depends on whether the sync session is
                        // online.
                        message = SyncSession.GetInstance().IsOnline ?
                            LocalizedResources.PROACCOUNT_TRAFFIC_RATE_EXHAUSTED_CANNOT_DOWNLOAD_FILE
                            : LocalizedResources.TRAFFIC_RATE_EXHAUSTED_CANNOT_DOWNLOAD_FILE;
                    }
                    else
                    {
                        logger.Error("下载失败", re);
                        DialogResult dialogResult = MessageBox.Show(re.DetailMsg, LocalizedResources.DOWNLOAD_FAILURED,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // After showing the server's detail message, the partial temp file is
                        // removed and the form closes.
                        IOUtils.DeleteFileQuietly(tempFileSavePath);
                        Close();
                        return;
                    }
                }
                else if (e.Error is RemoteException)
                {
                    if (logger.IsDebugEnabled) logger.Debug("下载失败", (RemoteException)e.Error);
                    message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else if (e.Error is IOException)
                {
                    // This also catches the wrapper that DoWork throws when the temp file cannot
                    // be opened, so its message is what the user sees.
                    IOException ioe = (IOException)e.Error;
                    logger.Warn(ioe);
                    DialogResult dialogResult = MessageBox.Show(ioe.Message, LocalizedResources.DOWNLOAD_FAILURED,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Close();
                    return;
                }
                else {
                    // Any other exception type is logged and rethrown on the UI thread.
                    logger.Error("unexpected exception", e.Error);
                    throw e.Error;
                }
                // Every branch that reaches here has assigned message. The branches that show
                // their own box return earlier.
                Preconditions.CheckNotNull(message);
                MessageBox.Show(this, message,
                                 LocalizedResources.RENLENIA,
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Stop);
                Close();
                return;
            }
            // From here on the transfer has finished: the bar is filled and the cancel button
            // becomes a close button.
            pb_download.Value = pb_download.Maximum;
            pb_download.Style = ProgressBarStyle.Blocks;
            btn_cancel.Text = LocalizedResources.CLOSE;
            this.Text = LocalizedResources.DOWNLOAD_FINISH;
            l_status.Text = LocalizedResources.DOWNLOAD_FINISH;
            try
            {
                SetLOcalFileLastModifiedTime(this.tempFileSavePath, this.exAttr);
                // The download goes to a temp path first, so the target only appears once the
                // transfer has finished. The modified time is set before the copy, so it carries
                // over.
                LongPathFile.Copy(this.tempFileSavePath, this.fileSavePath, true);
                IOUtils.DeleteFileQuietly(this.tempFileSavePath);
                ShellHelper.NotifyShellItemChange(this.nsPath.GetParent());
            }
            catch (Exception ex)
            {
                logger.Warn("重命名文件失败", ex);
                DialogResult dialogResult = MessageBox.Show(LocalizedResources.DOWNLOAD_FAILURED,
                                 LocalizedResources.RENLENIA,
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
                IOUtils.DeleteFileQuietly(this.tempFileSavePath);
                Close();
                return;
            }

            if (this.byEvroTorShortcut)
            {
                // Runs after the copy, so it acts on the final file rather than the temp file.
                EvroTorShortcut.AppendSuffixAndRemove(this.fileSavePath, false);
            }

            if (logger.IsDebugEnabled)
                logger.Debug("当前action:" + this.action);

            switch (this.action)
            {
            case ActionType.Open:
            case ActionType.SaveAndOpen:
                // The form is hidden before the file is opened and closed afterwards, even if no
                // application could open the file.
                Hide();
                try
                {
                    System.Diagnostics.Process.Start(this.fileSavePath);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    logger.Warn("处理异常", ex);
                    MessageBox.Show(LocalizedResources.CAN_NOT_OPEN_FILE_WITH_APPLICATION,
                        LocalizedResources.RENLENIA,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                Close();
                break;

            case ActionType.Diff:
                Hide();
                // Compares the downloaded version with the item's current local file, using a diff
                // script chosen by file extension.
                DiffToolLookup.LaunchDiffTool(DiffToolLookup.GetScriptName(Path.GetExtension(this.fileSavePath)),
                    this.fileSavePath, this.nsPath.ToAbsolutePath());
                Close();
                break;

            case ActionType.Save:
                // Save is the only action that leaves the form open. The user can open the file
                // with the Open button or close the form.
                this.btn_open.Visible = true;
                WinAPIUtils.FlashWindow(Handle, true);
                break;

            case ActionType.DownloadOnly:
                // The versioned copy in the temp folder is copied onto the item's absolute local
                // path, overwriting it.
                LongPathFile.Copy(this.fileSavePath, this.nsPath.ToAbsolutePath(), true);
                Close();
                break;

            default:
                Preconditions.InvalidState(
                    string.Format("Unknown action {0}", this.action));
                break;
            }
            if (this.continueWithAction != null)
            {
                Hide();
                this.continueWithAction();
            }
        }

        /// <summary>
        /// Estimates the time remaining as elapsed × (100 − p) / p. Example: at 25% after 20 s this
        /// gives 60 s. TotalMinutes is exactly 1, which is not over 1, so the text reads 60
        /// seconds. A percentage of 0 is skipped because it would divide by zero.
        /// </summary>
        private void bgWorker_ProgressChanged(object sender,
            ProgressChangedEventArgs e)
        {
            var percentage = e.ProgressPercentage;
            if (percentage == 0)
            {
                return;
            }
            this.pb_download.Value = percentage;
            var timespan = TimeSpan.FromTicks(
                (DateTime.Now.Ticks - time) * (100 - percentage) / percentage);
            string estimated;
            // > 1 minute
            if (timespan.TotalMinutes > 1)
            {
                estimated = LocalizedResources.REMAINING
                    + ((int)timespan.TotalMinutes).ToString()
                    + LocalizedResources.MINUTE;
            }
            // > 1 second
            else if (timespan.TotalSeconds > 1)
            {
                estimated = LocalizedResources.REMAINING
                    + ((int)timespan.TotalSeconds).ToString()
                    + LocalizedResources.SECOND;
            }
            else
            {
                estimated = LocalizedResources.NEAR_COMPLETED;
            }
            string statusString = string.Format(
                LocalizedResources.HAS_BEEN_DOWNLOADED,
                percentage, estimated);
            l_status.Text = statusString;
            this.Text = statusString;
        }

        /// <summary>
        /// The argument is false on the first run (from Shown) and true on retries. Exceptions
        /// thrown here reach the completion handler as e.Error.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                if ((bool)e.Argument)
                {
                    logger.Debug(string.Format("重试下载{0}次", downloadRetryCounter));
                    Thread.Sleep(REDOWNLOAD_SLEEP_PERIOD);
                }
            }
            bool chk = false;
            // Compares size with 2 × 1024³ × 2 = 4,294,967,296 bytes and passes the result as the
            // final download argument.
            var smallFile = this.size < 2 * (long)1024 * 1024 * 1024 * 2;
            using (Stream remoteStream = AccountApi.GetDownloadStream(AccountApi.Download(
                this.isAlternativeDownload ? this.alternativeNsPath : this.nsPath,
                0L, fileVer, ref chk, null, smallFile)))
            {
                Preconditions.CheckNotNull(remoteStream);
                FileStream fs;
                try
                {
                    fs = LongPathFile.OpenWrite(tempFileSavePath);
                }
                catch (Exception e1)
                {
                    // Any failure to open the temp file is wrapped in an IOException, which the
                    // completion handler shows in a warning box before closing.
                    throw new IOException(StringTable.DecodeString(110629), e1);
                }
                var fileStream = Preconditions.CheckNotNull(fs);
                using (fs)
                {
                    long transfered = 0;
                    byte[] buffer = new byte[4096];
                    int lengthRead;
                    // A local timer, separate from the field, used only to throttle progress
                    // reports to about one per second.
                    var time = DateTime.Now.Ticks;
                    // Copies in 4096-byte chunks until the stream ends or cancellation is
                    // requested. Cancellation is checked only between reads.
                    while ((lengthRead = remoteStream.Read(buffer, 0, buffer.Length))
                        > 0 && !this.bgWorker.CancellationPending)
                    {
                        fs.Write(buffer, 0, lengthRead);
                        transfered += lengthRead;
                        if (TimeSpan.FromTicks(DateTime.Now.Ticks - time).TotalSeconds > 1)
                        {
                            time = DateTime.Now.Ticks;
                            // Example: 1,048,576 bytes transferred of 4,194,304 reports (1,048,576
                            // × 100) / 4,194,304 = 25.
                            bgWorker.ReportProgress((int)(transfered * 100 / this.size));
                        }
                    }
                    // Marks the run as cancelled, so the completion handler only deletes the temp
                    // file.
                    e.Cancel = bgWorker.CancellationPending;
                }

                if (this.byEvroTorShortcut)
                {
                    // Runs after the file stream is closed, so the fingerprint uses the finished
                    // temp file's info before it is copied.
                    var evroTorFingerprint = new EvroTorFingerprint(this.nsPath, this.fileVer, new FileInfo(tempFileSavePath));
                    evroTorFingerprint.WriteToNTFSAds(tempFileSavePath);
                }
            }
        }

        /// <summary>
        /// Deletes a leftover temp file and, except for SaveAndOpen, a file already at the target.
        /// Each failure shows its own message and returns false.
        /// </summary>
        private bool PreCandidatePaths()
        {
            try
            {
                if (LongPathFile.Exists(this.tempFileSavePath))
                {
                    LongPathFile.Delete(this.tempFileSavePath);
                }
            }
            catch (Exception ex)
            {
                logger.Info(StringTable.DecodeString(178065), ex);
                string errString = LocalizedResources.DOWNLOAD_FAILURED;
                DialogResult result = MessageBox.Show(errString, LocalizedResources.RENLENIA,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            try
            {
                if (this.action != ActionType.SaveAndOpen && LongPathFile.Exists(this.fileSavePath))
                {
                    LongPathFile.Delete(this.fileSavePath);
                }
            }
            catch (Exception ex)
            {
                logger.Info(StringTable.DecodeString(178110), ex);
                string errString = LocalizedResources.FILE_OVERWRITE_FAILURED;
                DialogResult result = MessageBox.Show(errString, LocalizedResources.RENLENIA,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing while the worker is busy needs a Yes answer. CancelAsync only sets a flag, which
        /// the copy loop sees on its next read.
        /// </summary>
        private void FileDownloadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bgWorker.IsBusy)
            {
                if (MessageBox.Show(LocalizedResources.CONFIRM_CANCEL_DOWNLOAD,
                    LocalizedResources.RENLENIA,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                bgWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Reachable only after a successful Save. If opening fails, the form stays open so the
        /// user can retry or close it.
        /// </summary>
        private void btn_open_Click(object sender, EventArgs e)
        {
            try
            {
                ShellHelper.OpenFileWithApp(this.fileSavePath);
                Close();
            }
            catch (Exception ex)
            {
                logger.Warn("操作失败", ex);
                DialogResult result = MessageBox.Show(LocalizedResources.OPEN_FOLDER_FAILURED,
                    LocalizedResources.RENLENIA,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        private void Form_DownloadFile_Shown(object sender, EventArgs e)
        {
            // The false argument starts the first attempt without the retry delay. The worker
            // starts only once the form is visible, after Load has set fileSavePath.
            bgWorker.RunWorkerAsync(false);
            GUI.RenleniaGUI.ForceTopAndStealFocus(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies the layout from the form's resources and wires the Load, Shown and FormClosing
        /// handlers. The progress bar starts as Marquee until Load switches it to Continuous.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FileDownloadForm));
            this.l_source = new Label();
            this.l_target = new Label();
            this.pb_download = new ProgressBar();
            this.btn_cancel = new Button();
            this.saveFileDialog = new SaveFileDialog();
            this.l_hint = new Label();
            this.l_status = new Label();
            this.btn_open = new Button();
            this.SuspendLayout();

            resources.ApplyResources(this.l_source, StringTable.DecodeString(110838));
            this.l_source.Name = StringTable.DecodeString(110838);

            resources.ApplyResources(this.l_target, StringTable.DecodeString(178190));
            this.l_target.Name = StringTable.DecodeString(178190);

            resources.ApplyResources(this.pb_download, StringTable.DecodeString(178215));
            this.pb_download.Name = StringTable.DecodeString(178215);
            this.pb_download.Style = ProgressBarStyle.Marquee;

            resources.ApplyResources(this.btn_cancel, StringTable.DecodeString(80503));
            this.btn_cancel.Name = StringTable.DecodeString(80503);
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);

            resources.ApplyResources(this.saveFileDialog, StringTable.DecodeString(178256));
            this.saveFileDialog.RestoreDirectory = true;

            resources.ApplyResources(this.l_hint, StringTable.DecodeString(84941));
            this.l_hint.Name = StringTable.DecodeString(84941);

            resources.ApplyResources(this.l_status, StringTable.DecodeString(178279));
            this.l_status.Name = StringTable.DecodeString(178279);

            resources.ApplyResources(this.btn_open, StringTable.DecodeString(110141));
            this.btn_open.Name = StringTable.DecodeString(110141);
            this.btn_open.UseVisualStyleBackColor = true;
            this.btn_open.Click += new EventHandler(this.btn_open_Click);

            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btn_open);
            this.Controls.Add(this.l_status);
            this.Controls.Add(this.l_hint);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.pb_download);
            this.Controls.Add(this.l_target);
            this.Controls.Add(this.l_source);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = StringTable.DecodeString(178314);
            this.FormClosing += new FormClosingEventHandler(this.FileDownloadForm_FormClosing);
            this.Load += new EventHandler(this.FileDownloadForm_Load);
            this.Shown += new EventHandler(this.Form_DownloadFile_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
