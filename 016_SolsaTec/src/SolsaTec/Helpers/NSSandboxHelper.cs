/*
 * Static helpers that bind and unbind local sandbox folders, decorate them in the Windows shell,
 * check candidate folder paths, and react to changes in the subscribed-sandbox list and per-path
 * permissions. Binding creates the directory, sets up its database rows, registers an
 * NSSandboxContext in NSSandboxContainer and the polling set, and queues a first
 * DownstreamScanCommand. Unbinding undoes these steps and must run on the EvroTorThread; other
 * threads reach that thread by queuing a DownstreamUnbindSandboxCommand. UpdateBoundSandbox
 * compares bound contexts with the subscription list and either unbinds them or refreshes their
 * info and calls DetectPathPermsChanged. That method diffs the stored path permissions against the
 * context's and queues scan, folder-change and unbind commands on the sandbox queues. Shared state
 * is the RenleniaDb property rows (shortcut settings, cached sandbox list, ID snapshot), the
 * NSSandboxContainer singleton and the runtime polling list.
 */
using System.Text;
using System.Windows.Forms;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Disk;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SyvoNor.Utils;
using SolsaTec.Commands;
using SolsaTec.Connection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;
using System.Security.AccessControl;

using SolsaTec.Properties;
using Renlenia.Common.Exceptions;
namespace SolsaTec.Helpers {
    class NSSandboxHelper {
        /// <summary>
        /// Shared logger; debug messages are guarded with IsDebugEnabled so their strings are built
        /// only when that level is on.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(NSSandboxHelper));

        /// <summary>
        /// Upper bound on the folder's own name (its last path segment), enforced by
        /// CheckNameLength and shown in the too-long message; a name of exactly 30 characters
        /// passes, 31 fails.
        /// </summary>
        public const int MAX_SYNC_FOLDER_NAME_LENGTH = 30;

        /// <summary>
        /// 给目录赋予自定义的图标、提示文字并设置成一个非系统的目录
        /// </summary>
        /// <param name="dir">文件夹完整路径</param>
        /// <param name="permission">沙箱权限</param>
        public static void AssignIcon(string dir, SandboxACL.SandboxPermission permission) {
            // Icon and tip come from the permission; any other value, such as MANAGE or NO_RIGHT,
            // throws before desktop.ini is touched, so the folder is left unchanged.
            string iconPath = null;
            string tipText;
            switch (permission) {
                case SandboxACL.SandboxPermission.READ_WRITE:
                    iconPath = DirectoryUtils.PATH_SYNC_DIR_ICON_RW;
                    tipText = Resources.SYNC_FOLDER_ICON_TIP_SHARED;
                    break;
                case SandboxACL.SandboxPermission.READ_ONLY:
                    iconPath = DirectoryUtils.PATH_SYNC_DIR_ICON_RO;
                    tipText = Resources.SYNC_FOLDER_ICON_TIP_READONLY;
                    break;
                case SandboxACL.SandboxPermission.READ_WRITE_EXCLUSIVE:
                    iconPath = DirectoryUtils.PATH_SYNC_DIR_ICON_EX;
                    tipText = Resources.SYNC_FOLDER_ICON_TIP_PRIVATE;
                    break;
                default:
                    throw new NotSupportedException(permission + " is not supported");
            }
            // These lines form a desktop.ini [.ShellClassInfo] section: IconIndex=0 picks the
            // first icon in the icon file, and InfoTip is the hover text Explorer shows.
            string[] iniLines = new string[] { 
                "[.ShellClassInfo]", 
                "IconFile=" + iconPath, 
                "IconIndex=0" ,
                "InfoTip=" + tipText
            };                    

            string iniPath = Path.Combine(dir, @"desktop.ini");
            // File.Delete does nothing when the file is absent; removing an existing desktop.ini
            // first matters because File.WriteAllLines throws UnauthorizedAccessException on a
            // hidden file, which an earlier call leaves behind.
            File.Delete(iniPath);
            // Encoding.Unicode writes UTF-16 with a byte order mark, so localized tip text is read
            // back intact.
            File.WriteAllLines(iniPath, iniLines, Encoding.Unicode);
            // Hidden and System keep the file out of normal folder listings; RemoveIcon deletes it
            // again.
            File.SetAttributes(iniPath, FileAttributes.Hidden | FileAttributes.System);
            
            DirectoryInfo di = new DirectoryInfo(dir);
            // Explorer reads a folder's desktop.ini only when the folder carries the ReadOnly or
            // System attribute; the flag is OR-ed in so the folder's other attributes stay as they
            // are.
            di.Attributes |= FileAttributes.ReadOnly;
        }

        /// <summary>
        /// A non-empty customized default path wins; null or empty falls back to
        /// DirectoryUtils.GetDefaultSyncPath.
        /// </summary>
        public static string GetDefaultSyncPath() {
            String defaultSyncPath = CustomResourcesManager.Instance.DefaultSyncPath;
            if (string.IsNullOrEmpty(defaultSyncPath)) {
                defaultSyncPath = DirectoryUtils.GetDefaultSyncPath();
            }
            return defaultSyncPath;
        }

        /// <summary>
        /// 删除文件夹的图标
        /// </summary>
        public static void RemoveIcon(string dir) {
            String iniPath = Path.Combine(dir, @"desktop.ini");
            // Only desktop.ini is removed; the ReadOnly attribute that AssignIcon put on the
            // folder stays.
            try {
                File.Delete(iniPath);
            } catch (IOException e) {
                if (log.IsDebugEnabled) {
                    log.Debug("Can not delete icon file, maybe the root path of the sync folder is deleted or removed", e);
                }
            }
        }

