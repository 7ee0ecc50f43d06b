/*
 * Keeps one process-wide set of Outlook mail items whose attachments are waiting to upload, keyed
 * by EntryId, and feeds each new item once to a single AttachmentUploadWorker. Creating the
 * instance reloads items saved in per-item folders on disk and tries to enable the Outlook add-in.
 * It also resolves and caches the id of the "Outlook" sandbox: first from the local cache, then
 * from the server, and finally by creating one. Progress for an item is reported from whether it
 * is still tracked and whether the worker is on it now.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace SolsaTec.OutlookAddIn
{
    public sealed class AttachmentUploadContext
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AttachmentUploadContext));

        private readonly AttachmentUploadWorker mailItemUploader;
        /// <summary>
        /// Lazy's default thread-safe mode runs the private constructor at most once, on first use
        /// of Instance.
        /// </summary>
        private static readonly Lazy<AttachmentUploadContext> lazy = new Lazy<AttachmentUploadContext>(() => new AttachmentUploadContext());
        private SandboxIdentifier outlookSandboxId;
        /// <summary>
        /// Being in this map means an item is not finished. GetMailItemProgress reports 100 for any
        /// EntryId absent from it.
        /// </summary>
        private readonly ConcurrentDictionary<string, MailItemInfo> storedMailItemInfos = new ConcurrentDictionary<string, MailItemInfo>();
        private readonly object _outlookSandboxIdLock = new object();
        private const string OUTLOOK_SANDBOX_NAME = "Outlook";

        private AttachmentUploadContext()
        {
            // The worker must exist before the reload below, because each reloaded item is
            // enqueued on it. Uploading resumes through ResumeUploadAttachments, which calls
            // Start.
            mailItemUploader = new AttachmentUploadWorker();
            ListStoredMailItemInfos();
            bool enableResult = AddInHelper.TryAlwaysEnalbeOutlookAddIn();
            log.Info(enableResult ? "Enable outlook add-in successully" : "Enable outlook add-in failed");
        }

        public static AttachmentUploadContext Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        public SandboxIdentifier OutlookSandboxId
        {
            get
            {
                // Lock the outlookSandboxId in case of the race condition that the
                // property being accessed by multiple threads.
                lock (_outlookSandboxIdLock)
                {
                    // Only a non-null id is cached, so when lookup and creation both fail, the
                    // next access tries again.
                    if (outlookSandboxId != null)
                    {
                        return outlookSandboxId;
                    }
                    outlookSandboxId = TryGetOutlookSandboxFormJSC();
                    return outlookSandboxId;
                }
            }
        }

        /// <summary>
        /// Each subfolder of the mail-items folder is one saved item. A folder whose info file is
        /// missing or empty is deleted with its contents. An error in one folder is logged and the
        /// loop moves on to the next.
        /// </summary>
        private void ListStoredMailItemInfos()
        {
            foreach (DirectoryInfo dirInfo in new DirectoryInfo(UserDataPathHelper.PATH_MAIL_ITEMS_DIR).GetDirectories())
            {
                try
                {
                    var infoJsonPath = Path.Combine(dirInfo.FullName, MailItemInfo.MAIL_ITEM_INFO_FILE_NAME);
                    if (!File.Exists(infoJsonPath))
                    {
                        log.Info("Delete outlook mail temp dir " + dirInfo.FullName + " since it doesn't have an item info file");
                        dirInfo.Delete(true);
                        continue;
                    }
                    var jsonStr = File.ReadAllText(infoJsonPath, Encoding.UTF8);
                    if (string.IsNullOrEmpty(jsonStr))
                    {
                        log.Info("Delete outlook mail temp dir " + dirInfo.FullName + "since it's info file is null or empty");
                        dirInfo.Delete(true);
                        continue;
                    }
                    var mailItemInfo = JsonUtils.DeserializeObject<MailItemInfo>(jsonStr);
                    AddNewMailItemToUpload(mailItemInfo);
                }
                catch (Exception e)
                {
                    log.Info(e);
                }

            }
        }

        public void AddNewMailItemToUpload(MailItemInfo mailItemInfo)
        {
            // TryAdd fails for an EntryId that is already tracked, so a duplicate is not queued
            // twice. A null EntryId makes ConcurrentDictionary throw.
            if (storedMailItemInfos.TryAdd(mailItemInfo.EntryId, mailItemInfo))
            {
                mailItemUploader.Enqueue(mailItemInfo);
            }
        }

        public void RemoveMailItem(string entryId)
        {
            MailItemInfo removedMailItem;
            // An unknown entryId does nothing. A removed item's folder is deleted when it exists.
            if (storedMailItemInfos.TryRemove(entryId, out removedMailItem))
            {
                if (removedMailItem == null)
                {
                    return;
                }
                var removedPath = removedMailItem.MailItemDirPath;
                if (Directory.Exists(removedPath))
                {
                    IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(removedPath));
                }
            }
        }

        public void ResumeUploadAttachments()
        {
            mailItemUploader.Start();
        }

        private SandboxIdentifier TryGetOutlookSandboxFormJSC()
        {
            lock (this)
            {
                // Checked again under this lock so that an id set by another caller is reused
                // rather than resolved twice.
                if (outlookSandboxId != null)
                {
                    return outlookSandboxId;
                }

                // Find an outlook sandbox if there are one.
                outlookSandboxId = TryGetOutlookSandbox();
                // Try to create a new sandbox if no outlook sandbox found
                if (outlookSandboxId == null)
                {
                    outlookSandboxId = CreateOutlookSandbox();
                }

                return outlookSandboxId;
            }
        }

        /// <summary>
        /// The local cache is searched first. The server is queried only when the cache has no
        /// sandbox named "Outlook", compared ignoring case. A server failure is logged and gives
        /// null.
        /// </summary>
        private static SandboxIdentifier TryGetOutlookSandbox()
        {
            SandboxIdentifier found = null;
            foreach (SandboxInfo si in SandboxCache.Instance.Sandboxes)
            {
                if (si.Name.Equals(OUTLOOK_SANDBOX_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    found = si.ToIdentifier();
                    break;
                }
            }
            if (found == null)
            {
                try
                {
                    found = 
                        AccountApi.GetServerData().sandboxes.FirstOrDefault(
                            si => si.Name.Equals(OUTLOOK_SANDBOX_NAME, StringComparison.InvariantCultureIgnoreCase))?.ToIdentifier();
                }
                catch (Exception exception)
                {
                    log.Warn("Failed to find sandbox.", exception);
                }
            }
            return found;
        }

        private static SandboxIdentifier CreateOutlookSandbox()
        {
            try
            {
                // The sandbox is created with SandboxPermission.None. Any failure is logged and
                // returns null, which lets the caller retry on the next access.
                var outlookPermission = new SandboxACL(SandboxACL.SandboxPermission.None);
                return AccountApi
                    .CreateSandbox(OUTLOOK_SANDBOX_NAME, LocalizedResources.OUTLOOK_SANDBOX_DESC,
                    outlookPermission, true).ToIdentifier();
            }
            catch (Exception e)
            {
                log.Warn("Create outlook sandbox failed", e);
                return null;
            }
        }

        /// <summary>
        /// For example, an empty id gives 0. An untracked id gives 100 because it counts as
        /// finished. The item the worker is on gives its UploadProgress. A tracked item still
        /// queued gives 0.
        /// </summary>
        public int GetMailItemProgress(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return 0;
            }
            if (!storedMailItemInfos.ContainsKey(entryId))
            {
                return 100;
            }
            var currentMail = mailItemUploader.CurrentItem;
            if (currentMail != null)
            {
                if (entryId == currentMail.EntryId)
                {
                    return currentMail.UploadProgress;
                }
            }
            return 0;
        }
    }
}
