/*
 * Uploads the attachments of queued mail items on one background thread. Start launches the
 * thread, Enqueue adds items, and the thread loop takes one item per pass and uploads each
 * attachment. It then removes the item from AttachmentUploadContext and updates UploadProgress as
 * bytes are reported. Any failure logs a warning, waits 15 seconds and puts the item back at the
 * tail of the queue, so a failing item is retried after whatever was queued behind it.
 */
using Renlenia.Common;
using Renlenia.Common.Models.Outlook;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.OutlookAddIn;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;

namespace Downstream
{
    internal class AttachmentUploadWorker
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AttachmentUploadWorker));
        public MailItemInfo CurrentItem { get { return _currentItem; } }
        /// <summary>
        /// Pause after a failed item, so a persistent error retries about every 16 seconds (this
        /// plus the loop's 1 s sleep) instead of spinning.
        /// </summary>
        const int RetryDelayMilliseconds = 15000;
        private readonly Thread _workerThread;
        private readonly ConcurrentQueue<MailItemInfo> _queue;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first progress report always passes the one-second
        /// throttle.
        /// </summary>
        private DateTime _lastProgressUpdate;
        private MailItemInfo _currentItem;
        /// <summary>
        /// Running byte count for the current item, reset per item in UploadAttachments and summed
        /// across all its attachments.
        /// </summary>
        private long _uploadedBytes;
        public AttachmentUploadWorker()
        {
            _workerThread = new Thread(Run) { Name = (StringPool.GetString(48456)), IsBackground = true };
            _queue = new ConcurrentQueue<MailItemInfo>();
        }
        private void Run()
        {
            for (; ; )
            {
                ProcessNext();
                // Polls the queue roughly once a second, so an idle worker costs a wake-up per
                // second.
                Thread.Sleep(1000);
            }
        }
        private void ProcessNext()
        {
            bool succeeded = (false);
            try
            {
                // Cleared first so the finally block never re-enqueues the item from the previous
                // pass when the queue is empty.
                _currentItem = (null);
                if (_queue.TryDequeue(out _currentItem))
                {
                    UploadAttachments();
                    // Runs only after every attachment uploaded; if it throws, succeeded stays
                    // false and the item is queued again.
                    AttachmentUploadContext.Instance.RemoveMailItem(_currentItem.EntryId);
                    succeeded = (true);
                }
                return;
            }
            catch (Exception ex)
            {
                logger.Warn(StringPool.GetString(48152), ex);
                Thread.Sleep(RetryDelayMilliseconds);
                return;
            }
            finally
            {
                if (!succeeded)
                {
                    if (_currentItem != null)
                    {
                        _queue.Enqueue(_currentItem);
                    }
                }
            }
        }
        private void UploadAttachments()
        {
            var attachments = _currentItem?.Attachments;
            if (attachments == (null))
            {
                return;
            }
            _uploadedBytes = (0L);
            foreach (var attachment in attachments)
            {
                if (attachment != (null))
                {
                    var remotePath = _currentItem.UploadDestPath + (StringPool.GetString(48275)) + attachment.FileName;
                    UploadFile(attachment.LocalAbsPath, remotePath, attachment.Size);
                }
            }
            // Forced to 100 because the throttle in ReportProgress can skip the final byte report.
            _currentItem.UploadProgress = 100;
        }
        /// <summary>
        /// Recurses up to the root before calling UpdateMetaData, so ancestors are handled
        /// outermost first: for /a/b/c.txt it calls UpdateMetaData(/a), then /a/b.
        /// </summary>
        private static void EnsureParentDirectories(RenleniaPath path)
        {
            var parent = path.GetParent();
            if (!parent.IsRoot)
            {
                EnsureParentDirectories(parent);
                ApiEndpoints.UpdateMetaData(parent);
            }
        }
        private void UploadFile(string localPath, string remotePath, long size)
        {
            // Empty paths, a non-positive declared size, or a missing or empty local file are
            // skipped silently and count as success.
            if (string.IsNullOrEmpty(localPath) || string.IsNullOrEmpty(remotePath) || size <= 0)
            {
                return;
            }
            var fileInfo = new FileInfo(localPath);
            if (!fileInfo.Exists || fileInfo.Length <= 0)
            {
                return;
            }
            var sandboxId = AttachmentUploadContext.Instance.OutlookSandboxId;
            var sandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(sandboxId.ID);
            var renleniaPath = RenleniaPath.FromObjectNotSynced(sandboxId, localPath, remotePath, false);
            // With a known sandbox context the remote directory is created through ItemLocker;
            // otherwise each parent gets a metadata update.
            if (sandboxContext != null)
            {
                ItemLocker.EnsureDirectoryExists(RenleniaPath.FromRenleniaPath(sandboxContext.Name, remotePath), false);
            }
            else
            {
                EnsureParentDirectories(renleniaPath);
            }
            ReportProgress(0);
            // Checked after directories are created, so an ignored file may still leave its parent
            // folders behind.
            if (RenleniaPathHelper.IsIgnoredFSObject(renleniaPath))
            {
                logger.Warn(string.Format(StringPool.GetString(48278), renleniaPath));
                return;
            }
            var provider = new ProgressStreamProvider(new Action<long>(ReportProgress));
            try
            {
                provider.UploadFileIfChanged(renleniaPath);
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format(StringPool.GetString(48373), localPath, renleniaPath), ex);
                // Rethrown so ProcessNext treats the whole item as failed and requeues it,
                // retrying every attachment.
                throw;
            }
        }
        private void ReportProgress(long bytes)
        {
            // Bytes accumulate on every call, but the percentage is written at most once per
            // second.
            _uploadedBytes += bytes;
            if ((DateTime.UtcNow - _lastProgressUpdate).TotalSeconds <= 1)
            {
                return;
            }
            // Percentage of the item's total, not of one file: 3,000,000 of 12,000,000 bytes gives
            // 25.
            _currentItem.UploadProgress = (int)(_uploadedBytes * 100 / _currentItem.TotalSize);
            _lastProgressUpdate = DateTime.UtcNow;
        }
        public void Start()
        {
            // Calling Start again while the thread runs does nothing.
            if (!_workerThread.IsAlive)
            {
                _workerThread.Start();
            }
        }
        public void Enqueue(MailItemInfo item)
        {
            _queue.Enqueue(item);
        }
    }
}
