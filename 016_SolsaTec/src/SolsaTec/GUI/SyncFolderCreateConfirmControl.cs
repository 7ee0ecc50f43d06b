/*
 * Checks whether a chosen local folder can become a sync folder, shows the outcome with one set of
 * status labels and reports it through the ScanFinished event. The caller first sets
 * SyncFolderPath, which fills the read-only text box, then calls ScanDisk, which shows the spinner
 * and starts a BackgroundWorker with that path. On the worker thread the folder's last path
 * segment is compared with the cached sandbox names, and if none match the directory is scanned
 * recursively. The completion handler turns the worker's result or error into a display state and
 * then raises ScanFinished. mScanWorker is the shared state that keeps a second scan from starting
 * while one is running.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Connection;
using SolsaTec.Common;
using Pri.LongPath;
using log4net;
using SyvoNor.Utils;
using Renlenia.Common.Exceptions;


namespace SolsaTec.GUI {
    public class SyncFolderCreateConfirmControl : UserControl {
        /// <summary>
        /// Holds the worker of the scan in progress; it is cleared in CheckSyncFolderCompleted, so
        /// ScanDisk only refuses to start while an earlier worker is still busy.
        /// </summary>
        private BackgroundWorker mScanWorker;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblSendingCheckingRequestToServer;
        private System.Windows.Forms.Label lblExpectedFileCountTooMany;
        private System.Windows.Forms.Label lblExpectedSize;
        private System.Windows.Forms.Label lblNoObjectionFound;
        private System.Windows.Forms.Label lblSyncFolderPath;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Label lblExpectedDuplicateName;
        private System.Windows.Forms.Label lblSubExpectedDuplicateName;
        private System.Windows.Forms.Label lblRemoteServerResponse;
        private System.Windows.Forms.Label lblRemoteAlreadyHaveFile;
        private System.Windows.Forms.PictureBox bxSpinner;
        private System.Windows.Forms.Label lblExpectedFilePathLength;

        /// <summary>
        /// FAILED_TO_CONNECT_SERVER is set only by the completion handler from a worker error; the
        /// other values come from the worker's result.
        /// </summary>
        public enum ScanAndCheckResult {
            OK,
            TOO_MANY_FILES,
            DIR_SIZE_TOO_BIG,
            PATH_TOO_LONG,
            DUPLICATE_NAME,
            FAILED_TO_CONNECT_SERVER,
            CAN_NOT_ACCESS
        }

        /// <summary>
        /// Each value selects which status labels AdjustInterface shows; Scanning has no matching
        /// ScanAndCheckResult and is used only while a worker runs.
        /// </summary>
        private enum DisplayState {
            Scanning,
            Ok,
            TooManyFiles,
            DirSizeTooBig,
            PathTooLong,
            DuplicateName,
            ConnectFailed,
            CannotAccess,
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(SyncFolderCreateConfirmControl));

        public delegate void ScanFinishHandle(ScanAndCheckResult result);

        public event ScanFinishHandle ScanFinished;

        public SyncFolderCreateConfirmControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Hides every status label and the spinner first, so that only the labels of the requested
        /// state are left visible.
        /// </summary>
        private void AdjustInterface(DisplayState sv) {
            lblSendingCheckingRequestToServer.Visible = false;
            lblNoObjectionFound.Visible = false;
            lblExpectedSize.Visible = false;
            lblExpectedFileCountTooMany.Visible = false;
            lblExpectedDuplicateName.Visible = false;
            lblSubExpectedDuplicateName.Visible = false;
            lblRemoteServerResponse.Visible = false;
            lblRemoteAlreadyHaveFile.Visible = false;
            lblExpectedFilePathLength.Visible = false;
            bxSpinner.Visible = false;

            switch (sv) {
                case DisplayState.Scanning:
                    lblSendingCheckingRequestToServer.Visible = true;
                    bxSpinner.Visible = true;
                    break;
                case DisplayState.Ok:
                    lblNoObjectionFound.Visible = true;
                    break;
                case DisplayState.DirSizeTooBig:
                    lblExpectedSize.Visible = true;
                    break;
                case DisplayState.CannotAccess:
                    lblRemoteAlreadyHaveFile.Visible = true;
                    break;
                case DisplayState.ConnectFailed:
                    lblRemoteServerResponse.Visible = true;
                    break;
                case DisplayState.DuplicateName:
                    // Uses the last segment of the path, the same name IsAlreadyHaveFolder
                    // compares; for example "C:\Docs\Photos" gives "Photos".
                    lblExpectedDuplicateName.Text = string.Format(LocalizedResources.YOU_ALREADY_HAVE_A_SYNC_FOLDER_WITH_THE_SAME_NAME, Path.GetFileName(txtFileName.Text));
                    lblExpectedDuplicateName.Visible = true;
                    lblSubExpectedDuplicateName.Visible = true;
                    break;
                case DisplayState.TooManyFiles:
                    lblExpectedFileCountTooMany.Visible = true;
                    break;
                case DisplayState.PathTooLong:
                    lblExpectedFilePathLength.Visible = true;
                    break;
                default:
                    // Reached only if a DisplayState value has no case above.
                    throw new FatalException("Unknown state value when adjusting interface" + sv.ToString());
            }
        }

        /// <summary>
        /// Write-only; the text box is where the path is kept, and ScanDisk reads it from there, so
        /// set this before calling ScanDisk.
        /// </summary>
        public string SyncFolderPath {
            set {
                txtFileName.Text = value;
            }
        }

        public void ScanDisk() {
            // A call made while the previous worker is busy is ignored with a warning, and no
            // ScanFinished is raised for it.
            if (mScanWorker != null) {
                if (mScanWorker.IsBusy) {
                    logger.Warn("For some reason mScanWorker is still busy.");
                    return;
                }
            }
            AdjustInterface(DisplayState.Scanning);
            mScanWorker = new BackgroundWorker();
            mScanWorker.DoWork += new DoWorkEventHandler(DoWork_CheckSyncFolder);
            mScanWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckSyncFolderCompleted);
            // The path is handed over as the worker argument, so the worker thread never reads the
            // text box; Windows Forms controls should be used only from the thread that created
            // them.
            mScanWorker.RunWorkerAsync(txtFileName.Text);
        }

        /// <summary>
        /// Runs on a background thread; any exception other than UnauthorizedAccessException
        /// reaches the completion handler as e.Error.
        /// </summary>
        private void DoWork_CheckSyncFolder(Object sender, DoWorkEventArgs e) {
            var path = (string)e.Argument;
            var folderName = Path.GetFileName(path);

            // The name check comes first, so a clash is reported without scanning the disk.
            if (IsAlreadyHaveFolder(folderName, e)) {
                e.Result = ScanAndCheckResult.DUPLICATE_NAME;
                return;
            }

            // Filled by the scan through ref; their final values are not used here.
            int totalFiles = 0;
            long totalSize = 0;
            try {
                // The return value is boxed into e.Result and later cast to ScanAndCheckResult, so
                // it must be one of those values or the cast throws.
                e.Result = DirectoryUtils.ScanSizeRecursively(path, ref totalFiles, ref totalSize, true);
            } catch (UnauthorizedAccessException ex) {
                if(logger.IsDebugEnabled) {
                    logger.Debug("Can not access " + path, ex);
                }
                e.Result = ScanAndCheckResult.CAN_NOT_ACCESS;
            }
        }

        /// <summary>
        /// Uses string.Equals, which is case-sensitive, so "photos" does not match "Photos"; with
        /// no cached sandboxes it returns false.
        /// </summary>
        private bool IsAlreadyHaveFolder(string folderName, DoWorkEventArgs e) {
            foreach (SandboxInfo info in SandboxCache.Instance.Sandboxes) {
                if (info.Name.Equals(folderName)) {
                    return true;
                }
            }

            return false;
        }

        private void CheckSyncFolderCompleted(Object sender, RunWorkerCompletedEventArgs e) {
            // Cleared before anything else, so a later ScanDisk can start even if this handler
            // throws below.
            mScanWorker = null;

            // If the control was disposed during the scan, the labels are left alone and
            // ScanFinished is not raised.
            if (IsDisposed) {
                return;
            }

            ScanAndCheckResult res;
            // A RequestException marked internal server error or unauthorized, and any
            // RemoteException, set the message text and end in ConnectFailed; other errors are
            // logged and rethrown, so ScanFinished is not raised.
            if (e.Error != null) {
                if (e.Error is RequestException) {
                    RequestException exp = (RequestException)e.Error;
                    if (exp.IsInternalServerError) {
                        lblRemoteServerResponse.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                    } else if (exp.IsUnauthorized) {
                        lblRemoteServerResponse.Text = LocalizedResources.AUTH_FAILED;
                    } else {
                        logger.Error("Unknown exception", e.Error);
                        throw e.Error;
                    }
                } else if(e.Error is RemoteException) {
                    if(logger.IsDebugEnabled) {
                        logger.Debug("Get a remote exception while scaning disk", e.Error);
                    }
                    lblRemoteServerResponse.Text = LocalizedResources.FAILED_TO_CONNECT_TO_SERVER;
                } else {
                    logger.Error("Unknown exception", e.Error);
                    throw e.Error;
                }
                AdjustInterface(DisplayState.ConnectFailed);
                res = ScanAndCheckResult.FAILED_TO_CONNECT_SERVER;
            } else {
                // e.Result is read only when Error is null, because
                // RunWorkerCompletedEventArgs.Result throws when the worker failed.
                res = (ScanAndCheckResult)e.Result;
                switch (res) {
                    case ScanAndCheckResult.OK:
                        AdjustInterface(DisplayState.Ok);
                        break;
                    case ScanAndCheckResult.DIR_SIZE_TOO_BIG:
                        AdjustInterface(DisplayState.DirSizeTooBig);
                        break;
                    case ScanAndCheckResult.TOO_MANY_FILES:
                        AdjustInterface(DisplayState.TooManyFiles);
                        break;
                    case ScanAndCheckResult.DUPLICATE_NAME:
                        AdjustInterface(DisplayState.DuplicateName);
                        break;
                    case ScanAndCheckResult.CAN_NOT_ACCESS:
                        AdjustInterface(DisplayState.CannotAccess);
                        break;
                    case ScanAndCheckResult.PATH_TOO_LONG:
                        AdjustInterface(DisplayState.PathTooLong);
                        break;
                    default:
                        // FAILED_TO_CONNECT_SERVER would land here if the worker ever returned it,
                        // because it has no case of its own.
                        throw new FatalException("Unknown local scan result:" + res.ToString());
                }
            }

            // Raised once for each scan that completes without a rethrown error while the control
            // is not disposed.
            if (ScanFinished != null) {
                ScanFinished(res);
            }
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
        /// Texts, positions and the initial visibility of each control are loaded from resources
        /// under the control's name; AdjustInterface sets the visibility again at each state
        /// change.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncFolderCreateConfirmControl));
            this.lblSendingCheckingRequestToServer = new System.Windows.Forms.Label();
            this.lblExpectedFileCountTooMany = new System.Windows.Forms.Label();
            this.lblExpectedSize = new System.Windows.Forms.Label();
            this.lblNoObjectionFound = new System.Windows.Forms.Label();
            this.lblSyncFolderPath = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.lblExpectedDuplicateName = new System.Windows.Forms.Label();
            this.lblSubExpectedDuplicateName = new System.Windows.Forms.Label();
            this.lblRemoteServerResponse = new System.Windows.Forms.Label();
            this.lblRemoteAlreadyHaveFile = new System.Windows.Forms.Label();
            this.bxSpinner = new System.Windows.Forms.PictureBox();
            this.lblExpectedFilePathLength = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.bxSpinner)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.lblSendingCheckingRequestToServer, "lblSendingCheckingRequestToServer");
            this.lblSendingCheckingRequestToServer.Name = "lblSendingCheckingRequestToServer";
            resources.ApplyResources(this.lblExpectedFileCountTooMany, "lblExpectedFileCountTooMany");
            this.lblExpectedFileCountTooMany.Name = "lblExpectedFileCountTooMany";
            resources.ApplyResources(this.lblExpectedSize, "lblExpectedSize");
            this.lblExpectedSize.Name = "lblExpectedSize";
            resources.ApplyResources(this.lblNoObjectionFound, "lblNoObjectionFound");
            this.lblNoObjectionFound.Name = "lblNoObjectionFound";
            resources.ApplyResources(this.lblSyncFolderPath, "lblSyncFolderPath");
            this.lblSyncFolderPath.Name = "lblSyncFolderPath";
            resources.ApplyResources(this.txtFileName, "txtFileName");
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.ReadOnly = true;
            resources.ApplyResources(this.lblExpectedDuplicateName, "lblExpectedDuplicateName");
            this.lblExpectedDuplicateName.Name = "lblExpectedDuplicateName";
            resources.ApplyResources(this.lblSubExpectedDuplicateName, "lblSubExpectedDuplicateName");
            this.lblSubExpectedDuplicateName.Name = "lblSubExpectedDuplicateName";
            resources.ApplyResources(this.lblRemoteServerResponse, "lblRemoteServerResponse");
            this.lblRemoteServerResponse.ForeColor = System.Drawing.Color.Red;
            this.lblRemoteServerResponse.Name = "lblRemoteServerResponse";
            resources.ApplyResources(this.lblRemoteAlreadyHaveFile, "lblRemoteAlreadyHaveFile");
            this.lblRemoteAlreadyHaveFile.Name = "lblRemoteAlreadyHaveFile";
            resources.ApplyResources(this.bxSpinner, "bxSpinner");
            this.bxSpinner.Image = (System.Drawing.Image)LocalizedResources.loading_detail;
            this.bxSpinner.Name = "bxSpinner";
            this.bxSpinner.TabStop = false;
            resources.ApplyResources(this.lblExpectedFilePathLength, "lblExpectedFilePathLength");
            this.lblExpectedFilePathLength.Name = "lblExpectedFilePathLength";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblExpectedFilePathLength);
            this.Controls.Add(this.bxSpinner);
            this.Controls.Add(this.lblSendingCheckingRequestToServer);
            this.Controls.Add(this.lblSubExpectedDuplicateName);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.lblSyncFolderPath);
            this.Controls.Add(this.lblExpectedDuplicateName);
            this.Controls.Add(this.lblRemoteServerResponse);
            this.Controls.Add(this.lblRemoteAlreadyHaveFile);
            this.Controls.Add(this.lblNoObjectionFound);
            this.Controls.Add(this.lblExpectedSize);
            this.Controls.Add(this.lblExpectedFileCountTooMany);
            this.Name = "SyncFolderCreateConfirmControl";
            ((System.ComponentModel.ISupportInitialize)(this.bxSpinner)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
