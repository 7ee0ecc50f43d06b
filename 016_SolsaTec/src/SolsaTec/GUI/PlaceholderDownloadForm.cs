/*
 * Downloads the content behind placeholder files, for one file, one folder tree, or a mixed set of
 * files and folders, while showing progress in a small window. Two BackgroundWorkers run in
 * sequence and share _eventsQueue. The scan worker walks the paths, turns each placeholder into a
 * DownstreamObjectCommand and adds up the byte total. When the scan completes, a disk-space check
 * starts the download worker. It drains the queue, trying a matching local copy, then a LAN peer,
 * then the server. Failures can re-queue the current command, and closing the form cancels both
 * workers and raises DownloadFinished.
 */
using App.Resources;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Downstream;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SolsaTec.LANSync;
using SolsaTec.LANSync.Client;
using SolsaTec.Placeholder;
using SolsaTec.Shared;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Models.ShellNamespace;
using SyvoNor.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;
namespace SolsaTec.GUI
{
    // Placeholder 下载窗口
    public class PlaceholderDownloadForm : Form
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(PlaceholderDownloadForm));

        /// <summary>
        /// Cap on automatic re-queues after a server 500 in HandleDownloadError; _retryCount is not
        /// reset anywhere in this class, so the cap applies to the whole life of the form.
        /// </summary>
        private const int MaxRetryCount = 3;
        /// <summary>
        /// Pause applied before each file when the download worker was started with the argument
        /// true, which only the retry paths pass.
        /// </summary>
        private const int ErrorRetryIntervalMs = 3000;
        private int _retryCount = 0;

        /// <summary>
        /// Files to scan; stays null in Folder mode, and EventsHandlingWorker_DoWork skips a null
        /// list.
        /// </summary>
        private readonly List<string> _downloadFiles;
        /// <summary>
        /// Folders to scan recursively; stays null in File mode.
        /// </summary>
        private readonly List<string> _downloadDirs;
        /// <summary>
        /// Volatile because these paths are written on worker threads and read on the UI thread by
        /// the progress, error and closing handlers.
        /// </summary>
        private volatile string _directoryPath;
        /// <summary>
        /// Updated by the download worker for every dequeued command, so after a folder run it
        /// names the last file attempted, not the one passed in.
        /// </summary>
        private volatile string _currentFilePath;
        /// <summary>
        /// Filled directly by TryDequeue, so it still holds the failing command when
        /// HandleDownloadError or the retry button re-enqueues it.
        /// </summary>
        private DownstreamObjectCommand _currentDownstreamObjectCommand;
        /// <summary>
        /// Bytes of the current file received so far; reset per file, but preset to the cache file
        /// length when a server download resumes, so percentages continue from the resumed point.
        /// </summary>
        private long _currentDownstreamedBytes = 0;
        private readonly FileOpenType _fileOpenType;
        private readonly BackgroundWorker _eventsHandlingWorker;
        private readonly BackgroundWorker _downloadWorker;
        /// <summary>
        /// Total bytes and tick count at the last throttled UI refresh; the difference to the
        /// current values gives the speed.
        /// </summary>
        private long _progressReportedSize = 0;
        private long _progressReportedTime = 0;
        /// <summary>
        /// Running byte total across all files, added only on the UI thread in
        /// DownloadFolderWorker_ProgressChanged.
        /// </summary>
        private long _totalDownloadedBytes = 0;
        /// <summary>
        /// Commands queued by the scan, compared with _downloadedFilesCount at close to decide
        /// whether DownloadFinished reports success.
        /// </summary>
        private int _eventsCount = 0;
        private int _downloadedFilesCount = 0;
        /// <summary>
        /// Sum of the sizes of all queued commands; it is the target for the disk-space check and
        /// the denominator of the overall progress.
        /// </summary>
        private long _totalDownloadingBytes;
        private readonly DownloadMode _downloadMode;
        /// <summary>
        /// Hand-off between the scan worker (producer) and the download worker (consumer); retries
        /// put a command back at the tail.
        /// </summary>
        private readonly ConcurrentQueue<DownstreamObjectCommand> _eventsQueue;
        /// <summary>
        /// When set, the scan pins the folders it visits, and FinishDownload pins the downloaded
        /// file in File mode.
        /// </summary>
        private readonly bool _pinToDisk;
        //这个属性影响是否会显示取消下载的警告对话框。单独调用下载接口时，一般外面已经显示了对话框，所以不需要再弹一次
        private bool _shouldDisplayCancelDownloadQuery = true;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar;
        private ExLabel infoLbl;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label currentInfoLbl;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label speedLbl;
        private System.Windows.Forms.Label infoHeaderLbl;
        private System.Windows.Forms.ProgressBar totalProgressBar;
        private ExLabel mainInfoLbl;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label downloadedInfoLbl;
        private System.Windows.Forms.Panel footerPanel;
        private System.Windows.Forms.Panel pathsAreaPnl;
        private System.Windows.Forms.Label totalInfoLbl;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Button retryBtn;

        public event EventHandler<PlaceholderDownloadFinishedEventArgs> DownloadFinished;

        /// <summary>
        /// Compress mode comes from a CompressDataModel and covers any mix of files and folders;
        /// the mode decides layout, what happens on completion and which entry is removed from
        /// PlaceholderDownloadManager on close.
        /// </summary>
        private enum DownloadMode
        {
            File = 0,
            Folder = 1,
            Compress = 2,
        }

        /// <summary>
        /// Shared setup for every public constructor: builds the controls, creates both workers and
        /// attaches their handlers before the mode-specific fields are set.
        /// </summary>
        private PlaceholderDownloadForm(bool pinToDisk)
        {
            InitializeComponent();
            this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            _eventsQueue = new ConcurrentQueue<DownstreamObjectCommand>();
            _eventsHandlingWorker = new BackgroundWorker();
            _downloadWorker = new BackgroundWorker();
            _pinToDisk = pinToDisk;

            InitializeEventsHandlingWorker();
            InitializeDownloadDirWorker();
        }

        /// <summary>
        /// Takes the file and folder lists straight from the model; the model must report IsValid.
        /// </summary>
        public PlaceholderDownloadForm(CompressDataModel compressDataModel) : this(compressDataModel.PinToDisk)
        {
            Preconditions.CheckNotNull(compressDataModel, "compressDataModel should not be null.");
            Preconditions.CheckArgument(compressDataModel.IsValid, "compress data has not been initialized yet.");

            _downloadMode = DownloadMode.Compress;
            _downloadFiles = compressDataModel.CompressFiles;
            _downloadDirs = compressDataModel.CompressFolders;
            // A single file with no folders gets the compact single-file layout. The
            // null-conditional makes a null folder list fail this test and fall to the else
            // branch.
            if (_downloadFiles?.Count == 1 && _downloadDirs?.Count == 0)
            {
                ShowFooterPanel();
                _currentFilePath = _downloadFiles.First();
                infoLbl.Text = Path.GetFileName(_currentFilePath);
                toolTip.SetToolTip(infoLbl, infoLbl.Text);
            }
            else
            {
                // The header names the first folder if there is one, else the first file; for
                // folders {"D:\\a\\b"} and files {"x.txt"} it shows "b".
                mainInfoLbl.Text = Path.GetFileName(_downloadDirs.Count != 0 ? _downloadDirs.First() : _downloadFiles.First());
                toolTip.SetToolTip(mainInfoLbl, mainInfoLbl.Text);
            }
        }

        /// <summary>
        /// Folder mode keeps the path in _directoryPath so FormClosing can remove that entry from
        /// PlaceholderDownloadManager.
        /// </summary>
        public PlaceholderDownloadForm(string folderPath, bool pinToDisk) : this(pinToDisk)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(folderPath), "_folderPath should not be null.");

            _downloadMode = DownloadMode.Folder;
            _directoryPath = folderPath;
            _downloadDirs = new List<string> { folderPath };
            mainInfoLbl.Text = Path.GetFileName(folderPath);
            toolTip.SetToolTip(mainInfoLbl, mainInfoLbl.Text);
        }

        /// <summary>
        /// File mode: openType is used by DownloadFolderWorker_RunWorkerCompleted to open the file
        /// once it is local.
        /// </summary>
        public PlaceholderDownloadForm(string filePath, FileOpenType openType, bool pinToDisk) : this(pinToDisk)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(filePath), "_filePath should not be null.");

            _downloadMode = DownloadMode.File;
            ShowFooterPanel();
            _currentFilePath = filePath;
            _fileOpenType = openType;
            _downloadFiles = new List<string> { filePath };
            infoLbl.Text = Path.GetFileName(filePath);
            toolTip.SetToolTip(infoLbl, infoLbl.Text);
        }

        /// <summary>
        /// Lets a caller close the form while workers run without the confirmation box; the
        /// FormClosing handler still cancels the workers and raises DownloadFinished.
        /// </summary>
        public void CancelDownloadWithoutConfirm()
        {
            _shouldDisplayCancelDownloadQuery = false;
            this.Close();
        }

        private void InitializeDownloadDirWorker()
        {
            _downloadWorker.WorkerReportsProgress = true;
            _downloadWorker.WorkerSupportsCancellation = true;

            _downloadWorker.DoWork += DownloadFolderWorker_DoWork;
            _downloadWorker.ProgressChanged += DownloadFolderWorker_ProgressChanged;
            _downloadWorker.RunWorkerCompleted += DownloadFolderWorker_RunWorkerCompleted;
        }

        private void InitializeEventsHandlingWorker()
        {
            _eventsHandlingWorker.WorkerReportsProgress = true;
            _eventsHandlingWorker.WorkerSupportsCancellation = true;

            _eventsHandlingWorker.DoWork += EventsHandlingWorker_DoWork;
            _eventsHandlingWorker.ProgressChanged += EventsHandlingWorker_ProgressChanged;
            _eventsHandlingWorker.RunWorkerCompleted += EventsHandlingWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Explicit files are scanned before folders. Setting e.Cancel here makes
        /// RunWorkerCompleted see Cancelled, which takes the early-return path.
        /// </summary>
        private void EventsHandlingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_downloadFiles != null)
            {
                HandleDownloadFiles(_downloadFiles);
            }

            if (_downloadDirs != null)
            {
                HandleDownloadDirs(_downloadDirs);
            }
            e.Cancel = _eventsHandlingWorker.CancellationPending;
        }

        /// <summary>
        /// Recurses depth first, handling subfolders before the files at each level. Folders that
        /// do not exist or are reparse points are not entered, and the cancel flag is checked
        /// before each entry so a close stops the walk quickly.
        /// </summary>
        private void HandleDownloadDirs(IEnumerable<string> dirs)
        {
            foreach (var item in dirs)
            {
                if (_eventsHandlingWorker.CancellationPending)
                {
                    return;
                }
                if (Directory.Exists(item))
                {
                    var attributes = File.GetAttributes(item);
                    if (!NTFSUtils.IsReparsePoint(attributes))
                    {
                        // Each visited folder gets the pin flag before its children are scanned.
                        if (_pinToDisk)
                        {
                            var r = ItemPinHelper.SetPinFlag(item, true);
                        }
                        HandleDownloadDirs(Directory.GetDirectories(item));
                        HandleDownloadFiles(Directory.GetFiles(item));
                    }
                }
            }
        }

        /// <summary>
        /// Only placeholders become download commands. Files whose sandbox context is missing or
        /// not finished initialising are skipped silently, and local files are only touched for pin
        /// bookkeeping.
        /// </summary>
        private void HandleDownloadFiles(IEnumerable<string> files)
        {
            foreach (var item in files)
            {
                if (_eventsHandlingWorker.CancellationPending)
                {
                    return;
                }
                if (File.Exists(item))
                {
                    if (EvroTorPlaceholder.IsPlaceholder(item))
                    {
                        var context = SandboxRegistry.Instance.FindContextByPath(item);
                        if (context == null || context.InitFinished == false)
                        {
                            continue;
                        }
                        EvroTorPlaceholder nsPlaceholder;

                        try
                        {
                            // If reading the placeholder data fails as corrupted, a rebuild from
                            // the sandbox-relative path is attempted; a null result is handled
                            // just below.
                            nsPlaceholder = EvroTorPlaceholder.Read(item);
                        }
                        catch (PlaceholderDataCorruptedException)
                        {
                            logger.Warn("Preplaceholder data restore of file " + item + "failed, trying ...");
                            nsPlaceholder = RewriteToPlaceholderTask.RestorePlaceholderData(RenleniaPath.FromAbsolutePath(context.Name, item));
                        }

                        // Unusable placeholder data is fatal only in File mode. The exception
                        // becomes e.Error in EventsHandlingWorker_RunWorkerCompleted, which shows
                        // the corrupted-data message and reports failure. In folder and compress
                        // runs the file is skipped.
                        if (nsPlaceholder == null)
                        {
                            //预览文件
                            if (_downloadMode == DownloadMode.File)
                            {
                                throw new PlaceholderDataCorruptedException();
                            }
                            continue;
                        }
                        var command = nsPlaceholder.ToCommand(context.Name);
                        _eventsQueue.Enqueue(command);

                        // Interlocked keeps the totals consistent, because the UI thread reads
                        // them while the scan is still adding to them.
                        long totalSizeToDownload = Interlocked.Add(ref _totalDownloadingBytes, command.Size);

                        Interlocked.Add(ref _eventsCount, 1);

                        // The progress value carries the running file count, not a percentage;
                        // EventsHandlingWorker_ProgressChanged reads it that way.
                        _eventsHandlingWorker.ReportProgress(_eventsCount);
                    }
                    else
                    {
                        // For already-local files under pinning, the file the form was opened for
                        // gets the pin flag; any other file has its pin ADS removed if present,
                        // otherwise it is touched.
                        if (_pinToDisk)
                        {
                            if (item.Equals(_currentFilePath, StringComparison.OrdinalIgnoreCase))
                            {
                                var r = ItemPinHelper.SetPinFlag(item, true);
                            }
                            else
                            {
                                if (ItemPinHelper.IsPinAdsExists(item))
                                {
                                    ItemPinHelper.RemovePinAds(item);
                                }
                                else
                                {
                                    var r = ItemPinHelper.Touch(item);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows the file count and the downloaded/total byte sizes while scanning; the downloaded
        /// part stays zero because the download worker has not started yet.
        /// </summary>
        private void EventsHandlingWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int totalFiles = e.ProgressPercentage;
            totalInfoLbl.Text = string.Format(LocalizedResources.TOTAL_FILES_NEED_DOWNLOAD, totalFiles);

            downloadedInfoLbl.Text = BasicUtils.ToShortFormatSize(_totalDownloadedBytes)
                                     + "/"
                                     + BasicUtils.ToShortFormatSize(_totalDownloadingBytes);
        }

        /// <summary>
        /// Runs on the UI thread after the scan. An error reports failure at once, while success
        /// switches the overall bar from marquee to continuous and hands over to the download
        /// phase.
        /// </summary>
        private void EventsHandlingWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The scan is cancelled only by closing the form, which has already raised
            // DownloadFinished.
            if (e.Cancelled)
            {
                logger.Info("Get file count has been cancelled.");
                return;
            }

            if (e.Error != null)
            {
                HandleDownloadError(e.Error);
                FinishForm(false);
                return;
            }

            totalProgressBar.Style = ProgressBarStyle.Continuous;
            infoHeaderLbl.Text = LocalizedResources.DOWNLOADING + "...";
            totalInfoLbl.Text = string.Format(LocalizedResources.TOTAL_FILES_NEED_DOWNLOAD, _eventsCount);

            // The download worker may start here at once or only after a cache cleanup; if nothing
            // is queued at this point, the footer area is hidden.
            CheckDiskSpaceAndDownload();
            if (_eventsQueue.IsEmpty)
            {
                HideFooterPanel();
            }
        }

        /// <summary>
        /// Each pass dequeues one command and tries sources in a fixed order: zero-size shortcut,
        /// matching local copy, LAN peer, then server. An exception ends the run and goes through
        /// HandleDownloadError. A command for which the server returns false without cancellation
        /// is dropped, and the loop moves to the next one.
        /// </summary>
        private void DownloadFolderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (_eventsQueue.TryDequeue(out _currentDownstreamObjectCommand))
            {
                if (_downloadWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (_currentDownstreamObjectCommand != null)
                {
                    //下载一个文件之前清零，否则取消下载之后进度条不再更新
                    _currentFilePath = _currentDownstreamObjectCommand.RenleniaPath.ToAbsolutePath();
                    _currentDownstreamedBytes = 0;
                    // A file deleted after the scan is skipped and not counted as downloaded.
                    if (!File.Exists(_currentFilePath))
                    {
                        logger.Info("Current file had been deleted, skipping: " + _currentFilePath + StringTable.DecodeString(96124));
                        continue;
                    }
                    // The argument is null on the first run from CheckDiskSpaceAndDownload and
                    // true on runs started by a retry; on those runs every dequeued command waits
                    // ErrorRetryIntervalMs first.
                    if (e.Argument != null)
                    {
                        // 第一次不报错
                        if ((bool)e.Argument)
                        {
                            logger.Info(string.Format("Waiting to redownload file, attemp count {0}: {1}", _retryCount, _currentDownstreamObjectCommand.RenleniaPath));

                            Thread.Sleep(ErrorRetryIntervalMs);
                        }
                    }
                    // In File mode the result is the path to open once the run completes.
                    if (_downloadMode == DownloadMode.File)
                    {
                        e.Result = _currentFilePath;
                    }

                    // An empty file needs no content, so only its placeholder ADS is removed and
                    // it counts as done.
                    if (_currentDownstreamObjectCommand.Size == 0)
                    {
                        EvroTorPlaceholder.DeletePlaceholderAds(_currentFilePath);
                        _downloadedFilesCount++;
                        continue;
                    }

                    if (TryDownloadFileFromPreviousVersion(_currentDownstreamObjectCommand, e))
                    {
                        _downloadedFilesCount++;
                        continue;
                    }
                    // Checked again after each source attempt so a close during one source does
                    // not start the next.
                    if (_downloadWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Prefers the machine named in the command and falls back to the most
                    // up-to-date synced peer for the event; a null peer makes the peer step return
                    // false.
                    var context = SandboxRegistry.Instance.FindContext(_currentDownstreamObjectCommand.RenleniaPath.Sandbox);
                    var srcPeer = context.NSPeerContainer.Get(_currentDownstreamObjectCommand.SrcMachineName);
                    if (srcPeer == null)
                    {
                        srcPeer = context.NSPeerContainer.GetMostUpToDateSyncedPeer(_currentDownstreamObjectCommand.EventID);
                    }

                    if (TryDownloadFileFromPeer(_currentDownstreamObjectCommand, srcPeer, e))
                    {
                        _downloadedFilesCount++;
                        continue;
                    }
                    if (_downloadWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    if (TryDownloadFileFromServer(_currentDownstreamObjectCommand, e))
                    {
                        _downloadedFilesCount++;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Looks for an object already in local storage with the same SHA-256 and size, falling
        /// back to the original hash and size from ExAttr when set. A candidate is used only if it
        /// exists, matches the database and is not itself a placeholder; it is copied to a temp
        /// file and moved into place.
        /// </summary>
        private bool TryDownloadFileFromPreviousVersion(DownstreamObjectCommand command, DoWorkEventArgs doWorkEventArgs)
        {
            if (command.Size <= 0)
            {
                // Reached only when called with a non-positive size: true counts the file as done
                // and leaves the placeholder as is.
                return true; //保存现有的placeholder
            }

            bool origSha256HashMatched = false;
            var reusableObjects = DownstreamWriter.FindSameObjects(command.SHA256HashBase64, command.Size, command.RenleniaPath);
            if (reusableObjects.Count == 0 && command.ExAttr != null)
            {
                if (command.ExAttr.IsOrigObjectSet)
                {
                    // 通过orig object查询
                    reusableObjects = DownstreamWriter.FindSameObjects(command.ExAttr.OrigSHA256HashBase64, command.ExAttr.OrigSize, command.RenleniaPath);
                    // This flag only marks the debug log line; the copy works the same for either
                    // hash.
                    origSha256HashMatched = true;
                }
            }
            if (reusableObjects.Count == 0)
            {
                return false;
            }

            foreach (RenleniaObject orig in reusableObjects)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"FILE TO DOWNLOAD: {orig.NsPath} {(origSha256HashMatched ? " (orig)" : "")}");
                }
                try
                {
                    var p = orig.NsPath.ToAbsolutePath();
                    if (!File.Exists(p))
                    {
                        continue;
                    }
                    //check db
                    if (DownstreamProcessor.IsFileSameAsDB(orig) == false)
                    {
                        continue;
                    }
                    if (EvroTorPlaceholder.IsPlaceholder(p) == true)
                    {
                        continue;
                    }
                    using (var fs = File.OpenRead(p))
                    {
                        // The copy goes to a fresh temp file first, so the placeholder stays
                        // untouched until FinishDownload moves complete content over it.
                        string temp = UserDataPathHelper.GetNewTempFileName(command.Size);
                        using (var tempStream = File.OpenWrite(temp))
                        {
                            CopyStreamWithProgressReported(fs, tempStream, command.Size);
                            // On cancellation this returns false; the caller's next
                            // CancellationPending check then ends the run as cancelled.
                            doWorkEventArgs.Cancel = _downloadWorker.CancellationPending;
                            if (_downloadWorker.CancellationPending)
                            {
                                return false;
                            }
                        }
                        FinishDownload(temp, command.RenleniaPath);
                    }
                    return true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Unauthorized access to object from db: " + orig.NsPath, ex);
                    }
                }
                catch (IOException ex)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("IOException to read object from local: " + orig.NsPath, ex);
                    }
                }
            }

            // Read and access errors on one candidate only move on to the next, and when none
            // works the caller goes on to the peer and server steps.
            return false; //catch到IOException，UnauthorizedAccessException尝试在服务器上搜寻文件
        }

        /// <summary>
        /// Fetches the file from a LAN peer into a temp file. Any failure is logged and returns
        /// false so the server step runs next, and a peer that answers with a non-success code is
        /// marked unavailable.
        /// </summary>
        private bool TryDownloadFileFromPeer(DownstreamObjectCommand command, NSPeer srcPeer, DoWorkEventArgs doWorkEventArgs)
        {
            // When ShowNotifications on the sync session is off, the peer step is skipped and the
            // file comes from the server.
            if (!SyncSession.GetInstance().ShowNotifications)
            {
                return false;
            }

            if (command.Size <= 0)
            {
                return true; //保存现有的placeholder
            }

            if (srcPeer == null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("File is not available on peer: " + command.RenleniaPath);
                }
                return false; // 找不到对应的peer，则转到下一步，在服务器上搜寻文件
            }

            var context = SandboxRegistry.Instance.FindContext(command.RenleniaPath.Sandbox);

            try
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Getting file from peer {command.RenleniaPath} from {srcPeer.LocalIP}");
                }
                LANSyncClient client = new LANSyncClient(context, srcPeer);
                GetFileResult fileResult = client.GetFile(command);

                if (fileResult.ReturnCode != LANSyncHeader.MsgCode.GET_FILE_SUCCESS)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Cannot fetch file {srcPeer} from peer, code: {fileResult.ReturnCode}");
                    }
                    srcPeer.IsAvailable = false;
                    return false;
                }

                // The temp file is sized from the size the peer reports, while progress
                // percentages use the command size.
                string temp = UserDataPathHelper.GetNewTempFileName(fileResult.Size);
                using (var tempStream = File.OpenWrite(temp))
                {
                    using (Stream source = fileResult.Stream)
                    {
                        CopyStreamWithProgressReported(source, tempStream, command.Size);
                        doWorkEventArgs.Cancel = _downloadWorker.CancellationPending;
                        if (_downloadWorker.CancellationPending)
                        {
                            return false;
                        }

                        // The peer's declared size must equal the bytes written; a mismatch throws
                        // and is caught below, so the file falls through to the server.
                        if (fileResult.Size != tempStream.Length)
                        {
                            throw new LANSyncPeerMisbehavingException(string.Format("Receving from peer failed, get size mismatch, expect: {0}, actually: {1}", fileResult.Size, tempStream.Length));
                        }
                    }
                }
                FinishDownload(temp, command.RenleniaPath);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format("Downloading file {0} from {1} succeed", command.RenleniaPath, srcPeer));
                }
                return true;
            }
            catch (IOException ex)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format("Faield to get file {0} from {1}", command.RenleniaPath, srcPeer), ex);
                }
                return false;
            }
            catch (CryptographicException ex)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Failed to communicate with one peer. " + srcPeer, ex);
                }
                return false;
            }
            catch (SocketException ex)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Connecting with peer " + srcPeer + " failed.", ex);
                }
                return false;
            }
            catch (LANSyncPeerMisbehavingException ex)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Fetch file with peer " + srcPeer + " failed.", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads into a per-command cache file that survives between attempts, so an
        /// interrupted transfer resumes. With a 10 MB object and 4 MB cached, the range starts at 4
        /// MB and 6 MB are appended. A complete cache is moved into place without a request, and an
        /// oversized one is deleted and reported as an IOException.
        /// </summary>
        private bool TryDownloadFileFromServer(DownstreamObjectCommand command, DoWorkEventArgs doWorkEventArgs)
        {
            if (command.Size <= 0)
            {
                return true; //保存现有的placeholder
            }

            string cachePath = DownstreamWriter.GetDownloadCachePath(command);

            GetRange range = null;
            bool isRange = false;
            if (File.Exists(cachePath))
            {
                _currentDownstreamedBytes = new FileInfo(cachePath).Length;
                if (_currentDownstreamedBytes == command.Size)
                {
                    logger.Info(string.Format("File content is identical to that on server, no need to download {0}", command));
                    FinishDownload(cachePath, command.RenleniaPath);
                    return true;
                }
                else if (_currentDownstreamedBytes > command.Size)
                {
                    string msg = string.Format("IO exception, currentDownstreamedBytes size is {0}, which is greater than remote obj({1}).", _currentDownstreamedBytes, command.Size);
                    _currentDownstreamedBytes = 0;
                    IOUtils.DeleteFileQuietly(cachePath);
                    throw new IOException(msg);
                }
                else if (_currentDownstreamedBytes > 0)
                {
                    range = new GetRange(_currentDownstreamedBytes, command.Size);
                    logger.Info(string.Format("File already exists, using Range header since range is: {0}", range.Start));
                }
            }

            // 现数据未能满足要求, 需要下载

            long remainingBytes = command.Size - _currentDownstreamedBytes;
            // True when less than 4 GiB remain; for 5 GiB remaining it is false. The flag is
            // passed to AccountApi.Download as is.
            bool isMobile = remainingBytes < 4L * 1024 * 1024 * 1024;

            // Space is checked only for the bytes still missing, not the whole object.
            DownstreamWriter.EnsureEnoughSpace(remainingBytes, cachePath);
            // Append mode keeps the cached prefix, and the response is written after it.
            using (var input = AccountApi.Download(command.RenleniaPath, 0, command.Version, ref isRange, range, isMobile))
            using (var inputFilter = AccountApi.DownloadFilter(input))
            using (var fs = File.Open(cachePath, FileMode.Append, FileAccess.Write, FileShare.None))
            {
                CopyStreamWithProgressReported(inputFilter, fs, command.Size);
            }

            // Completion is judged by file length alone. An incomplete cache file is not deleted,
            // so the next attempt resumes from its length.
            bool completed = new FileInfo(cachePath).Length == command.Size;
            if (completed)
            {
                FinishDownload(cachePath, command.RenleniaPath);
            }
            doWorkEventArgs.Cancel = _downloadWorker.CancellationPending;

            // A cancelled or incomplete transfer reports false. On cancellation the loop stops
            // and the worker ends as cancelled.
            return completed && !doWorkEventArgs.Cancel;
        }

        /// <summary>
        /// Copies in 128 KiB chunks until end of stream or cancellation. It reports progress as
        /// bytesSoFar*100/size, so 3 MiB of 12 MiB gives 25, plus a tuple of size, bytes so far and
        /// chunk length. Callers return before reaching this with a non-positive size, which keeps
        /// the division valid.
        /// </summary>
        private void CopyStreamWithProgressReported(Stream inputStream, Stream outputStream, long remoteFileSize)
        {
            byte[] buffer = new byte[128 * 1024];
            int bytesRead;
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0 && !_downloadWorker.CancellationPending)
            {
                outputStream.Write(buffer, 0, bytesRead);
                _currentDownstreamedBytes += bytesRead;
                int progress = (int)(_currentDownstreamedBytes * 100 / remoteFileSize);
                _downloadWorker.ReportProgress(progress,
                    new Tuple<long, long, int>(remoteFileSize, _currentDownstreamedBytes,
                        bytesRead));
            }
        }

        /// <summary>
        /// Replaces the placeholder at the target path with the downloaded content and restores its
        /// timestamps and read-only flag from the database record. The finally block always deletes
        /// the source, so a failed move leaves neither temp nor cache file behind.
        /// </summary>
        private void FinishDownload(string source, RenleniaPath renleniaPath)
        {
            RenleniaObject obj = RenleniaObjectDAO.GetObject(renleniaPath);
            FileInfo fileInfo = new FileInfo(renleniaPath.ToAbsolutePath());
            var isReadOnly = fileInfo.IsReadOnly;
            try
            {
                // The read-only flag is cleared so the move can overwrite the target, and it is
                // set again afterwards.
                if (isReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
                var target = renleniaPath.ToAbsolutePath();
                // In File mode with pinning, the pin flag is set on the source so it travels with
                // the moved file; otherwise any pin ADS on the target is removed before it is
                // overwritten.
                if (_pinToDisk && _downloadMode == DownloadMode.File)
                {
                    ItemPinHelper.SetPinFlag(source, true);
                }
                else
                {
                    var r = ItemPinHelper.RemovePinAds(renleniaPath.ToAbsolutePath());
                }
                IOUtils.MoveFile(source, target, true);
                // The parent folder is notified so Explorer refreshes the item's state.
                ShellHelper.NotifyShellItemChange(renleniaPath.GetParent());

                if (obj != null)
                {
                    // The database stores creation and modification times as UTC ticks; they
                    // replace the times the move would otherwise leave.
                    File.SetCreationTimeUtc(target, new DateTime(obj.CreateTime, DateTimeKind.Utc));
                    File.SetLastWriteTimeUtc(target, new DateTime(obj.ModifiedTime, DateTimeKind.Utc));
                }
                if (isReadOnly)
                {
                    fileInfo.IsReadOnly = true;
                }
            }
            finally
            {
                IOUtils.DeleteFileQuietly(source);
            }
        }

        /// <summary>
        /// Turns remaining ticks into localized text. Negative input gives an empty string, and
        /// under one second gives the near-completed text. Hours and minutes appear only when above
        /// 1, and seconds when at least 1, so 3 min 5 s yields the minute and second parts and no
        /// hour part.
        /// </summary>
        private static string ToReadableTime(long ticks)
        {
            if (ticks < 0)
            {
                return string.Empty;
            }
            var timeSpan = TimeSpan.FromTicks(ticks);
            string res = LocalizedResources.REMAINING;
            if (timeSpan.Hours > 1)
            {
                res += string.Format("{0} {1} ", timeSpan.Hours, LocalizedResources.HOUR);
            }

            if (timeSpan.Minutes > 1)
            {
                res += string.Format("{0} {1} ", timeSpan.Minutes, LocalizedResources.MINUTE);
            }

            if (timeSpan.Seconds >= 1)
            {
                res += string.Format("{0} {1} ", timeSpan.Seconds, LocalizedResources.SECOND);
            }

            if (timeSpan.TotalSeconds < 1)
            {
                res = LocalizedResources.NEAR_COMPLETED;
            }
            return res;
        }

        /// <summary>
        /// Hides the footer and shrinks the window by its height.
        /// </summary>
        private void HideFooterPanel()
        {
            this.Height = this.Height - footerPanel.Height;
            footerPanel.Visible = false;
        }

        /// <summary>
        /// Builds the compact single-file layout: the footer takes the place of the paths area,
        /// which is hidden, and the window shrinks by the paths area's height.
        /// </summary>
        private void ShowFooterPanel()
        {
            footerPanel.Location = pathsAreaPnl.Location;
            this.Height = this.Height - pathsAreaPnl.Height;
            pathsAreaPnl.Visible = false;
        }

        /// <summary>
        /// Compares free space in the mirror directory with the total to download. When space is
        /// short, a LoadingForm first checks that all placeholder caches together would cover the
        /// gap, then frees space step by step. For example, with 2 GB free, 5 GB needed and 4 GB
        /// cached, FreeUpSpace freeing 1 GB still leaves 3 GB, so all cache space is released.
        /// </summary>
        private void CheckDiskSpaceAndDownload()
        {
            long spareSpace = DirectoryUtils.GetAvailableSpace(UserDataPathHelper.RENLENIA_MIRROR_DIR);
            if (spareSpace < _totalDownloadingBytes)
            {
                LoadingForm cleanupDiskSpaceForm = new LoadingForm(LocalizedResources.CLEANING_UP_CACHE_PLEASE_WAIT);
                cleanupDiskSpaceForm.DoWork += delegate
                {
                    var totalSize = PlaceholderCacheCleaner.SumAllPlaceholderSandboxDirSize();
                    if (spareSpace + totalSize < _totalDownloadingBytes)
                    {
                        throw new SpaceNotEnoughException(UserDataPathHelper.RENLENIA_MIRROR_DIR, _totalDownloadedBytes);
                    }
                    var cacheCleaner = new PlaceholderCacheCleaner();
                    var cachedSize = cacheCleaner.FreeUpSpace();
                    if (spareSpace + cachedSize < _totalDownloadingBytes)
                    {
                        cacheCleaner.FreeUpAllCacheSpace();
                    }
                };
                cleanupDiskSpaceForm.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                    // The form may have closed while the cleanup ran; starting a download then
                    // would act on a disposed form.
                    if (this.IsDisposed)
                    {
                        return;
                    }
                    // A SpaceNotEnoughException thrown above ends up here and shows the retry
                    // button instead of downloading.
                    if (e.Error != null)
                    {
                        HandleDownloadError(e.Error);
                        return;
                    }

                    if (!_downloadWorker.IsBusy)
                    {
                        _downloadWorker.RunWorkerAsync();
                    }
                };
                cleanupDiskSpaceForm.Run();
            }
            else
            {
                if (!_downloadWorker.IsBusy)
                {
                    _downloadWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Maps the exception to a user message, logs it and puts the per-file area into an error
        /// state. A server 500 is retried automatically up to MaxRetryCount times without showing
        /// an error. The command goes to the tail of the queue, so the remaining files are fetched
        /// before it is tried again after the pause.
        /// </summary>
        private void HandleDownloadError(Exception e)
        {
            logger.Warn("Download failed: " + _currentFilePath, e);
            string friendlyMsg = e.Message;
            if (e is SpaceNotEnoughException re1)
            {
                friendlyMsg = LocalizedResources.DISK_SPACE_NOT_ENOUGH + "\n" + re1.Path;
                retryBtn.Visible = true;
            }
            else if (e is ServerException re2)
            {
                // After three automatic retries, a fourth 500 falls to the else branch and shows
                // the connection-failed message with the retry button.
                if ((int)re2.StatusCode == 500 && _retryCount < MaxRetryCount)
                {
                    _retryCount++;
                    _eventsQueue.Enqueue(_currentDownstreamObjectCommand);
                    if (!_downloadWorker.IsBusy)
                    {
                        _downloadWorker.RunWorkerAsync(true);
                    }
                    return;
                }
                else
                {
                    friendlyMsg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    retryBtn.Visible = true;
                }
            }
            else if (e is RequestException re3)
            {
                if (re3.IsInternalServerError)
                {
                    friendlyMsg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                }
                else if (re3.IsUnauthorized)
                {
                    friendlyMsg = LocalizedResources.AUTH_FAILED;
                }
                else if ("AUTH_ERROR".Equals(re3.ErrorCode))
                {
                    friendlyMsg = LocalizedResources.NO_LONGER_HAVE_READ_ACCESS;
                }
                else
                {
                    logger.Error("Got unknown error when downloading: " + _currentFilePath, re3);
                    friendlyMsg = re3.DetailMsg;
                }
                retryBtn.Visible = true;
            }
            else if (e is RemoteException re4)
            {
                friendlyMsg = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                retryBtn.Visible = true;
            }
            else if (e is PlaceholderDataCorruptedException re5)
            {
                friendlyMsg = LocalizedResources.CANNOT_DOWNLOAD_PLACEHOLDER_DATA_CORRUPTED;
                //由于此异常原因更多的是因为存储数据的ADS在Copy、移动过程中缺失数据，只能通过同步元数据解决，不通过重试解决
                retryBtn.Visible = false;
            }

            currentInfoLbl.Text = friendlyMsg;
            currentInfoLbl.ForeColor = Color.Red;
            GUIHelper.SetProgressBarState(progressBar, GUIHelper.ProgressBarStateEnum.Error);
            toolTip.SetToolTip(currentInfoLbl, friendlyMsg);
        }

        /// <summary>
        /// Re-queues the command that failed and restarts the download worker with the retry flag,
        /// so the file waits ErrorRetryIntervalMs before it is tried again.
        /// </summary>
        private void RetryBtn_Click(object sender, EventArgs e)
        {
            retryBtn.Visible = false;
            _eventsQueue.Enqueue(_currentDownstreamObjectCommand);
            currentInfoLbl.ForeColor = Color.Black;
            currentInfoLbl.Text = LocalizedResources.CONNECTING;
            GUIHelper.SetProgressBarState(progressBar, GUIHelper.ProgressBarStateEnum.Normal);
            if (!_downloadWorker.IsBusy)
            {
                _downloadWorker.RunWorkerAsync(true);
            }
        }

        /// <summary>
        /// Reports the result to subscribers; with no subscribers nothing happens.
        /// </summary>
        private void FinishForm(bool success)
        {
            EventHandler<PlaceholderDownloadFinishedEventArgs> eh = DownloadFinished; // Copy to a temporary variable to be thread-safe.
            if (eh == null)
            {
                return;
            }
            eh(this, new PlaceholderDownloadFinishedEventArgs(success));
        }

        /// <summary>
        /// Runs on the UI thread for each copied chunk. The per-file bar updates every time, while
        /// totals, speed and remaining time refresh at most about once a second. Because
        /// _progressReportedTime starts at 0, the first chunk always triggers a refresh.
        /// </summary>
        private void DownloadFolderWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progressPercentage = e.ProgressPercentage;
            Tuple<long, long, int> data = (Tuple<long, long, int>)e.UserState;
            long remoteFileSize = data.Item1;
            long currentDownstreamedBytes = data.Item2;
            int justReadBytes = data.Item3;
            progressBar.Value = progressPercentage > 100 ? 100 : progressPercentage;

            // A chunk of zero bytes carries no data, so only the bar is updated.
            if (justReadBytes <= 0)
            {
                return;
            }

            infoLbl.Text = Path.GetFileName(_currentFilePath);
            mainInfoLbl.Text = Path.GetFileName(Path.GetDirectoryName(_currentFilePath));

            long totalDownloadedBytes = Interlocked.Add(ref _totalDownloadedBytes, justReadBytes);
            var timeSpent = TimeSpan.FromTicks(DateTime.Now.Ticks - _progressReportedTime);
            if (timeSpent.TotalSeconds > 1)
            {

                //通过窗口的this.text来显示任务栏显示进度(与xp不兼容，xp中taskbar item preview window上不显示进度)
                if (_downloadMode != DownloadMode.File)
                {
                    // Overall percentage from byte totals: 30 MB of 120 MB gives 25. Only
                    // multi-file modes show it, in the caption and in the downloaded-info label.
                    int totalProgress = (int)Math.Round((double)(_totalDownloadedBytes * 100) / _totalDownloadingBytes);
                    totalProgressBar.Value = totalProgress > 100 ? 100 : totalProgress;
                    string updatePreviewWindowCaption = string.Format(LocalizedResources.HAS_BEEN_DOWNLOADED, totalProgress, BasicUtils.ToShortFormatSize(_totalDownloadedBytes) + "/" + BasicUtils.ToShortFormatSize(_totalDownloadingBytes));
                    this.Text = downloadedInfoLbl.Text = updatePreviewWindowCaption;
                }
                long transferredSize = _totalDownloadedBytes - _progressReportedSize;
                // Speed is the bytes since the last refresh divided by the elapsed seconds: 3 MB
                // over 1.5 s shows 2 MB/s.
                double seconds = timeSpent.TotalSeconds > 1 ? timeSpent.TotalSeconds : 1;
                double downloadSpeed = transferredSize / seconds;

                speedLbl.Text = BasicUtils.ToShortFormatSize(downloadSpeed) + "/s";

                // Remaining time covers only the current file, as elapsed ticks per byte times its
                // missing bytes: 1 s for 2 MB with 4 MB left gives 2 s.
                long remainingTimeTicks = (long)Math.Round(((double)timeSpent.Ticks / transferredSize) * (remoteFileSize - currentDownstreamedBytes));

                string hasDownloadedMsg = string.Format(LocalizedResources.HAS_BEEN_DOWNLOADED, progressPercentage, ToReadableTime(remainingTimeTicks));
                currentInfoLbl.Text = hasDownloadedMsg;
                if (_downloadMode == DownloadMode.File)
                {
                    this.Text = hasDownloadedMsg;
                }

                _progressReportedSize = _totalDownloadedBytes;
                _progressReportedTime = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// After the download run, File mode opens the file and closes the form, Folder mode shows
        /// completion and keeps the form open, and Compress mode just closes. Closing goes through
        /// FormClosing, which raises DownloadFinished; the workers are idle by then, so no
        /// confirmation is shown.
        /// </summary>
        private void DownloadFolderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.IsDisposed || e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                HandleDownloadError(e.Error);
                return;
            }

            switch (_downloadMode)
            {
                case DownloadMode.File:
                    // Result stays null when the only file was already deleted, and then nothing
                    // is opened.
                    if (e.Result != null)
                    {
                        string filePath = e.Result.ToString();
                        progressBar.Value = progressBar.Maximum;
                        currentInfoLbl.Text = LocalizedResources.OPENING_FILE;
                        ShellHelper.OpenTargetFile(filePath, _fileOpenType);
                        if (_fileOpenType == FileOpenType.EditorImmediately)
                        {
                            FileOpenLockHelper.NotifyFileBeingOpened(filePath);
                        }
                    }
                    this.Close();
                    break;

                case DownloadMode.Folder:
                    totalProgressBar.Value = totalProgressBar.Maximum;
                    this.Text = downloadedInfoLbl.Text =
                        string.Format(LocalizedResources.HAS_BEEN_DOWNLOADED,
                            100,
                            string.Format(" ,remaining {0}",
                                BasicUtils.ToShortFormatSize(_totalDownloadingBytes)));
                    currentInfoLbl.Text = LocalizedResources.DOWNLOAD_FINISH;
                    break;

                case DownloadMode.Compress:
                    this.Close();
                    break;
            }
            retryBtn.Visible = false;
            cancelBtn.Visible = false;
            closeBtn.Visible = true;
        }

        /// <summary>
        /// Starts the scan when the form loads; the marquee runs until the total is known.
        /// </summary>
        private void PlaceholderDownloadForm_Load(object sender, EventArgs e)
        {
            this.Text = LocalizedResources.DOWNLOADING;
            infoHeaderLbl.Text = LocalizedResources.SCANNING + "...";
            totalProgressBar.Style = ProgressBarStyle.Marquee;
            _eventsHandlingWorker.RunWorkerAsync();
        }

        /// <summary>
        /// While either worker is busy, asks before cancelling unless CancelDownloadWithoutConfirm
        /// suppressed the prompt; answering No keeps the form open. On every close that goes ahead,
        /// the mode's entry is removed from PlaceholderDownloadManager and success is reported when
        /// at least as many files were done as were queued, so 4 of 5 reports failure.
        /// </summary>
        private void PlaceholderDownloadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_eventsHandlingWorker.IsBusy || _downloadWorker.IsBusy)
            {
                if (!_shouldDisplayCancelDownloadQuery ||
                DialogResult.Yes == MessageBox.Show(LocalizedResources.CONFIRM_CANCEL_DOWNLOAD,
                    LocalizedResources.RENLENIA,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question))
                {
                    if (_downloadWorker.IsBusy)
                    {
                        _downloadWorker.CancelAsync();
                    }

                    if (_eventsHandlingWorker.IsBusy)
                    {
                        _eventsHandlingWorker.CancelAsync();
                    }
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            switch (_downloadMode)
            {
                case DownloadMode.File:
                    PlaceholderDownloadManager.Instance.RemoveItemFromMap(_currentFilePath);
                    break;
                case DownloadMode.Folder:
                    PlaceholderDownloadManager.Instance.RemoveItemFromMap(_directoryPath);
                    break;
            }
            FinishForm(_downloadedFilesCount >= _eventsCount);
        }

        /// <summary>
        /// Brings the window to the front when it first appears.
        /// </summary>
        private void PlaceholderDownloadForm_Shown(object sender, EventArgs e)
        {
            RenleniaGUI.ForceTopAndStealFocus(this);
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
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
        /// Builds the controls: footerPanel holds the per-file row and the buttons, and
        /// pathsAreaPnl holds the scan and overall progress. ShowFooterPanel and HideFooterPanel
        /// later resize the window around them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaceholderDownloadForm));
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.infoLbl = new SolsaTec.GUI.UI.ExLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.currentInfoLbl = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.speedLbl = new System.Windows.Forms.Label();
            this.infoHeaderLbl = new System.Windows.Forms.Label();
            this.totalProgressBar = new System.Windows.Forms.ProgressBar();
            this.mainInfoLbl = new SolsaTec.GUI.UI.ExLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.downloadedInfoLbl = new System.Windows.Forms.Label();
            this.footerPanel = new System.Windows.Forms.Panel();
            this.retryBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            this.pathsAreaPnl = new System.Windows.Forms.Panel();
            this.totalInfoLbl = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.footerPanel.SuspendLayout();
            this.pathsAreaPnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, StringTable.DecodeString(97939));
            this.label1.Name = StringTable.DecodeString(97939);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, StringTable.DecodeString(97980));
            this.progressBar.Name = StringTable.DecodeString(97980);
            // 
            // infoLbl
            // 
            resources.ApplyResources(this.infoLbl, StringTable.DecodeString(98015));
            this.infoLbl.AutoEllipsis = true;
            this.infoLbl.Name = StringTable.DecodeString(98015);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, StringTable.DecodeString(98050));
            this.label2.Name = StringTable.DecodeString(98050);
            // 
            // currentInfoLbl
            // 
            resources.ApplyResources(this.currentInfoLbl, StringTable.DecodeString(98089));
            this.currentInfoLbl.Name = StringTable.DecodeString(98089);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, StringTable.DecodeString(98120));
            this.label3.Name = StringTable.DecodeString(98120);
            // 
            // speedLbl
            // 
            resources.ApplyResources(this.speedLbl, StringTable.DecodeString(98157));
            this.speedLbl.Name = StringTable.DecodeString(98157);
            // 
            // infoHeaderLbl
            // 
            resources.ApplyResources(this.infoHeaderLbl, StringTable.DecodeString(98186));
            this.infoHeaderLbl.Name = StringTable.DecodeString(98186);
            // 
            // totalProgressBar
            // 
            resources.ApplyResources(this.totalProgressBar, StringTable.DecodeString(98229));
            this.totalProgressBar.Name = StringTable.DecodeString(98229);
            // 
            // mainInfoLbl
            // 
            resources.ApplyResources(this.mainInfoLbl, StringTable.DecodeString(98266));
            this.mainInfoLbl.Name = StringTable.DecodeString(98266);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, StringTable.DecodeString(98293));
            this.label4.Name = StringTable.DecodeString(98293);
            // 
            // downloadedInfoLbl
            // 
            resources.ApplyResources(this.downloadedInfoLbl, StringTable.DecodeString(98334));
            this.downloadedInfoLbl.Name = StringTable.DecodeString(98334);
            // 
            // footerPanel
            // 
            this.footerPanel.Controls.Add(this.retryBtn);
            this.footerPanel.Controls.Add(this.cancelBtn);
            this.footerPanel.Controls.Add(this.closeBtn);
            this.footerPanel.Controls.Add(this.label1);
            this.footerPanel.Controls.Add(this.progressBar);
            this.footerPanel.Controls.Add(this.infoLbl);
            this.footerPanel.Controls.Add(this.label2);
            this.footerPanel.Controls.Add(this.currentInfoLbl);
            this.footerPanel.Controls.Add(this.label3);
            this.footerPanel.Controls.Add(this.speedLbl);
            resources.ApplyResources(this.footerPanel, StringTable.DecodeString(98367));
            this.footerPanel.Name = StringTable.DecodeString(98367);
            // 
            // retryBtn
            // 
            resources.ApplyResources(this.retryBtn, StringTable.DecodeString(87083));
            this.retryBtn.Name = StringTable.DecodeString(87083);
            this.retryBtn.UseVisualStyleBackColor = true;
            this.retryBtn.Click += new System.EventHandler(this.RetryBtn_Click);
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, StringTable.DecodeString(83794));
            this.cancelBtn.Name = StringTable.DecodeString(83794);
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // closeBtn
            // 
            resources.ApplyResources(this.closeBtn, StringTable.DecodeString(98398));
            this.closeBtn.Name = StringTable.DecodeString(98398);
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // pathsAreaPnl
            // 
            this.pathsAreaPnl.Controls.Add(this.totalInfoLbl);
            this.pathsAreaPnl.Controls.Add(this.totalProgressBar);
            this.pathsAreaPnl.Controls.Add(this.infoHeaderLbl);
            this.pathsAreaPnl.Controls.Add(this.downloadedInfoLbl);
            this.pathsAreaPnl.Controls.Add(this.mainInfoLbl);
            this.pathsAreaPnl.Controls.Add(this.label4);
            resources.ApplyResources(this.pathsAreaPnl, StringTable.DecodeString(98423));
            this.pathsAreaPnl.Name = StringTable.DecodeString(98423);
            // 
            // totalInfoLbl
            // 
            resources.ApplyResources(this.totalInfoLbl, StringTable.DecodeString(98448));
            this.totalInfoLbl.Name = StringTable.DecodeString(98448);
            // 
            // PlaceholderDownloadForm
            // 
            resources.ApplyResources(this, StringTable.DecodeString(80455));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pathsAreaPnl);
            this.Controls.Add(this.footerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = StringTable.DecodeString(98475);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlaceholderDownloadForm_FormClosing);
            this.Load += new System.EventHandler(this.PlaceholderDownloadForm_Load);
            this.Shown += new System.EventHandler(this.PlaceholderDownloadForm_Shown);
            this.footerPanel.ResumeLayout(false);
            this.footerPanel.PerformLayout();
            this.pathsAreaPnl.ResumeLayout(false);
            this.pathsAreaPnl.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
