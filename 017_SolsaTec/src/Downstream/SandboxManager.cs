/*
 * Manages the local sync folders ("sandboxes") on this machine. It resolves the default sync path,
 * binds and unbinds sandboxes, reconciles registered contexts against the server's sandbox list,
 * moves a sandbox into its mirror location, and validates candidate folder paths. Bind, deferred
 * unbind, ACL update and scan work is handed to the session's downstream root queue as commands;
 * UnbindSandbox and MoveSandboxToNewLocation do their work directly and first check the current
 * thread's name. Shared state is the registry singleton, the in-memory acceptedFolders set, and a
 * JSON id list kept in the property store. That list is written by RefreshUnreadableSandboxIds and
 * read back by SyncSandboxList to exclude those sandboxes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using Renlenia.Common.PubSubEvents;
using Renlenia.StorageProvider;
using Renlenia.StorageProvider.Models;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Driver;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SolsaTec.Placeholder.Creators;
using SyvoNor.Utils;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using Path = Pri.LongPath.Path;

namespace Downstream
{
    internal static class SandboxManager
    {
        /// <summary>
        /// Upper bound, in characters, on the last segment of a sync folder path. It is enforced by
        /// IsFolderNameWithinLimit and also inserted into the NameTooLong message.
        /// </summary>
        public const int MaxFolderNameLength = 30;

        private static readonly ILog logger = LogManager.GetLogger(typeof(SandboxManager));

        /// <summary>
        /// Folder paths the user accepted, either through ConfirmExistingFolder with "remember"
        /// checked or through AcceptFolder. The set lives only in memory for the process lifetime.
        /// It uses the default string comparer, so paths that differ only in letter case are
        /// separate entries.
        /// </summary>
        private static readonly HashSet<string> acceptedFolders = new HashSet<string>();

        /// <summary>
        /// Result codes returned by the path checks. Valid is always paired with an empty message,
        /// and every other code comes back with the text that Reject shows.
        /// </summary>
        public enum PathCheckResult
        {
            Valid = 0,
            NestedInSyncFolder = 1,
            UnderSyncFolder = 2,
            DriveInfoUnavailable = 3,
            SystemFolder = 4,
            PartitionRoot = 5,
            NameTooLong = 6,
            NetworkDrive = 7,
            Reserved = 8,
            NonNtfs = 9,
            SyncRootOverlap = 10,
            HiddenFolder = 11,
        }

        /// <summary>
        /// The configured path wins when it is non-empty, and an empty one falls back to the
        /// DirectoryUtils default. Placeholder substitution happens only when the configuration
        /// flags the path as containing variables; otherwise the configured value is returned
        /// untouched.
        /// </summary>
        public static string ResolveSyncPath()
        {
            string syncPath = NetworkConfigurator.Instance.Bean.DefaultSyncPath;
            if (string.IsNullOrEmpty(syncPath)) {
                syncPath = DirectoryUtils.GetDefaultSyncPath();
            }
            else if (NetworkConfigurator.Instance.Bean.DefaultSyncPathHasVar) {
                // The nickname is used only if it is non-null and a pooled prefix plus the
                // nickname passes the server-acceptability check; otherwise the account name is
                // used instead.
                string userName = UserSession.GetCurrent().NickName;
                if (userName == null || !RenleniaPathHelper.IsServerAcceptable(StringPool.GetString(48275) + userName)) {
                    userName = UserSession.GetCurrent().UserName;
                    // Keeps the text before the first '@', so an account name "kim@host" becomes
                    // "kim".
                    userName = userName.Substring(0, userName.IndexOf('@'));
                }
                // Two pooled tokens are replaced: one with the chosen user name, and the other
                // with a fixed pooled value.
                syncPath = syncPath
                    .Replace(StringPool.GetString(77094), userName)
                    .Replace(StringPool.GetString(77115), StringPool.GetString(56725));
            }
            return syncPath;
        }

        /// <summary>
        /// Tears a sandbox down completely. The steps run in this order: cloud sync root and mirror
        /// link, journal watch, database record, marker streams, content handling, signature
        /// directory, session context, queues, registry, events and locked-file rows, then the
        /// views. It must run on the thread whose name matches the pooled value in the
        /// precondition, which MoveSandboxToNewLocation also requires before it calls this.
        /// </summary>
        public static void UnbindSandbox(NSSandboxContext context, JournalWatchCoordinator watchCoordinator)
        {
            Preconditions.CheckState(StringPool.GetString(77120).Equals(Thread.CurrentThread.Name));
            // The unbinding flag stays set through the whole teardown and is cleared only after
            // both command queues have been emptied.
            context.IsUnbinding = true;
            NSSandbox sandbox = context.Name;
            string localPath = sandbox.LocalAbsPath;
            // Only non-placeholder sandboxes in cloud-file mode have a sync root and a mirror
            // link. Those are disconnected, then unregistered using the same path, id and user
            // name they were registered with.
            if (CloudFileUtils.IsCloudFileEnabled && !sandbox.IsPlaceholder) {
                CloudSyncRootService.DisconnectSyncRoot(context.SyncRootConnectionKey);
                CloudSyncRootService.UnregisterSyncRoot(
                    new SandboxSyncRootCreateInfo(localPath, sandbox.ID, UserSession.GetCurrent().UserName));
                MirrorLinkManager.Instance.RemoveLink(sandbox);
            }
            watchCoordinator.DisableWatch(context);
            NSSandboxDAO.RemoveSandbox(sandbox);
            // Removes both marker streams from the folder root. The first is the stream
            // MoveSandboxToNewLocation writes on its temporary directory; the second is the one it
            // writes on the final location and that EnsureAdsMarkers restores.
            NTFSUtils.DeleteAds(localPath, StringPool.GetString(77145));
            NTFSUtils.DeleteAds(localPath, StringPool.GetString(77170));
            // Wiping takes precedence over placeholder handling. The wipe call is not awaited, so
            // the rest of the teardown continues while it runs.
            if (context.WipeDataWhenLostAccess) {
                RemoteWipeHelper.WipeSandboxByEncryptionAsync(sandbox, context.RemoteWipeKey, sandbox.IsPlaceholder);
            }
            else if (sandbox.IsPlaceholder) {
                if (DirectoryUtils.CalculateDirSize(sandbox.LocalAbsPath, DirectoryUtils.FilterOption.None) > 0L) {
                    string renamedPath;
                    if (IOUtils.TryRenameDirToDel(sandbox.LocalAbsPath, out renamedPath)) {
                        UserDataPathHelper.TryMoveDelDirToConflictsRoot(renamedPath);
                    }
                }
                else {
                    IOUtils.TryRecycleDirAndFallbackToRename(sandbox.LocalAbsPath);
                }
            }
            SignatureFileHelper.DeleteSignatureDirectory(RenleniaPath.GetRoot(sandbox));
            UserSession.GetCurrent().RemoveSandboxContext(context);
            // Pending upstream and downstream commands for this context are discarded only after
            // the context has left the session.
            context.UpstreamQ.Clear();
            context.DownstreamQ.Clear();
            context.IsUnbinding = false;
            SandboxRegistry.SandboxRegistry.Instance.Remove(sandbox);
            EventDAO.ClearEventsOfSandbox(sandbox.ID);
            LockedFileDAO.RemoveSandbox(sandbox.ID);
            // Runs last so the shell, the driver path capabilities and the sandbox list all see
            // the sandbox already gone.
            RefreshSandboxViews();
        }

        /// <summary>
        /// Refreshes everything that shows sandbox state: a shell refresh, driver path capabilities
        /// (only when the driver is installed), and an UpdateSandboxListEvent for the UI.
        /// </summary>
        public static void RefreshSandboxViews()
        {
            ShellHelper.NotifyShellServiceRefresh();
            if (DriverUtils.IsDriverInstalled()) {
                DriverNotifier.Instance.UpdatePathCaps();
            }
            RenleniaInteractor.EventAggregator.GetEvent<UpdateSandboxListEvent>().Publish();
        }

        /// <summary>
        /// Deferred counterpart of UnbindSandbox: it queues a command on the downstream root queue
        /// instead of tearing down on the calling thread. ReconcileSandboxContexts passes true for
        /// lostAccess.
        /// </summary>
        public static void EnqueueUnbind(NSSandbox sandbox, bool lostAccess)
        {
            DownstreamUnbindSandboxCommand command = new DownstreamUnbindSandboxCommand(sandbox, lostAccess);
            UserSession.GetCurrent().DownstreamRootQueue.Enqueue(command);
        }

        /// <summary>
        /// A null info or an empty location fails the preconditions. A sandbox without read
        /// capability is dropped silently, so nothing is queued for it. The location is stored on
        /// the info before the command is built from it, and the queue's discard-duplicate enqueue
        /// is used instead of a plain Enqueue.
        /// </summary>
        public static void BindSandbox(SandboxInfo info, string syncLocation)
        {
            Preconditions.CheckArgument(info != null);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(syncLocation));
            if (!SandboxACL.HasReadCap(info.Caps)) {
                return;
            }
            info.SetSyncLocation(syncLocation);
            DownstreamBindSandboxCommand command = new DownstreamBindSandboxCommand(info);
            UserSession.GetCurrent().DownstreamRootQueue.DiscardDuplicateAndEnqueue(command);
        }

        /// <summary>
        /// Decides what to do with server sandboxes that are not yet bound locally. Registered
        /// sandboxes and ids in the saved list are skipped. Do-not-sync sandboxes are bound
        /// straight into the mirror area. The rest are either auto-bound with a notification in
        /// cloud-file mode or offered through the new-folder wizard.
        /// </summary>
        public static void SyncSandboxList(List<SandboxInfo> sandboxInfos)
        {
            List<long> savedIds = LoadSandboxIds();
            // Prunes the saved ids down to those the server still lists, in server order. For
            // example, saved [1,2,3] with server ids [3,2,5] gives [3,2]. That differs in order
            // from the saved list, so it is written back; saved [2,3] with server [2,3,5] gives
            // [2,3] and nothing is written.
            List<long> remainingIds = sandboxInfos.Select(info => info.SandboxId).Intersect(savedIds).ToList();
            if (!remainingIds.SequenceEqual(savedIds)) {
                SaveSandboxIds(remainingIds);
            }
            // Ids that must not be offered again: sandboxes that already have a registered
            // context, plus the saved ids that survived pruning.
            HashSet<long> excludedIds = new HashSet<long>(
                SandboxRegistry.SandboxRegistry.Instance.Contexts.Select(context => context.Name.ID).Concat(remainingIds));

            List<SandboxInfo> newSandboxes = new List<SandboxInfo>(sandboxInfos.Count);
            List<SandboxInfo> doNotSyncSandboxes = new List<SandboxInfo>();
            // The filter is lazy and is evaluated once by the loop below. It drops excluded ids,
            // sandboxes disabled in the session, and sandboxes whose names fail validation.
            IEnumerable<SandboxInfo> candidates = sandboxInfos
                .Where(info => !excludedIds.Contains(info.SandboxId))
                .Where(info => !UserSession.GetCurrent().IsSandboxDisabled(info))
                .Where(info => {
                    SyncErrorReason reason;
                    return !RenleniaPathHelper.IsNameInvalid(info.Name, out reason);
                });
            foreach (SandboxInfo info in candidates) {
                if (info.DoNotSync) {
                    doNotSyncSandboxes.Add(info);
                }
                else {
                    newSandboxes.Add(info);
                }
            }

            // Do-not-sync sandboxes are bound to a new mirror location without asking, but only
            // when they are readable and their mirror location is on an NTFS partition.
            IEnumerable<SandboxInfo> mirrorCandidates = doNotSyncSandboxes
                .Where(info => SandboxACL.HasReadCap(info.Caps))
                .Where(info => DirectoryUtils.IsOnNTFSPartition(MirrorHelper.GetSandboxMirrorLocation(info.Name), false, true));
            foreach (SandboxInfo info in mirrorCandidates) {
                string location = MirrorHelper.CreateNewSandboxBindLocation(info);
                BindSandbox(info, location);
            }

            // Beyond this point only the sandboxes meant for normal sync matter; an empty list
            // ends the method once the mirror binds are queued.
            if (!newSandboxes.Any()) {
                return;
            }

            // In cloud-file mode every readable new sandbox is bound automatically and unreadable
            // ones are ignored. The notification shows the count, and its action opens the mirror
            // directory with the new folders selected.
            if (CloudFileUtils.IsCloudFileEnabled) {
                List<SandboxInfo> readableSandboxes = newSandboxes.Where(info => SandboxACL.HasReadCap(info.Caps)).ToList();
                if (readableSandboxes.Count == 0) {
                    return;
                }
                List<string> newSyncFolders = new List<string>();
                foreach (SandboxInfo info in readableSandboxes) {
                    string location = MirrorHelper.CreateNewSandboxBindLocation(info);
                    BindSandbox(info, location);
                    newSyncFolders.Add(location);
                }
                RenleniaInteractor.Ui.AsyncShowNotification(
                    System.Windows.Forms.ToolTipIcon.Info,
                    StringResources.CLOUD_NEW_SYNC_FOLDER_TITLE,
                    string.Format(StringResources.CLOUD_NEW_SYNC_FOLDER_MSG, readableSandboxes.Count),
                    new Action(() => ShellHelper.OpenItemsInExplorerAndSelect(UserDataPathHelper.RENLENIA_MIRROR_DIR, newSyncFolders, true)),
                    true);
                return;
            }

            if (logger.IsDebugEnabled) {
                logger.Debug(StringPool.GetString(77191) + newSandboxes);
            }
            // Outside cloud-file mode the wizard receives every new sandbox. Read capability is
            // not filtered here; BindSandbox filters it later.
            RenleniaInteractor.Ui.AsyncShowNotifyNewSyncFolderWizard(newSandboxes);
        }

        /// <summary>
        /// Rewrites the saved id list as the cached sandboxes that lack read capability, which may
        /// be an empty list. When the cache holds no list, the saved value is left unchanged.
        /// </summary>
        public static void RefreshUnreadableSandboxIds()
        {
            List<SandboxInfo> sandboxInfos = App.Resources.SandboxCache.Instance.Sandboxes;
            List<long> unreadableIds = sandboxInfos?
                .Where(info => !SandboxACL.HasReadCap(info.Caps))
                .Select(info => info.SandboxId)
                .ToList();
            if (unreadableIds != null) {
                SaveSandboxIds(unreadableIds);
            }
        }

        /// <summary>
        /// A missing or empty property yields a new empty list instead of null, so callers can
        /// intersect and compare it directly.
        /// </summary>
        public static List<long> LoadSandboxIds()
        {
            string json = PropertyDAO.GetString(RenleniaDb.Instance, StringPool.GetString(38779), StringPool.GetString(77310), null);
            if (!string.IsNullOrEmpty(json)) {
                return JsonUtils.DeserializeObject<List<long>>(json);
            }
            return new List<long>();
        }

        /// <summary>
        /// A null list is stored as a null property value, and LoadSandboxIds then reads that back
        /// as an empty list.
        /// </summary>
        public static void SaveSandboxIds(List<long> sandboxIds)
        {
            string json = sandboxIds != null ? JsonUtils.SerializeObject(sandboxIds) : null;
            PropertyDAO.Save<string>(RenleniaDb.Instance, StringPool.GetString(38779), StringPool.GetString(77310), json);
        }

        /// <summary>
        /// Brings every registered context in line with the server list. Contexts whose sandbox is
        /// gone, or is no longer readable, are unbound, either on the spot or through the queue
        /// depending on unbindImmediately. Surviving contexts take the new info, and in deferred
        /// mode an ACL update is also queued.
        /// </summary>
        public static void ReconcileSandboxContexts(List<SandboxInfo> sandboxInfos, bool unbindImmediately, JournalWatchCoordinator watchCoordinator)
        {
            RenleniaInteractor.EventAggregator.GetEvent<UpdateSandboxListEvent>().Publish();
            // Dictionary.Add throws on a repeated key, so the input must not contain the same
            // SandboxId twice.
            Dictionary<long, SandboxInfo> infoById = new Dictionary<long, SandboxInfo>(sandboxInfos.Count);
            foreach (SandboxInfo info in sandboxInfos) {
                infoById.Add(info.SandboxId, info);
            }

            foreach (NSSandboxContext context in SandboxRegistry.SandboxRegistry.Instance.Contexts) {
                SandboxInfo info;
                if (!infoById.TryGetValue(context.Name.ID, out info)) {
                    logger.Warn(StringPool.GetString(77381) + context.Name + StringPool.GetString(77398));
                    if (unbindImmediately) {
                        UnbindSandbox(context, watchCoordinator);
                    }
                    else {
                        EnqueueUnbind(context.Name, true);
                    }
                }
                else if (!SandboxACL.HasReadCap(info.Caps)) {
                    logger.Warn(StringPool.GetString(77381) + context.Name + StringPool.GetString(77521));
                    if (unbindImmediately) {
                        UnbindSandbox(context, watchCoordinator);
                    }
                    else {
                        EnqueueUnbind(context.Name, true);
                    }
                }
                else if (!unbindImmediately) {
                    // The old permissions are copied before the context's info is replaced, so the
                    // diff compares the previous state against the server's.
                    List<CapsOnPath> oldPerms = new List<CapsOnPath>(context.PathPerms);
                    List<CapsOnPath> newPerms = info.PathPerms.ConvertAll(bean => new CapsOnPath(context.Name, bean));
                    EnqueueAclUpdate(context, oldPerms, newPerms, true, true);
                    context.SetInfo(info);
                }
                else {
                    context.SetInfo(info);
                }
            }

            // Driver path capabilities are refreshed once after the loop, not once per context.
            if (DriverUtils.IsDriverInstalled()) {
                DriverNotifier.Instance.UpdatePathCaps();
            }
            RenleniaInteractor.EventAggregator.GetEvent<UpdateRecentTabEvent>().Publish();
        }

        /// <summary>
        /// Compares the permissions stored in the database (old) with the context's current ones
        /// (new), and queues an update only if they differ.
        /// </summary>
        public static void UpdateSandboxAcl(NSSandboxContext context, bool updateLocal, bool notify)
        {
            NSSandbox sandbox = context.Name;
            List<CapsOnPath> storedPerms = NSSandboxDAO.GetPathPerms(sandbox).ConvertAll(bean => new CapsOnPath(sandbox, bean));
            List<CapsOnPath> currentPerms = new List<CapsOnPath>(context.PathPerms);
            EnqueueAclUpdate(context, storedPerms, currentPerms, updateLocal, notify);
        }

        /// <summary>
        /// Both lists are sorted in place with the same comparison, which swaps its arguments and
        /// so orders by path in reverse. Putting the lists in one order first lets AreEqual compare
        /// them. Callers must pass lists they own, because sorting mutates them; both callers build
        /// fresh lists.
        /// </summary>
        private static void EnqueueAclUpdate(NSSandboxContext context, List<CapsOnPath> oldPerms, List<CapsOnPath> newPerms, bool updateLocal, bool notify)
        {
            Comparison<CapsOnPath> comparison = (x, y) => y.Path.CompareTo(x.Path, true);
            oldPerms.Sort(comparison);
            newPerms.Sort(comparison);
            if (CapsOnPath.AreEqual(oldPerms, newPerms)) {
                return;
            }
            DownstreamUpdateAclCommand command = new DownstreamUpdateAclCommand(
                RenleniaPath.GetRoot(context.Name), oldPerms, newPerms, updateLocal, notify);
            UserSession.GetCurrent().DownstreamRootQueue.Enqueue(command);
        }

        /// <summary>
        /// Returns true when the path is usable as a sync target. That covers a null or empty path,
        /// a folder that does not exist, an empty folder, or the user confirming use of a non-empty
        /// folder. Any earlier acceptance of this path is forgotten first, so it is re-added only
        /// by a new confirmation with "remember" checked.
        /// </summary>
        public static bool ConfirmExistingFolder(string path, string displayName, bool interactive)
        {
            acceptedFolders.Remove(path);
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) {
                return true;
            }
            try {
                if (!Directory.EnumerateFileSystemEntries(path).Any()) {
                    return true;
                }
            }
            catch (Exception e) {
                if (logger.IsDebugEnabled) {
                    logger.Debug(StringPool.GetString(77640), e);
                }
                if (interactive) {
                    RenleniaInteractor.Ui.WpfController.ShowMessageBox(
                        StringResources.DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION,
                        StringResources.CONFIG_ERROR,
                        MessageBoxButton.OK,
                        MessageLevel.Error,
                        false);
                }
                return false;
            }
            // A non-empty folder is refused outright when no dialog may be shown.
            if (!interactive) {
                return false;
            }
            bool remember;
            bool confirmed = RenleniaInteractor.Ui.WpfController.ShowFolderExistsNoticeDialog(displayName, out remember);
            if (confirmed && remember) {
                acceptedFolders.Add(path);
            }
            return confirmed;
        }

        public static bool IsFolderAccepted(string path)
        {
            return acceptedFolders.Contains(path);
        }

        public static void AcceptFolder(string path)
        {
            acceptedFolders.Add(path);
        }

        /// <summary>
        /// Compares only the last path segment with the limit. A 30-character name passes and a
        /// 31-character name fails.
        /// </summary>
        public static bool IsFolderNameWithinLimit(string path)
        {
            return Path.GetFileName(path).Length <= MaxFolderNameLength;
        }

        /// <summary>
        /// Moves a non-mirror sandbox into a new mirror location. If the sandbox cannot go to the
        /// mirror, it is just unbound. Otherwise, outside cloud-file mode, placeholders are first
        /// built in a temporary directory and that directory becomes the new location. If that
        /// succeeds, the database tables are carried over to the new sandbox; otherwise the old
        /// sandbox is unbound and a fresh one is initialised. Either way a new context is
        /// registered and a scan is queued.
        /// </summary>
        public static void MoveSandboxToNewLocation(NSSandboxContext context, JournalWatchCoordinator watchCoordinator)
        {
            Preconditions.CheckState(StringPool.GetString(77120).Equals(Thread.CurrentThread.Name), StringPool.GetString(77713));
            NSSandbox sandbox = context.Name;
            Preconditions.CheckState(!MirrorHelper.IsMirrorSandbox(sandbox));
            // The info is looked up before the check, but CanMoveToMirror returns false when the
            // lookup finds nothing, so info is non-null past the check.
            SandboxInfo info = App.Resources.SandboxCache.Instance.FindSandboxById(sandbox.ID);
            if (!CanMoveToMirror(sandbox.ID)) {
                UnbindSandbox(context, watchCoordinator);
                return;
            }
            logger.Info(string.Format(StringPool.GetString(77814), sandbox));
            // The old context stops being watched and leaves the session before anything is
            // created at the new location.
            watchCoordinator.DisableWatch(context);
            UserSession.GetCurrent().RemoveSandboxContext(context);
            RenleniaPath root = RenleniaPath.GetRoot(sandbox);

            string newLocation;
            bool moved;
            // Cloud-file mode skips the placeholder copy: moved stays false, so the old sandbox is
            // unbound and a fresh empty location is initialised further down.
            if (CloudFileUtils.IsCloudFileEnabled) {
                moved = false;
                newLocation = MirrorHelper.CreateNewSandboxBindLocation(info);
            }
            else {
                string tempDir = Path.Combine(UserDataPathHelper.PATH_APP_TEMP, Path.GetRandomFileName());
                try {
                    Directory.CreateDirectory(tempDir);
                    // Failure to create the temporary directory or to write its marker stream is
                    // fatal, and the temporary path is included in the message.
                    NTFSUtils.WriteAdsString(tempDir, StringPool.GetString(77145), StringPool.GetString(73465), false);
                }
                catch (Exception e) {
                    throw new FatalException(StringPool.GetString(77899) + tempDir + StringPool.GetString(77958), e);
                }
                try {
                    // Pages through the sandbox's objects 1000 at a time. For 2500 objects the
                    // batches are 1000, 1000 and 500, then an empty batch at offset 2500 ends the
                    // loop.
                    long offset = 0L;
                    moved = true;
                    while (true) {
                        List<RenleniaObject> objects = RenleniaObjectDAO.GetSubRenleniaObjects(root, 1000, offset);
                        if (objects.Count <= 0) {
                            break;
                        }
                        offset += objects.Count;
                        // A throwaway sandbox with the same ID and Magic but rooted at the
                        // temporary directory, so placeholders are created there instead of at the
                        // real root.
                        NSSandbox tempSandbox = new NSSandbox(sandbox.ID, sandbox.Magic, tempDir, false);
                        if (!CreatePlaceholders(objects, tempSandbox)) {
                            moved = false;
                            break;
                        }
                    }
                    // If the temporary tree cannot be moved into the mirror location, the code
                    // falls back to a fresh empty location and the non-moved path is taken.
                    if (moved) {
                        try {
                            newLocation = MirrorHelper.MoveToNewSandboxBindLocation(info, tempDir);
                        }
                        catch (Exception e) {
                            logger.Warn(StringPool.GetString(78021), e);
                            moved = false;
                            newLocation = MirrorHelper.CreateNewSandboxBindLocation(info);
                        }
                    }
                    else {
                        newLocation = MirrorHelper.CreateNewSandboxBindLocation(info);
                    }
                }
                finally {
                    // Runs whether or not the move succeeded, so a failed or partial placeholder
                    // tree never stays in the app temp folder.
                    IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(tempDir), StringPool.GetString(78116), StringPool.GetString(78185), 550);
                }
            }

            // The sandbox at the new location keeps the same ID and Magic, so the server-side
            // identity stays the same.
            NSSandbox targetSandbox = new NSSandbox(sandbox.ID, sandbox.Magic, newLocation, false);
            if (moved) {
                // Table names are derived from the sandbox, so the old and target names can
                // differ. All writes go through one ExecuteSQLNonQuery callback.
                string configTable = NSSandboxDAO.GetConfigTableName(sandbox);
                string objectTable = NSSandboxDAO.GetObjectTableName(sandbox);
                string targetConfigTable = NSSandboxDAO.GetConfigTableName(targetSandbox);
                string targetObjectTable = NSSandboxDAO.GetObjectTableName(targetSandbox);
                RenleniaDb.Instance.ExecuteSQLNonQuery<object>(
                    command => UpdateSandboxTables(command, targetSandbox, configTable, targetConfigTable, objectTable, targetObjectTable),
                    false);
                // The old sandbox leaves the registry here; in the non-moved branch UnbindSandbox
                // takes care of that.
                SandboxRegistry.SandboxRegistry.Instance.Remove(sandbox);
                if (context.WipeDataWhenLostAccess) {
                    RemoteWipeHelper.WipeSandboxByEncryptionAsync(sandbox, context.RemoteWipeKey, sandbox.IsPlaceholder);
                }
            }
            else {
                // Without a moved tree, the old sandbox is fully unbound, then the new folder is
                // created and its database state is initialised from the server's path
                // permissions.
                UnbindSandbox(context, watchCoordinator);
                try {
                    Directory.CreateDirectory(newLocation);
                }
                catch (Exception e) {
                    throw new FatalException(StringPool.GetString(78367) + newLocation, e);
                }
                NSSandboxDAO.InitSandbox(targetSandbox, info.PathPerms);
            }

            NSSandboxContext newContext = new NSSandboxContext(targetSandbox);
            newContext.SetInfo(info);
            // The new context uses the session's mirror sync root connection key instead of a key
            // of its own.
            newContext.SyncRootConnectionKey = UserSession.GetCurrent().MirrorSyncRootConnectionKey;
            SandboxRegistry.SandboxRegistry.Instance.Add(newContext);
            // Writes the same marker stream that UnbindSandbox removes and EnsureAdsMarkers
            // restores.
            NTFSUtils.WriteAdsString(newLocation, StringPool.GetString(77170), StringPool.GetString(73465), false);
            // The scan is queued before the context is added to the session.
            UserSession.GetCurrent().DownstreamRootQueue.Enqueue(new DownstreamScanCommand(targetSandbox));
            UserSession.GetCurrent().AddSandboxContext(newContext);
            RefreshSandboxViews();
        }

        /// <summary>
        /// Runs inside the database callback. It first updates two keys in the old config table:
        /// the serialized target sandbox is saved under one key and another key is deleted. It then
        /// executes two statements built from pooled text around the old and target config and
        /// object table names. It returns null only to satisfy the generic callback type.
        /// </summary>
        private static object UpdateSandboxTables(SQLiteCommand command, NSSandbox targetSandbox, string configTable, string targetConfigTable, string objectTable, string targetObjectTable)
        {
            string serializedSandbox = JsonUtils.SerializeObject(targetSandbox);
            PropertyDAO.SaveOp(configTable, StringPool.GetString(74308), serializedSandbox).Invoke(command);
            PropertyDAO.DeleteOp(configTable, StringPool.GetString(79274)).Invoke(command);
            command.CommandText = StringPool.GetString(74422) + configTable + StringPool.GetString(74447) + targetConfigTable;
            command.ExecuteNonQuery();
            command.CommandText = StringPool.GetString(74422) + objectTable + StringPool.GetString(74447) + targetObjectTable;
            command.ExecuteNonQuery();
            return null;
        }

        /// <summary>
        /// True only when the cache knows the sandbox, it has read capability, and its mirror
        /// location is on an NTFS partition.
        /// </summary>
        private static bool CanMoveToMirror(long sandboxId)
        {
            SandboxInfo info = App.Resources.SandboxCache.Instance.FindSandboxById(sandboxId);
            if (info == null) {
                return false;
            }
            if (!SandboxACL.HasReadCap(info.Caps)) {
                return false;
            }
            if (!DirectoryUtils.IsOnNTFSPartition(MirrorHelper.GetSandboxMirrorLocation(info.Name), false, true)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a placeholder for each object under the target sandbox. While an unbind command
        /// is the session's current command, its UnbindingPath is pointed at each target path in
        /// turn. Any exception stops the batch, is logged, and returns false; placeholders already
        /// created stay in the target directory.
        /// </summary>
        private static bool CreatePlaceholders(List<RenleniaObject> objects, NSSandbox targetSandbox)
        {
            try {
                foreach (RenleniaObject nsObject in objects) {
                    RenleniaPath targetPath = RenleniaPath.FromRenleniaPath(targetSandbox, nsObject.NsPath.ToRenleniaPath());
                    DownstreamObjectCommand command = RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(nsObject, targetPath);
                    DownstreamUnbindSandboxCommand unbindCommand = UserSession.GetCurrent().CurrentCommand as DownstreamUnbindSandboxCommand;
                    if (unbindCommand != null) {
                        unbindCommand.UnbindingPath = targetPath;
                    }
                    SolsaTec.Placeholder.PlaceholderCreateTask.Create(command);
                }
                return true;
            }
            catch (Exception e) {
                logger.Warn(StringPool.GetString(78466), e);
                return false;
            }
        }

        /// <summary>
        /// Shows the message box only in interactive mode, but always returns the code and message
        /// so non-interactive callers get the same text. The level defaults to Error.
        /// </summary>
        private static (PathCheckResult, string) Reject(PathCheckResult result, string message, string title, bool interactive, MessageLevel level = MessageLevel.Error)
        {
            if (interactive) {
                RenleniaInteractor.Ui.WpfController.ShowMessageBox(message, title, MessageBoxButton.OK, level, false);
            }
            return (result, message);
        }

        /// <summary>
        /// The first failing check decides the result. Drive-level checks (drive info, network
        /// drive, NTFS, cloud sync root containment) run only when the path has a root.
        /// System-folder and user-root nesting are checked in both directions after that. A path
        /// that passes everything yields Valid with an empty message.
        /// </summary>
        public static (PathCheckResult, string) CheckSyncFolderPath(string path, bool interactive)
        {
            string pathRoot = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(pathRoot)) {
                DriveInfo drive;
                try {
                    drive = new DriveInfo(pathRoot);
                }
                catch (ArgumentException e) {
                    string message = string.Format(StringResources.UNABLE_TO_OBTAIN_PATH_INFO_ON_DRIVE, pathRoot);
                    logger.Info(message, e);
                    return Reject(PathCheckResult.DriveInfoUnavailable, message, StringResources.CONFIG_ERROR, interactive);
                }
                if (drive.DriveType == DriveType.Network) {
                    logger.Info(StringPool.GetString(78581) + path + StringPool.GetString(78652));
                    return Reject(PathCheckResult.NetworkDrive,
                        string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_NETWORK_DRIVE_PLEASE_SELECTE_FROM_FIXED_DRIVES, path),
                        StringResources.CONFIG_ERROR, interactive);
                }
                // The last argument is the negated cloud-file flag, so this call behaves
                // differently in cloud-file mode.
                if (!DirectoryUtils.IsOnNTFSPartition(path, false, !CloudFileUtils.IsCloudFileEnabled)) {
                    logger.Info(StringPool.GetString(78581) + path + StringPool.GetString(78687));
                    return Reject(PathCheckResult.NonNtfs,
                        string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_NON_NTFS_DRIVE_PLEASE_SELECTE_ANOTHER_ONE, path),
                        StringResources.CONFIG_ERROR, interactive);
                }
                if (CloudFileUtils.IsCloudFileEnabled && CloudFileUtils.IsPathInsideExistingSyncRoots(path)) {
                    logger.Info(StringPool.GetString(78724) + path);
                    return Reject(PathCheckResult.SyncRootOverlap,
                        string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_SYNC_ROOT_OVERLAP_PLEASE_SELECTE_ANOTHER_ONE, path),
                        StringResources.CONFIG_ERROR, interactive);
                }
            }
            if (DirectoryUtils.IsNestedWithSystemFolders(path)) {
                return Reject(PathCheckResult.SystemFolder,
                    string.Format(StringResources.CAN_NOT_SYNC_SYSTEM_FOLDER, path),
                    StringResources.CONFIG_ERROR, interactive);
            }
            if (DirectoryUtils.IsDescendant(path, SignedInUsers.Instance.UserRootPath, true)) {
                return Reject(PathCheckResult.NestedInSyncFolder,
                    string.Format(StringResources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, path),
                    StringResources.NESTED_SYNC_FOLDER, interactive);
            }
            if (DirectoryUtils.IsDescendant(SignedInUsers.Instance.UserRootPath, path, true)) {
                return Reject(PathCheckResult.UnderSyncFolder,
                    string.Format(StringResources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, path),
                    StringResources.NESTED_SYNC_FOLDER, interactive);
            }
            return (PathCheckResult.Valid, string.Empty);
        }

        /// <summary>
        /// A null sandbox list becomes a null root sequence, and CheckSyncFolderPathAgainstRoots
        /// treats that as empty.
        /// </summary>
        public static (PathCheckResult, string) CheckSyncFolderPathAgainstSandboxes(string path, List<NSSandbox> sandboxes, bool interactive)
        {
            IEnumerable<string> roots = sandboxes?.Select(sandbox => sandbox.LocalAbsPath);
            return CheckSyncFolderPathAgainstRoots(path, roots, interactive);
        }

        /// <summary>
        /// A stricter check than CheckSyncFolderPath. It uses the overlap test against existing
        /// sync roots and adds path validity, partition-root, name-length, per-root nesting and
        /// hidden/system attribute checks. A drive-info failure here returns its code directly
        /// without showing a message box.
        /// </summary>
        public static (PathCheckResult, string) CheckSyncFolderPathAgainstRoots(string path, IEnumerable<string> roots, bool interactive)
        {
            string pathRoot = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(pathRoot)) {
                DriveInfo drive;
                try {
                    drive = new DriveInfo(pathRoot);
                }
                catch (ArgumentException e) {
                    string message = string.Format(StringResources.UNABLE_TO_OBTAIN_PATH_INFO_ON_DRIVE, pathRoot);
                    logger.Info(message, e);
                    return (PathCheckResult.DriveInfoUnavailable, message);
                }
                if (drive.DriveType == DriveType.Network) {
                    logger.Info(StringPool.GetString(78854) + path + StringPool.GetString(78909));
                    return Reject(PathCheckResult.NetworkDrive,
                        string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_NETWORK_DRIVE_PLEASE_SELECTE_FROM_FIXED_DRIVES, path),
                        StringResources.CONFIG_ERROR, interactive);
                }
                if (!DirectoryUtils.IsOnNTFSPartition(path, false, !CloudFileUtils.IsCloudFileEnabled)) {
                    logger.Info(StringPool.GetString(78854) + path + StringPool.GetString(78948));
                    return Reject(PathCheckResult.NonNtfs,
                        string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_NON_NTFS_DRIVE_PLEASE_SELECTE_ANOTHER_ONE, path),
                        StringResources.CONFIG_ERROR, interactive);
                }
                if (CloudFileUtils.IsCloudFileEnabled && CloudFileUtils.IsPathOverlapWithExistingSyncRoots(path)) {
                    logger.Info(StringPool.GetString(78724) + path);
                    return Reject(PathCheckResult.SyncRootOverlap,
                        string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_SYNC_ROOT_OVERLAP_PLEASE_SELECTE_ANOTHER_ONE, path),
                        StringResources.CONFIG_ERROR, interactive);
                }
            }
            // A path that is not a valid, normalised Windows directory path is reported with the
            // DriveInfoUnavailable code and a "cannot create folder" message.
            if (!DirectoryUtils.IsDirPathValidAndNormalizedInWindows(path)) {
                return Reject(PathCheckResult.DriveInfoUnavailable,
                    string.Format(StringResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, path),
                    StringResources.CONFIG_ERROR, interactive);
            }
            if (DirectoryUtils.IsNestedWithSystemFolders(path)) {
                return Reject(PathCheckResult.SystemFolder,
                    string.Format(StringResources.CAN_NOT_SYNC_SYSTEM_FOLDER, path),
                    StringResources.CONFIG_ERROR, interactive);
            }
            if (DirectoryUtils.IsPartitionIdentifier(path)) {
                return Reject(PathCheckResult.PartitionRoot,
                    string.Format(StringResources.CAN_NOT_SYNC_PARTITION, path),
                    StringResources.CONFIG_ERROR, interactive);
            }
            // The only rejection shown at Info level with the tips title. The message is formatted
            // with the limit, not the path.
            if (!IsFolderNameWithinLimit(path)) {
                return Reject(PathCheckResult.NameTooLong,
                    string.Format(StringResources.SYNC_FOLDER_NAME_TOO_LONG, MaxFolderNameLength),
                    StringResources.TIPS_TITLE, interactive, MessageLevel.Info);
            }
            if (DirectoryUtils.IsDescendant(path, SignedInUsers.Instance.UserRootPath, true)) {
                return Reject(PathCheckResult.NestedInSyncFolder,
                    string.Format(StringResources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, path),
                    StringResources.NESTED_SYNC_FOLDER, interactive);
            }
            if (DirectoryUtils.IsDescendant(SignedInUsers.Instance.UserRootPath, path, true)) {
                return Reject(PathCheckResult.UnderSyncFolder,
                    string.Format(StringResources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, path),
                    StringResources.NESTED_SYNC_FOLDER, interactive);
            }

            // The install directory is always checked alongside the given roots, a null root
            // sequence counts as empty, and Union drops duplicates. Roots ["D:\A"] therefore check
            // D:\A and the install directory.
            IEnumerable<string> checkedRoots = (roots ?? new List<string>()).Union(new[] { DirectoryUtils.RENLENIA_INSTALL_DIR });
            foreach (string root in checkedRoots) {
                // Each root is tested in both argument orders: path first is reported as
                // NestedInSyncFolder, root first as UnderSyncFolder, the same pairing used for the
                // user root above.
                if (DirectoryUtils.IsDescendant(path, root, true)) {
                    return Reject(PathCheckResult.NestedInSyncFolder,
                        string.Format(StringResources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, path),
                        StringResources.NESTED_SYNC_FOLDER, interactive);
                }
                if (DirectoryUtils.IsDescendant(root, path, true)) {
                    return Reject(PathCheckResult.UnderSyncFolder,
                        string.Format(StringResources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, path),
                        StringResources.NESTED_SYNC_FOLDER, interactive);
                }
            }

            // Attributes are read only for an existing folder, with Hidden checked before System.
            // Any exception while reading them is logged and the path is still reported as Valid.
            try {
                if (Directory.Exists(path)) {
                    FileAttributes attributes = File.GetAttributes(path);
                    if (attributes.HasFlag(FileAttributes.Hidden)) {
                        return Reject(PathCheckResult.HiddenFolder,
                            string.Format(StringResources.CAN_NOT_SYNC_HIDDEN_FOLDER, path),
                            StringResources.CONFIG_ERROR, interactive);
                    }
                    if (attributes.HasFlag(FileAttributes.System)) {
                        return Reject(PathCheckResult.SystemFolder,
                            string.Format(StringResources.CAN_NOT_SYNC_SYSTEM_FOLDER, path),
                            StringResources.CONFIG_ERROR, interactive);
                    }
                }
            }
            catch (Exception e) {
                logger.Warn(StringPool.GetString(78985) + path + StringPool.GetString(79082), e);
            }
            return (PathCheckResult.Valid, string.Empty);
        }

        /// <summary>
        /// Registers a non-placeholder sandbox as a cloud sync root. A null sandbox, a blank
        /// account name, a placeholder sandbox, or create info that would populate on demand all
        /// fail the preconditions. Pinning and link creation happen only after registration has
        /// completed, and the result of the pin attempt is not checked.
        /// </summary>
        public static async Task RegisterSyncRootAsync(NSSandbox sandbox, string accountName, bool pinContent, bool convertPlaceholder)
        {
            Preconditions.CheckNotNull(sandbox, StringPool.GetString(79325));
            Preconditions.CheckArgument(!string.IsNullOrWhiteSpace(accountName), StringPool.GetString(79370));
            Preconditions.CheckState(!sandbox.IsPlaceholder, StringPool.GetString(79409));
            SandboxSyncRootCreateInfo createInfo = new SandboxSyncRootCreateInfo(sandbox.LocalAbsPath, sandbox.ID, accountName);
            Preconditions.CheckState(!createInfo.PopulateOnDemand, string.Format(StringPool.GetString(79498), sandbox));
            await CloudSyncRootService.RegisterAsync(createInfo);
            if (pinContent) {
                CloudFileService.TrySetPinState(sandbox.LocalAbsPath, true, false);
            }
            if (convertPlaceholder) {
                MirrorLinkManager.Instance.CreateLink(sandbox);
            }
        }

        /// <summary>
        /// Writes the marker stream on every registered sandbox root that lacks it, and does
        /// nothing when the registry has no list. One exception ends the whole pass, so sandboxes
        /// after the failing one are skipped until the next call.
        /// </summary>
        public static void EnsureAdsMarkers()
        {
            try {
                List<NSSandbox> sandboxes = SandboxRegistry.SandboxRegistry.Instance.Sandboxes;
                if (sandboxes == null) {
                    return;
                }
                foreach (NSSandbox sandbox in sandboxes) {
                    if (!NTFSUtils.IsAdsStreamExists(sandbox.LocalAbsPath, StringPool.GetString(77170))) {
                        NTFSUtils.WriteAdsString(sandbox.LocalAbsPath, StringPool.GetString(77170), StringPool.GetString(73465), false);
                    }
                }
            }
            catch (Exception e) {
                logger.Warn(StringPool.GetString(79177), e);
            }
        }
    }
}
