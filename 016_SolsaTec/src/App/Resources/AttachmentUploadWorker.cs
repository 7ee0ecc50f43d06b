/*
 * Uploads the attachments of queued mail items on one background thread, retrying failed items
 * later. Enqueue adds items to a concurrent queue, and Run loops forever, dequeuing one item at a
 * time into currentItem, which the CurrentItem property exposes to other threads.
 * UploadCurrentItem sends each attachment through UploadAttachment, which makes the parent folders
 * exist first. ReportProgress then sums the bytes uploaded and turns them into a percentage on the
 * item. An item that throws is put back at the tail of the queue.
 */
using Renlenia.Common.Models.Outlook;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.OutlookAddIn;
using SolsaTec.Shared;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace App.Resources
{
    /// <summary>
    /// 用于执行“邮箱附件转存”的后台上传线程.
    /// </summary>
    internal class AttachmentUploadWorker
    {
        private const string ThreadName = "AttachmentUploadThread";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AttachmentUploadWorker));

        private const int RetryDelayMilliseconds = 15000;

        private readonly Thread uploadThread;

        private readonly ConcurrentQueue<MailItemInfo> uploadQueue;

        private DateTime lastProgressUpdateTime;

        private MailItemInfo currentItem;

        public MailItemInfo CurrentItem
        {
            get
            {
                return this.currentItem;
            }
        }

        private long uploadedBytes;

        public AttachmentUploadWorker()
        {
            // The thread is a background thread, so it does not keep the process alive on exit;
            // Start must be called before any queued item is processed.
            this.uploadThread = new Thread(new ThreadStart(this.Run))
            {
                Name = StringTable.DecodeString(46482),
                IsBackground = true
            };
            this.uploadQueue = new ConcurrentQueue<MailItemInfo>();
        }

        private void Run()
        {
            while (true)
            {
                this.ProcessNextItem();
                // The loop pauses one second after every pass, even when the queue was empty.
                Thread.Sleep(1000);
            }
        }

        private void ProcessNextItem()
        {
            bool completed = false;
            try
            {
                // Cleared first so that a failed dequeue leaves nothing to re-enqueue in the
                // finally block.
                this.currentItem = null;
                if (this.uploadQueue.TryDequeue(out this.currentItem))
                {
                    this.UploadCurrentItem();
                    AttachmentUploadContext.Instance.RemoveMailItem(this.currentItem.EntryId);
                    // Set only after the item is removed from the context, so an exception from
                    // the removal also re-queues the item and repeats its upload.
                    completed = true;
                }
            }
            catch (Exception e)
            {
                AttachmentUploadWorker.Logger.Warn(StringTable.DecodeString(46181), e);
                // Waits 15 seconds before the finally block re-enqueues the item at the tail, so
                // other queued items run before the retry.
                Thread.Sleep(RetryDelayMilliseconds);
            }
            finally
            {
                if (!completed)
                {
                    MailItemInfo mailItemInfo = this.currentItem;
                    if (mailItemInfo != null)
                    {
                        this.uploadQueue.Enqueue(mailItemInfo);
                    }
                }
            }
        }

        private void UploadCurrentItem()
        {
            MailItemInfo item = this.currentItem;
            List<AttachmentInfo> attachments = (item == null) ? null : item.Attachments;
            if (attachments == null)
            {
                return;
            }
            // Reset per item, so a retried item counts its bytes from zero again.
            this.uploadedBytes = 0L;
            foreach (AttachmentInfo attachment in attachments)
            {
                if (attachment != null)
                {
                    string destPath = this.currentItem.UploadDestPath + StringTable.DecodeString(6023) + attachment.FileName;
                    this.UploadAttachment(attachment.LocalAbsPath, destPath, attachment.Size);
                }
            }
            // Set explicitly because ReportProgress only updates at most once a second and may
            // never have reached 100.
            this.currentItem.UploadProgress = 100;
        }

        private static void NotifyParentDirectories(RenleniaPath path)
        {
            RenleniaPath parent = path.GetParent();
            if (!parent.IsRoot)
            {
                // Recursing before pushing means notifications go top-down; for a path a/b/c.txt,
                // a is pushed and then a/b, and the root is never pushed.
                AttachmentUploadWorker.NotifyParentDirectories(parent);
                AccountApi.PushNotifyUploadForNotSyncedObj(parent);
            }
        }

        private void UploadAttachment(string localPath, string destPath, long size)
        {
            if (string.IsNullOrEmpty(localPath) || (string.IsNullOrEmpty(destPath) || size <= 0L))
            {
                return;
            }
            FileInfo fileInfo = new FileInfo(localPath);
            // A missing or empty local file is skipped without error, so the item can still
            // complete.
            if (!fileInfo.Exists || fileInfo.Length <= 0L)
            {
                return;
            }
            SandboxIdentifier outlookSandboxId = AttachmentUploadContext.Instance.OutlookSandboxId;
            NSSandboxContext nSSandboxContext = SandboxRegistry.Instance.FindContextById(outlookSandboxId.ID);
            RenleniaPath renleniaPath = RenleniaPath.FromObjectNotSynced(outlookSandboxId, localPath, destPath);
            if (nSSandboxContext != null)
            {
                SandboxDirectoryEnsurer.EnsureParentDirectories(RenleniaPath.FromRenleniaPath(nSSandboxContext.Name, destPath));
            }
            else
            {
                AttachmentUploadWorker.NotifyParentDirectories(renleniaPath);
            }
            // Adds nothing, but can refresh the percentage if more than a second has passed.
            this.ReportProgress(0L);
            if (RenleniaPathHelper.IsIgnoredFSObject(renleniaPath))
            {
                AttachmentUploadWorker.Logger.Warn(string.Format(StringTable.DecodeString(46304), renleniaPath));
                return;
            }
            ProgressReportingFilter filter = new ProgressReportingFilter(new Action<long>(this.ReportProgress));
            try
            {
                filter.Handle(renleniaPath);
            }
            catch (Exception ex)
            {
                AttachmentUploadWorker.Logger.Warn(string.Format(StringTable.DecodeString(46399), localPath, renleniaPath), ex);
                // Rethrown so ProcessNextItem re-queues the whole item, including attachments
                // already uploaded.
                throw;
            }
        }

        private void ReportProgress(long bytes)
        {
            this.uploadedBytes += bytes;
            if ((DateTime.UtcNow - this.lastProgressUpdateTime).TotalSeconds <= 1.0)
            {
                return;
            }
            // The percentage is based on the item's total size. For example, 500 uploaded bytes of
            // 2000 gives 25.
            this.currentItem.UploadProgress = (int)(this.uploadedBytes * 100L / this.currentItem.TotalSize);
            this.lastProgressUpdateTime = DateTime.UtcNow;
        }

        public void Start()
        {
            // Calling this again while the thread is running does nothing.
            if (!this.uploadThread.IsAlive)
            {
                this.uploadThread.Start();
            }
        }

        public void Enqueue(MailItemInfo mailItemInfo)
        {
            this.uploadQueue.Enqueue(mailItemInfo);
        }
    }
}