        /// <summary>
        /// JSON shape that SetShortcut stores under "shortcut_settings" in a sandbox's config
        /// table, and that UnbindSandbox reads back to find the CLSID to delete.
        /// </summary>
        public class ShortcutSettingsEntity {
            // ReSharper disable InconsistentNaming
            public String absPath;
            public String clsid;
            /// <summary>
            /// The SandboxPermission value stored as its integer cast.
            /// </summary>
            public int permission;
            /// <summary>
            /// Defaults to true; SetShortcut leaves it at that default.
            /// </summary>
            public bool show = true;
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Registers a My Computer shortcut for the sandbox folder under a new CLSID, then records
        /// the CLSID, path and permission in the sandbox's config table so UnbindSandbox can remove
        /// the shortcut later.
        /// </summary>
        public static void SetShortcut(NSSandbox sandbox, SandboxACL.SandboxPermission perm) {
            String absPath = sandbox.LocalAbsPath;
            // A new CLSID is drawn on every call, before the permission is checked.
            String clsid = RegistryUtils.NextCLSID();
            String icon = null;

            switch (perm) {
                case SandboxACL.SandboxPermission.READ_ONLY:
                    icon = DirectoryUtils.PATH_SYNC_DIR_ICON_RO;
                    break;
                case SandboxACL.SandboxPermission.READ_WRITE:
                    icon = DirectoryUtils.PATH_SYNC_DIR_ICON_RW;
                    break;
                case SandboxACL.SandboxPermission.READ_WRITE_EXCLUSIVE:
                    icon = DirectoryUtils.PATH_SYNC_DIR_ICON_EX;
                    break;
                default:
                    // Permissions without an icon, such as MANAGE or NO_RIGHT, throw before
                    // anything is written to the registry or the database.
                    throw new FatalException("We can not create shortcut for acl: " + perm);
            }
            // The registry entry is written first and the settings row second, both under the same
            // CLSID.
            RegistryUtils.SetShortcutToMyComputer(clsid, absPath, icon);
            ShortcutSettingsEntity entity = new ShortcutSettingsEntity();
            entity.absPath = absPath;
            entity.permission = (int)perm;
            entity.clsid = clsid;
            String configTableName = NSSandboxDAO.GetConfigTableName(sandbox);
            PropertyDAO.Save(RenleniaDb.Instance, configTableName, "shortcut_settings", JsonUtils.SerializeObject(entity));
        }

        /// <summary>
        /// 解除绑定请在同步线程中进行
        /// </summary>
        /// <param name="sandbox"></param>
        /// <param name="eventWatcher"></param>
        public static void UnbindSandbox(NSSandbox sandbox, FileSystemListener eventWatcher) {
            // This throws unless the caller runs on the thread named "EvroTorThread". Other
            // threads should use NotifySyncThreadToUnbindSandbox. It also requires the current
            // thread to have a name.
            Preconditions.CheckState(Thread.CurrentThread.Name.Equals("EvroTorThread"));

            /* The context of the sandbox */
            NSSandboxContext sandboxCtx = NSSandboxContainer.Instance.GetOrThrow(sandbox);
            // Watching stops first, so no new file events are raised for the folder while its
            // state is being torn down.
            eventWatcher.RemoveWatchRoot(sandbox.LocalAbsPath);

            /* Remove all settings of the shortcut */
            Property property = PropertyDAO.Get(RenleniaDb.Instance, sandboxCtx.ConfigTableName, "shortcut_settings");
            // A sandbox with no stored shortcut has no property row and skips the registry step.
            if (property != null) {
                ShortcutSettingsEntity shortcutSettings = JsonUtils.DeserializeObject<ShortcutSettingsEntity>(property.Value);
                // The CLSID is the one SetShortcut saved when the shortcut was created.
                RegistryUtils.TryDeleteShortcut(shortcutSettings.clsid);
            }

            // The context was fetched at the start because the polling removal and queue clearing
            // below need it, and NSSandboxContainer.Remove comes only after those steps.
            NSSandboxDAO.RemoveSandbox(sandbox);
            /* Delete the sig folder */
            RdiffHelper.DeleteSigDirectory(RenleniaPath.GetRoot(sandbox));
            // Polling stops and both queues are emptied before the context leaves the container,
            // so commands still pending for this sandbox are discarded.
            RuntimeContext.GetContext().removePollingSandbox(sandboxCtx);
            sandboxCtx.UpstreamQ.Clear();
            sandboxCtx.DownstreamQ.Clear();
            NSSandboxContainer.Instance.Remove(sandbox);
            // Event and locked-file rows are keyed by sandbox ID and are the last data removed.
            EventDAO.ClearEventsOfSandbox(sandbox.ID);
            LockedFileDAO.RemoveSandbox(sandbox.ID);

            // Shell and main-window refreshes come after all state is gone, so they already see
            // the sandbox as removed.
            ShellHelper.NotifySyncRootsRefreshment();
            RenleniaGUI.Instance.AsnyncNotifyMainFormUpdateSandbox();
        }

        /// <summary>
        /// 通知同步线程来解绑沙箱
        /// </summary>
        /// <param name="sandbox"></param>
        public static void NotifySyncThreadToUnbindSandbox(NSSandbox sandbox) {
            // The command goes on the runtime-wide DownstreamRootQueue, not on the sandbox's own
            // DownstreamQ, and the sync thread then performs the unbinding there.
            DownstreamUnbindSandboxCommand command = new DownstreamUnbindSandboxCommand(sandbox, false);
            RuntimeContext.GetContext().DownstreamRootQueue.Enqueue(command);
        }

