using Renlenia.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using log4net;

using SolsaTec.Common;
using SyvoNor.Utils;
using SolsaTec.Helpers;
using SolsaTec.DAO;
using SolsaTec.Context;
using SolsaTec.Shared;
using SolsaTec.GUI;
using SolsaTec.Placeholder;
using SolsaTec.Driver;
using Pri.LongPath;

namespace App.Resources
{
    /// <summary>
    /// Holds only static members; the logger is its one piece of static state.
    /// </summary>
    class SandboxManager
    {
        /// <summary>
        /// JSON record stored per sandbox so the shortcut can be found again later;
        /// CreateSandboxShortcut fills only absPath and clsid, leaving show at its default.
        /// </summary>
        public class ShortcutSettingsEntity
        {
            public String absPath;
            /// <summary>
            /// Key used by RegistryUtils.TryDeleteShortcut when the sandbox is removed or
            /// relocated.
            /// </summary>
            public String clsid;
            public bool show = true;
        }

        /// <summary>
        /// The values are given explicitly. ValidateNewSyncPath returns only Valid, Invalid,
        /// SystemFolder, AncestorOfSyncFolder and UnderSyncFolder; ValidateSyncPath can also return
        /// Partition and NameTooLong. Neither method here returns the last two members.
        /// </summary>
        public enum PathCheckResult
        {
            Valid = 0,
            AncestorOfSyncFolder = 1,
            UnderSyncFolder = 2,
            Invalid = 3,
            SystemFolder = 4,
            Partition = 5,
            NameTooLong = 6,
            ReservedSeven = 7,
            ReservedEight = 8,
        }

        /// <summary>
        /// Limit on the last path segment checked by IsFolderNameLengthValid: a 30-character name
        /// passes and a 31-character name fails. It is also passed as the format argument of the
        /// too-long message.
        /// </summary>
        public const int MaxFolderNameLength = 30;

        private static ILog logger = LogManager.GetLogger(typeof(SandboxManager));

        /// <summary>
        /// Takes the customized default path when one is set, otherwise the DirectoryUtils default.
        /// When the customization flags variables in the path, two placeholders are substituted:
        /// the first gets a user-derived name and the second a fixed string-table value.
        /// </summary>
        public static String ResolveSyncPath()
        {
            String syncPath = CustomizationManager.Instance.Bean.DefaultSyncPath;

            if (string.IsNullOrEmpty(syncPath))
            {
                syncPath = DirectoryUtils.GetDefaultSyncPath();
            }
            else if (CustomizationManager.Instance.Bean.DefaultSyncPathHasVar)
            {
                // Prefers the pending name cached on the session, but only if it is non-null and
                // the server-acceptability check passes for it joined to a string-table prefix.
                String cachedName = SyncSession.GetInstance().PendingSetting;
                if (cachedName == null
                    || !RenleniaPathHelper.IsServerAcceptable(
                        StringTable.DecodeString(6023)
                        + cachedName))
                {
                    // Fallback name is the API endpoint up to its first '@', so "user01@host"
                    // gives "user01". The endpoint must contain '@': with none, IndexOf returns -1
                    // and Substring throws.
                    cachedName = SyncSession.GetInstance().ApiEndpoint;
                    cachedName = cachedName.Substring(0, cachedName.IndexOf('@'));
                }

                // Both replacements are plain substring replaces over the whole path, so every
                // occurrence of each placeholder is substituted.
                syncPath = syncPath.Replace(
                    StringTable.DecodeString(63732),
                    cachedName).Replace(
                    StringTable.DecodeString(63753),
                    StringTable.DecodeString(8032));
            }

            return syncPath;
        }


        /// <summary>
        /// Update shortcut name of the sandbox
        /// </summary>
        /// <param name="sandbox"></param>
        /// <param name="caps"></param>
        public static void CreateSandboxShortcut(
            NSSandbox sandbox,
            SandboxACL.Caps caps,
            bool doNotSync = false)
        {
            String path = sandbox.LocalAbsPath;

            // The CLSID is saved in the settings below, so removal can later find and delete this
            // exact shortcut.
            String clsid = RegistryUtils.NextCLSID();

            // Icon priority: doNotSync wins over any caps, then read-write, then read-only. With
            // no read cap, FatalException is thrown before anything is written to the registry or
            // the database.
            String iconPath = null;
            if (doNotSync)
            {
                iconPath = DirectoryUtils.PATH_SYNC_DIR_ICON_EX;
            }
            else if (SandboxACL.HasReadWriteCap(caps))
            {
                iconPath = DirectoryUtils.PATH_SYNC_DIR_ICON_RW;
            }
            else if (SandboxACL.HasReadCap(caps))
            {
                iconPath = DirectoryUtils.PATH_SYNC_DIR_ICON_RO;
            }
            else
            {
                throw new FatalException("Sandbox has no read caps: " + caps.ToString());
            }

            // The registry shortcut is created first, and the settings row recording its CLSID is
            // written after it.
            RegistryUtils.SetShortcutToMyComputer(clsid, path, iconPath);

            SandboxManager.ShortcutSettingsEntity shortcutSettings =
                new ShortcutSettingsEntity
                {
                    absPath = path,
                    clsid = clsid,
                };

            // The JSON goes into this sandbox's own config table, under the key that
            // RemoveSandboxContext and RelocateSandbox read back.
            String tableName = NSSandboxDAO.GetConfigTableName(sandbox);
            PropertyDAO.Save(RenleniaDb.Instance, tableName,
                StringTable.DecodeString(63831),
                JsonUtils.SerializeObject(shortcutSettings));
        }

