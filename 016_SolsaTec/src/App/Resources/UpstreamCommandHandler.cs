/*
 * Keeps the server's metadata in step with a local directory named by an upstream command, and
 * tries a cheap whole-tree move before a plain metadata update. When a recorded original directory
 * shows the folder was moved, the old tree's stored objects are mapped to new paths, sent to the
 * MoveDir endpoint in batches, and the objects the server returns are saved locally, with
 * placeholders rewritten where present. Otherwise the directory is deleted locally if it holds
 * only shortcuts and the server reports it deleted, or else its metadata is updated and saved. The
 * original-directory record and the pin flag are set last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolsaTec;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;

using log4net;
using SyvoNor.Utils;
using SolsaTec.Commands;
using Pri.LongPath;

namespace App.Resources
{
    internal class UpstreamCommandHandler : CommandHandlerBase
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(UpstreamCommandHandler));
        /// <summary>
        /// Batch size for each MoveDir call in PostMetaDataParameter; 120 parameters are sent as
        /// 50, 50 and 20.
        /// </summary>
        private const int MAX_NUM_MOVE_ITEMS = 50;

        /// <summary>
        /// Returns true only when every check passes: the recorded path differs from the current
        /// one, it belongs to a sandbox with the command's sandbox name, it no longer exists on
        /// disk, the old tree can be deleted recursively, and all objects under the new path can be
        /// read and written. Any failed check returns false, which makes ApplyMetaDataTryLowCost
        /// fall back to the full update.
        /// </summary>
        private bool IsParentMovedOutside(UpstreamCommand cmd, string then)
        {
            string now = cmd.RenleniaPath.ToAbsolutePath();
            // The comparison ignores case, so a change that only alters letter case is not handled
            // as a move.
            if (string.Equals(then, now, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            NSSandboxContext sandboxContext = SandboxRegistry.Instance.FindContextByPath(then);
            if (sandboxContext == null)
            {
                if (LOGGER.IsDebugEnabled)
                {
                    LOGGER.Debug("Sandbox for " + then + " not found");
                }
                return false;
            }

            if (!sandboxContext.Name.Equals(cmd.RenleniaPath.Sandbox))
            {
                if (LOGGER.IsDebugEnabled)
                {
                    LOGGER.Debug("Sandbox not equals");
                }
                return false;
            }

            // While the old directory is still on disk, the folder has not left its old place, so
            // the cheap move is not used.
            if (Directory.Exists(then))
            {
                if (LOGGER.IsDebugEnabled)
                {
                    LOGGER.Debug("Current path exists: " + then + " moved to " + now);
                }
                return false;
            }

            if (LOGGER.IsDebugEnabled)
            {
                LOGGER.Debug("Current path not exists: " + then + " moved to " + now);
            }

            RenleniaPath nsThen = RenleniaPath.FromAbsolutePath(sandboxContext.Name, then);
            RenleniaPath nsNow = cmd.RenleniaPath;
            if (!sandboxContext.CanDeleteDirectoryRecursively(nsThen))
            {
                if (LOGGER.IsDebugEnabled)
                {
                    LOGGER.Debug(string.Format("Detect locked file in {0}", nsThen));
                }
                return false;
            }

            if (!sandboxContext.CanReadWriteAllSubObjects(nsNow))
            {
                if (LOGGER.IsDebugEnabled)
                {
                    LOGGER.Debug(string.Format("Detect locked file in {0}", nsNow));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the direct parent is checked. An object therefore passes only when its parent
        /// directory was added to the set earlier in the queue, and a child listed before its
        /// parent is skipped.
        /// </summary>
        private bool IsAncestorMoved(HashSet<RenleniaPath> visitedSet, RenleniaPath srcNsPath)
        {
            RenleniaPath parent = srcNsPath.GetParent();
            return visitedSet.Contains(parent);
        }

        /// <summary>
        /// Maps each queued object under selfNsPath to the same relative place under toNsPath. For
        /// self /a/b, target /c/b and object /a/b/x/y.txt, the relative part is "x/y.txt" and the
        /// new path is /c/b/x/y.txt. A directory yields an ADD at its new path and a DELETE at its
        /// old one; a file yields a RENAME or MOVE. All ADD and file entries come first in queue
        /// order, followed by the deletes in reverse order.
        /// </summary>
        private List<WriteMetaDataParams> ToRenameMetaDataParameter(RenleniaPath selfNsPath, RenleniaPath toNsPath, List<RenleniaObject> queue)
        {
            List<WriteMetaDataParams> ret = new List<WriteMetaDataParams>(queue.Count);
            LinkedList<WriteMetaDataParams> movedPairs = new LinkedList<WriteMetaDataParams>();
            NSSandbox sandbox = selfNsPath.Sandbox;

            HashSet<RenleniaPath> visited = new HashSet<RenleniaPath>(Downstream.RenleniaPathComparer.Instance);
            // 将父目录也放到已处理列表
            RenleniaPath root = selfNsPath.GetParent();
            visited.Add(root);

            foreach (var o in queue)
            {
                // 如果HashSet中没有查到，用路径运算查父目录是否已处理
                if (!IsAncestorMoved(visited, o.NsPath))
                {
                    LOGGER.Info(string.Format("Local object does not fond in visit queue: {0}, {1}, {2}, parent should be already processed",
                        o.NsPath, selfNsPath, o.NsPath.GetParent()));
                    // A skipped directory is never added to visited, so all of its descendants are
                    // skipped as well.
                    continue;
                }

                if (o.Dir)
                {
                    WriteMetaDataParams m = new WriteMetaDataParams
                    {
                        renleniaPath = o.NsPath,
                        objectType = "dir",
                        version = o.Version + 1,
                        operation = RenleniaRequest.OPERATION_DELETE
                    };
                    // The delete of the old directory is listed only once its new path is taken
                    // (below), so a refused directory stays where it is with its children.
                    var deletion = m;

                    // The moved root maps straight to toNsPath without the server-acceptability
                    // check that its descendants go through.
                    if (o.NsPath.Equals(selfNsPath))
                    {
                        m = new WriteMetaDataParams
                        {
                            renleniaPath = toNsPath,
                        };
                    }
                    else
                    {
                        Preconditions.CheckState(selfNsPath.IsAncestorOf(o.NsPath),
                            "Self is not ancestor of path {0}, {1} ", selfNsPath, o.NsPath);
                        // This strips selfNsPath's string prefix and the leading slash; the
                        // precondition above guarantees that the prefix matches.
                        var depend = o.NsPath.ToRenleniaPath().Substring(selfNsPath.ToRenleniaPath().Length).TrimStart('/');
                        Preconditions.CheckState(!string.IsNullOrEmpty(depend),
                            "{0} {1} is ancestor of self {2} but depend is empty", "partern-path", o.NsPath.ToRenleniaPath(), selfNsPath.ToRenleniaPath());
                        RenleniaPath to = RenleniaPath.FromAbsolutePath(sandbox, Path.Combine(toNsPath.ToAbsolutePath(), depend));

                        if (!RenleniaPathHelper.IsServerAcceptable(to.ToRenleniaPath()))
                        {
                            LOGGER.Info(string.Format("Update meta data using {0} is refused by server.", to));
                            // A refused directory is not added to visited, so its whole subtree is
                            // skipped too.
                            continue;
                        }
                        m = new WriteMetaDataParams
                        {
                            renleniaPath = to,
                        };
                    }

                    m.objectType = "dir";
                    m.operation = RenleniaRequest.OPERATION_ADD;
                    ret.Add(m);
                    // AddFirst reverses the order, so directories processed later, which are
                    // deeper ones whose parents came first, are deleted before their parents.
                    movedPairs.AddFirst(deletion);

                    // Only directories go into visited, because only they can be parents of later
                    // queue entries.
                    visited.Add(o.NsPath);
                }
                else
                {
                    WriteMetaDataParams m = new WriteMetaDataParams();

                    if (o.NsPath.Equals(selfNsPath))
                    {
                        m.renleniaPath = toNsPath;
                    }
                    else
                    {
                        Preconditions.CheckState(selfNsPath.IsAncestorOf(o.NsPath),
                            "Self is not ancestor of path {0}, {1} ", selfNsPath, o.NsPath);
                        var depend = o.NsPath.ToRenleniaPath().Substring(selfNsPath.ToRenleniaPath().Length).TrimStart('/');
                        Preconditions.CheckState(!string.IsNullOrEmpty(depend),
                            "{0} {1} is ancestor of self {2} but depend is empty", "partern-path", o.NsPath.ToRenleniaPath(), selfNsPath.ToRenleniaPath());
                        RenleniaPath to = RenleniaPath.FromAbsolutePath(sandbox, Path.Combine(toNsPath.ToAbsolutePath(), depend));

                        if (!RenleniaPathHelper.IsServerAcceptable(to.ToRenleniaPath()))
                        {
                            LOGGER.Info(string.Format("Update meta data using {0} is refused by server.", to));
                            continue;
                        }

                        m.renleniaPath = to;
                    }

                    m.origRenleniaPath = o.NsPath;
                    m.objectType = "file";
                    // Compares the absolute parent paths with ordinal, case-sensitive string
                    // equality. /a/b/x/f.txt mapped to /c/b/x/f.txt has different parents and
                    // becomes a MOVE; only the same parent gives a RENAME.
                    bool isNotMoved = m.renleniaPath.GetParent().ToAbsolutePath().Equals(m.origRenleniaPath.GetParent().ToAbsolutePath());
                    m.operation = isNotMoved ? RenleniaRequest.OPERATION_RENAME : RenleniaRequest.OPERATION_MOVE;
                    m.version = o.Version + 1;
                    ret.Add(m);
                }
            }
            // Deletes go after every ADD, so each directory's new path is listed before its old
            // one is removed.
            List<WriteMetaDataParams> ret2 = new List<WriteMetaDataParams>(ret.Count + movedPairs.Count);
            ret2.AddRange(ret);
            ret2.AddRange(movedPairs);
            return ret2;
        }

        /// <summary>
        /// Builds a downstream command from the saved object and writes it as placeholder content
        /// at the path's absolute location.
        /// </summary>
        private void Update3rdPartyPlaceholder(RenleniaPath path, RenleniaObject nsObject)
        {
            EvroTorPlaceholder placeholder = new EvroTorPlaceholder(RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(nsObject, null));
            placeholder.Write(path.ToAbsolutePath());
        }

        /// <summary>
        /// Sends the parameters in batches and then applies each server result locally. A deleted
        /// result removes the local record. The moved root becomes a directory object with the
        /// server's version. Every other destination is mapped back to its original path to copy
        /// the old object's attributes.
        /// </summary>
        private void PostMetaDataParameter(IEnumerable<WriteMetaDataParams> parameters, RenleniaPath selfNsPath, RenleniaPath toNsPath, List<RenleniaObject> queue)
        {
            // If the queue has a duplicate path, the dictionary is left empty so every lookup
            // below falls back to RenleniaObjectDAO.GetObject instead of picking one of the
            // duplicates.
            Dictionary<RenleniaPath, RenleniaObject> queueDict = new Dictionary<RenleniaPath, RenleniaObject>(queue.Count);
            foreach (var o in queue)
            {
                if (queueDict.ContainsKey(o.NsPath))
                {
                    queueDict.Clear();
                    break;
                }
                queueDict.Add(o.NsPath, o);
            }

            // Each pass takes up to 50 items and reassigns parameters to the remainder, which is
            // an enumerable chained on the list. Count() and Any() enumerate that chain again on
            // every pass.
            while (parameters.Any())
            {
                var param = parameters.Count() > MAX_NUM_MOVE_ITEMS
                    ? parameters.Take(MAX_NUM_MOVE_ITEMS)
                    : parameters;
                parameters = parameters.Count() > MAX_NUM_MOVE_ITEMS
                    ? parameters.Skip(MAX_NUM_MOVE_ITEMS)
                    : Enumerable.Empty<WriteMetaDataParams>();
                var results = Downstream.ApiEndpoints.MoveDir(selfNsPath, toNsPath, param);
                Preconditions.CheckState(selfNsPath.Sandbox.Equals(toNsPath.Sandbox));
                NSSandbox sandbox = selfNsPath.Sandbox;
                foreach (var result in results)
                {
                    RenleniaPath dest = RenleniaPath.FromRenleniaPath(sandbox, result.path);
                    // Deleted results only remove the local record and never reach SaveObject or
                    // the placeholder update.
                    if (result.deleted)
                    {
                        RenleniaObjectDAO.Delete(dest);
                        //不更新placeHolder
                        continue;
                    }

                    RenleniaObject nsdel;
                    if (dest.Equals(toNsPath))
                    {
                        nsdel = RenleniaObject.Builder
                            .DirectoryBuilder(dest, result.version)
                            .Build();
                    }
                    else
                    {
                        //父目录不一致转为copy&remove
                        Preconditions.CheckState(toNsPath.IsAncestorOf(dest));
                        // This is the reverse of the mapping in ToRenameMetaDataParameter. With
                        // dest /c/b/x/y.txt and toNsPath /c/b, the relative part "x/y.txt" gives
                        // orig /a/b/x/y.txt under selfNsPath.
                        var depend = dest.ToRenleniaPath().Substring(toNsPath.ToRenleniaPath().Length).TrimStart('/');

                        Preconditions.CheckState(!string.IsNullOrEmpty(depend),
                            "{0} {1} is ancestor of self {2} but depend is empty", "partern-path", dest.ToRenleniaPath(), toNsPath.ToRenleniaPath());
                        RenleniaPath orig = RenleniaPath.FromAbsolutePath(selfNsPath.Sandbox,
                            Path.Combine(selfNsPath.ToAbsolutePath(), depend));

                        RenleniaObject origObj;
                        bool exist = queueDict.TryGetValue(orig, out origObj);
                        // The lookup misses when the path is absent or when a duplicate cleared
                        // the dictionary; the stored object is then read from RenleniaObjectDAO
                        // instead.
                        if (origObj == null)
                        {
                            origObj = RenleniaObjectDAO.GetObject(orig);
                        }
                        // Throws when the original object cannot be found either way, which stops
                        // the remaining results and batches.
                        RenleniaObject origNSObj = Preconditions.CheckNotNull(origObj, string.Format("RenleniaObject not found: {0}", dest));

                        if (!origObj.Dir)
                        {
                            RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(dest,
                                origObj.ModifiedTime, origObj.CreateTime, origObj.Size, result.version, origObj.SHA256HashBase64)
                                .LocalExAttr(origObj.LocalExAttr)
                                .IsImage(origObj.IsImage)
                                .ThumbnailId(origObj.ThumbnailId)
                                .UseCacheSpace(origObj.UseCacheSpace);
                            // Only when the original is not marked as differing from the server is
                            // signature-file information taken from DownstreamFolderPatchSync for
                            // the destination. Otherwise the new object has no signature path or
                            // CRC set.
                            if (!origObj.IsServerObjectDiffernt)
                            {
                                SigFileInfo t = DownstreamFolderPatchSync(origObj.SigFileAbsolutePath, origObj.SigFileCRC32, dest);
                                builder.SigFileCRC32(t.Crc32).SigFilePath(t.AbsolutePath);
                            }
                            nsdel = builder.Build();
                        }
                        else
                        {
                            nsdel = RenleniaObject.Builder
                            .DirectoryBuilder(dest, result.version)
                            .Build();
                        }
                    }

                    Downstream.ApiEndpoints.SaveObject(nsdel);

                    // Placeholders are rewritten only where one already exists at the destination;
                    // other files are left alone.
                    if (EvroTorPlaceholder.IsPlaceholder(dest.ToAbsolutePath()))
                    {
                        Update3rdPartyPlaceholder(dest, nsdel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if either the old tree or the new tree contains a locked file, using the
        /// context registered for the first path's sandbox.
        /// </summary>
        private bool HasSubObjectsLocked(RenleniaPath self, RenleniaPath to)
        {
            var sandboxContext = SandboxRegistry.Instance.GetContext(self.Sandbox);
            return sandboxContext.HasSubLockedFiles(self) || sandboxContext.HasSubLockedFiles(to);
        }

        /// <summary>
        /// Returns true only when a non-empty move list was built and posted. Every false return
        /// leaves the server untouched, so Execute can safely run the full update instead.
        /// </summary>
        private bool ApplyMetaDataTryLowCost(UpstreamCommand cmd)
        {
            string then;
            // Without a recorded original directory, no move can be detected.
            if (!OriginalDirAdsHelper.TryGetOrginalDir(cmd.RenleniaPath, out then))
            {
                return false;
            }

            // 如果原目录不是父目录的子目录 无法直接应用移动
            if (!IsParentMovedOutside(cmd, then))
            {
                return false;
            }

            RenleniaPath now = cmd.RenleniaPath;
            // Despite its name, nowNsPath starts as the recorded old location, then, and not the
            // command's current path.
            RenleniaPath nowNsPath = RenleniaPath.FromAbsolutePath(now.Sandbox, then);
            RenleniaObject selfObj = RenleniaObjectDAO.GetObject(nowNsPath);
            if (selfObj == null)
            {
                return false;
            }

            if (!selfObj.Dir)
            {
                return false;
            }

            // The stored object's own path replaces the one built from the string, so later prefix
            // arithmetic uses the form the DAO keeps.
            nowNsPath = selfObj.NsPath;

            if (HasSubObjectsLocked(nowNsPath, now))
            {
                return false;
            }

            LOGGER.InfoFormat("Keep sync for parent {0} moved to {1}", nowNsPath, now);
            List<RenleniaObject> queue = new List<RenleniaObject>();
            // Self goes first: its parent is already in visited, and adding self to visited lets
            // its children pass IsAncestorMoved.
            queue.Add(selfObj);

            queue.AddRange(RenleniaObjectDAO.GetSubRenleniaObjects(nowNsPath));
            List<WriteMetaDataParams> postList = ToRenameMetaDataParameter(nowNsPath, now, queue);
            // An empty list, for example when the server refused every new path, counts as failure
            // so the fallback runs.
            if (postList.Any())
            {
                PostMetaDataParameter(postList, nowNsPath, now, queue);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the cheap move first and falls back to a single-directory metadata update. Unless
        /// the directory was removed as a deleted shortcut-only folder, it then records the
        /// original directory and sets the pin flag.
        /// </summary>
        public void Execute(UpstreamCommand cmd)
        {
            if (LOGGER.IsDebugEnabled)
            {
                LOGGER.Debug("update meta data " + cmd.RenleniaPath);
            }

            // The parent directories are ensured before any check reads the path from disk.
            SandboxDirectoryEnsurer.EnsureParentDirectories(cmd.RenleniaPath);
            if (!ApplyMetaDataTryLowCost(cmd))
            {
                var path = cmd.RenleniaPath.ToAbsolutePath();
                var children = Directory.EnumerateFiles(path, "*", System.IO.SearchOption.AllDirectories);
                // Applies only when the tree holds at least one file and every file is a shortcut;
                // an empty directory goes straight to the metadata update. The enumeration runs
                // once for Any and again for All.
                if (children.Any() && children.All(x => EvroTorShortcut.IsShortcut(x)))
                {
                    var sandbox = cmd.RenleniaPath.Sandbox;
                    var res = Downstream.ApiEndpoints.GetBatchMetaData(sandbox, new List<RenleniaPath> { cmd.RenleniaPath });
                    if (res.Any())
                    {
                        var first = res.First();
                        // When the server reports the directory deleted, it is removed locally.
                        // The recycle bin is tried first and a recursive Directory.Delete follows
                        // on failure. The return skips the metadata update, the original-directory
                        // record and pinning.
                        if (first.Deleted)
                        {
                            LOGGER.Info($"this mobile directory was deleted in this mobile stage: {path}");
                            // 直接删除
                            if (!Shell32Utils.SendToRecycleBinSilently(path))
                            {
                                LOGGER.Info($"This mobile directory was deleted in this mobile stage, SendToRecycleBinSilently failed trying use File System: {path}");
                                Directory.Delete(path, true);
                            }
                            return;
                        }
                    }
                }

                // The fallback saves a directory object from the path and version that the server
                // returns, not from the command's own path.
                var ret = Downstream.ApiEndpoints.UpdateMetaData(cmd.RenleniaPath);

                Downstream.ApiEndpoints.SaveObject(RenleniaObject.Builder
                    .DirectoryBuilder(ret.path, ret.version).Build());
            }

            // Runs after both the cheap move and the fallback update.
            OriginalDirAdsHelper.SetOriginDir(cmd.RenleniaPath);
            // The pin flag is set only when no pin record exists yet. The root is skipped, and any
            // other directory inherits its parent's data-pinned state.
            if (!ItemPinHelper.IsPinAdsExists(cmd.RenleniaPath))
            {
                if (!cmd.RenleniaPath.IsRoot)
                {
                    /* 父路径应该一定是存在的 */
                    RenleniaPath parent = cmd.RenleniaPath.GetParent();
                    Preconditions.CheckNotNull(parent);
                    bool isParentDataPinned = ItemPinHelper.IsDataPinned(parent);
                    bool setDataResult = ItemPinHelper
                         .SetPinFlag(cmd.RenleniaPath.ToAbsolutePath(), isParentDataPinned);
                }
            }
        }
    }
}