        /// <summary>
        /// 绑定沙箱值请在MainThread中进行
        /// </summary>
        /// <param name="newSandbox"></param>
        /// <param name="info"></param>
        public static void BindSandbox(NSSandbox newSandbox, SandboxInfo info) {
            // Directory creation, the reparse-point check and the ACL step all come before any
            // database row or context exists, so a FatalException there leaves no registered
            // sandbox.
            String path = newSandbox.LocalAbsPath;
            try {
                // CreateDirectory does nothing when the folder already exists, so binding to an
                // existing folder keeps its contents.
                Directory.CreateDirectory(path);
            } catch (IOException e) {
                throw new FatalException("Can not create sandbox directory", e);
            }
            NTFSUtils.NTFSAttr attributes = NTFSUtils.GetNTFSAttr(path);
            // Reparse points such as junctions, symbolic links and mount points are refused as
            // sandbox roots.
            if (attributes.IsReparsePoint) {
                throw new FatalException("Can not bind a sandbox to reparse point " + path);
            }

            // When the ACL lacks a SYSTEM entry, SYSTEM is added and subfolder ACLs are reset
            // before the sandbox is used.
            if (!attributes.IsAclAllowSystem) {
                NTFSUtils.AddSystemToAclAndResetSubDir(path);
            }
            // Database rows are initialized from the same SandboxInfo path permissions that the
            // new context receives through SetInfo.
            NSSandboxDAO.InitSandbox(newSandbox, info.PathPerms);
            NSSandboxContext context = new NSSandboxContext(newSandbox);
            context.SetInfo(info);
            // The full scan is queued before the context is published in the container or the
            // polling list, so it is already waiting when other code first sees the sandbox.
            context.DownstreamQ.Enqueue(new DownstreamScanCommand(newSandbox));
            NSSandboxContainer.Instance.Add(context);
            RuntimeContext.GetContext().AddPollingSandbox(context);
            ShellHelper.NotifySyncRootsRefreshment();
            RenleniaGUI.Instance.AsnyncNotifyMainFormUpdateSandbox();
        }

        /// <summary>
        /// 通知用户有新加入的沙箱
        /// </summary>
        public static void NotifyNewSandbox(List<SandboxInfo> allSubscribedSnds) {
            // 沙箱信息保存到DB
            SaveAllSandboxInfoToDB(allSubscribedSnds);
            // 在SyncSettings刷新沙箱列表
            RenleniaGUI.Instance.AsnyncNotifyMainFormUpdateSandbox();

            // 第一次启动的时候给用户提示沙箱
            var result = PropertyDAO.Get(RenleniaDb.Instance, "config", "sndid_snapshot");
            // With no stored snapshot, which SnapshotSandboxes writes, nothing is announced; the
            // list has still been saved and the main form refreshed above.
            if (result == null) {
                return;
            }

            // The dictionary is used as a set of IDs, and its values are always null. It holds the
            // previous snapshot plus every sandbox bound locally right now.
            Dictionary<long, Object> sndIdSnapshot = new Dictionary<long, object>();
            List<long> oldSnapshot = JsonUtils.DeserializeObject<List<long>>(result.Value);
            foreach (long id in oldSnapshot) {
                // 这边也先把key添加到字典中去
                sndIdSnapshot[id] = null;
            }
            var onLocalSnds = NSSandboxContainer.Instance.ContextOrderByLocalPath;
            foreach (var ctx in onLocalSnds) {
                // 这边也先把key添加到字典中去, 因为沙箱的绑定是异步的, 防止被加入本地通知中.
                sndIdSnapshot[ctx.Name.ID] = null;
            }
            List<SandboxInfo> newSnds = new List<SandboxInfo>(allSubscribedSnds.Count);

            // 查看新加入的沙箱
            foreach (SandboxInfo info in allSubscribedSnds) {
                if (!sndIdSnapshot.ContainsKey(info.SandboxId)
                    && SandboxACL.IsPermissionReadable(ToPermission(info.Caps))
                    && info.DoNotSync == false) {
                    newSnds.Add(info);
                }
            }

            // With no candidates no timer is created.
            if (newSnds.Count == 0) {
                return;
            }

            // One-shot 2000 ms System.Timers.Timer. Its Elapsed handler runs on a thread-pool
            // thread, and the closure captures sndIdSnapshot and newSnds, so the set is written
            // from that thread after this method has returned.
            System.Timers.Timer timer = new System.Timers.Timer(2000);
            timer.Elapsed += (sender, e) => {
                // 有可能沙箱一新加入就退出, 那么也不通知用户.
                // 给加入本地沙箱留2s的时间
                onLocalSnds = NSSandboxContainer.Instance.ContextOrderByLocalPath;
                foreach (NSSandboxContext ctx in onLocalSnds) {
                    sndIdSnapshot[ctx.Name.ID] = null;
                }

                List<SandboxInfo> reallyNewSnds = new List<SandboxInfo>(newSnds.Count);
                foreach (SandboxInfo info in newSnds) {
                    if (!sndIdSnapshot.ContainsKey(info.SandboxId)) {
                        reallyNewSnds.Add(info);
                    }
                }

                if (reallyNewSnds.Count != 0) {
                    if (log.IsDebugEnabled) {
                        log.Debug("The user has received notification of several sync folders " + reallyNewSnds);
                    }
                    RenleniaGUI.Instance.AsyncOpenNewSyncFolderNotifyWindow(reallyNewSnds);
                }
            };
            // AutoReset false makes the timer fire once. Enabled = true already starts it, and
            // Start only sets the same flag again.
            timer.AutoReset = false;
            timer.Enabled = true;
            timer.Start();
        }