        /// <summary>
        /// Remove local sandbox, must called from sandbox working thread
        /// </summary>
        /// <param name="sandbox">Sandbox To remove</param>
        public static void RemoveSandboxContext(NSSandboxContext sandbox, WatchCoordinator watchCoordinator)
        {
            // Compares the current thread's name with a string-table name. The queues, registry
            // and database records torn down below are expected to be touched from that thread
            // only.
            Preconditions.CheckState(StringTable.DecodeString(63866).Equals(System.Threading.Thread.CurrentThread.Name));

            // Name of the sandbox to remove
            NSSandbox sandboxToRemove = sandbox.Name;
            String localPath = sandboxToRemove.LocalAbsPath;

            // The root is unwatched before anything under it is deleted or wiped, so the watcher
            // is no longer tracking the folder during teardown.
            watchCoordinator.UnwatchRoot(localPath);

            // Defaults to an empty string, so a sandbox that never had a shortcut saved skips the
            // delete. The config table is read here, before RemoveSandbox drops the sandbox's
            // records.
            String shortcutSettings =
                PropertyDAO.GetString(RenleniaDb.Instance,
                sandbox.ConfigTableName, StringTable.DecodeString(63831), "");
            if (!String.IsNullOrEmpty(shortcutSettings))
            {
                RegistryUtils.TryDeleteShortcut(
                    JsonUtils.DeserializeObject<ShortcutSettingsEntity>(shortcutSettings).clsid);
            }

            NSSandboxDAO.RemoveSandbox(sandboxToRemove);

            // With the lose-access wipe flag, local data is wiped asynchronously using the remote
            // wipe key. Otherwise only a placeholder sandbox is recycled, and a normal folder's
            // files are left in place.
            if (sandbox.WipeDataWhenLostAccess)
            {
                RemoteWipeHelper.WipeSandboxByEncryptionAsync(sandboxToRemove, sandbox.RemoteWipeKey, sandboxToRemove.IsPlaceholder);
            }
            else if (sandboxToRemove.IsPlaceholder)
            {
                RemoteWipeHelper.RecyclePlaceholderSandboxAsync(sandboxToRemove);
            }

            // The remaining steps clear in-memory and persisted traces: checksum root, session
            // registration, both pending queues, the registry entry, stored events and locked-file
            // records.
            Crc32Calculator.UnregisterRootPath(RenleniaPath.GetRoot(sandboxToRemove));
            SyncSession.GetInstance().UnregisterSandbox(sandbox);
            sandbox.UpstreamQ.Clear();
            sandbox.DownstreamQ.Clear();

            SandboxRegistry.Instance.RemoveContext(sandboxToRemove);

            EventDAO.ClearEventsOfSandbox(sandboxToRemove.ID);

            LockedFileDAO.RemoveSandbox(sandboxToRemove.ID);

            // Runs last, so the shell, the driver and the main form see the sandbox already gone.
            RefreshShellAndGui();
        }

        /// <summary>
        /// Refreshes the shell first. The driver is asked to reload path caps only when it is
        /// installed. The main form is updated asynchronously, so this returns without waiting for
        /// the GUI.
        /// </summary>
        public static void RefreshShellAndGui()
        {
            ShellHelper.NotifyShellServiceRefresh();
            if (DriverUtils.IsDriverInstalled())
            {
                bool res = DriverNotifier.Instance.UpdatePathCaps();
            }
            RenleniaGUI.Instance.AsyncNotifyMainFormUpdateSandbox();
        }

        /// <summary>
        /// Remove local sandbox async, ie: just a request.
        /// 
        /// Working thread will take the responsibility to do the close action
        /// </summary>
        /// <param name="sandbox">Sandbox to remove</param>
        public static void EnqueueRemoveSandbox(NSSandbox sandbox)
        {
            // Returns at once: nothing local changes until the working thread takes this command
            // off the downstream queue.
            RootPathCommand removeCommand =
                new RootPathCommand(sandbox);
            SyncSession.GetInstance().DownstreamQueue.Enqueue(removeCommand);
        }

