/*
 * Shows progress while a background worker builds a zip archive from the chosen files and folders.
 * BeginProgress hands the inputs to the worker. Its DoWork counts the files to compress and runs
 * NSZip. The zip events post per-file progress back to the UI thread, and its failure events stop
 * the job. Closing the form before completion asks for confirmation and sets a shared volatile
 * flag, which the next per-file event reads to stop compressing. When the worker ends, a cancelled
 * or failed run has its archive file deleted and the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Pri.LongPath;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using SolsaTec.CustomZip;
using SyvoNor.Utils;
using log4net;
using App.Resources;

namespace SolsaTec.GUI
{
    public class CompressProgressDialog : Form
    {
        private static ILog logger = LogManager.GetLogger(
            typeof(CompressProgressDialog));

        private const int MAX_FILE_NAME_LENGTH = 50;

        /// <summary>
        /// Stays -1 until DoWork sums the files to compress; it is the divisor for the progress
        /// percentage.
        /// </summary>
        private int totalFileCount = -1;

        /// <summary>
        /// Incremented only inside the updates OnProcessFile posts to the UI thread; DoWork resets
        /// it to zero at the start of each run.
        /// </summary>
        private int currentFileCount = 0;

        /// <summary>
        /// Shared between threads. FormClosing sets it on the UI thread and the failure handler
        /// sets it from the zip events. OnProcessFile reads it to stop the scan, and DoWork reads
        /// it to report cancellation.
        /// </summary>
        private volatile bool cancelled = false;

        /// <summary>
        /// Copied from the request in DoWork so the completion handler can delete the archive after
        /// a cancel or an error.
        /// </summary>
        private string zipFileFullPath = "";

        private readonly BackgroundWorker bgw = new BackgroundWorker();

        // 压缩完成标志
        private bool completed = false;

        // 取消压缩时是否弹出确认框
        private bool showConfirm = true;

        private System.ComponentModel.IContainer components = null;

        private Label label1;

        private ProgressBar progressBar1;

        private Label label2;

        private Label labelInfo;

        private Label labelPercent;

        private Button Button1;

        /// <summary>
        /// Bundles the three inputs passed to RunWorkerAsync and read back from
        /// DoWorkEventArgs.Argument.
        /// </summary>
        private class CompressRequest
        {
            private List<string> compressFiles;

            public List<string> CompressFiles
            {
                get { return compressFiles; }
                set { compressFiles = value; }
            }

            private List<string> compressFolders;

            public List<string> CompressFolders
            {
                get { return compressFolders; }
                set { compressFolders = value; }
            }

            private string zipFileFullPath;

            public string ZipFileFullPath
            {
                get { return zipFileFullPath; }
                set { zipFileFullPath = value; }
            }
        }

        public CompressProgressDialog()
        {
            // Must come before the label repositioning below, which reads the widths the resources
            // gave the labels.
            InitializeComponent();

            this.Icon = RenleniaIcons.GetAppIconResource();

            // 适应字体大小
            label2.Left = label1.Right + 8;
            labelPercent.Left = labelInfo.Right + 8;

            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
        }

        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set before Close so FormClosing lets the form close without the cancel prompt.
            completed = true;

            // Cancelled mirrors the e.Cancel that DoWork copied from the shared flag, so both a
            // user cancel and a scan failure end up here and remove the incomplete archive.
            if (e.Cancelled)
            {
                IOUtils.DeleteFileQuietly(zipFileFullPath);
            }
            else if (e.Error != null)
            {
                logger.Error("compress job failed", e.Error);
                DialogResult result = MessageBox.Show(e.Error.Message,
                    LocalizedResources.COMPRESS_FAIL, MessageBoxButtons.OK);
                IOUtils.DeleteFileQuietly(zipFileFullPath);
            }
            this.Close();
        }

        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            var cjob = e.Argument as CompressRequest;
            if (cjob == null)
            {
                return;
            }

            e.Result = cjob.ZipFileFullPath;

            string basePath;
            // Example: files C:\a\x.txt and C:\a\y.txt with no folders fall to the last branch and
            // use C:\a; a lone folder C:\a\d is its own base.
            if (cjob.CompressFiles.Count == 0 && cjob.CompressFolders.Count == 1)
            {
                basePath = cjob.CompressFolders[0];
            }
            else if (cjob.CompressFolders.Count == 0
                     && cjob.CompressFiles.Count == 1)
            {
                basePath = Path.GetDirectoryName(cjob.CompressFiles[0]);
            }
            else
            {
                // 平级目录
                basePath = Path.GetDirectoryName(cjob.CompressFiles.Count > 0
                    ? cjob.CompressFiles[0]
                    : cjob.CompressFolders[0]);
            }

            currentFileCount = 0;

            // Loose files count one each and each folder adds its recursive file count, e.g. 2
            // files plus a folder holding 5 files gives 7.
            totalFileCount = cjob.CompressFiles.Count;

            zipFileFullPath = cjob.ZipFileFullPath;

            foreach (string folder in cjob.CompressFolders)
            {
                // 不计算folder本身，只计算其下的所有file
                totalFileCount += CountFilesInDir(folder);
            }

            // FileFailure reuses the directory handler, so any scan or file error stops the whole
            // archive.
            var events = new FastZipEvents();
            {
                events.ProcessFile += new ProcessFileHandler(OnProcessFile);

                events.DirectoryFailure +=
                    new DirectoryFailureHandler(OnDirectoryFailure);

                events.FileFailure +=
                    new FileFailureHandler(OnDirectoryFailure);
            }

            var fastZip = new NSZip(events);
            // Returns only after NSZip finishes or a handler clears ContinueRunning; the flag is
            // read after this so a cancel during compression is reported.
            fastZip.CreateZip(cjob.ZipFileFullPath, basePath,
                cjob.CompressFiles, cjob.CompressFolders);

            // 传递取消标志
            e.Cancel = cancelled;
        }

        public void BeginProgress(List<string> compressFilePaths,
            List<string> compressFolders, string zipfileFullPath)
        {
            // A call while a job runs starts nothing new, but it still enables the button.
            if (!bgw.IsBusy)
            {
                var cjob = new CompressRequest()
                {
                    CompressFiles = compressFilePaths,
                    CompressFolders = compressFolders,
                    ZipFileFullPath = zipfileFullPath
                };

                bgw.RunWorkerAsync(cjob);
            }

            this.Button1.Enabled = true;
        }

        /// <summary>
        /// Whether the dialog closes itself when the placeholder download it waits on ends
        /// (RenleniaGUI's compress flow).
        /// </summary>
        public bool IsAutoClose { get; set; } = true;

        /// <summary>
        /// Ends the wait for the download: a failed download is reported, then the dialog closes
        /// without the cancel prompt.
        /// </summary>
        public void ShowMessageBoxAndClose(bool success)
        {
            if (!success)
            {
                MessageBox.Show(this, LocalizedResources.COMPRESS_FAIL, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OK);
            }
            CancelCompressWithoutConfirm();
        }

        /// <summary>
        /// 取消压缩任务，不弹出确认框
        /// </summary>
        public void CancelCompressWithoutConfirm()
        {
            // Clearing the flag makes FormClosing treat this close as confirmed, which sets the
            // cancel flag so the worker stops at its next file.
            showConfirm = false;
            this.Close();
        }

        /// <summary>
        /// Clearing ContinueRunning stops the scan, and the cancel flag makes DoWork report
        /// cancellation so the archive file is deleted.
        /// </summary>
        private void OnDirectoryFailure(object sender,
            ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs e)
        {
            // 遇到异常则中断

            e.ContinueRunning = false;

            cancelled = true;

            // 对话框可能已销毁，不主动取消压缩任务
            if (this.IsDisposed)
            {
                return;
            }

            // Invoke waits until the message box is dismissed, and only then is the dialog closed
            // and the error logged.
            this.Invoke(new Action(() =>
            {
                DialogResult result = MessageBox.Show(
                    LocalizedResources.COMPRESS_FAIL + @": "
                        + e.Exception.Message, LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }));

            ExitProgressDialog();

            logger.Error("directory scan error", e.Exception);
        }

        private void OnProcessFile(object sender,
            ICSharpCode.SharpZipLib.Core.ScanEventArgs e)
        {
            if (cancelled)
            {
                e.ContinueRunning = false;
                return;
            }

            // 对话框可能已销毁，不主动取消压缩任务
            if (this.IsDisposed)
            {
                return;
            }

            // 跨线程访问时，采用异步调用
            this.BeginInvoke(new Action(() =>
            {
                // Runs on the UI thread, so increments from successive files never overlap.
                ++currentFileCount;
                float percent = (float)currentFileCount
                    / (float)totalFileCount;
                // Names of 50 or more characters keep the first 23 and last 23 characters around
                // "...", e.g. a 60-character name shows as 49 characters.
                this.label2.Text = e.Name.Length >= MAX_FILE_NAME_LENGTH
                    ? (e.Name.Substring(0, 23) + @"..."
                        + e.Name.Substring(e.Name.Length - 25 + 2))
                    : e.Name;
                // Example: 3 of 12 files gives 0.25, shown as a whole percent, and the bar is set
                // to 25.
                this.labelPercent.Text = percent.ToString("P0");
                this.progressBar1.Value = (int)(percent * 100);
            }));
        }

        private void ExitProgressDialog()
        {
            // BeginInvoke posts Close to the UI thread without waiting for it or for any prompt it
            // raises.
            this.BeginInvoke(new Action(this.Close));
        }

        /// <summary>
        /// Counts files at every depth but not the directories themselves, e.g. 2 files plus a
        /// subfolder holding 3 gives 5.
        /// </summary>
        private static int CountFilesInDir(string dirPath)
        {
            var dir = new DirectoryInfo(dirPath);

            int count = dir.GetFiles().Length;

            foreach (var subdir in dir.GetDirectories())
            {
                count += CountFilesInDir(subdir.FullName);
            }

            return count;
        }

        /// <summary>
        /// Goes through FormClosing, so an unfinished job asks for confirmation first.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CompressProgressDialog_FormClosing(object sender,
            FormClosingEventArgs e)
        {
            // Once the worker has completed, the form always closes. Before that, answering No
            // keeps the form open and the job running.
            if (!completed)
            {
                bool confirmCancel = !showConfirm || (MessageBox.Show(
                    LocalizedResources.SURE_CANCEL_COMPRESS,
                    LocalizedResources.TIPS_TITLE, MessageBoxButtons.YesNo)
                        == DialogResult.Yes);
                cancelled = confirmCancel;
                e.Cancel = !confirmCancel;
            }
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
        /// Text, positions and sizes come from the form's resources, so the layout may vary by
        /// culture.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources =
                new ComponentResourceManager(typeof(CompressProgressDialog));
            this.label1 = new Label();
            this.progressBar1 = new ProgressBar();
            this.label2 = new Label();
            this.labelInfo = new Label();
            this.labelPercent = new Label();
            this.Button1 = new Button();
            this.SuspendLayout();
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // progressBar1
            //
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            //
            // labelInfo
            //
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.Name = "labelInfo";
            //
            // labelPercent
            //
            resources.ApplyResources(this.labelPercent, "labelPercent");
            this.labelPercent.Name = "labelPercent";
            //
            // Button1
            //
            resources.ApplyResources(this.Button1, "Button1");
            this.Button1.Name = "Button1";
            this.Button1.UseVisualStyleBackColor = true;
            this.Button1.Click += new EventHandler(this.Button1_Click);
            //
            // CompressProgressDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelPercent);
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CompressProgressDialog";
            this.FormClosing += new FormClosingEventHandler(
                this.CompressProgressDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
