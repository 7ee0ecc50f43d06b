/*
 * Carries out unbind commands for a sandbox, either for the whole sandbox or for one path that has
 * lost read capability. For the whole sandbox, it acts only when the local root folder is gone: a
 * mirror sandbox's context is removed, and any other sandbox is relocated and the user is shown a
 * dialog. For one path without read cap, it deletes the local file or folder content whose
 * database record matches disk and is not readable, and deletes those records. Unrecorded,
 * readable, locally modified and reparse-point content is kept. Database records under the path
 * are then removed recursively, except readable paths and the target when it is an ancestor of a
 * readable path.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace App.Resources {
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class UpstreamUnbindHandler {
        private WatchCoordinator watchCoordinator;

        /// <summary>
        /// The coordinator must be non-null; it is handed to SandboxManager when a missing sandbox
        /// is removed or relocated.
        /// </summary>
        public UpstreamUnbindHandler(WatchCoordinator watchCoordinator) {
            SyvoNor.Utils.Preconditions.CheckNotNull(watchCoordinator, "ctx should not be null", new object[0]);
            this.watchCoordinator = watchCoordinator;
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(UpstreamUnbindHandler));

        /// <summary>
        /// 恢复整个sandbox
        /// 一般情况下, sandbox根目录本来应该是bind状态的, 但是出问题时, 它不一定是
        /// 一次不优雅退出应该可能会导致正在上行的任务被丢失
        /// 设计的两个目标: 1. 快速解决用户看到的问题 2. 保证逻辑完整性
        /// </summary>
        private void RecoverEntireSandbox(NSSandbox sb) {
            // An existing root folder means there is nothing to recover, so the command does
            // nothing.
            if (Pri.LongPath.Directory.Exists(sb.LocalAbsPath)) {
                return;
            }
            NSSandboxContext ctx
                = SandboxRegistry.Instance.GetContext(sb);
            LOG.Info(string.Format("{0}被删除，正在尝试恢复。", sb));

            // Mirror sandboxes are dropped rather than relocated, and no dialog is shown for them.
            if(MirrorHelper.IsMirrorSandbox(sb)) {
                SandboxManager.RemoveSandboxContext(ctx, watchCoordinator);
                return;
            }
            SandboxManager.RelocateSandbox(ctx, watchCoordinator);

            RenleniaGUI.Instance.AsyncShowFolderMovedDetailDialog(sb, false);
        }

        /// <summary>
        /// 删除NsPath对应的本地文件夹
        /// 如果该文件夹中存在db中无记录的其他文件/文件夹, 删除中断返回false
        /// 如果该文件夹中存在db中被标记为read cap或本地已修改的文件, 删除中断返回false
        /// </summary>
        private bool RemoveLocalFolderWhenUnsyncedFilesGone(RenleniaPath nsPath) {
            // Any kept entry sets result to false, but the loops go on so the rest can still be
            // removed. The folder and its record are deleted only if result stays true. Example:
            // a.txt is in sync and unreadable, and b.txt has no record and is not garbage. a.txt
            // and its record go, b.txt stays, and the method returns false, so the folder and its
            // record remain.
            bool result = true;
            NSSandbox sandbox = nsPath.Sandbox;
            NSSandboxContext ctx =
                SandboxRegistry.Instance.FindContext(sandbox);

            // A folder that is already absent counts as fully removed.
            if (!Pri.LongPath.Directory.Exists(nsPath.ToAbsolutePath())) {
                return true;
            }
            string[] files = Pri.LongPath.Directory.GetFiles(nsPath.ToAbsolutePath());
            foreach (string path in files) {
                // Reparse points are never deleted or followed, and they keep the parent folder in
                // place.
                if (SyvoNor.Utils.NTFSUtils.IsReparsePoint(Pri.LongPath.File.GetAttributes(path))) {
                    result = false;
                    continue;
                }
                RenleniaPath subNsPath = RenleniaPath.FromAbsolutePath(sandbox, path);
                RenleniaObject sub = RenleniaObjectDAO.GetObject(subNsPath);
                // A file with no record is deleted only if IsGarbageFSObject accepts it; any other
                // unrecorded file is kept.
                if (sub == null) {
                    if (!RenleniaPathHelper.IsGarbageFSObject(subNsPath)) {
                        LOG.Info(string.Format("{0} is not synced by solsatec before, " +
                            "while its parent {1} is not found. give up deleting",
                             subNsPath, nsPath));
                        result = false;
                        continue;
                    }
                } else {
                    // A readable or locally changed file is kept with its record; otherwise the
                    // record is deleted before the file itself.
                    if (SandboxACL.HasReadCap(ctx.GetPathCaps(sub.NsPath)) || !sub.IsSameWithOnDiskFile()) {
                        LOG.Info(string.Format("{0} is readable in sandbox, ", subNsPath) +
                                string.Format("while its parent {0} is not found. give up deleting",
                                nsPath));
                        result = false;
                        continue;
                    }
                    //删除文件
                    RenleniaObjectDAO.Delete(sub);
                }
                // A file that is already gone counts as deleted. Permission or in-use failures
                // keep the file and make the result false.
                try {
                    string p = subNsPath.ToAbsolutePath();
                    //XXX: see: http://www.codeproject.com/Questions/323693/Cannot-delete-used-folder-C-Csharp
                    Pri.LongPath.FileInfo finfo = new Pri.LongPath.FileInfo(p);
                    // Clearing attributes first lets read-only files be deleted, since File.Delete
                    // refuses them.
                    finfo.Attributes = FileAttributes.Normal;
                    finfo.Delete();
                    LOG.Info("Removed " + p);
                } catch (FileNotFoundException) {
                } catch (UnauthorizedAccessException uaex) {
                    LOG.Warn(string.Format("no permission to delete: {0}", subNsPath), uaex);
                    result = false;
                } catch (IOException iex) {
                    LOG.Warn("无法删除文件, 可能正在被占用", iex);
                    result = false;
                }
            }
            string[] dirs = Pri.LongPath.Directory.GetDirectories(nsPath.ToAbsolutePath());
            // A readable subfolder is kept whole without looking inside; any other subfolder is
            // handled by recursion.
            foreach (string path in dirs) {
                if (SyvoNor.Utils.NTFSUtils.IsReparsePoint(Pri.LongPath.File.GetAttributes(path))) {
                    result = false;
                    continue;
                }
                RenleniaPath subNsPath
                    = RenleniaPath.FromAbsolutePath(sandbox, path);
                RenleniaObject sub = RenleniaObjectDAO.GetObject(subNsPath);
                if (sub != null) {
                    if (SandboxACL.HasReadCap(ctx.GetPathCaps(sub.NsPath))) {
                        result = false;
                        continue;
                    }
                }
                // A failure anywhere below propagates up, so no ancestor of kept content is
                // deleted.
                if (RemoveLocalFolderWhenUnsyncedFilesGone(subNsPath) == false) {
                    LOG.Info(string.Format("could not proceed deleting {0}, " +
                        "some sub file's cap is readable",
                        subNsPath, nsPath));
                    result = false;
                }
            }

            if (result) {
                // The root has no record to remove, and a non-root folder may exist on disk
                // without one.
                if (!nsPath.IsRoot) {
                    RenleniaObject n = RenleniaObjectDAO.GetObject(nsPath);
                    if (n != null) {//有可能db里没有该文件夹的记录, 但是磁盘上有这个目录.
                        RenleniaObjectDAO.Delete(n);
                    }
                }
                try {
                    // Non-recursive delete: this succeeds only on an empty folder, and leftover
                    // content raises IOException and sets the result to false.
                    Pri.LongPath.Directory.Delete(nsPath.ToAbsolutePath());
                    LOG.Info("Removed " + nsPath.ToAbsolutePath());
                } catch (System.IO.DirectoryNotFoundException) {
                } catch (UnauthorizedAccessException uaex) {
                    LOG.Warn(string.Format("no permission to delete: {0}", nsPath), uaex);
                    result = false;
                } catch (IOException iex) {
                    LOG.Warn(string.Format("could not delete because file is in use: {0}", nsPath), iex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// A non-garbage file is deleted only when its record exists, is not readable and matches
        /// disk, and the record is deleted first. Garbage files are deleted without a record check.
        /// Delete failures are only logged.
        /// </summary>
        private void RepairFileConflict(RenleniaPath nsPath) {
            NSSandbox sandbox = nsPath.Sandbox;
            NSSandboxContext ctx =
                SandboxRegistry.Instance.FindContext(sandbox);
            string localAbsPath = nsPath.ToAbsolutePath();
            if (!RenleniaPathHelper.IsGarbageFSObject(nsPath)) {
                RenleniaObject ns = RenleniaObjectDAO.GetObject(nsPath);
                if (ns != null) {
                    if (SandboxACL.HasReadCap(ctx.GetPathCaps(ns.NsPath))) {
                        return;
                    }
                }
                if (ns == null || !ns.IsSameWithOnDiskFile()) {
                    return;
                }
                RenleniaObjectDAO.Delete(ns);
            }
            try {
                Pri.LongPath.File.Delete(localAbsPath);
                LOG.Info("Removed " + localAbsPath);
            } catch (UnauthorizedAccessException uaex) {
                LOG.Warn(string.Format("no permission to delete: {0}", nsPath), uaex);
            } catch (IOException ioex) {
                LOG.Warn("无法删除文件, 可能正在被占用", ioex);
            }
        }

        /// <summary>
        /// 因为二级目录拥有read cap而产生的一级目录冲突得到修复
        /// </summary>
        private void RepairDirConflict(RenleniaPath c_nsPath) {
            NSSandboxContext ctx =
                SandboxRegistry.Instance.FindContext(c_nsPath.Sandbox);
            // Without a registered context for the sandbox, nothing is repaired.
            if (ctx == null) {
                return;
            }
            // Only a path without read cap is repaired; a readable path is left as it is.
            if (!SandboxACL.HasReadCap(ctx.GetPathCaps(c_nsPath))) {
                LOG.InfoFormat("In {0} we found a read readable contents when deleting", c_nsPath);
                string localAbsPath = c_nsPath.ToAbsolutePath();
                if (Pri.LongPath.Directory.Exists(localAbsPath)) {
                    // The disk cleanup keeps whatever it cannot remove, and the record cleanup
                    // below runs either way.
                    bool r = RemoveLocalFolderWhenUnsyncedFilesGone(c_nsPath);
                } else if (Pri.LongPath.File.Exists(localAbsPath)) {
                    RepairFileConflict(c_nsPath);
                }
                // The callback returns false for the target when it is readable or an ancestor of
                // a readable path, and for any other node when it is readable.
                RenleniaObjectDAO.DeleteRecursively(c_nsPath, delegate (RenleniaPath nsp, bool isTargetNode) {
                        if (isTargetNode) {
                                    if (SandboxACL.HasReadCap(ctx.GetPathCaps(nsp))) {
                                        return false;
                                    }
                                    return ctx.IsAcestorOfReadablePath(nsp) == false;
                                }
                                return SandboxACL.HasReadCap(ctx.GetPathCaps(nsp)) == false;
                    });
            }
        }

        /// <summary>
        /// 当一个一级文件夹下面出现有二级文件夹是拥有read cap的情况下,
        /// 整个一级文件夹都是read only, 这个函数用于修复它.
        /// </summary>
        public void Unbind(UpstreamCommand cmd) {
            // A command of another type throws InvalidCastException here.
            UpstreamUnbindCommand c = (UpstreamUnbindCommand)cmd;
            // The guard keeps the message from being formatted when debug logging is off.
            if (LOG.IsDebugEnabled) {
                LOG.Debug(string.Format("Executing unbound command upstream related " +
                    "to read-cap conficts: {0}", c));
            }
            RenleniaPath nsPath = cmd.RenleniaPath;
            // A whole-sandbox unbind only recovers the sandbox root and never repairs the single
            // path.
            if (c.UnbindWholeSandbox) {
                //如果是根路径, 需要考虑恢复整个sandbox
                RecoverEntireSandbox(nsPath.Sandbox);
            	return;
            }
            RepairDirConflict(nsPath);
        }
    }
}