        /// <summary>
        /// Stores the IDs as a JSON array under "sndid_snapshot" in the "config" table;
        /// NotifyNewSandbox reads it back as List&lt;long&gt; to decide which subscriptions are
        /// new.
        /// </summary>
        public static void SnapshotSandboxes(List<long> allSubscribedSndIds) {
            // 沙箱情况的快照存储
            Property property = new Property("sndid_snapshot", JsonUtils.SerializeObject(allSubscribedSndIds));
            PropertyDAO.Save(RenleniaDb.Instance, "config", property);
        }

        /// <summary>
        /// 开启程序的时候由initSyncThread线程在工作目录初始化前执行
        /// </summary>
        /// <param name="allSubscribedSnds"></param>
        public static void UpdateBoundSandbox(List<SandboxInfo> allSubscribedSnds, bool syncThreadInit, FileSystemListener generator) {
            // 生成一个index方便取之
            Dictionary<long, SandboxInfo> subscribedSndMap = new Dictionary<long, SandboxInfo>(allSubscribedSnds.Count);
            // Dictionary.Add throws ArgumentException when two SandboxInfo entries share a
            // SandboxId, so the list must not hold duplicate IDs.
            foreach (SandboxInfo info in allSubscribedSnds) {
                subscribedSndMap.Add(info.SandboxId, info);
            }

            // 把已经不受订阅的目录解绑
            var localSnds = NSSandboxContainer.Instance.ContextOrderByLocalPath;
            // Each bound context is checked against the map. Contexts whose ID is absent, or whose
            // capabilities are not readable, are unbound; subscriptions with no local context are
            // not bound here.
            foreach (NSSandboxContext sandboxCtx in localSnds) {
                SandboxInfo info = null;
                if (!subscribedSndMap.TryGetValue(sandboxCtx.Name.ID, out info)) {
                    log.Warn("Sandbox " + sandboxCtx.Name + " is not subscribed by user, so we unbound the local directory");
                    // With syncThreadInit the unbinding happens right away, which UnbindSandbox
                    // allows only on EvroTorThread; otherwise it is handed to that thread through
                    // the downstream root queue.
                    if (syncThreadInit) {
                        NSSandboxHelper.UnbindSandbox(sandboxCtx.Name, generator);
                    } else {
                        NSSandboxHelper.NotifySyncThreadToUnbindSandbox(sandboxCtx.Name);
                    }
                } else {
                    if (!SandboxACL.IsPermissionReadable(ToPermission(info.Caps))) {
                        log.Warn("Sandbox " + sandboxCtx.Name + " can not be read by user, so we unbound the local directory");
                        if (syncThreadInit) {
                            NSSandboxHelper.UnbindSandbox(sandboxCtx.Name, generator);
                        } else {
                            NSSandboxHelper.NotifySyncThreadToUnbindSandbox(sandboxCtx.Name);
                        }
                    } else {
                        if (log.IsDebugEnabled) {
                            log.Debug("Update sandbox: " + info);
                        }

                        // 沙箱已经绑定到本地，更新相关变量
                        // 权限很可能发生了变化,就记下来
                        sandboxCtx.SetInfo(info);
                        if (!syncThreadInit) {
                            NSSandboxHelper.DetectPathPermsChanged(sandboxCtx, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 比较沙箱权限, 跟以下的的action相比它太简单了...
        /// </summary>
        /// <param name="oldPerm"></param>
        /// <param name="newPerm"></param>
        private static ActionOnPerm TakeAction(SandboxACL.SandboxPermission oldPerm,
                                               SandboxACL.SandboxPermission newPerm) {

            // Only readability and writability of the two values are compared. Gaining read gives
            // AllScan, losing read gives Remove, gaining write while readability is unchanged
            // gives UpstreamOnlyScan, and anything else, losing write included, gives Nothing.
            // Example: oldPerm unreadable and newPerm readable returns AllScan before writability
            // is even looked at.
            bool orp = SandboxACL.IsPermissionReadable(oldPerm);
            bool orw = SandboxACL.IsPermissionWritable(oldPerm);
            bool nrp = SandboxACL.IsPermissionReadable(newPerm);
            bool nrw = SandboxACL.IsPermissionWritable(newPerm);

            if (nrp) {
                if (!orp) {
                    // We need to scan for both sides
                    return ActionOnPerm.AllScan;
                }
            } else {
                if (orp) {
                    // We need to remove the directories
                    return ActionOnPerm.Remove;
                }
            }

            if (nrw) {
                if (!orw) {
                    // We need to scan the upstream
                    return ActionOnPerm.UpstreamOnlyScan;
                }
            } else {
                // Not need to upstream complicated, the permission will not change here
            }

            return ActionOnPerm.Nothing;
        }

        /// <summary>
        /// Add PROPFIND jobs to downstream queue for parent of an object.
        /// This method will push jobs to task in batches.
        /// </summary>
        /// <param name="sandboxCtx"></param>
        /// <param name="path"></param>
        /// <param name="pathScheduled"></param>
        private static void AddDownstreamParentPathCommand(NSSandboxContext sandboxCtx,
                                                           RenleniaPath path,
                                                           Dictionary<RenleniaPath, Object> pathScheduled) {
            // Walks from path toward the root, leaving out the root, and stops at the first path
            // already in pathScheduled. Each visited path is marked at once, so later calls that
            // share these ancestors skip them. Example: for /a/b/c with /a already scheduled, the
            // list becomes /a/b/c, /a/b.
            var testPathStack = new List<RenleniaPath>();
            var testPath = path;
            for (; !testPath.IsRoot; testPath = testPath.GetParent()) {
                if (pathScheduled.ContainsKey(testPath)) {
                    break;
                }
                testPathStack.Add(testPath);
                pathScheduled.Add(testPath, null);
            }

            // The list was built from the path upward. Reversing it once, before any retry, puts
            // outer folders first, so parents are queued before their children.
            testPathStack.Reverse();
            ConnectionRetryTimer timer = null;
            // Retries without limit on RemoteException, sleeping ConnectionRetryTimer.GetNextTimer
            // between attempts, with one timer kept across retries. An interrupted sleep is
            // swallowed and the loop tries again. Other exceptions propagate, and the paths stay
            // marked as scheduled.
            while (true) {
                try {
                    // An empty list, as when path is the root or is already scheduled, makes no
                    // request.
                    if (testPathStack.Count > 0) {
                        // Commands returned for the listed paths are put on the sandbox's
                        // DownstreamQ in the order the helper yields them.
                        foreach (DownstreamObjectCommand obj in RenleniaRequestHelper
                            .BatchGetObjectMetaData(sandboxCtx.Name, testPathStack)) {
                            sandboxCtx.DownstreamQ.Enqueue(obj);
                        }
                    }
                    break;
                } catch (RemoteException e) {
                    log.Warn("Remote exception", e);
                    if (timer == null) {
                        timer = new ConnectionRetryTimer();
                    }
                    try {
                        Thread.Sleep(timer.GetNextTimer());
                    } catch (ThreadInterruptedException) {
                    }
                }
            }
        }

        /// <param name="path"></param>
        /// <param name="pathScheduled"></param>
        private static void AddUpstreamParentPathCommand(NSSandboxContext sandboxCtx,
                                                         RenleniaPath path,
                                                         Dictionary<RenleniaPath, Object> pathScheduled) {
            // Same walk as the downstream version but with no network call. Paths are marked in
            // pathScheduled and, after reversal, each gets an UpstreamFolderChangeCommand at the
            // queue tail, outermost first. Example: /a/b/c with nothing scheduled queues /a, /a/b,
            // /a/b/c.
            var curPath = path;
            var testPathStack = new List<RenleniaPath>();
            for (; !curPath.IsRoot; curPath = curPath.GetParent()) {
                if (pathScheduled.ContainsKey(curPath)) {
                    break;
                }
                pathScheduled.Add(curPath, null);
                testPathStack.Add(curPath);
            }
            if (testPathStack.Count > 0) {
                testPathStack.Reverse();
                foreach (RenleniaPath p in testPathStack) {
                    sandboxCtx.UpstreamQ.Enqueue(new UpstreamFolderChangeCommand(p,
                                                                                 UpstreamCommandDestination.ExecutionQueueTail));
                }
            }
        }

        /// <summary>
        /// Detect the permission changes on the sandbox by comparing it with the PermOnPath
        /// this is a heavy operation as it takes too much disk IO and memory size.
        /// </summary>
        /// <param name="sandboxCtx"></param>
        /// <param name="scheduleUpstreamScan"></param>
        /// <param name="scheduleDownstreamScan"></param>
        private static IList<PermOnPath> ToPermOnPath(IList<CapsOnPath> caps) {
            // One PermOnPath per entry, with the same path and order; capabilities are mapped
            // through ToPermission.
            var perms = new List<PermOnPath>(caps.Count);
            foreach (CapsOnPath c in caps) {
                perms.Add(new PermOnPath(c.Path, ToPermission(c.Caps)));
            }
            return perms;
        }

        /// <summary>
        /// Capabilities as the older permission value, the mapping NSSandboxContext.GetPathPerm
        /// uses for one path.
        /// </summary>
        private static SandboxACL.SandboxPermission ToPermission(SandboxACL.Caps caps) {
            // Checks run from strongest to weakest and the first match wins. MANAGE also needs
            // HasReadWriteCap, so a manage capability without it falls through to READ_ONLY,
            // WRITE_ONLY, PREVIEW_ONLY or NO_RIGHT. Caps with none of the tested capabilities map
            // to NO_RIGHT.
            if (SandboxACL.HasManageCap(caps) && SandboxACL.HasReadWriteCap(caps)) {
                return SandboxACL.SandboxPermission.MANAGE;
            }
            if (SandboxACL.HasReadWriteCap(caps)) {
                return SandboxACL.SandboxPermission.READ_WRITE;
            }
            if (SandboxACL.HasReadCap(caps)) {
                return SandboxACL.SandboxPermission.READ_ONLY;
            }
            if (SandboxACL.HasWriteCap(caps)) {
                return SandboxACL.SandboxPermission.WRITE_ONLY;
            }
            if (SandboxACL.HasPreviewCap(caps)) {
                return SandboxACL.SandboxPermission.PREVIEW_ONLY;
            }
            return SandboxACL.SandboxPermission.NO_RIGHT;
        }

        /// <summary>
        /// Reloads the path permissions stored in the database for the sandbox, diffs them against
        /// those held in the context, and queues work for each differing path. The two flags limit
        /// which scan kinds may be queued, while Remove actions are queued regardless.
        /// </summary>
        public static void DetectPathPermsChanged(NSSandboxContext sandboxCtx, bool scheduleUpstreamScan, bool scheduleDownstreamScan) {
            NSSandbox sandbox = sandboxCtx.Name;
            // newCaps is passed into every scan command queued below, so those commands carry the
            // database's capabilities.
            var newBeans = NSSandboxDAO.GetPathPerms(sandbox);
            // The context and the database hold capabilities; the comparison below works on the
            // permission each one amounts to.
            IList<CapsOnPath> newCaps =
                newBeans.ConvertAll(bean => new CapsOnPath(sandbox, bean));
            IList<PermOnPath> newPerms = ToPermOnPath(newCaps);
            IList<PermOnPath> oldPerms = ToPermOnPath(sandboxCtx.PathPerms);

            // We reserve this comparison in case we double-fire the sync method
            // The comparison is pretty fast anyway
            if (PermOnPath.Equal(newPerms, oldPerms)) {
                return;
            }

            // undetected and newPermsUndetected hold entries whose path has no exact match yet in
            // the other list.
            List<ActionOnPath> actions = new List<ActionOnPath>();
            List<PermOnPath> undetected = new List<PermOnPath>();
            List<PermOnPath> newPermsUndetected = new List<PermOnPath>();

            var nsoIter = 0; // new sandbox old iter
            var nsnIter = 0; // new sandbox new iter

            // The loop advances like a merge ordered by CompareTo(…, true), so both lists must
            // already be in that order. It stops once either list runs out; entries left in a
            // list, or still held in the two pending lists, then get no action.
            while (nsoIter < newPerms.Count && nsnIter < oldPerms.Count) {
                PermOnPath polp = newPerms[nsoIter];
                PermOnPath pnlp = oldPerms[nsnIter];
                // Before comparing, held newPerms entries are settled against the current oldPerms
                // entry when that entry's path is their ancestor by server order, and held
                // oldPerms entries against the current newPerms entry in the same way. Iterating
                // backwards keeps RemoveAt from shifting entries not yet visited.
                for (int i = undetected.Count - 1; i >= 0; i--) {
                    PermOnPath tp = undetected[i];
                    if (pnlp.Path.IsAncestorOfByServerOrder(tp.Path)) {
                        ActionOnPerm ap = TakeAction(tp.Permission, pnlp.Permission);
                        actions.Add(new ActionOnPath(tp.Path, ap));
                        undetected.RemoveAt(i);
                    }
                }
                for (int i = newPermsUndetected.Count - 1; i >= 0; i--) {
                    PermOnPath tp = newPermsUndetected[i];
                    if (polp.Path.IsAncestorOfByServerOrder(tp.Path)) {
                        ActionOnPerm aap = TakeAction(polp.Permission, tp.Permission);
                        actions.Add(new ActionOnPath(tp.Path, aap));
                        newPermsUndetected.RemoveAt(i);
                    }
                }
                // TakeAction always gets the newPerms-side value first and the oldPerms-side value
                // second. cmp == 0 is the same path on both sides and gives one action; cmp > 0
                // holds the newPerms entry, cmp < 0 holds the oldPerms entry. Example: newPerms
                // [/a, /b] against oldPerms [/a] matches /a, then the loop ends with /b unvisited.
                int cmp = polp.Path.CompareTo(pnlp.Path, true);
                if (cmp == 0) {
                    RenleniaPath path = polp.Path;
                    ActionOnPerm action = TakeAction(polp.Permission,
                                                     pnlp.Permission);
                    actions.Add(new ActionOnPath(path, action));
                    ++nsoIter;
                    ++nsnIter;
                } else if (cmp > 0) {
                    undetected.Add(polp);
                    ++nsoIter; // the old iter.
                } else {
                    newPermsUndetected.Add(pnlp);
                    ++nsnIter;
                }
            }
            // now we take this action on each paths
            var downScans = new List<RenleniaPath>();
            var upScans = new List<RenleniaPath>();

            // AllScan may feed both lists and UpstreamOnlyScan only the upstream list. Remove
            // queues an UpstreamUnbindCommand at once, and Nothing is dropped.
            foreach (ActionOnPath t in actions) {
                ActionOnPerm act = t.Action;
                RenleniaPath p = t.Path;
                switch (act) {
                    case ActionOnPerm.AllScan:
                        if (scheduleDownstreamScan) {
                            downScans.Add(p);
                        }
                        if (scheduleUpstreamScan) {
                            upScans.Add(p);
                        }
                        break;
                    case ActionOnPerm.UpstreamOnlyScan:
                        if (scheduleUpstreamScan) {
                            upScans.Add(p);
                        }
                        break;
                    case ActionOnPerm.Remove:
                        log.InfoFormat("unbind directories for new path perm, nsPath: {0}", p);
                        sandboxCtx.UpstreamQ.Enqueue(new UpstreamUnbindCommand(p,
                            UpstreamCommandDestination.ExecutionQueueTail));
                        break;
                }
            }
            if (downScans.Count > 0) {
                var downScanScheduled = new Dictionary<RenleniaPath, Object>();
                // After sorting, last is set only from the first path, so later paths lying under
                // that first path are skipped. Every other path gets metadata commands for its
                // unscheduled parents and then its own scan.
                downScans.Sort();
                RenleniaPath last = null;
                foreach (RenleniaPath path in downScans) {
                    if (last == null) {
                        last = path;
                    } else {
                        // optimize the queue a little
                        if (last.IsAncestorOf(path)) {
                            continue;
                        }
                    }
                    log.DebugFormat("Downstream scan over {0} for permision change", path);
                    // Parent commands are queued before the scan of the path itself.
                    // downScanScheduled is shared across the loop, so a common ancestor is
                    // requested once.
                    AddDownstreamParentPathCommand(sandboxCtx, path, downScanScheduled);
                    sandboxCtx.DownstreamQ.Enqueue(new DownstreamScanCommand(path, newCaps));
                }
            }
            if (upScans.Count > 0) {
                var upScanScheduled = new Dictionary<RenleniaPath, Object>();
                // Same pattern as downstream: skip paths under the first sorted path, queue
                // folder-change commands for unscheduled ancestors, then an UpstreamScanCommand at
                // the queue tail carrying newCaps.
                upScans.Sort();
                RenleniaPath last = null;
                foreach (RenleniaPath path in upScans) {
                    if (last == null) {
                        last = path;
                    } else {
                        // optimize the queue a little
                        if (last.IsAncestorOf(path)) {
                            continue;
                        }
                    }
                    log.DebugFormat("Upstream scan over {0} for permision change", path);
                    AddUpstreamParentPathCommand(sandboxCtx, path, upScanScheduled);
                    sandboxCtx.UpstreamQ.Enqueue(new UpstreamScanCommand(path,
                                        UpstreamCommandDestination.ExecutionQueueTail, newCaps));
                }
            }
            // Reached only when a difference was found, after every command has been queued.
            sandboxCtx.SetPermDiffFromDb();
        }

        /// <summary>
        /// 检查Syncfolder的状态是否可以进行同步,不能进行的话则会相应的返回状态.
        /// </summary>
        /// <param name="destPath"></param>
        /// <param name="sandboxName"></param>
        public static bool CheckSyncFolderExistsAndWarn(String destPath, String sandboxName) {
            // Shorthand that always allows the message box and the dialog.
            return CheckSyncFolderExistsAndWarn(destPath, sandboxName, true);
        }

        /// <summary>
        /// 检查用户是否可以新添加一个SyncFolder
        /// </summary>
        /// <param name="destinationPath">检查的SyncFolder目标绝对路径</param>
        /// <param name="sandboxName">要添加的SyncFolder名</param>
        /// <param name="showAlert">发生错误时, 是否显示Error Message</param>
        /// <returns>是否成功通过检查, 如果返回True则表示可以进行下一步操作了.</returns>
        public static bool CheckSyncFolderExistsAndWarn(String destinationPath, String sandboxName, bool showAlert) {
            // Outcomes: a missing or empty folder gives true; a failure to list gives false after
            // an optional message; a non-empty folder gives false without alerts, and with alerts
            // the FolderExistsNoticeDialog decides.
            if (!Directory.Exists(destinationPath)) { return true; }

            try {
                // GetFileSystemEntries counts both files and subfolders. Any exception here, such
                // as access denied, marks the location as unusable.
                bool isEmpty = (Directory.GetFileSystemEntries(destinationPath).Length == 0);
                if (isEmpty) {
                    return true;
                }
            } catch (Exception e) {
                log.Debug("Check folder permissions abnormal : ", e);
                if (showAlert) {
                    MessageBox.Show(
                        Resources.DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION,
                        Resources.CONFIG_ERROR,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
                return false;
            }

            if (!showAlert) {
                return false;
            }

            var noticeDialog = new FolderExistsNoticeDialog(destinationPath, sandboxName);
            var dialogResult = noticeDialog.ShowDialog();
            // A Yes answer returns false and any other dialog result returns true, so callers go
            // on unless Yes was chosen.
            if (DialogResult.Yes == dialogResult) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the last segment is measured: Path.GetFileName(@"D:\Sync\Projects") is "Projects",
        /// 8 characters, which passes. A path ending in a separator gives an empty name and passes;
        /// a null path makes GetFileName return null, so Length throws.
        /// </summary>
        public static bool CheckNameLength(String destPath) {
            /* 这里检查的都是文件夹名, 而推送到服务器上的会有一个唯一的ID作为同步文件夹的名字 */
            String dirName = Path.GetFileName(destPath);
            return dirName.Length <= MAX_SYNC_FOLDER_NAME_LENGTH;
        }

        /// <summary>
        /// 检查给出的路径能否作为同步目录,不能进行的话则会相应的返回状态.
        /// </summary>
        public enum CheckFolderResult {
            /// <summary>
            /// Values returned by CheckForForbiddenSyncFolder; Ok means every check it ran passed.
            /// </summary>
            Ok,                     // 检查没有发现问题
            AncestorNested,         // 候选的文件夹是某个简历的Sandbox的祖先
            ProgenyNested,          // 候选的文件夹是某个建立的Sandbox的后裔
            PathInvalid,            // 候选的文件夹的路径非法
            SystemFolder,           // 候选的文件夹是(或位于)系统Folder
            WholePartition,         // 候选的文件夹是整个分区
            NotFixedDrive,           // 候选的文件夹的驱动器不是物理驱动器
            NameTooLong             // 候选的文件夹的名字太长
        }

        /// <summary>
        /// The whole list is serialized and compared as a string with the stored copy, and the row
        /// is written only when they differ. A missing row (null) therefore always causes a save,
        /// and a reordered list counts as a change.
        /// </summary>
        public static void SaveAllSandboxInfoToDB(List<SandboxInfo> allSandboxInfos) {
            string serializedInfo = JsonUtils.SerializeObject(allSandboxInfos);

            string previousInfo = PropertyDAO.GetString(RenleniaDb.Instance, "config",
                "all_sandbox_list", null);

            if (serializedInfo.Equals(previousInfo)) {
                return;
            }
            PropertyDAO.Save(RenleniaDb.Instance, "config",
                "all_sandbox_list", serializedInfo);
        }

        /// <summary>
        /// Null or empty stored text returns null, which GetAllSandboxInfoFromDBOrNetwork treats as
        /// a cache miss.
        /// </summary>
        public static List<SandboxInfo> ReadAllSandboxInfoFromDBOrNull() {
            string serializedInfo = PropertyDAO.GetString(RenleniaDb.Instance, "config",
                "all_sandbox_list", null);

            if (string.IsNullOrEmpty(serializedInfo)) {
                return null;
            }
            return JsonUtils.DeserializeObject<List<SandboxInfo>>(serializedInfo);
        }

        public static List<SandboxInfo> GetAllSandboxInfoFromDBOrNetwork() {
            // The network is asked only when nothing is cached, and the fetched list is saved so
            // later calls read the cache. Later updates reach the cache through
            // SaveAllSandboxInfoToDB.
            List<SandboxInfo> allSandboxInfos = NSSandboxHelper.ReadAllSandboxInfoFromDBOrNull();

            if (allSandboxInfos == null) {
                allSandboxInfos = RenleniaRequestHelper.GetUserInfo().sandboxes;
                SaveAllSandboxInfoToDB(allSandboxInfos);
            }

            return allSandboxInfos;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns: path validity, system
        /// folders, whole partition, name length, then nesting against each existing sandbox. With
        /// showAlert the matching message box is shown before returning. A null existingSandboxes
        /// skips the nesting checks.
        /// </summary>
        public static CheckFolderResult CheckForForbiddenSyncFolder(string destinationPath, List<NSSandbox> existingSandboxes, bool showAlert) {
            if (!DirectoryUtils.IsDirPathValidAndNormalizedInWindows(destinationPath)) {
                if (showAlert) {
                    MessageBox.Show(
                        string.Format(Resources.RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE,
                        destinationPath), Resources.CONFIG_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                return CheckFolderResult.PathInvalid;
            } else if (DirectoryUtils.IsNestedWithSystemFolders(destinationPath)) {
                if (showAlert) {
                    MessageBox.Show(
                        string.Format(
                        Resources.CAN_NOT_SYNC_SYSTEM_FOLDER, destinationPath),
                        Resources.CONFIG_ERROR,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                return CheckFolderResult.SystemFolder;
            } else if (DirectoryUtils.IsPartitionIdentifier(destinationPath)) {
                if (showAlert) {
                    MessageBox.Show(
                        string.Format(Resources.CAN_NOT_SYNC_PARTITION, destinationPath),
                        Resources.CONFIG_ERROR,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                return CheckFolderResult.WholePartition;
            } else if (!CheckNameLength(destinationPath)) {
                if (showAlert) {
                    MessageBox.Show(string.Format(Resources.SYNC_FOLDER_NAME_TOO_LONG, MAX_SYNC_FOLDER_NAME_LENGTH),
                        Resources.TIPS_TITLE);
                }
                return CheckFolderResult.NameTooLong;
            } else if (existingSandboxes != null) {
                /* 比较路径的时候, 需要将目录的符号等一些变化考虑一下.*/
                foreach (NSSandbox sandbox in existingSandboxes) {
                    /* 比较一下, 看是否发生嵌套 */
                    if (DirectoryUtils.IsDescendant(destinationPath, sandbox.LocalAbsPath, true)) {
                        /* 祖先嵌套 */
                        if (showAlert) {
                            MessageBox.Show(
                                string.Format(Resources.THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, destinationPath),
                                Resources.NESTED_SYNC_FOLDER,
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Exclamation);
                        }
                        // The same IsDescendant call with its arguments swapped separates the two
                        // directions. For each sandbox the ancestor case is tested first, and the
                        // first sandbox that nests either way decides the result.
                        return CheckFolderResult.AncestorNested;
                    } else if (DirectoryUtils.IsDescendant(sandbox.LocalAbsPath, destinationPath, true)) {
                        /* 后裔嵌套 */
                        if (showAlert) {
                            MessageBox.Show(
                                string.Format(Resources.THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED, destinationPath),
                                Resources.NESTED_SYNC_FOLDER,
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Exclamation);
                        }
                        return CheckFolderResult.ProgenyNested;
                    }
                }
            }
            return CheckFolderResult.Ok;
        }

        /// <summary>
        /// The result is only whether NSSandboxContainer.Instance.Get returns a context for the
        /// given path.
        /// </summary>
        public static bool CheckIsAncestorNestedSandbox(string path) {
            return NSSandboxContainer.Instance.Get(path) != null;
        }

        /// <summary>
        /// Immutable pair of a path and the action DetectPathPermsChanged derived for it.
        /// </summary>
        private class ActionOnPath {
            private readonly RenleniaPath path;
            private readonly ActionOnPerm action;

            internal ActionOnPath(RenleniaPath path, ActionOnPerm action) {
                this.path = path;
                this.action = action;
            }

            internal RenleniaPath Path {
                get { return path; }
            }

            internal ActionOnPerm Action {
                get { return action; }
            }
        }

        /// <summary>
        /// Result of TakeAction. DetectPathPermsChanged turns AllScan and UpstreamOnlyScan into
        /// scans and Remove into an UpstreamUnbindCommand, and it ignores Nothing.
        /// </summary>
        private enum ActionOnPerm {
            UpstreamOnlyScan,
            AllScan,
            Nothing,
            Remove
        }
    }
}
