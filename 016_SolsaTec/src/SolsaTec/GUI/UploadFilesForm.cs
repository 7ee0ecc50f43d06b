/*
 * Shows a progress window that uploads one local file, one directory tree or a set of paths into a
 * sandbox namespace. On Load, LocateDestSpaceCallback resolves the destination, registers pending
 * items in UploadFiles.Instance and starts backgroundWorker1, which counts items and bytes; its
 * completion handler stores those totals and calls StartUpload, which runs backgroundWorker2 to
 * create directories and send files. Progress flows from the worker thread back to the UI through
 * Invoke and BeginInvoke, throttled to once a second, and worker errors are turned into on-form
 * messages by ShowError. The completed flag ties the steps together: it decides whether closing
 * asks for confirmation, whether the Cancel button restarts the upload, and whether pending
 * entries are removed from UploadFiles.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using log4net;
using App.Resources;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;
using SolsaTec.Common;
using SolsaTec.ContextMenuHandle.ResourceShare;
using Pri.LongPath;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;
using Directory = Pri.LongPath.Directory;

namespace SolsaTec.GUI
{
    public class UploadFilesForm : Form
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(UploadFilesForm));

        /// <summary>
        /// Single local file or directory to upload; unset when the form was built from a list. It
        /// is also the key RemoveWaitingUpload passes to UploadFiles.Instance.Remove.
        /// </summary>
        private readonly string srcPath;
        /// <summary>
        /// Local paths for a multi-item upload; when non-empty it wins over srcPath in every branch
        /// that checks both.
        /// </summary>
        private readonly List<string> srcPathList;
        /// <summary>
        /// Destination sandbox and namespace path. For a single item nsPath is that item's own
        /// target path; for a list it is the chosen folder, ending in '/' unless it is the root.
        /// </summary>
        private SandboxIdentifier identifier;
        private string nsPath;
        private BackgroundWorker backgroundWorker1;
        private BackgroundWorker backgroundWorker2;
        /// <summary>
        /// startTimeStamp is set when the upload starts and drives average speed and elapsed time;
        /// intervalTimeStamp is the last progress refresh and throttles UI updates to one per
        /// second.
        /// </summary>
        private DateTime startTimeStamp;
        private DateTime intervalTimeStamp;
        /// <summary>
        /// Totals from the backgroundWorker1 scan; percentages and remaining counts are measured
        /// against them.
        /// </summary>
        private long totalItems;
        private long totalSize;
        private bool showOverlayIconMsg;
        /// <summary>
        /// transferredItems changes only on the UI thread in DoUpdateTotalUploadedLabel;
        /// transferredSize counts bytes of finished files and transferedSizeInProgress the bytes
        /// reported so far for the file being sent.
        /// </summary>
        private long transferredItems;
        private long transferredSize;
        private long transferedSizeInProgress;
        /// <summary>
        /// Set false by StartUpload and back to true on success, on errors ShowError treats as
        /// final, or when the user confirms closing. While false, closing asks for confirmation and
        /// the Cancel button restarts the upload.
        /// </summary>
        private bool completed = false;
        /// <summary>
        /// True only when backgroundWorker2 sends a single file; enables the share-link button and
        /// the same-file message.
        /// </summary>
        private bool isUploadFile = false;
        /// <summary>
        /// Passed to MakeUploadCompleted as its success flag; UploadFile sets it false when a
        /// single file already exists on the server with identical content.
        /// </summary>
        private bool isBackground = true;
        private string sandboxName;
        private const string NEWLINE = "\r\n";
        /// <summary>
        /// Files skipped as ignored objects; subtracted from totalItems in the final statistics.
        /// </summary>
        private long ignoredItems;
        private IContainer components;

        /// <summary>
        /// Shared setup for every public constructor. backgroundWorker1 only scans sizes and cannot
        /// be cancelled; backgroundWorker2 does the upload and honours CancelAsync from FormClosed.
        /// completed starts true so the window closes without a prompt before any upload begins.
        /// </summary>
        private UploadFilesForm()
        {
            this.isBackground = true;
            this.InitializeComponent();

            this.Icon = CustomizationManager.Instance.GetIcon(IconResource.SYNCED_ICON_PATH);

            // 
            // backgroundWorker1
            //
            this.backgroundWorker1 = new BackgroundWorker();
            this.backgroundWorker1.DoWork += this.backgroundWorker1_DoWork;
            this.backgroundWorker1.RunWorkerCompleted += this.backgroundWorker1_RunWorkerCompleted;

            // 
            // backgroundWoker2 
            //
            this.backgroundWorker2 = new BackgroundWorker();
            this.backgroundWorker2.WorkerSupportsCancellation = true;
            this.backgroundWorker2.DoWork += this.backgroundWorker2_DoWork;
            this.backgroundWorker2.RunWorkerCompleted += this.backgroundWorker2_Completed;

            this.completed = true;
        }

        /// <summary>
        /// Takes destination and sandbox from an existing UploadFileInfo, so
        /// LocateDestSpaceCallback skips the destination dialog and the registration step when
        /// identifier and nsPath are both set.
        /// </summary>
        public UploadFilesForm(UploadFileInfo info) : this()
        {
            this.srcPath = info.srcPath;
            this.identifier = info.identifier;
            this.nsPath = info.nsPath;
            this.sandboxName = info.sandboxName;
        }

        /// <summary>
        /// Uploads absPath into the sandbox whose context owns it, with nsPath derived from that
        /// context's name and the absolute path. checkCreateParentDir asks SandboxDirectoryEnsurer
        /// to create missing parents first. No destination dialog is shown unless the derived
        /// nsPath is empty.
        /// </summary>
        public UploadFilesForm(String absPath, SandboxIdentifier identifier, bool showOverlayIconMsg = false,
            bool checkCreateParentDir = false) : this()
        {
            this.srcPath = absPath;
            RenleniaPath parentDir = RenleniaPath.FromAbsolutePath(SandboxRegistry.Instance.GetContextByPath(srcPath).Name, srcPath);
            this.showOverlayIconMsg = showOverlayIconMsg;

            if (checkCreateParentDir)
            {
                SandboxDirectoryEnsurer.EnsureParentDirectories(parentDir);
            }

            this.nsPath = parentDir.ToRenleniaPath();
            this.identifier = identifier;
        }

        /// <summary>
        /// Accepts one path or a ';'-separated list; the destination is chosen later in a dialog.
        /// </summary>
        public UploadFilesForm(String absPath, bool checkCreateParentDir = false) : this()
        {
            if (checkCreateParentDir)
            {
                SandboxDirectoryEnsurer.EnsureParentDirectories(RenleniaPath.FromAbsolutePath(
                    SandboxRegistry.Instance.GetContextByPath(absPath).Name, absPath));
            }
            
            // Splitting needs a ';' after the first character. Example: "C:\a.txt;C:\b;" becomes
            // ["C:\a.txt", "C:\b"], the trailing empty entry being dropped by the filter.
            if (absPath.IndexOf(';') > 0)
            {
                this.srcPathList = absPath.Split(";".ToCharArray()).Where(r => !string.IsNullOrEmpty(r)).ToList();
            }
            else
            {
                this.srcPath = absPath;
            }
        }

        /// <summary>
        /// List upload; the destination is picked in a dialog on Load.
        /// </summary>
        public UploadFilesForm(List<string> pathList) : this()
        {
            this.srcPathList = pathList;
        }

        #region Event handler
        /// <summary>
        /// Runs on the UI thread after sizing. It records the totals, resets the item counter and
        /// either refuses an empty upload or hands over to StartUpload. An error from the scan is
        /// logged and rethrown here on the UI thread.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                LOG.Warn("Error when scanning file size.", e.Error);
                throw e.Error;
            }

            ProgressResult result = e.Result as ProgressResult;

            this.labelStatus.Text =
                string.Format(LocalizedResources.UPLOADING_ITEMS,
                    result.FileCount,
                    BasicUtils.ToShortFormatSize(result.TotalSize));
            this.totalSize = result.TotalSize;
            this.totalItems = result.FileCount;
            this.transferredItems = 0;

            // Stops before backgroundWorker2 runs when nothing was found or every file has zero
            // bytes; this also keeps totalSize non-zero for the percentage division in
            // UpdateCurrentUploadReport.
            if (totalSize == 0 || totalItems == 0)
            {
                DialogResult dr = MessageBox.Show(
                    LocalizedResources.EMPTY_FILE_CAN_NOT_BE_UPLOADED,
                    LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                this.Close();
                return;
            }

            StartUpload();
        }

        /// <summary>
        /// Counts files and bytes on a worker thread. Existing files are counted directly, with
        /// reparse points skipped in the list case; any other path goes to
        /// DirectoryUtils.ScanSizeRecursively, which adds to the same counters. Example: a list of
        /// a 1,000-byte and a 2,500-byte file gives 2 items and 3,500 bytes.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            int items = 0;
            long size = 0;

            if (null != this.srcPathList && this.srcPathList.Count > 0)
            {
                foreach (var path in this.srcPathList)
                {
                    FileInfo fi = new FileInfo(path);
                    
                    if (fi.Exists)
                    {
                        if (NTFSUtils.IsReparsePoint(fi.Attributes))
                        {
                            continue;
                        }

                        items++;
                        size += fi.Length;
                    }
                    else DirectoryUtils.ScanSizeRecursively(path, ref items, ref size, false);
                }
            }
            else
            {
                FileInfo srcFile = new FileInfo(this.srcPath);
                if (srcFile.Exists)
                {
                    items++;
                    size = srcFile.Length;
                }
                else DirectoryUtils.ScanSizeRecursively(srcPath, ref items, ref size, false);
            }

            e.Result = new ProgressResult(items, size);
        }

        /// <summary>
        ///     Scan and collect the file list that should be uploaded when user choose to upload files in bulk.
        /// </summary>
        private void ScanUploadFileList(DoWorkEventArgs e)
        {
            // Iterates a copy of every entry in UploadFiles.Instance, including those
            // LocateDestSpaceCallback added for this list; each entry carries its own destination
            // nsPath.
            var items = new List<UploadFileInfo>(UploadFiles.Instance.All);
            foreach (var uploadFile in items)
            {
                var srcPath = uploadFile.srcPath;
                var nsPath = uploadFile.nsPath;

                // Reparse points are skipped as in UploadDirectory, and cancellation is checked
                // once per entry before its transfer starts.
                if (NTFSUtils.IsReparsePoint(File.GetAttributes(srcPath)))
                {
                    continue;
                }

                if (backgroundWorker2.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                FileInfo srcFile = new FileInfo(srcPath);
                if (srcFile.Exists)
                {
                    UploadFile(srcPath, nsPath, srcFile.Length);
                }
                else if (Directory.Exists(srcPath))
                {
                    UploadDirectory(srcPath, nsPath, e);
                }
            }
        }

        /// <summary>
        /// Load handler and start of the whole flow. It resolves the destination, asking through
        /// UploadDestSelectForm when needed, registers pending items in UploadFiles.Instance, shows
        /// source and destination, then starts the size scan. Cancelling the dialog or an
        /// unacceptable name closes the form while completed is still true, so no prompt appears.
        /// </summary>
        private void LocateDestSpaceCallback(object sender, EventArgs e)
        {
            Preconditions.CheckState(null != srcPathList || File.Exists(this.srcPath) || 
                Directory.Exists(this.srcPath));

            this.buttonShareLink.Hide();

            if (this.srcPathList != null && srcPathList.Count > 0)
            {
                var selectForm = new UploadDestSelectForm();
                if (selectForm.ShowDialog() != DialogResult.OK)
                {
                    this.Close();
                    return;
                }

                UploadDestSelectForm.NodeData selectedNode = selectForm.SelectedNode;
                this.identifier = new SandboxIdentifier(selectedNode.sandbox.SandboxId,
                    selectedNode.sandbox.SandboxMagic);
                this.nsPath = selectedNode.path;
                this.sandboxName = selectedNode.sandbox.Name;

                // Adds a separator so file names can be appended; the root path is left as is.
                if (!RenleniaPathHelper.IsRootPath(nsPath))
                {
                    this.nsPath += "/";
                }

                // Each item is registered under the chosen folder with its own file name, e.g.
                // folder "/docs/" and C:\x\a.txt give "/docs/a.txt".
                foreach (string path in srcPathList)
                {
                    var dst = this.nsPath + Path.GetFileName(path);
                    UploadFiles.Instance.Add(new UploadFileInfo(identifier, dst, path, sandboxName));
                }

                // The sandbox name is prefixed to the namespace path in the label only when a name
                // is known.
                var currentSandboxDisplayDest = string.IsNullOrEmpty(sandboxName)
                    ? this.nsPath
                    : sandboxName + this.nsPath;

                // Only the first item's parent directory is shown as the source.
                var dir = Path.GetDirectoryName(srcPathList[0]);
                this.labelInfo.Text = string.Format(LocalizedResources.FROM_TO,
                    dir,
                    currentSandboxDisplayDest);
            }
            else
            {
                var name = new FileInfo(this.srcPath).Name;
                // Checks the item name as if it were placed directly under the root, before any
                // destination is picked.
                if (!RenleniaPathHelper.IsServerAcceptable("/" + name))
                {
                    LOG.Info("Invalid chars: " + name);
                    MessageBox.Show(LocalizedResources.INVALID_PATH_CHARS);
                    this.Close();
                    return;
                }

                // The dialog is needed only when a constructor did not supply both identifier and
                // nsPath; in that case the item is also registered in UploadFiles.Instance.
                if (null == this.identifier || string.IsNullOrEmpty(this.nsPath))
                {
                    var selectForm = new UploadDestSelectForm();
                    if (selectForm.ShowDialog() != DialogResult.OK)
                    {
                        this.Close();
                        return;
                    }

                    UploadDestSelectForm.NodeData selectedNode = selectForm.SelectedNode;
                    this.identifier = new SandboxIdentifier(selectedNode.sandbox.SandboxId,
                        selectedNode.sandbox.SandboxMagic);
                    this.nsPath = selectedNode.path;
                    this.sandboxName = selectedNode.sandbox.Name;

                    if (!RenleniaPathHelper.IsRootPath(nsPath))
                    {
                        this.nsPath += "/";
                    }

                    // nsPath becomes the item's own target, e.g. "/docs/" plus "report.pdf" gives
                    // "/docs/report.pdf".
                    this.nsPath += Path.GetFileName(srcPath);
                    UploadFiles.Instance.Add(new UploadFileInfo(this.identifier, this.nsPath, srcPath, sandboxName));
                }

                var currentSandboxDisplayDest = string.IsNullOrEmpty(sandboxName)
                    ? this.nsPath
                    : sandboxName + this.nsPath;
                this.labelInfo.Text = string.Format(LocalizedResources.FROM_TO,
                    this.srcPath,
                    currentSandboxDisplayDest);
            }

            // Sizing runs first; its completion handler starts the actual upload.
            this.backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread when backgroundWorker2 ends. A cancelled run comes from
        /// FormClosed, so pending items are dropped and the form is closed if still open. An error
        /// makes the Cancel button visible again, which then acts as a retry as long as ShowError
        /// left completed false.
        /// </summary>
        private void backgroundWorker2_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                if (completed)
                {
                    RemoveWaitingUpload();
                }

                if (!this.IsDisposed)
                {
                    this.Close();
                }
                return;
            }

            if (this.IsDisposed)
            {
                return;
            }

            if (e.Error != null)
            {
                this.btnCancel.Visible = true;
                ShowError(e.Error);
                return;
            }

            // Finished uploading without any error

            completed = true;
            // isBackground chooses between the full statistics and the reduced display used when a
            // single file already existed.
            MakeUploadCompleted(isBackground);
        }

        /// <summary>
        /// Fills the final status. Only the success branch shows statistics; on failure just the OK
        /// text changes, keeping any error label set earlier.
        /// </summary>
        private void MakeUploadCompleted(bool succeeded)
        {
            if (succeeded)
            {
                if (isUploadFile)
                {
                    this.buttonShareLink.Show();
                }

                this.labelStatus.ForeColor = Color.Black;
                this.btnOK.Text = LocalizedResources.OK;
                this.labelStatus.Text =
                    String.Format(LocalizedResources.UPLOAD_COMPLETED_ITEMS,
                        totalItems, BasicUtils.ToShortFormatSize(totalSize));
                if (showOverlayIconMsg)
                {
                    this.labelOverlayIconMsg.Show();
                }

                this.progressBar.Value = this.progressBar.Maximum;

                this.labelTimeelapsed.Text = LocalizedResources.TIME_ELAPSED_LABEL;
                this.labelStatistics.Text = LocalizedResources.UPLOAD_STATISTICS_LABEL;
                this.labelAverSpeed.Text = LocalizedResources.AVERAGE_SPEED_LABEL;

                // Elapsed time is floored at one second so the speed division never uses zero.
                // Example: 30,000,000 bytes in 12 s gives 2,500,000 bytes per second; the same
                // upload in 0.4 s is shown as 30,000,000 bytes per second.
                TimeSpan span = DateTime.UtcNow - this.startTimeStamp;

                double seconds = span.TotalSeconds > 1 ? span.TotalSeconds : 1;
                double bytesPerSecond = totalSize / seconds;
                this.labelAverSpeedValue.Text = BasicUtils.ToShortFormatSize(bytesPerSecond) + LocalizedResources.PER_SECOND;
                this.labelStatisticsInfo.Text = string.Format(LocalizedResources.UPLOAD_ITEMS_STATISTICS,
                    totalItems - ignoredItems,
                    ignoredItems);

                // labelRemTimeVal is reused for elapsed time beside the TIME_ELAPSED_LABEL
                // caption. Example: 90 s gives TotalMinutes 1.5, shown as "1.5" with the minute
                // suffix; 45 s shows "45" with the second suffix.
                this.labelRemTimeVal.Text =
                    span.TotalMinutes > 1
                        ? string.Format("{0:0.##}{1}", span.TotalMinutes, LocalizedResources.MINUTE)
                        : string.Format("{0:0.##}{1}", span.TotalSeconds, LocalizedResources.SECOND);
            }
            else
            {
                this.btnOK.Text = LocalizedResources.OK;
            }
        }

        /// <summary>
        /// Turns an exception from backgroundWorker2 into an on-form message. Cases that set
        /// completed to true are final: closing no longer prompts, the retry button does nothing
        /// and FormClosed removes pending items. Connection and file-access failures leave
        /// completed false, so the Cancel button can restart the upload.
        /// </summary>
        private void ShowError(Exception e)
        {
            if (e is RemoteException)
            {
                LOG.Info("Failed to connect to server.", e);
                MakeErrorNotifyMessageWithLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                return;
            }

            // A RequestException whose code matches none of the cases below falls through to the
            // I/O check and then to the unknown-error path.
            if (e is RequestException)
            {
                RequestException re = (RequestException)e;
                if (re.ErrorCode.Equals("FailureSendingHTTPRequestException"))
                {
                    MakeErrorNotifyMessageWithLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                    completed = true;
                    return;
                }
                else if (re.ErrorCode.Equals("FileBeingLocked"))
                {
                    MakeErrorNotifyMessageWithLabel(LocalizedResources.FILE_BEING_LOCKED);
                    completed = true;
                    return;
                }
                else if (re.ErrorCode.Equals("ExceedTrafficRateException"))
                {
                    MakeErrorNotifyMessageWithLabel(LocalizedResources.NOTIFYICON_TEXT_TRAFFIC_RATE_EXHAUSTED);
                    completed = true;
                    return;
                }
                else if (re.ErrorCode.Equals("SpaceExhaustedException"))
                {
                    Preconditions.CheckNotNull(sandboxName,
                        "UploadFilesForm.ShowError(Exception e): The sandboxName should not be null where catching a SpaceExhaustedException.");
                    MakeErrorNotifyMessageWithLabel(string.Format(LocalizedResources
                        .UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_SPACE_EXHAUSTED, sandboxName));
                    completed = true;
                    return;
                }
                else if (re.ErrorCode.Equals("AccountExpiredException"))
                {
                    // The owner's name is shown only when the payload names an owner other than
                    // the current session's endpoint; otherwise the own-account message is used.
                    AccountExpiredPayload payload = AccountExpiredPayload.From(re);
                    if (payload == null || payload.owner == SyncSession.GetInstance().ApiEndpoint)
                    {
                        MakeErrorNotifyMessageWithLabel(LocalizedResources.ACCOUNT_EXPIRED_MSG);
                    }
                    else
                    {
                        var ownerDisplay = StringUtils.GetFriendlyAccoutName(payload.owner, payload.nickName);
                        var msg = string.Format(LocalizedResources.UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_ACCOUNT_EXPIRED, ownerDisplay);
                        MakeErrorNotifyMessageWithLabel(msg);
                    }
                    completed = true;
                    return;
                }
                else if (re.ErrorCode.Equals("CONNECT"))
                {
                    LOG.Info("Failed to connect to server.", re);
                    MakeErrorNotifyMessageWithLabel(LocalizedResources.FAILED_TO_CONNECT_TO_SERVER);
                    return;
                }
            }

            if (e is UnauthorizedAccessException || e is IOException)
            {
                LOG.Warn("IOException when opening file to upload.", e);
                MakeErrorNotifyMessageWithLabel(LocalizedResources.OPEN_FILE_FAILED +
                                                Environment.NewLine + e.Message);
                return;
            }

            // Unknown errors drop the pending items and are rethrown on the UI thread from the
            // RunWorkerCompleted handler.
            RemoveWaitingUpload();
            LOG.Warn("Unable to upload file, unkown error.\r\n" + e);
            throw e;
        }

        /// <summary>
        /// Removes this form's items from UploadFiles.Instance by local path, both the single path
        /// and each list entry, so entries registered in LocateDestSpaceCallback do not stay
        /// pending.
        /// </summary>
        private void RemoveWaitingUpload()
        {
            if (!string.IsNullOrEmpty(srcPath))
            {
                UploadFiles.Instance.Remove(srcPath);
            }

            if (srcPathList?.Count > 0)
            {
                foreach (var item in srcPathList)
                {
                    UploadFiles.Instance.Remove(item);
                }
            }
        }

        /// <summary>
        /// Switches the status area to the failure look; ResetUploadStatus undoes each of these
        /// changes before a retry.
        /// </summary>
        private void MakeErrorNotifyMessageWithLabel(string msg)
        {
            labelStatus.Text = LocalizedResources.SYNC_FAILED;
            labelStatus.ForeColor = Color.Red;
            labelStatus.Location = new Point(labelStatus.Location.X, 5);
            labelError.Text = msg;
            labelError.Visible = true;
            GUIHelper.SetProgressBarState(this.progressBar, GUIHelper.ProgressBarStateEnum.Error);
        }

        private void ResetUploadStatus()
        {
            labelStatus.Text = LocalizedResources.UPLOADING;
            labelStatus.ForeColor = Color.Black;
            labelStatus.Location = new Point(labelStatus.Location.X, 5);
            labelError.Text = string.Empty;
            labelError.Visible = false;
            GUIHelper.SetProgressBarState(this.progressBar, GUIHelper.ProgressBarStateEnum.Normal);
        }

        /// <summary>
        /// Worker-thread entry for the upload. isUploadFile is set here so later steps know whether
        /// a single file is being sent. A path that is neither file nor directory is reported
        /// through Preconditions.InvalidState.
        /// </summary>
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            if (srcPathList != null && srcPathList.Count > 0)
            {
                isUploadFile = false;
                ScanUploadFileList(e);
            }
            else
            {
                FileInfo srcFile = new FileInfo(this.srcPath);
                if (srcFile.Exists)
                {
                    isUploadFile = true;
                    UploadFile(this.srcPath, nsPath, srcFile.Length);
                }
                else if (Directory.Exists(this.srcPath))
                {
                    isUploadFile = false;
                    UploadDirectory(this.srcPath, nsPath, e);
                }
                else
                {
                    Preconditions.InvalidState("Trying to upload an invalid object: " + this.srcPath);
                }
            }
        }

        /// <summary>
        /// Uploads one file and updates the counters. Ignored objects are skipped and counted in
        /// ignoredItems without adding to transferredSize. If the server entry's hash matches the
        /// local content, the transfer is skipped but its bytes still count as sent. Otherwise the
        /// file goes through a ProgressReportingFilter feeding UpdateCurrentUploadReport, and
        /// failures are logged and rethrown so backgroundWorker2 ends with an error.
        /// </summary>
        private void UploadFile(string srcPath, string nsPath, long bytes)
        {
            // Progress for the new file starts at zero; the zero-byte report only refreshes the
            // display if the one-second throttle allows it.
            transferedSizeInProgress = 0;
            UpdateCurrentUploadReport(0);

            RenleniaPath path = RenleniaPath.FromObjectNotSynced(this.identifier, srcPath, nsPath);
            if (RenleniaPathHelper.IsIgnoredFSObject(path))
            {
                ignoredItems++;
                LOG.WarnFormat(RenleniaSyncOperationResources.WarnMsg_UploadingSkipped, path);
                return;
            }

            DownstreamObjectEntityBean downstreamObjectEntityBean = null;

            // Any failure while looking up the server entry is treated as no entry, so the file is
            // uploaded.
            try
            {
                downstreamObjectEntityBean = AccountApi.GetServiceEntry(path.Sandbox, path);
            }
            catch (Exception)
            {
            }

            if (null != downstreamObjectEntityBean
                && downstreamObjectEntityBean.hash != null
                && IsTargetFileExists(path, downstreamObjectEntityBean.hash))
            {
                transferredSize += bytes;
                UpdateTotalUploadedLabel();

                // For a single file the same-file message is shown through a blocking Invoke, and
                // isBackground false makes completion skip the statistics.
                if (isUploadFile)
                {
                    isBackground = false;
                    this.Invoke(new MethodInvoker(() =>
                    {
                        MakeErrorNotifyMessageWithLabel(LocalizedResources.SAME_FILE_ALREADY_EXIST);
                    }));
                }

                return;
            }

            LocalFileSyncer syncer = new ProgressReportingFilter(new Action<long>(UpdateCurrentUploadReport));
            try
            {
                syncer.Handle(path);
            }
            catch (Exception ex)
            {
                LOG.Warn("Unexpected exception when uploading file: " + nsPath, ex);
                throw;
            }

            transferredSize += bytes;
            UpdateTotalUploadedLabel();

            // Restores the success flag after a real transfer.
            if (isUploadFile)
            {
                isBackground = true;
            }
        }

        /// <summary>
        /// Uses a blocking Invoke from the worker, so the upload waits until the counter and label
        /// are updated.
        /// </summary>
        private void UpdateTotalUploadedLabel()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(DoUpdateTotalUploadedLabel));
            }
            else
            {
                DoUpdateTotalUploadedLabel();
            }
        }

        /// <summary>
        /// Each call counts one more finished item, including the call at the end of each
        /// UploadDirectory. Example: totalItems 10, transferredItems 4, totalSize 5,000,000 and
        /// transferredSize 2,000,000 show 6 items and the short form of 3,000,000 bytes remaining.
        /// </summary>
        private void DoUpdateTotalUploadedLabel()
        {
            transferredItems++;
            this.labelStatisticsInfo.Text = string.Format(LocalizedResources.UPLOADING_ITEMS_STATS,
                totalItems - transferredItems,
                BasicUtils.ToShortFormatSize(totalSize - transferredSize));
        }

        /// <summary>
        /// Creates the directory on the server before its children so they have a parent, then
        /// walks entries depth-first: files go to UploadFile, subdirectories recurse with their own
        /// namespace path. Cancellation is checked per entry; after a break the rest is skipped but
        /// the item count and isBackground are still updated.
        /// </summary>
        private void UploadDirectory(string srcPath, string nsPath, CancelEventArgs e)
        {
            AccountApi.CreateDirectory(this.identifier, nsPath, null); //mkdir
            foreach (string subPath in Directory.GetFileSystemEntries(srcPath))
            {
                if (NTFSUtils.IsReparsePoint(File.GetAttributes(subPath)))
                {
                    // Do not upload the reparse point and its children,
                    // which may result an infinity uploading. 
                    continue;
                }

                if (backgroundWorker2.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                string subNSPath = GetNSSubPath(subPath, nsPath);
                FileInfo fileInfo = new FileInfo(subPath);
                if (fileInfo.Exists)
                {
                    UploadFile(subPath, subNSPath, fileInfo.Length);
                }
                else if (Directory.Exists(subPath))
                {
                    UploadDirectory(subPath, subNSPath, e);
                }
            }

            UpdateTotalUploadedLabel();
            isBackground = true;
        }

        /// <summary>
        /// Hashes the local file at nsPath's absolute path with ContentHasher and compares the
        /// result with the given base64 hash. FileShare.ReadWrite lets the file be read while
        /// another process has it open for writing.
        /// </summary>
        private bool IsTargetFileExists(RenleniaPath nsPath, string hash)
        {
            using (var s = File.Open(nsPath.ToAbsolutePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var digest = ContentHasher.Create(s);
                digest.ProcessStream();
                return hash.Equals(digest.Digest.HashBase64);
            }
        }

        /// <summary>
        /// Joins a child name to a namespace directory with '/'; root paths fail the precondition.
        /// Example: "/docs" and C:\x\b.txt give "/docs/b.txt".
        /// </summary>
        private static String GetNSSubPath(String subSrcPath, String parentNsPath)
        {
            Preconditions.CheckArgument(!RenleniaPathHelper.IsRootPath(parentNsPath));
            return parentNsPath + "/" + Path.GetFileName(subSrcPath);
        }

        /// <summary>
        /// Marks the upload as running, so closing now asks for confirmation. intervalTimeStamp is
        /// set to zero ticks so the first progress report passes the one-second throttle. Cancel is
        /// hidden while sending; the shown code cancels only through FormClosed.
        /// </summary>
        private void StartUpload()
        {
            this.completed = false;
            this.startTimeStamp = DateTime.UtcNow;
            this.intervalTimeStamp = new DateTime(0);

            this.backgroundWorker2.RunWorkerAsync();
            this.btnCancel.Visible = false; // Disable cancel button since uploading has been started.
        }

        /// <summary>
        /// Called from the worker thread with byte deltas for the current file. Every delta is
        /// accumulated, but the display is recomputed at most once a second and posted with
        /// BeginInvoke so the upload is not blocked.
        /// </summary>
        private void UpdateCurrentUploadReport(long progress)
        {
            transferedSizeInProgress += progress;

            if (DateTime.UtcNow - intervalTimeStamp < TimeSpan.FromSeconds(1))
            {
                return;
            }

            intervalTimeStamp = DateTime.UtcNow;

            long totalTransferred = transferredSize + transferedSizeInProgress;
            TimeSpan span = DateTime.UtcNow - this.startTimeStamp;

            double seconds = span.TotalSeconds > 1 ? span.TotalSeconds : 1;
            double bytesPerSecond = totalTransferred / seconds;
            // Integer division happens before conversion to double. Example: totalSize 6,000,000,
            // transferredSize 1,000,000 and 500,000 bytes in progress after 10 s give 150,000
            // bytes per second and 1,500,000 * 100 / 6,000,000 = 25 percent.
            double totalTransferredPercent = totalTransferred * 100 / totalSize;

            // Remaining time 
            String remainingTime = null;
            if (bytesPerSecond > 0)
            {
                // Remaining time counts only finished files' bytes. Continuing the example,
                // 5,000,000 / 150,000 is about 33.3 s, shown as "33" with the seconds suffix
                // because of the int cast.
                TimeSpan remaining = TimeSpan.FromSeconds((totalSize - transferredSize) / bytesPerSecond);
                if (remaining.TotalMinutes > 1)
                {
                    remainingTime = string.Format("{0} {1:0.##}{2}",
                        LocalizedResources.REMAINING, (int)remaining.TotalMinutes, LocalizedResources.MINUTE);
                }
                else if (remaining.TotalSeconds > 1)
                {
                    remainingTime = String.Format("{0} {1:0.##}{2}",
                        LocalizedResources.REMAINING, (int)remaining.TotalSeconds, LocalizedResources.SECOND);
                }
                else
                {
                    remainingTime = LocalizedResources.NEAR_COMPLETED;
                }
            }

            // The form may close while the worker is still reporting, so disposal is checked here
            // and again when the posted delegate runs.
            if (this.IsDisposed)
            {
                return;
            }

            this.BeginInvoke(new MethodInvoker(delegate ()
            {
                if (this.IsDisposed)
                {
                    return;
                }
                this.progressBar.Style = ProgressBarStyle.Continuous;
                // The value is capped at 100 for the progress bar.
                this.progressBar.Value = totalTransferredPercent > 100 ? 100 : (int)totalTransferredPercent;

                if (bytesPerSecond > 0)
                {
                    this.labelRemTimeVal.Text = remainingTime;
                    this.labelAverSpeedValue.Text = BasicUtils.ToShortFormatSize(bytesPerSecond) + LocalizedResources.PER_SECOND;
                }
                else
                {
                    labelRemTimeVal.Text = LocalizedResources.CALCULATING;
                    labelAverSpeedValue.Text = LocalizedResources.CALCULATING;
                }
            }));
        }

        /// <summary>
        /// Stops a running upload and clears pending items when the close was confirmed or the
        /// upload had ended. A cancelled run later reaches backgroundWorker2_Completed, which
        /// removes pending items too.
        /// </summary>
        private void UploadFilesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (backgroundWorker2.IsBusy)
            {
                backgroundWorker2.CancelAsync();
            }

            if (completed)
            {
                RemoveWaitingUpload();
            }
        }

        /// <summary>
        /// A close during an upload needs confirmation; No keeps the form open, Yes sets completed
        /// so FormClosed and the cancelled worker clean up.
        /// </summary>
        private void UploadFilesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (completed)
            {
                return;
            }

            if (MessageBox.Show(LocalizedResources.CONFIRM_CANCEL_UPLOAD,
                    LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) !=
                DialogResult.Yes)
            {
                e.Cancel = true;
            }
            else
            {
                completed = true;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Visible only after an error, this button retries: it clears the counters, resets the
        /// status area and starts backgroundWorker2 again, but only if ShowError left completed
        /// false. ignoredItems and the totals from the first scan are kept.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (!completed)
            {
                transferredItems = 0;
                transferredSize = 0;

                ResetUploadStatus();
                StartUpload();
            }
        }

        /// <summary>
        /// Resolves the namespace path in the sandbox matching identifier, closes this window, then
        /// opens the link-sharing window modally. The button appears only after a successful
        /// single-file upload, when completed is true, so closing does not prompt.
        /// </summary>
        private void BtnShareLink_Click(object sender, EventArgs e)
        {
            var nsPath = RenleniaPath.FromRenleniaPath(SandboxRegistry.Instance.FindContextById(this.identifier.ID).Name, this.nsPath);
            this.Close();
            DialogResult rslt = new PubByLinkWindow(nsPath).ShowDialog();
        }

        /// <summary>
        /// Disposes designer components; the background workers are not added to components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-created controls. labelRemTimeVal shows remaining time during upload and
        /// elapsed time afterwards; labelStatisticsInfo shows remaining items during upload and
        /// final counts afterwards.
        /// </summary>
        private ProgressBar progressBar;
        private Button btnOK;
        private Label labelInfo;
        private Label labelStatus;
        private Label labelStatistics;
        private Label labelTimeelapsed;
        private Label labelStatisticsInfo;
        private Label labelAverSpeed;
        private Label labelAverSpeedValue;
        private Panel panel1;
        private Button btnCancel;
        private Label labelError;
        private Label labelOverlayIconMsg;
        private Button buttonShareLink;
        private Label labelRemTimeVal;

        /// <summary>
        /// Designer layout. Besides placing controls it wires Load to LocateDestSpaceCallback,
        /// which starts the whole flow, and the closing events that handle cancellation. The
        /// progress bar starts in marquee style until the first progress report switches it to
        /// continuous.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(UploadFilesForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnOK = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
            this.labelRemTimeVal = new System.Windows.Forms.Label();
            this.labelTimeelapsed = new System.Windows.Forms.Label();
            this.labelStatistics = new System.Windows.Forms.Label();
            this.labelAverSpeed = new System.Windows.Forms.Label();
            this.labelStatisticsInfo = new System.Windows.Forms.Label();
            this.labelAverSpeedValue = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelOverlayIconMsg = new System.Windows.Forms.Label();
            this.labelError = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.buttonShareLink = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // labelInfo
            // 
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.AutoEllipsis = true;
            this.labelInfo.Name = "labelInfo";
            // 
            // labelRemTimeVal
            // 
            resources.ApplyResources(this.labelRemTimeVal, "labelRemTimeVal");
            this.labelRemTimeVal.Name = "labelRemTimeVal";
            // 
            // labelTimeelapsed
            // 
            resources.ApplyResources(this.labelTimeelapsed, "labelTimeElapsed");
            this.labelTimeelapsed.Name = "labelTimeElapsed";
            // 
            // labelStatistics
            // 
            resources.ApplyResources(this.labelStatistics, "labelStatistics");
            this.labelStatistics.Name = "labelStatistics";
            // 
            // labelAverSpeed
            // 
            resources.ApplyResources(this.labelAverSpeed, "labelAverageSpeed");
            this.labelAverSpeed.Name = "labelAverageSpeed";
            // 
            // labelStatisticsInfo
            // 
            resources.ApplyResources(this.labelStatisticsInfo, "labelTransUpload");
            this.labelStatisticsInfo.Name = "labelTransUpload";
            // 
            // labelAverSpeedValue
            // 
            resources.ApplyResources(this.labelAverSpeedValue, "labelAverageSpeedValue");
            this.labelAverSpeedValue.Name = "labelAverageSpeedValue";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.labelOverlayIconMsg);
            this.panel1.Controls.Add(this.labelError);
            this.panel1.Controls.Add(this.labelStatus);
            this.panel1.Name = "panel1";
            // 
            // labelOverlayIconMsg
            // 
            resources.ApplyResources(this.labelOverlayIconMsg, "labelOverlayIconMsg");
            this.labelOverlayIconMsg.Name = "labelOverlayIconMsg";
            // 
            // labelError
            // 
            resources.ApplyResources(this.labelError, "labelError");
            this.labelError.ForeColor = System.Drawing.Color.Red;
            this.labelError.Name = "labelError";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // buttonShareLink
            // 
            resources.ApplyResources(this.buttonShareLink, "pubByLinkButton");
            this.buttonShareLink.Name = "pubByLinkButton";
            this.buttonShareLink.UseVisualStyleBackColor = true;
            this.buttonShareLink.Click += new System.EventHandler(this.BtnShareLink_Click);
            // 
            // UploadFilesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonShareLink);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelAverSpeedValue);
            this.Controls.Add(this.labelStatisticsInfo);
            this.Controls.Add(this.labelAverSpeed);
            this.Controls.Add(this.labelStatistics);
            this.Controls.Add(this.labelTimeelapsed);
            this.Controls.Add(this.labelRemTimeVal);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "UploadFilesForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UploadFilesForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UploadFilesForm_FormClosed);
            this.Load += new System.EventHandler(this.LocateDestSpaceCallback);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region internal class

        /// <summary>
        /// Scan result handed from backgroundWorker1 to its completion handler through e.Result.
        /// </summary>
        private class ProgressResult
        {
            public int FileCount;
            public long TotalSize;

            public ProgressResult(int fileCount, long totalSize)
            {
                this.FileCount = fileCount;
                this.TotalSize = totalSize;
            }
        }

        #endregion
    }
}