        /// <summary>
        /// A null info or an empty mount point fails the argument checks. A sandbox without read
        /// cap is ignored silently, and its sync location is left unset.
        /// </summary>
        public static void BindSandboxLocation(SandboxInfo sandboxInfo, String mountPoint)
        {
            Preconditions.CheckArgument(sandboxInfo != null);
            Preconditions.CheckArgument(!String.IsNullOrEmpty(mountPoint));

            if (!SandboxACL.HasReadCap(sandboxInfo.Caps))
            {
                return;
            }

            // The location is set on the passed info object itself, so the queued command and any
            // caller holding the same info see the mount point.
            sandboxInfo.SetSyncLocation(mountPoint);
            var bindCmd = new DownstreamBindSandboxCommand(sandboxInfo);
            // Uses DiscardDuplicateAndEnqueue rather than Enqueue, so a bind request that repeats
            // a queued one is handled by the queue's duplicate rule.
            SyncSession.GetInstance().DownstreamQueue.DiscardDuplicateAndEnqueue(bindCmd);
        }

        /// <summary>
        /// Splits a sandbox list into folders to auto-bind and folders to offer the user, then acts
        /// on them 2 seconds later on a timer thread. For example, with A already registered, B
        /// lacking read cap and C marked do-not-sync, only C is kept, in the do-not-sync list.
        /// </summary>
        public static void ScheduleNewSyncFolderCheck(List<SandboxInfo> mirrorSandboxList)
        {
            // Used as a set of registered sandbox IDs; the values are always null.
            Dictionary<long, Object> sidInSandboxContextList = new Dictionary<long, object>();

            // 已存在的sbx
            foreach (NSSandboxContext sandboxContext
                in SandboxRegistry.Instance.Contexts)
            {
                // Indexer assignment rather than Add, so a repeated ID overwrites instead of
                // throwing.
                sidInSandboxContextList[sandboxContext.Name.ID] = null;
            }

            var syncableSandboxes = new List<SandboxInfo>(mirrorSandboxList.Count);
            var doNotSyncSandboxes = new List<SandboxInfo>();
            foreach (SandboxInfo sandboxInfo in mirrorSandboxList)
            {
                if (sidInSandboxContextList.ContainsKey(sandboxInfo.SandboxId)
                    || !SandboxACL.HasReadCap(sandboxInfo.Caps))
                {
                    continue;
                }

                if (sandboxInfo.DoNotSync)
                {
                    doNotSyncSandboxes.Add(sandboxInfo);
                }
                else
                {
                    syncableSandboxes.Add(sandboxInfo);
                }
            }

            // The timer's Elapsed handler runs on a thread-pool thread, not the UI thread, so the
            // GUI is only reached through the Async notify call.
            System.Timers.Timer detaTimer = new System.Timers.Timer(2000);
            detaTimer.Elapsed += (sender, e) =>
            {
                // 已存在的sbx
                foreach (NSSandboxContext sandboxContext
                    in SandboxRegistry.Instance.Contexts)
                {
                    // Registry contents are merged again after the delay, so sandboxes registered
                    // meanwhile are skipped too. Entries are only added and never removed.
                    sidInSandboxContextList[sandboxContext.Name.ID] = null;
                }

                foreach (SandboxInfo sandboxInfo in doNotSyncSandboxes)
                {
                    // 已存在的镜像
                    if (sidInSandboxContextList.ContainsKey(
                        sandboxInfo.SandboxId))
                    {
                        continue;
                    }

                    // Skips sandboxes that already have a command pending, so a bind already in
                    // flight is not issued twice.
                    if (SyncSession.GetInstance().IsCommandPendingFor(
                        sandboxInfo.ToIdentifier()))
                    {
                        continue;
                    }

                    // 不是NTFS分区，不能创建
                    if (!DirectoryUtils.IsOnNTFSPartition(
                        MirrorHelper.GetSandboxMirrorLocation(sandboxInfo.Name), false))
                    {
                        continue;
                    }

                    // Creates a fresh bind location, then queues the bind through
                    // BindSandboxLocation, which checks read cap again.
                    string bindLocation = MirrorHelper.CreateNewSandboxBindLocation(sandboxInfo);
                    BindSandboxLocation(sandboxInfo, bindLocation);
                }

                // Syncable sandboxes get the same registered and pending filters but are not bound
                // here; they are collected so the user can be asked about them.
                var newSboxInfos = new List<SandboxInfo>(syncableSandboxes.Count);
                foreach (var newSbxInfo in syncableSandboxes)
                {
                    if (sidInSandboxContextList.ContainsKey(
                        newSbxInfo.SandboxId))
                    {
                        // 已存在
                        continue;
                    }

                    if (SyncSession.GetInstance().IsCommandPendingFor(
                        newSbxInfo.ToIdentifier()))
                    {
                        continue;
                    }

                    newSboxInfos.Add(newSbxInfo);
                }

                // The notification window opens only when at least one new sandbox is left after
                // filtering.
                if (newSboxInfos.Count > 0)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("New sandboxes, sync notice created::: " + newSboxInfos);
                    }

                    RenleniaGUI.Instance.AsyncOpenNewSyncFolderNotifyWindow(
                        newSboxInfos);
                }
            };
            // With AutoReset false the handler fires once, 2000 ms after the timer starts.
            detaTimer.AutoReset = false;
            detaTimer.Enabled = true;
            detaTimer.Start();
        }

        /// <summary>
        /// Reconciles every registered context with the server's list. A context whose sandbox is
        /// missing from the list, or has lost read cap, is removed. When wipeDataWhileLostAccess is
        /// true, removal runs inline through RemoveSandboxContext, so the call must then come from
        /// the sandbox working thread; otherwise removal is queued. Every other context gets its
        /// info replaced, and its permission changes are queued when not wiping.
        /// </summary>
        public static void SyncSandboxInfos(
            List<SandboxInfo> sandboxInfoList,
            bool wipeDataWhileLostAccess,
            WatchCoordinator watchCoordinator)
        {
            RenleniaGUI.Instance.AsyncNotifyMainFormUpdateSandbox();

            // SandboxIds must be unique within the list: Dictionary.Add throws on a duplicate key.
            Dictionary<long, SandboxInfo> sidSandboxInfoMap
                = new Dictionary<long, SandboxInfo>(sandboxInfoList.Count);

            foreach (SandboxInfo sandboxInfo in sandboxInfoList)
            {
                sidSandboxInfoMap.Add(sandboxInfo.SandboxId, sandboxInfo);
            }

            foreach (NSSandboxContext sandboxContext in SandboxRegistry.Instance.Contexts)
            {
                // Copy captured by the ConvertAll lambda below.
                NSSandboxContext sandboxContextLocal = sandboxContext;

                SandboxInfo newSandboxInfo;
                if (!sidSandboxInfoMap.TryGetValue(
                    sandboxContextLocal.Name.ID, out newSandboxInfo))
                {
                    // 本地同步目录在线端已被删除
                    logger.Warn(StringTable.DecodeString(63891) + sandboxContextLocal.Name?.ToString() + StringTable.DecodeString(63908));

                    if (wipeDataWhileLostAccess)
                    {
                        RemoveSandboxContext(sandboxContextLocal, watchCoordinator);
                    }
                    else
                    {
                        EnqueueRemoveSandbox(sandboxContextLocal.Name);
                    }
                    continue;
                }

                if (!SandboxACL.HasReadCap(newSandboxInfo.Caps))
                {
                    // 本地同步目录失去访问权限
                    logger.Warn(StringTable.DecodeString(63891) + sandboxContextLocal.Name?.ToString() + StringTable.DecodeString(64031));
                    if (wipeDataWhileLostAccess)
                    {
                        RemoveSandboxContext(sandboxContextLocal, watchCoordinator);
                    }
                    else
                    {
                        EnqueueRemoveSandbox(sandboxContextLocal.Name);
                    }
                    continue;
                }

                if (!wipeDataWhileLostAccess)
                {
                    // Both lists are new copies, because UpdateAcl sorts its arguments in place.
                    // The copy of the context's permissions is taken before SetInfo replaces them,
                    // so it holds the old values.
                    var capsOnPathList = new List<CapsOnPath>(sandboxContextLocal.PathPerms);
                    List<CapsOnPath> latestPerms = newSandboxInfo.PathPerms.ConvertAll(
                        (CapsOnPathBean permsItem) => new CapsOnPath(sandboxContextLocal.Name, permsItem));

                    // Both wipe flags are passed as true here, even though this branch runs only
                    // when wipeDataWhileLostAccess is false.
                    UpdateAcl(sandboxContextLocal, capsOnPathList, latestPerms, true, true);

                    sandboxContextLocal.SetInfo(newSandboxInfo);
                }
                else
                {
                    sandboxContextLocal.SetInfo(newSandboxInfo);
                }
            }

            // Runs once after the loop, so the driver picks up the caps of every context changed
            // above.
            if (DriverUtils.IsDriverInstalled())
            {
                bool res = DriverNotifier.Instance.UpdatePathCaps();
            }
        }

        /// <summary>
        /// Treats the permissions stored in the database as the local side and the context's
        /// in-memory permissions as the remote side. It queues an update command only when the two
        /// differ.
        /// </summary>
        public static void UpdateSandboxAcl(
            NSSandboxContext ctx,
            bool wipeDataWhileLostAcess,
            bool wipeDataWhileLostWritePerm)
        {
            List<CapsOnPath> localCapsOnPathList = NSSandboxDAO.GetPathPerms(ctx.Name).ConvertAll(
                (CapsOnPathBean permsItem) => new CapsOnPath(ctx.Name, permsItem));

            List<CapsOnPath> remoteCapsOnPathList
                = new List<CapsOnPath>(ctx.PathPerms);

            UpdateAcl(
                ctx,
                localCapsOnPathList,
                remoteCapsOnPathList,
                wipeDataWhileLostAcess,
                wipeDataWhileLostWritePerm);
        }




        /// <summary>
        /// Both lists are sorted in place with b compared to a, which gives descending path order:
        /// paths "/a" and "/b" come out as "/b", "/a". Equal lists enqueue nothing. Otherwise one
        /// command carrying the old list, the new list and both wipe flags goes to the downstream
        /// queue.
        /// </summary>
        private static void UpdateAcl(
            NSSandboxContext ctx,
            List<CapsOnPath> localCapsOnpaths,
            List<CapsOnPath> remoteCapsOnPaths,
            bool wipeDataWhileLostAcess = false,
            bool wipeDataWhileLostWritePerm = false)
        {
            // Ensure two caps on paths list are in same order.
            Comparison<CapsOnPath> cmp = (a, b) =>
            {
                return b.Path.CompareTo(a.Path, true);
            };

            localCapsOnpaths.Sort(cmp);
            remoteCapsOnPaths.Sort(cmp);

            // No change.
            if (CapsOnPath.Equal(localCapsOnpaths, remoteCapsOnPaths))
            {
                return;
            }

            // 通知客户端权限修改了
            DownstreamUpdateAclCommand setPermissions = new DownstreamUpdateAclCommand(
                    RenleniaPath.GetRoot(ctx.Name),
                    localCapsOnpaths,
                    remoteCapsOnPaths,
                    wipeDataWhileLostAcess,
                    wipeDataWhileLostWritePerm);
            SyncSession.GetInstance().DownstreamQueue.Enqueue(setPermissions);
        }

        public static bool IsFolderUsable(String localPath, String sandboxName)
        {
            // Same check with the dialogs enabled.
            return IsFolderUsable(localPath, sandboxName, true);
        }

        /// <summary>
        /// A missing or empty folder is usable. If listing the folder throws, the error is logged,
        /// a warning is shown when dialogs are on, and the result is false. A non-empty folder is
        /// unusable without dialogs; with dialogs, the user decides, and only a No answer makes it
        /// usable.
        /// </summary>
        public static bool IsFolderUsable(String localPath, String sandboxName, bool showDialog)
        {
            // Only GetFileSystemEntries is inside the try, so an exception from Exists is not
            // caught here.
            if (!Directory.Exists(localPath))
            {
                return true;
            }

            try
            {
                if (Directory.GetFileSystemEntries(localPath).Length == 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Debug(StringTable.DecodeString(64150), e);
                if (showDialog)
                {
                    DialogResult dr = MessageBox.Show(
                        LocalizedResources.DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION,
                        LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }

            if (!showDialog)
            {
                return false;
            }

            return new FolderExistsNoticeDialog(localPath, sandboxName).ShowDialog() == DialogResult.No;
        }

        /// <summary>
        /// 检查文件夹名称长度合法性，文件夹名称长度不大于目标长度返回true，否则false
        /// </summary>
        /// <param name="localPath">选定的本地生成目录路径</param>
        /// <returns></returns>
        public static bool IsFolderNameLengthValid(String localPath)
        {
            // Only the last path segment is measured: "D:\Sync\Projects" gives "Projects", 8
            // characters, which is within 30, so the result is true.
            return Path.GetFileName(localPath).Length <= MaxFolderNameLength;
        }

        public static void RelocateSandbox(NSSandboxContext context, WatchCoordinator watchCoordinator)
        {
            // Same thread-name check as RemoveSandboxContext, with a string-table message for the
            // failure.
            Preconditions.CheckState(
                StringTable.DecodeString(63866).Equals(System.Threading.Thread.CurrentThread.Name),
                StringTable.DecodeString(64223),
                new object[0]);

            NSSandbox oldSandbox = context.Name;
            // Mirror sandboxes are rejected; only non-mirror sandboxes are moved.
            Preconditions.CheckState(!MirrorHelper.IsMirrorSandbox(oldSandbox));

            SandboxInfo sandboxInfo = SandboxCache.Instance.FindSandboxById(oldSandbox.ID);
            // Without a cached info with read cap, or when the mirror location is not on NTFS,
            // relocation is abandoned and the sandbox is simply removed.
            if (!IsMirrorStorageCorruptedAndCanRecover(oldSandbox.ID))
            {
                RemoveSandboxContext(context, watchCoordinator);
                return;
            }

            logger.Info(string.Format(StringTable.DecodeString(64324), oldSandbox));
            // Detaches the old sandbox from the watcher, the session and the shell shortcut before
            // its contents are moved.
            watchCoordinator.UnwatchRoot(oldSandbox.LocalAbsPath);
            SyncSession.GetInstance().UnregisterSandbox(context);

            String shortcutSettings =
                PropertyDAO.GetString(RenleniaDb.Instance,
                context.ConfigTableName, StringTable.DecodeString(63831), "");
            if (!String.IsNullOrEmpty(shortcutSettings))
            {
                RegistryUtils.TryDeleteShortcut(
                    JsonUtils.DeserializeObject<ShortcutSettingsEntity>(shortcutSettings).clsid);
            }

            RenleniaPath rootPath = RenleniaPath.GetRoot(oldSandbox);
            String bindLocation;
            // The scratch folder gets a random name under the app temp path. Failing to create it
            // throws FatalException before any object is converted.
            String tempDir = Path.Combine(UserDataPathHelper.PATH_APP_TEMP, Path.GetRandomFileName());
            bool converted;

            try
            {
                Directory.CreateDirectory(tempDir);
            }
            catch (Exception e)
            {
                throw new FatalException(string.Concat(
                    StringTable.DecodeString(64409), tempDir, StringTable.DecodeString(64468)), e);
            }

            try
            {
                // Objects are read in pages of up to 1000, and the offset grows by the count
                // returned: pages of 1000, 1000 and 500 move it to 2500, and the next empty page
                // ends the loop. With no objects at all, converted stays true and an empty folder
                // is moved.
                long offset = 0;
                converted = true;
                while (true)
                {
                    List<RenleniaObject> objects = RenleniaObjectDAO.GetSubRenleniaObjects(rootPath, 1000, offset);
                    if (objects.Count <= 0)
                    {
                        break;
                    }

                    offset += objects.Count;
                    // Same ID and magic as the old sandbox, but rooted at the scratch folder, so
                    // converted paths land there.
                    NSSandbox tempSandbox = new NSSandbox(oldSandbox.ID, oldSandbox.Magic, tempDir);
                    if (!ClearFolderContantFromDB(objects, tempSandbox))
                    {
                        converted = false;
                        break;
                    }
                }

                if (converted)
                {
                    try
                    {
                        // On success the scratch folder becomes the new bind location. If the move
                        // throws, a fresh empty location is created and the run counts as not
                        // converted.
                        bindLocation = MirrorHelper.MoveToNewSandboxBindLocation(sandboxInfo, tempDir);
                    }
                    catch (Exception e)
                    {
                        logger.Warn(StringTable.DecodeString(64531), e);
                        converted = false;
                        bindLocation = MirrorHelper.CreateNewSandboxBindLocation(sandboxInfo);
                    }
                }
                else
                {
                    bindLocation = MirrorHelper.CreateNewSandboxBindLocation(sandboxInfo);
                }
            }
            finally
            {
                // Runs on every path, including after a successful move, when the folder may no
                // longer be there; the quiet delete is used for that reason.
                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(tempDir));
            }

            NSSandbox newSandbox = new NSSandbox(oldSandbox.ID, oldSandbox.Magic, bindLocation);
            if (converted)
            {
                String oldConfigTable = NSSandboxDAO.GetConfigTableName(oldSandbox);
                String oldObjectTable = NSSandboxDAO.GetObjectTableName(oldSandbox);
                String newConfigTable = NSSandboxDAO.GetConfigTableName(newSandbox);
                String newObjectTable = NSSandboxDAO.GetObjectTableName(newSandbox);

                // All steps share one command: the new sandbox JSON is saved and another key is
                // deleted in the old config table, then two statements are run, each built from
                // string-table text around an old and a new table name. The property writes use
                // the old table name, so they must come first.
                RenleniaDb.Instance.ExecuteSQLNonQuery<object>(command =>
                {
                    String sandboxJson = JsonUtils.SerializeObject(newSandbox);
                    PropertyDAO.SaveOp(oldConfigTable, StringTable.DecodeString(63014), sandboxJson).Invoke(command);
                    PropertyDAO.DeleteOp(oldConfigTable, StringTable.DecodeString(139265)).Invoke(command);

                    command.CommandText = StringTable.DecodeString(63128) + oldConfigTable
                        + StringTable.DecodeString(63153) + newConfigTable;
                    command.ExecuteNonQuery();

                    command.CommandText = StringTable.DecodeString(63128) + oldObjectTable
                        + StringTable.DecodeString(63153) + newObjectTable;
                    command.ExecuteNonQuery();
                    return null;
                }, false);

                // Only the in-memory context is dropped here; the renamed tables keep the
                // sandbox's records for the new context added below.
                SandboxRegistry.Instance.RemoveContext(oldSandbox);
                if (context.WipeDataWhenLostAccess)
                {
                    RemoteWipeHelper.WipeSandboxByEncryptionAsync(oldSandbox, context.RemoteWipeKey, oldSandbox.IsPlaceholder);
                }
            }
            else
            {
                // Fallback: the old sandbox is fully removed, including its database records, and
                // a new empty sandbox is initialized at the new location with the cached
                // permissions. A failure to create the folder throws FatalException.
                RemoveSandboxContext(context, watchCoordinator);
                try
                {
                    Directory.CreateDirectory(bindLocation);
                }
                catch (Exception e)
                {
                    throw new FatalException(string.Concat(StringTable.DecodeString(64626), bindLocation), e);
                }
                NSSandboxDAO.InitSandbox(newSandbox, sandboxInfo.PathPerms);
            }

            // The new context gets the cached info, is added to the registry and gets a path-caps
            // command queued before it is registered with the session.
            NSSandboxContext newContext = new NSSandboxContext(newSandbox);
            newContext.SetInfo(sandboxInfo);
            SandboxRegistry.Instance.AddContext(newContext);
            SyncSession.GetInstance().DownstreamQueue.Enqueue(new SetPathCapsCommand(newSandbox));
            SyncSession.GetInstance().RegisterSandbox(newContext);
            RefreshShellAndGui();
        }

        /// <summary>
        /// Returns true only when three checks pass: the sandbox is in the cache, it has read cap,
        /// and its mirror location is on NTFS. It checks nothing else.
        /// </summary>
        private static bool IsMirrorStorageCorruptedAndCanRecover(long sandboxId)
        {
            SandboxInfo found = SandboxCache.Instance.FindSandboxById(sandboxId);
            if (found == null)
            {
                return false;
            }

            if (!SandboxACL.HasReadCap(found.Caps))
            {
                return false;
            }

            if (!DirectoryUtils.IsOnNTFSPartition(
                MirrorHelper.GetSandboxMirrorLocation(found.Name), false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a placeholder for each object at the same relative path under the given sandbox.
        /// An empty list returns true. Any exception is logged and returns false, leaving the
        /// objects processed before it in place.
        /// </summary>
        private static bool ClearFolderContantFromDB(List<RenleniaObject> renleniaObjects, NSSandbox newSandbox)
        {
            try
            {
                foreach (RenleniaObject renleniaObject in renleniaObjects)
                {
                    RenleniaPath convertedPath = RenleniaPath.FromRenleniaPath(
                        newSandbox, renleniaObject.NsPath.ToRenleniaPath());
                    bool success = PlaceholderCreateTask.Create(
                        RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(
                            renleniaObject, convertedPath));
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Warn("Failed to clear folder from db.", e);
                return false;
            }
        }

        /// <summary>
        /// 在创建一个本地同步目录之前进行路径合法性检查，如果不合法，会弹出对话框。
        /// </summary>
        /// <param name="localPath">选定的本地生成目录</param>
        public static PathCheckResult ValidateNewSyncPath(String localPath)
        {
            // Each failed check shows a warning dialog and returns at once, so only the first
            // problem is reported. A path with no root, such as a relative one, skips the drive
            // checks.
            String pathRoot = Path.GetPathRoot(localPath);
            if (!string.IsNullOrEmpty(pathRoot))
            {
                System.IO.DriveInfo driveInfo;
                try
                {
                    // DriveInfo throws ArgumentException for a root it cannot map to a drive, and
                    // that is reported as Invalid.
                    driveInfo = new System.IO.DriveInfo(pathRoot);
                }
                catch (ArgumentException ae)
                {
                    logger.Info("Get Drive info of path failed. " + pathRoot, ae);
                    return PathCheckResult.Invalid;
                }

                if (driveInfo.DriveType == System.IO.DriveType.Ram) //不允许用内存盘作为同步目录
                {
                    logger.Info(StringTable.DecodeString(64905) + localPath + StringTable.DecodeString(64972));
                    DialogResult dr = MessageBox.Show(
                        string.Format(LocalizedResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, localPath),
                            LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return PathCheckResult.Invalid;
                }
            }

            if (!DirectoryUtils.IsDirPathValidAndNormalizedInWindows(localPath)) //非法目录
            {
                DialogResult dr = MessageBox.Show(
                    string.Format(LocalizedResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, localPath),
                        LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return PathCheckResult.Invalid;
            }

            if (DirectoryUtils.IsNestedWithSystemFolders(localPath)) //禁止嵌入操作系统目录
            {
                MessageBox.Show(
                    string.Format(LocalizedResources.CAN_NOT_SYNC_SYSTEM_FOLDER, localPath),
                        LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return PathCheckResult.SystemFolder;
            }

            // From the results each branch returns, IsDescendant(x, y, true) is taken to mean that
            // y lies under x. The first branch catches a chosen path that contains the user root
            // path; the second catches one inside it.
            if (DirectoryUtils.IsDescendant(localPath, SignedInUsers.Instance.UserRootPath, true))
            {
                DialogResult dr = MessageBox.Show(
                    string.Format(LocalizedResources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, localPath),
                        LocalizedResources.NESTED_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return PathCheckResult.AncestorOfSyncFolder;
            }
            else if (DirectoryUtils.IsDescendant(SignedInUsers.Instance.UserRootPath, localPath, true))
            {
                DialogResult dr = MessageBox.Show(
                    string.Format(LocalizedResources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, localPath),
                        LocalizedResources.NESTED_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return PathCheckResult.UnderSyncFolder;
            }

            return PathCheckResult.Valid;
        }

        /// <summary>
        /// Same order of checks as ValidateNewSyncPath, but dialogs appear only when showDialog is
        /// true. It adds partition, name-length and per-sandbox nesting checks, and the first
        /// failing check decides the result.
        /// </summary>
        public static PathCheckResult ValidateSyncPath(String localPath, List<NSSandbox> sandboxesRequestCheck, bool showDialog)
        {
            String pathRoot = Path.GetPathRoot(localPath);
            if (!string.IsNullOrEmpty(pathRoot))
            {
                System.IO.DriveInfo driveInfo;
                try
                {
                    driveInfo = new System.IO.DriveInfo(pathRoot);
                }
                catch (ArgumentException ae)
                {
                    logger.Info("Get Drive info of path failed. " + pathRoot, ae);
                    return PathCheckResult.Invalid;
                }

                if (driveInfo.DriveType == System.IO.DriveType.Ram) // 不允许用内存盘作为同步目录
                {
                    logger.Info(StringTable.DecodeString(65017) + localPath + StringTable.DecodeString(65072));
                    if (showDialog)
                    {
                        DialogResult dr = MessageBox.Show(
                            string.Format(LocalizedResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, localPath),
                            LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return PathCheckResult.Invalid;
                }
            }

            if (!DirectoryUtils.IsDirPathValidAndNormalizedInWindows(localPath))
            {
                if (showDialog)
                {
                    DialogResult dr = MessageBox.Show(
                        string.Format(LocalizedResources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE, localPath),
                        LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return PathCheckResult.Invalid;
            }

            if (DirectoryUtils.IsNestedWithSystemFolders(localPath)) // 禁止嵌入操作系统目录
            {
                if (showDialog)
                {
                    DialogResult dr = MessageBox.Show(
                        string.Format(LocalizedResources.CAN_NOT_SYNC_SYSTEM_FOLDER, localPath),
                        LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return PathCheckResult.SystemFolder;
            }

            // Checked after the system-folder test, so a path that trips both reports
            // SystemFolder.
            if (DirectoryUtils.IsPartitionIdentifier(localPath))
            {
                if (showDialog)
                {
                    DialogResult dr = MessageBox.Show(
                        string.Format(LocalizedResources.CAN_NOT_SYNC_PARTITION, localPath),
                        LocalizedResources.CONFIG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return PathCheckResult.Partition;
            }

            if (!IsFolderNameLengthValid(localPath))
            {
                if (showDialog)
                {
                    // Unlike the other warnings, this message box is shown with a title only,
                    // without a warning icon.
                    MessageBox.Show(String.Format(LocalizedResources.SYNC_FOLDER_NAME_TOO_LONG, MaxFolderNameLength), LocalizedResources.TIPS_TITLE);
                }
                return PathCheckResult.NameTooLong;
            }

            if (DirectoryUtils.IsDescendant(localPath, SignedInUsers.Instance.UserRootPath, true))
            {
                if (showDialog)
                {
                    MessageBox.Show(
                        string.Format(LocalizedResources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, localPath),
                        LocalizedResources.NESTED_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return PathCheckResult.AncestorOfSyncFolder;
            }
            else if (DirectoryUtils.IsDescendant(SignedInUsers.Instance.UserRootPath, localPath, true))
            {
                if (showDialog)
                {
                    MessageBox.Show(
                        string.Format(LocalizedResources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, localPath),
                        LocalizedResources.NESTED_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return PathCheckResult.UnderSyncFolder;
            }

            // A null list skips the check. The first sandbox that nests either way decides the
            // result: "D:\Work" with a sandbox at "D:\Work\Docs" gives AncestorOfSyncFolder.
            if (sandboxesRequestCheck != null)
            {
                foreach (NSSandbox s in sandboxesRequestCheck)
                {
                    if (DirectoryUtils.IsDescendant(localPath, s.LocalAbsPath, true))
                    {
                        if (showDialog)
                        {
                            DialogResult result = MessageBox.Show(
                            string.Format(LocalizedResources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, localPath),
                            LocalizedResources.NESTED_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return PathCheckResult.AncestorOfSyncFolder;
                    }
                    else if (DirectoryUtils.IsDescendant(s.LocalAbsPath, localPath, true))
                    {
                        if (showDialog)
                        {
                            MessageBox.Show(
                            string.Format(LocalizedResources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, localPath),
                            LocalizedResources.NESTED_SYNC_FOLDER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return PathCheckResult.UnderSyncFolder;
                    }
                }
            }

            return PathCheckResult.Valid;
        }

        public static bool HasSandboxForPath(String localPath)
        {
            // How a path is matched to a context is decided by the registry's FindContextByPath.
            return SandboxRegistry.Instance.FindContextByPath(localPath) != null;
        }
    }
}
