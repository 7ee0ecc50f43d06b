/*
 * Streams a remote file over the named pipe into a randomly named file under the app temp
 * directory, while a progress dialog shows the file name, the destination folder and a percentage.
 * Start sets up and shows the dialog, then runs the copy synchronously on the calling thread. The
 * dialog's cancel flag is polled between chunks. Whatever the outcome, the dialog is closed and
 * the temp file is deleted.
 */
using System.IO;
using App.Logging;
using log4net;
using Renlenia.NamespaceExt.NamedPipe;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;

namespace Renlenia.NamespaceExt
{
    public class FileDownloader
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(FileDownloader));
        private readonly string fullPath;
        private readonly long fileSize;
        private readonly string nsExtDownloadTempFile;
        private readonly ProgressDialog progress;

        public FileDownloader(string fullPath, long fileSize)
        {
            this.fullPath = fullPath;
            this.fileSize = fileSize;
            nsExtDownloadTempFile = Path.Combine(NsExtContext.Instance.AppTempDir, Path.GetRandomFileName());
            progress = new ProgressDialog();
        }

        public void Start()
        {
            // A size of zero or less returns before any dialog or pipe call, which also keeps the
            // percent division below from dividing by zero.
            if (fileSize <= 0) return;

            progress.AutoClose = true;
            progress.Title = UiStrings.DIALOG_TITLE_DOWNLOADING;
            progress.Show();
            progress.CancelButton = true;
            progress.ShowTimeRemaining = true;
            progress.Line1 = string.Format(UiStrings.DIALOG_LINE_OPERATION, Path.GetFileName(fullPath));
            progress.Line2 = string.Format(UiStrings.DIALOG_LINE_DESTINATION,
                Path.GetDirectoryName(MirrorHelper.ToRelativePath(fullPath)));

            DownloadToTempFile();
        }

        private void DownloadToTempFile()
        {
            try
            {
                using (var inputStream = NsExtPipeClient.Instance.DownloadFileAsStream(fullPath))
                {
                    using (var localFile = File.Open(nsExtDownloadTempFile, FileMode.OpenOrCreate,
                               FileAccess.Write, FileShare.ReadWrite))
                    {
                        int bytesRead;
                        long read = 0;
                        var buffer = new byte[4096];
                        while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Cancellation is checked after each read and before that chunk is
                            // written; returning here still runs the finally block.
                            if (progress.HasUserCancelled)
                            {
                                logger.Info("User canceled download task");
                                return;
                            }

                            localFile.Write(buffer, 0, bytesRead);
                            read += bytesRead;
                            // Long arithmetic keeps large files from overflowing; e.g. 3000 of
                            // 12000 bytes gives 300000 / 12000 = 25.
                            var percent = read * 100 / fileSize;
                            progress.Value = (int)percent;
                        }
                    }
                }

                var info = new FileInfo(nsExtDownloadTempFile);
            }
            finally
            {
                // Runs on success, cancel or exception, so the dialog is closed and the temp file
                // removed; exceptions still reach Start's caller.
                progress?.Close();
                IOUtils.DeleteFileQuietly(nsExtDownloadTempFile);
            }
        }
    }
}
