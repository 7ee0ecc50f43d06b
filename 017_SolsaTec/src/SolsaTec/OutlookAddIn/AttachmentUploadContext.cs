/*
 * Keeps one process-wide set of mail items whose attachments wait for upload, keyed by entry id,
 * and gives each newly added item to a single AttachmentUploadWorker. Creating the singleton
 * rebuilds that set from folders left on disk and also runs the add-in enabling step in
 * AddInHelper. Uploads begin only after ResumeUploadAttachments starts the worker. The Outlook
 * sandbox is resolved on first request: from the local cache, then from the server, and created if
 * neither has it.
 */
using Downstream;
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace SolsaTec.OutlookAddIn
{
    public sealed class AttachmentUploadContext
    {
        private const string OUTLOOK_SANDBOX_NAME = "Outlook";
        private static readonly log4net.ILog LOG = LogManager.GetLogger(typeof(AttachmentUploadContext));

        /// <summary>
        /// By default Lazy builds the instance once even under concurrent access, so the
        /// constructor's disk scan and registry writes run once per process.
        /// </summary>
        private static readonly Lazy<AttachmentUploadContext> _lazy = new Lazy<AttachmentUploadContext>(() => new AttachmentUploadContext());
        private readonly AttachmentUploadWorker _schedular;
        private SandboxIdentifier _outlookSandbox;
        private readonly ConcurrentDictionary<string, MailItemInfo> _mailItems = new ConcurrentDictionary<string, MailItemInfo>();
        private readonly object _lock = new object();
        /// <summary>
        /// Looks for a sandbox named Outlook, ignoring case, first in the local cache and then in
        /// the user's list from the server. Returns null if neither has one or if the server call
        /// fails.
        /// </summary>
        private static SandboxIdentifier GetOutlookSandbox()
        {
            // First, try to query existing ones
            SandboxIdentifier sandbox = null;
            foreach (var x in App.Resources.SandboxCache.Instance.Sandboxes)
            {
                if (x.Name.Equals(OUTLOOK_SANDBOX_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    sandbox = x.ToIdentifier();
                    break;
                }
            }

            if (sandbox == null)
            {
                try
                {
                    sandbox = ApiEndpoints.GetUserInfo().sandboxes.FirstOrDefault(s =>
                        s.Name.Equals(OUTLOOK_SANDBOX_NAME, StringComparison.InvariantCultureIgnoreCase))?.ToIdentifier();
                } catch (Exception e) {
                    LOG.Warn("Cannot fetch sandboxes from server.", e);
                }
            }
            return sandbox;
        }

        public static AttachmentUploadContext Instance { get { return _lazy.Value; } }
        /// <summary>
        /// Resolved on first read under _lock and then cached. If resolution yields null, the field
        /// stays null, so the next read tries again, including another attempt to create the
        /// sandbox.
        /// </summary>
        public SandboxIdentifier OutlookSandboxId
        {
            get
            {
                lock (_lock)
                {
                    if (_outlookSandbox == null)
                    {
                        _outlookSandbox = GetSandbox();
                    }

                    return _outlookSandbox;
                }
            }
        }

        private AttachmentUploadContext()
        {
            // The worker has to exist before sessions are resumed, because each restored item is
            // enqueued into it. It is not started here.
            _schedular = new AttachmentUploadWorker();
            ResumeUnsavedUploadSessions();

            bool outlookAddInAlwayEnabled = AddInHelper.TryAlwaysEnalbeOutlookAddIn();
            LOG.Info(outlookAddInAlwayEnabled ? "Outlook Add-ln AlwaysEnable attribute has set: TRUE" : "Outlook Add-ln AlwaysEnable attribute has set: FALSE");
        }

        /// <summary>
        /// Each subfolder of the mail items directory is one pending item. A folder with no entryId
        /// file, or with an empty one, is deleted; otherwise its JSON is read into a MailItemInfo
        /// and added. Exceptions are logged per folder, so one bad folder does not stop the rest.
        /// </summary>
        private void ResumeUnsavedUploadSessions()
        {
            // 枚举该目录里的未完成任务
            foreach (var dir in new DirectoryInfo(UserDataPathHelper.PATH_MAIL_ITEMS_DIR).GetDirectories())
            {
                try
                {
                    string entryIdPath = Path.Combine(dir.FullName, "entryId");
                    if (!File.Exists(entryIdPath))
                    {
                        //删掉这个文件夹
                        LOG.Info("Delete a mail item folder because it doesn't contains entryId file: " + dir.FullName);
                        dir.Delete(true);
                        continue;
                    }
                    string json = File.ReadAllText(entryIdPath, Encoding.UTF8);
                    if (string.IsNullOrEmpty(json))
                    {
                        LOG.Info("Delete a mail item folder since entryId file has empty content: " + dir.FullName);
                        dir.Delete(true);
                        continue;
                    }
                    MailItemInfo info = JsonUtils.DeserializeObject<MailItemInfo>(json);
                    AddMailItem(info);
                }
                catch (Exception e)
                {
                    LOG.Info(e);
                }
            }
        }

        internal void AddMailItem(MailItemInfo info)
        {
            // TryAdd rejects an entry id that is already tracked, so that item is not enqueued a
            // second time.
            if (_mailItems.TryAdd(info.EntryId, info))
            {
                _schedular.Enqueue(info);
            }
        }

        public void RemoveMailItem(string entryId)
        {
            // Removing an item also deletes its folder on disk, so it is not resumed at the next
            // start. An unknown entry id does nothing.
            if (_mailItems.TryRemove(entryId, out MailItemInfo info))
            {
                if (info == null)
                {
                    return;
                }

                string toDelete = info.MailItemDirPath;
                if (Directory.Exists(toDelete))
                {
                    IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(toDelete), Strings.ERROR_DELETE_MAIL_ITEM_FOLDER_THROWS, Strings.INFO_DELETE_MAIL_ITEM_FOLDER_SUCCESS_4356103);
                }
            }
        }

        public void ResumeUploadAttachments()
        {
            _schedular.Start();
        }

        /// <summary>
        /// Tries the cache and server lookup first and creates a sandbox only when both miss. A
        /// failed creation leaves the field null.
        /// </summary>
        private SandboxIdentifier GetSandbox()
        {
            lock (this)
            {
                if (_outlookSandbox != null)
                {
                    return _outlookSandbox;
                }
                _outlookSandbox = GetOutlookSandbox();//这里可能存在并发问题，不过可以容忍
                if (_outlookSandbox == null)
                {
                    _outlookSandbox = CreateSandbox();
                }
                return _outlookSandbox;
            }
        }

        /// <summary>
        /// Creates a sync folder named Outlook that is accessible by the current user and returns
        /// its identifier, or null if anything fails.
        /// </summary>
        private static SandboxIdentifier CreateSandbox()
        {
            try
            {
                var acl = new SandboxACL(SandboxACL.SandboxPermission.AccessibleByMe);
                return ApiEndpoints.CreateSyncFolder(OUTLOOK_SANDBOX_NAME, StringResources.OUTLOOK_SANDBOX_DESC, acl, true).ToIdentifier();
            }
            catch (Exception e)
            {
                LOG.Warn(Strings.ERROR_CREATE_SANDBOX, e);
                return null;
            }
        }

        /// <summary>
        /// Returns 0 for an empty id and 100 for an id that is not tracked. For a tracked id, it
        /// returns the live progress when the worker is handling that item, and 0 while the item is
        /// still waiting.
        /// </summary>
        public int GetMailItemProgress(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return 0;
            }
            if (!_mailItems.ContainsKey(entryId))
            {
                return 100;
            }
            MailItemInfo attachment = _schedular.CurrentItem;
            if (attachment != null)
            {
                if (entryId == attachment.EntryId)
                {
                    return attachment.UploadProgress;
                }
            }
            return 0;
        }
    }
}
