/*
 * Runs one online-edit session for a server file in a small progress window. With file info and a
 * local path it goes straight to uploading that local file (Load, then
 * OpenOrThenCreateAndDownloadTempFile, then the Upload step). With an info URL it fetches the info
 * first, then either opens a folder, opens a local copy, or downloads to a temp file and launches
 * it in an app. A single BackgroundWorker runs every step, and the shared `mode` field tells both
 * DoWork and RunWorkerCompleted which step is running. Errors go through HandleException, which
 * may rerun a step, and any close skips the confirmation prompt only when `closeForcingly` is set.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.WebEdit;
using SyvoNor.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;

namespace SolsaTec.GUI {
    public class WebEditForm : Form {
        /// <summary>
        /// Comes from the file-info constructor or is filled in by DoGetInfo on the worker thread;
        /// AdjustUIForFile and most steps need it to be non-null.
        /// </summary>
        private WebEditInfoBean webInfo;
        /// <summary>
        /// Set only by the URL constructor and read only by DoGetInfo.
        /// </summary>
        private readonly string InfoUrl;
        /// <summary>
        /// Local file path: passed in for the upload path, or built under the web-edit directory by
        /// DoWorkViewDir before a download.
        /// </summary>
        private string dataPath;
        private readonly BackgroundWorker worker;
        /// <summary>
        /// While true, WebEditForm_FormClosing lets the form close without asking the user to
        /// confirm.
        /// </summary>
        private bool closeForcingly;
        /// <summary>
        /// Set by AdjustUIForFile; used in balloon texts and as the default name in the export
        /// dialog.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Start of the current transfer, used by UpdateProgress to compute bytes per second.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Must be assigned before each RunWorkerAsync, because worker_DoWork and
        /// worker_RunWorkerCompleted both switch on it to pick the step and its continuation.
        /// </summary>
        private WebEditStep mode;
        /// <summary>
        /// Set to true when an upload starts and cleared only after a successful upload; while it
        /// is set, a failed upload leaves the local file on disk.
        /// </summary>
        private bool blockUploadWhenClosed = false;

        private IContainer components = null;
        private Label fileNameLabel;
        private ProgressBar progressBar;
        private Button cancelButton;
        private Label freshnessCountLabel;
        private Label infoLabel;
        private PictureBox fileTypeIconImage;
        private Label fileSizeLabel;

        /// <summary>
        /// Shared setup for both public constructors; cancellation support is needed because
        /// FormClosing calls CancelAsync.
        /// </summary>
        private WebEditForm() {
            InitializeComponent();
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
        }

        /// <summary>
        /// Upload entry point: the info arrives already resolved, so Load skips the GetInfo step.
        /// </summary>
        public WebEditForm(WebEditFileInfo webInfo, string dataPath) : this() {
            this.webInfo = webInfo.Info;
            this.dataPath = dataPath;
        }

        /// <summary>
        /// Lookup entry point: webInfo stays null until the GetInfo step fills it in.
        /// </summary>
        public WebEditForm(string infoUrl) : this() {
            this.InfoUrl = infoUrl;
        }


        private static readonly ILog log = LogManager.GetLogger(typeof(WebEditForm));


        /// <summary>
        /// Shows the file's name and the shell icon for its extension; a null webInfo fails the
        /// state check.
        /// </summary>
        private void AdjustUIForFile() {
            Preconditions.CheckState(webInfo != null);
            fileName = Path.GetFileName(webInfo.Path);
            var extension = Path.GetExtension(fileName);
            fileNameLabel.Text = fileName;
            fileTypeIconImage.Image = WinAPIUtils.GetLargerIcon(extension, false).ToBitmap();
        }


        /// <summary>
        /// A null webInfo means the URL constructor was used, so the form shows placeholders and
        /// fetches the info first; otherwise it moves directly to the upload path.
        /// </summary>
        private void WebEditForm_Load(object sender, EventArgs e) {
            if (webInfo == null) {
                this.fileNameLabel.Text = LocalizedResources.GETTING_WEB_EDIT_INFO;
                this.fileTypeIconImage.Image = WinAPIUtils.GetLargerIcon("-", false).ToBitmap();
                this.fileSizeLabel.Text = string.Empty;
                this.freshnessCountLabel.Text = string.Empty;
                this.infoLabel.Text = LocalizedResources.CONNECTING;
                mode = WebEditStep.GetInfo;
                this.worker.RunWorkerAsync();
            } else {
                UpdateFileSizeLabel(webInfo.Size);
                AdjustUIForFile();
                OpenOrThenCreateAndDownloadTempFile();
            }
        }

        /// <summary>
        /// Runs on the worker thread and only assigns the field; the completion handler reads it
        /// once the worker has finished.
        /// </summary>
        private void DoGetInfo(DoWorkEventArgs e) {
            webInfo = AccountApi.GetInfo(InfoUrl);
        }

        /// <summary>
        /// 查看文件夹
        /// </summary>
        private void DoWorkViewDir() {
            // Called on the UI thread after GetInfo succeeds; a directory result ends the form and
            // opens the matching local folder if one can be found.
            if (webInfo.IsDir) {
                // Setting the flag first lets Close run without the cancel-confirmation prompt.
                closeForcingly = true;
                this.Close();

                if (!SyncSession.IsInstanceCreated) {
                    MessageBox.Show(LocalizedResources.CAN_NOT_FIND_DIR);
                }

                var sandbox = SandboxRegistry.Instance.FindContextById(this.webInfo.SandboxId);
                if (sandbox == null) {
                    MessageBox.Show(LocalizedResources.CAN_NOT_FIND_DIR);
                    return;
                }
                // Maps the server path within the sandbox's name to an absolute local path before
                // the existence check.
                var path = RenleniaPath.FromRenleniaPath(sandbox.Name, webInfo.Path).ToAbsolutePath();
                if (Directory.Exists(path)) {
                    ShellHelper.OpenFolderInExplorer(path);
                    return;
                } else {
                    MessageBox.Show(LocalizedResources.CAN_NOT_FIND_DIR);
                    return;
                }
            } else {
                UpdateFileSizeLabel(webInfo.Size);
                AdjustUIForFile();
                // If a local synced copy can be opened, no download is needed and the form closes
                // itself.
                var openedLocally = RenleniaGUI.OpenLocalFile(webInfo.SandboxId, webInfo.SandboxMagic, webInfo.Path, false);
                if (openedLocally) {
                    CloseSelf(true);
                    return;
                }
                // A random subfolder gives each download its own folder, so two files with the
                // same name never collide, e.g. <web-edit dir>\<random>\report.docx.
                dataPath = Path.Combine(Path.Combine(DirectoryUtils.PATH_WEB_EDIT_DIR, Path.GetRandomFileName()),
                    fileName);
                DirectoryUtils.PrepareEnvironmentForCreatingFile(dataPath);
                infoLabel.Text = LocalizedResources.FILE_WAS_DOWNLOADING_FOR_WEB_EDIT;
                RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info, LocalizedResources.ONLINE_EDIT,
                    LocalizedResources.OPENING_FILE + "「" + fileName,
                    (o, e) => {
                        if (IsDisposed) {
                            return;
                        }
                        Show();
                        WindowState = FormWindowState.Normal;
                    });
                startTime = DateTime.UtcNow;
                this.mode = WebEditStep.Download;
                this.worker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Called from the worker thread and from the upload timer, so the UI work is marshalled
        /// with BeginInvoke; a zero total returns early to avoid dividing by zero.
        /// </summary>
        private void UpdateProgress(long downloaded, long total) {
            if (total == 0) {
                return;
            }
            this.BeginInvoke((MethodInvoker)(() => {
                if (IsDisposed) {
                    return;
                }
                var elapsed = (DateTime.UtcNow - startTime).TotalSeconds;
                // Elapsed time is clamped to at least one second: after 0.2 s with 400,000 bytes
                // the speed shows 400,000/s, not 2,000,000/s.
                elapsed = elapsed > 1 ? elapsed : 1;
                // Whole-number percentage: 5,000,000 of 20,000,000 bytes gives 25.
                this.progressBar.Value = (int)(downloaded * 100 / total);
                this.freshnessCountLabel.Text =
                    BasicUtils.ToShortFormatSize(downloaded / elapsed) + "/s";
            }));
        }

        /// <summary>
        /// Runs after the Upload step succeeds: it shows completion, deletes the local copy and
        /// closes without a prompt.
        /// </summary>
        private void OnDownloadComplete() {

            progressBar.Value = progressBar.Maximum;
            this.freshnessCountLabel.Text = string.Empty;
            this.infoLabel.Text = LocalizedResources.FINISH;
            this.cancelButton.Text = LocalizedResources.CLOSE;
            closeForcingly = true;
            RenleniaGUI.Instance.AsyncShowBalloonMsg(
                ToolTipIcon.Info,
                LocalizedResources.ONLINE_EDIT,
                string.Format(LocalizedResources.FILE_UPLOADED, fileName),
                null);
            blockUploadWhenClosed = false;
            File.Delete(dataPath);
            this.Close();
        }
        /// <summary>
        /// 下载前写入
        /// </summary>
        private void WriteToFile(Stream remoteStream, Stream localstream, long length, DoWorkEventArgs e) {
            // Copies 4096-byte chunks and checks for cancellation before writing each one; setting
            // e.Cancel makes the completion handler close the form. Progress is pushed at most
            // about once per second.
            var cnt = 0L;
            int state;
            var buffer = new byte[4096];
            var lastUpdateProgressTime = DateTime.UtcNow;
            while ((state = remoteStream.Read(buffer, 0, buffer.Length)) > 0) {
                if (worker.CancellationPending) {
                    e.Cancel = true;
                    return;
                }
                localstream.Write(buffer, 0, state);
                cnt += state;
                var current = DateTime.UtcNow;
                if ((current - lastUpdateProgressTime).TotalSeconds > 1) {
                    this.UpdateProgress(cnt, length);
                    lastUpdateProgressTime = current;
                }
            }
        }
        /// <summary>
        /// 更新文件大小的标签
        /// </summary>
        private void UpdateFileSizeLabel(long size) {
            fileSizeLabel.Text = BasicUtils.ToShortFormatSize(size);
        }
        /// <summary>
        /// 下载实际文件
        /// </summary>
        private void DoDownloadBeforeOpen(DoWorkEventArgs e) {
            // Download step on the worker thread. CreateNew throws if the file already exists, and
            // the fresh random folder is what keeps that from happening.
            using (var remoteStream = AccountApi.CreateCopyStream(AccountApi.DownloadFile(webInfo.Url))) {
                var localstream = File.Open(dataPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                try {
                    // Preallocates the expected size, then rewinds so writing starts at offset
                    // zero.
                    localstream.SetLength(webInfo.Size);
                    localstream.Seek(0, SeekOrigin.Begin);
                    WriteToFile(remoteStream, localstream, webInfo.Size, e);
                } catch (Exception ex) {
                    // Any failure while writing, including a server error raised mid-stream,
                    // reaches HandleException as an IOException, so it is reported as an IO
                    // failure that cannot be retried.
                    throw new IOException("直接写入下载临时文件失败", ex);
                } finally {
                    if (localstream != null) ((IDisposable)localstream).Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful download. It registers the file with its
        /// current write time, minimizes the window and starts the OpenInApp step.
        /// </summary>
        private void OpenFileAfterDownloading() {
            WebEditFiles.Instance.Add(dataPath, File.GetLastWriteTimeUtc(dataPath).Ticks, this.webInfo);
            this.WindowState = FormWindowState.Minimized;
            this.progressBar.Hide();
            this.freshnessCountLabel.Hide();
            infoLabel.Text = LocalizedResources.FILE_WAS_WEB_EDITING;
            RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info, LocalizedResources.ONLINE_EDIT, string.Format(LocalizedResources.EDITING_FILE, fileName), null);
            mode = WebEditStep.OpenInApp;
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// 打开并上传本地文件
        /// </summary>
        private void DoOpenAfterDownload(DoWorkEventArgs e) {
            // Body of the Upload step. The file is opened with FileShare.None, so no other process
            // can open it while the upload runs.
            string file = Preconditions.CheckNotNull(dataPath);
            using (var fstream = File.Open(dataPath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                var localSize = fstream.Length;
                var position = fstream.Seek(0, SeekOrigin.Begin);
                // Starts the timer before the upload so progress is polled from the stream's
                // position while the upload call blocks this thread.
                StartUploadTimer(fstream);
                var resultStream = AccountApi.CreateCopyStream(fstream);
                AccountApi.UploadFileToServerWithProgress(webInfo.Url, resultStream, localSize);
            }
        }

        /// <summary>
        /// Called from the worker thread, so Invoke creates the Windows Forms timer on the UI
        /// thread, where its ticks also run. The timer removes itself once the stream can no longer
        /// be read, which happens when the using block disposes it.
        /// </summary>
        private void StartUploadTimer(Stream uploadStream) {
            this.Invoke(new EventHandler((o, e) => {
                var timer = new System.Windows.Forms.Timer { Interval = 1000 };
                EventHandler onTick = null;
                onTick = (sender, args) => {
                    if (!uploadStream.CanRead) {
                        timer.Stop();
                        timer.Tick -= onTick;
                        return;
                    }
                    UpdateProgress(uploadStream.Position, uploadStream.Length);
                };
                timer.Tick += onTick;
                timer.Start();
            }));
        }

        /// <summary>
        /// Runs on a thread-pool thread; each branch relies on fields that the UI thread set before
        /// RunWorkerAsync.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e) {
            switch (mode) {
                case WebEditStep.GetInfo:
                    DoGetInfo(e);
                    break;
                case WebEditStep.Download:
                    DoDownloadBeforeOpen(e);
                    break;
                case WebEditStep.OpenInApp:
                    // Launches the file in its associated app, then passes the file and its
                    // current write time to the upload thread.
                    ShellHelper.OpenFileWithApp(dataPath);
                    WebEditFiles.Instance.AddDirectlyToUploadThread(dataPath, File.GetLastWriteTimeUtc(dataPath).Ticks, webInfo);
                    break;
                case WebEditStep.Upload:
                    DoOpenAfterDownload(e);
                    break;
                default:
                    throw new InvalidOperationException("未知工作模式" + mode.ToString());
            }
        }

        /// <summary>
        /// 主要流程
        /// </summary>
        private void OpenOrThenCreateAndDownloadTempFile() {
            if (IsDisposed) {
                return;
            }
            // Set before any exit so a failed upload will keep the local file.
            blockUploadWhenClosed = true;
            var size = new FileInfo(dataPath).Length;
            //限制文件尺寸
            if (size > webInfo.MaxSize) {

                Activate();
                if (MessageBox.Show(LocalizedResources.WEB_EDIT_FILE_WAS_TOO_LARGE, LocalizedResources.ONLINE_EDIT, MessageBoxButtons.YesNo, MessageBoxIcon.Error) !=
                    DialogResult.Yes) {
                    CloseSelf(true);
                } else {
                    ExportAsOtherFile();
                    return;
                }
                return;
            }
            // Resetting here matters because a retry from HandleException comes back through this
            // method.
            progressBar.Value = progressBar.Minimum;
            freshnessCountLabel.Text = string.Empty;
            progressBar.Show();
            freshnessCountLabel.Show();

            infoLabel.Text = LocalizedResources.FILE_WAS_UPLOADING_FOR_WEB_EDIT;
            UpdateFileSizeLabel(size);

            RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info, LocalizedResources.ONLINE_EDIT,
                string.Format(LocalizedResources.UPLOADING_FILE, fileName), (o, e) => {
                    if (IsDisposed) {
                        return;
                    }
                    Show();
                    WindowState = FormWindowState.Normal;
                });

            startTime = DateTime.UtcNow;
            this.mode = WebEditStep.Upload;
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Loops until the copy succeeds or the user gives up. Cancelling the save dialog asks for
        /// confirmation, and answering Cancel reopens the dialog. An IO error offers Retry. Every
        /// exit ends in CloseSelf.
        /// </summary>
        private void ExportAsOtherFile() {
            var dialog = new SaveFileDialog();
            dialog.FileName = fileName;
            while (true) {
                var result = dialog.ShowDialog();
                if (result != DialogResult.OK) {
                    var cancelResult = MessageBox.Show(LocalizedResources.CONFIRM_ABORT_EXPORT, LocalizedResources.ONLINE_EDIT,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (cancelResult == DialogResult.OK) {
                        break;
                    }
                    continue;
                }
                var path = dialog.FileName;
                try {
                    DirectoryUtils.PrepareEnvironmentForCreatingFile(path);
                    // Overwrites an existing file at the chosen path.
                    File.Copy(dataPath, path, true);
                } catch (IOException ex) {
                    log.Warn("无法导出副本", ex);
                    var retry = MessageBox.Show(LocalizedResources.WEB_EDIT_EXPORT_FAILED, LocalizedResources.ONLINE_EDIT,
                                                   MessageBoxButtons.RetryCancel,
                                                   MessageBoxIcon.Error);
                    if (retry == DialogResult.Retry) {
                        continue;
                    }
                    break;
                }
                var completedResult = MessageBox.Show(LocalizedResources.WEB_EDIT_EXPORT_COMPLETED, LocalizedResources.ONLINE_EDIT,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                break;
            }

            CloseSelf(true);
        }

        /// <summary>
        /// Runs on the UI thread. A disposed form is ignored and a cancelled step closes the form;
        /// otherwise each mode either handles its error or moves to the next step.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (IsDisposed) {
                return;
            }
            if (e.Cancelled) {
                CloseSelf(true);
                return;
            }
            var exception = e.Error != null;
            switch (mode) {
                case WebEditStep.GetInfo:
                    if (exception) {
                        HandleException(e.Error);
                    } else {
                        DoWorkViewDir();
                    }
                    break;
                case WebEditStep.Download:
                    if (exception) {
                        HandleException(e.Error);
                    } else {
                        OpenFileAfterDownloading();
                    }
                    break;
                case WebEditStep.OpenInApp:
                    // The app launch always closes the form, even when it failed; upload tracking
                    // continues elsewhere.
                    CloseSelf(true);
                    break;
                case WebEditStep.Upload:
                    if (exception) {
                        // HandleException may restart the upload before this check runs.
                        HandleException(e.Error);
                        if (!blockUploadWhenClosed) {
                            File.Delete(dataPath);
                        }
                    } else {
                        OnDownloadComplete();
                    }
                    break;
                default:
                    throw new InvalidOperationException("未知工作模式" + mode.ToString());
            }
        }

        /// <summary>
        /// Known server and IO errors become a message, and any other error is rethrown. Choosing
        /// Retry restarts the upload path through OpenOrThenCreateAndDownloadTempFile after an
        /// upload failure, and otherwise reruns the step that failed.
        /// </summary>
        private void HandleException(Exception cause) {
            // Logged before classifying so every failure is recorded, including ones that are
            // rethrown.
            log.Warn("编辑在线文件过程中出现错误", cause);
            string message;
            // Errors can be retried unless a branch below marks them final.
            var retryable = true;
            if (cause is RequestException) {
                var ex = (RequestException)cause;
                if (ex.IsInternalServerError) {
                    log.Info(ex);
                    message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                } else if (ex.IsUnauthorized) {
                    message = LocalizedResources.AUTH_FAILED;
                    retryable = false;
                } else if (ex.ErrorCode.Equals(StringTable.DecodeString(110817))) {
                    message = LocalizedResources.WEB_EDIT_EXPIRED;
                    retryable = false;
                } else if (ex.ErrorCode.Equals(StringTable.DecodeString(108847))) {
                    message = LocalizedResources.WEB_EDIT_LOCKED_ON_SERVER;
                } else {
                    // An unrecognised request error is rethrown, so it escapes the
                    // RunWorkerCompleted handler.
                    throw ex;
                }
            } else if (cause is RemoteException) {
                var exception = (RemoteException)cause;
                log.Info(exception);
                message = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
            } else if (cause is IOException) {
                message = LocalizedResources.IO_FAILED;
                retryable = false;
            } else {
                throw cause;
            }
            string msg = Preconditions.CheckNotNull(message);
            // The window may be minimized during editing, so it is brought forward before showing
            // the message.
            RenleniaGUI.ForceTopAndStealFocus(this);
            if (retryable && MessageBox.Show(
                             message,
                             LocalizedResources.ONLINE_EDIT,
                             MessageBoxButtons.RetryCancel,
                             MessageBoxIcon.Question)
                         == DialogResult.Retry) {
                // An upload retry goes back through the full upload path so the size check and UI
                // reset run again; other steps rerun with the same mode.
                if (mode == WebEditStep.Upload) {
                    OpenOrThenCreateAndDownloadTempFile();
                } else {
                    this.worker.RunWorkerAsync();
                }
            } else {
                // Shown for errors that cannot be retried or after the user chooses Cancel, then
                // the form closes without a second prompt.
                var errCode = MessageBox.Show(
                                              message,
                                              LocalizedResources.RENLENIA,
                                              MessageBoxButtons.OK,
                                              MessageBoxIcon.Error);
                CloseSelf(true);
            }
        }

        /// <summary>
        /// Unless closing is forced, the user must confirm. Confirming requests cancellation of a
        /// running step, and in this class only WriteToFile checks for it.
        /// </summary>
        private void WebEditForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (closeForcingly) {
                return;
            }
            if (MessageBox.Show(LocalizedResources.CONFIRM_CANCEL_ONLINE_EDIT, LocalizedResources.RENLENIA, MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Information) !=
                DialogResult.OK) {
                e.Cancel = true;

                return;
            }
            if (worker.IsBusy) {
                worker.CancelAsync();
            }

        }

        /// <summary>
        /// Only a true argument sets the flag; it is never cleared again.
        /// </summary>
        private void CloseSelf(bool force) {
            if (force) {
                closeForcingly = true;
            }
            Close();
        }




        /// <summary>
        /// Goes through the normal close path, so the confirmation prompt applies.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Notifies WebEditFiles however the form closed, including after errors and cancellation.
        /// </summary>
        private void WebEditForm_FormClosed(object sender, FormClosedEventArgs e) {
            WebEditFiles.Instance.MarkFileUploadFinish();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; each control's name comes from the string table and its layout from the
        /// form's resources.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(WebEditForm));
            this.fileNameLabel = new Label();
            this.progressBar = new ProgressBar();
            this.cancelButton = new Button();
            this.freshnessCountLabel = new Label();
            this.infoLabel = new Label();
            this.fileTypeIconImage = new PictureBox();
            this.fileSizeLabel = new Label();
            ((ISupportInitialize)(this.fileTypeIconImage)).BeginInit();
            this.SuspendLayout();
            // 
            // fileNameLabel
            // 
            resources.ApplyResources(this.fileNameLabel, StringTable.DecodeString(110838));
            this.fileNameLabel.AutoEllipsis = true;
            this.fileNameLabel.Name = StringTable.DecodeString(110838);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, StringTable.DecodeString(82660));
            this.progressBar.Name = StringTable.DecodeString(82660);
            this.progressBar.Style = ProgressBarStyle.Continuous;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, StringTable.DecodeString(83794));
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = StringTable.DecodeString(83794);
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // freshnessCountLabel
            // 
            resources.ApplyResources(this.freshnessCountLabel, StringTable.DecodeString(109389));
            this.freshnessCountLabel.Name = StringTable.DecodeString(109389);
            // 
            // infoLabel
            // 
            resources.ApplyResources(this.infoLabel, StringTable.DecodeString(110863));
            this.infoLabel.Name = StringTable.DecodeString(110863);
            // 
            // fileTypeIconImage
            // 
            resources.ApplyResources(this.fileTypeIconImage, StringTable.DecodeString(110884));
            this.fileTypeIconImage.Name = StringTable.DecodeString(110884);
            this.fileTypeIconImage.TabStop = false;
            // 
            // fileSizeLabel
            // 
            resources.ApplyResources(this.fileSizeLabel, StringTable.DecodeString(110899));
            this.fileSizeLabel.Name = StringTable.DecodeString(110899);
            // 
            // WebEditForm
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.fileSizeLabel);
            this.Controls.Add(this.fileTypeIconImage);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.freshnessCountLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.fileNameLabel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = StringTable.DecodeString(110916);
            this.FormClosing += new FormClosingEventHandler(this.WebEditForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.WebEditForm_FormClosed);
            this.Load += new EventHandler(this.WebEditForm_Load);
            ((ISupportInitialize)(this.fileTypeIconImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Steps in the order the URL path moves through them; the upload path uses only Upload.
        /// </summary>
        private enum WebEditStep {
            GetInfo,
            Download,
            OpenInApp,
            Upload
        }
    }

}
