/*
 * Handles an upstream command for a directory path by first checking whether that directory is a
 * known directory moved on disk, and otherwise registering it with the server. A move is
 * recognised by looking up the directory's NTFS file reference number in RenleniaObjectDAO. It is
 * applied either as one atomic server move or as per-object metadata writes: BuildMoveParams
 * produces the writes, and ApplyMoveResults sends them in batches, saves the returned objects and
 * rewrites placeholders. Folders holding only shortcuts that the server reports deleted are
 * removed locally. With cloud files disabled, a pin flag is then set from the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using SolsaTec.Commands;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SyvoNor.Utils;
using Pri.LongPath;
using Path = Pri.LongPath.Path;
using SolsaTec.Extensions;

namespace Downstream
{
    class DeleteQueue2 : SyncHandler
    {
        /// <summary>
        /// Number of params sent per ApiEndpoints.MoveDir call in ApplyMoveResults; for example,
        /// 120 params go out as batches of 50, 50 and 20.
        /// </summary>
        private const int MOVE_BATCH_SIZE = 50;

        public DeleteQueue2() { }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DeleteQueue2));

        /// <summary>
        /// An object is kept only when its parent directory was already accepted, so a skipped
        /// directory silently drops its whole subtree.
        /// </summary>
        private bool IsParentAdded(HashSet<RenleniaPath> added, RenleniaPath path)
        {
			RenleniaPath parent = path.GetParent();
			return added.Contains(parent);
        }

        /// <summary>
        /// Maps every object under src to its counterpart under dst. The result holds the file
        /// params and new-directory params in input order, followed by the params of the old
        /// directory paths in reverse order. A parent must come before its children in subObjs,
        /// because a directory becomes an acceptable parent only after it has been processed.
        /// </summary>
        private List<WriteMetaDataParams> BuildMoveParams(RenleniaPath src, RenleniaPath dst, List<RenleniaObject> subObjs)
        {
            List<WriteMetaDataParams> files = new List<WriteMetaDataParams>(subObjs.Count);
            LinkedList<WriteMetaDataParams> directories = new LinkedList<WriteMetaDataParams>();
            var sandbox = src.Sandbox;
            HashSet<RenleniaPath> added = new HashSet<RenleniaPath>(RenleniaPathComparer.Instance);
            RenleniaPath srcParent = src.GetParent();
            // Seeding with src's parent is what lets the src object itself pass IsParentAdded.
            added.Add(srcParent);

            foreach (RenleniaObject obj in subObjs)
            {
                // Catches objects whose parent was skipped or has not appeared yet in the list.
                if (!IsParentAdded(added, obj.NsPath))
                {
                    Log.Info(string.Format(StringPool.GetString(125472), obj.NsPath, src, obj.NsPath.GetParent()) + StringPool.GetString(125567));
                    continue;
                }
                if (obj.Dir)
                {
                    WriteMetaDataParams param = new WriteMetaDataParams();
                    param.renleniaPath = obj.NsPath;
                    param.objectType = StringPool.GetString(82582);
                    // The entry for the old path carries one past the stored version.
                    param.version = obj.Version + 1;
                    param.operation = StringPool.GetString(82380);
                    // The first param is kept as the entry for the old directory path, and a fresh
                    // param is built for the new path.
                    var deletion = param;
                    param = new WriteMetaDataParams();

                    if (obj.NsPath.Equals(src))
                    {
                        param.renleniaPath = dst;
                    }
                    else
                    {
                        Preconditions.CheckState(src.IsAncestorOf(obj.NsPath), StringPool.GetString(86940), src, obj.NsPath);
                        // Computes the path below src, for example src "/a/b" and object
                        // "/a/b/c/d" give "c/d", which is then joined onto dst's absolute path.
                        string relative = obj.NsPath.ToRenleniaPath()
                            .Substring(src.ToRenleniaPath().Length).TrimStart(new char[] { '/' });
                        Preconditions.CheckState(!string.IsNullOrEmpty(relative), StringPool.GetString(125709), StringPool.GetString(125786), obj.NsPath.ToRenleniaPath(), src.ToRenleniaPath());
                        RenleniaPath newPath = RenleniaPath.FromAbsolutePath(sandbox, Path.Combine(dst.ToAbsolutePath(), relative));
                        // Unacceptable names are logged and skipped; since the directory is never
                        // added to the set, all of its descendants are dropped as well.
                        if (!RenleniaPathHelper.IsServerAcceptable(newPath.ToRenleniaPath()))
                        {
                            Log.Info(string.Format(StringPool.GetString(125801), newPath));
                            continue;
                        }
                        param.renleniaPath = newPath;
                    }
                    param.objectType = StringPool.GetString(82582);
                    param.operation = StringPool.GetString(82286);
                    files.Add(param);
                    // AddFirst reverses the visiting order, so deeper old directories precede
                    // their ancestors in the tail of the result.
                    directories.AddFirst(deletion);
                    // Only now does this directory count as a parent for later objects.
                    added.Add(obj.NsPath);
                }
                else
                {
                    WriteMetaDataParams param = new WriteMetaDataParams();

                    if (obj.NsPath.Equals(src))
                    {
                        param.renleniaPath = dst;
                    }
                    else
                    {
                        Preconditions.CheckState(src.IsAncestorOf(obj.NsPath), StringPool.GetString(86940), src, obj.NsPath);
                        string relative = obj.NsPath.ToRenleniaPath()
                            .Substring(src.ToRenleniaPath().Length).TrimStart(new char[] { '/' });
                        Preconditions.CheckState(!String.IsNullOrEmpty(relative), StringPool.GetString(125709), StringPool.GetString(125786), obj.NsPath.ToRenleniaPath(), src.ToRenleniaPath());
                        RenleniaPath newPath = RenleniaPath.FromAbsolutePath(sandbox, Path.Combine(dst.ToAbsolutePath(), relative));
                        if (!RenleniaPathHelper.IsServerAcceptable(newPath.ToRenleniaPath()))
                        {
                            Log.Info(string.Format(StringPool.GetString(125959), newPath));
                            continue;
                        }
                        param.renleniaPath = newPath;
                    }
                    param.origRenleniaPath = obj.NsPath;
                    param.objectType = StringPool.GetString(1190);
                    // Compares the parents' absolute paths and picks one of two operation strings,
                    // depending on whether the file stays in the same parent directory.
                    bool sameParent = param.renleniaPath.GetParent().ToAbsolutePath()
                        .Equals(param.origRenleniaPath.GetParent().ToAbsolutePath());
                    param.operation = sameParent ? StringPool.GetString(82402) : StringPool.GetString(82393);
                    param.version = obj.Version + 1;
                    files.Add(param);
                }
            }
            // Sized exactly for the files and new directories, followed by the old-directory
            // entries.
            List<WriteMetaDataParams> ds = new List<WriteMetaDataParams>(files.Count+directories.Count);
            ds.AddRange(files);
            ds.AddRange(directories);
            return ds;
        }

        /// <summary>
        /// Writes a placeholder at path, built from obj's metadata through a downstream object
        /// command.
        /// </summary>
        private void RewritePlaceholder(RenleniaPath path, RenleniaObject obj)
        {
            var sp = new EvroTorPlaceholder(RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(obj, null));
            var e = sp.Write(path.ToAbsolutePath(), true);
        }

        /// <summary>
        /// Sends moveParams to the server in batches and applies each returned result locally.
        /// Deleted results are removed from the DAO. Every other result becomes a rebuilt object at
        /// its new path with the server's version, which is saved, and its placeholder is rewritten
        /// if one exists.
        /// </summary>
        private void ApplyMoveResults(IEnumerable<WriteMetaDataParams> moveParams,
                RenleniaPath src,
                RenleniaPath dst,
                List<RenleniaObject> subObjs)
        {
            // Indexes the original objects by path. If any path repeats, the whole index is
            // dropped and every lookup falls back to RenleniaObjectDAO.
            Dictionary<RenleniaPath, RenleniaObject> updated = new Dictionary<RenleniaPath, RenleniaObject>(subObjs.Count);
            foreach (RenleniaObject obj in subObjs)
            {
                if (updated.ContainsKey(obj.NsPath))
                {
                    updated.Clear();
                    break;
                }
                updated.Add(obj.NsPath, obj);
            }

            // Each round sends the first MOVE_BATCH_SIZE params and keeps the rest; once 50 or
            // fewer remain, all of them are sent and the sequence becomes empty.
            while (moveParams.Any())
            {
                var batch = moveParams.Count() > MOVE_BATCH_SIZE ? moveParams.Take(MOVE_BATCH_SIZE)
                        : moveParams;
                moveParams = moveParams.Count() > MOVE_BATCH_SIZE ? moveParams.Skip(MOVE_BATCH_SIZE)
                        : Enumerable.Empty<WriteMetaDataParams>();

                List<MoveDirResult> results = ApiEndpoints.MoveDir(src,
                        dst, batch);
                // Result paths are resolved in a single sandbox, so src and dst must share one;
                // this is checked after the server call.
                Preconditions.CheckState(src.Sandbox.Equals(dst.Sandbox));
                var sandbox = src.Sandbox;
                
                foreach (MoveDirResult res in results)
                {
                    var dst_relative_path = RenleniaPath.FromRenleniaPath(sandbox, res.path);
                    if (res.deleted)
                    {
                        RenleniaObjectDAO.Delete(dst_relative_path);
                        continue;
                    }
                    
                    RenleniaObject obj;
                    // The moved root itself is always rebuilt as a directory.
                    if (dst_relative_path.Equals(dst))
                    {
                        obj = RenleniaObject.Builder.DirectoryBuilder(dst_relative_path, res.version).Build();
                    }
                    else
                    {
                        Preconditions.CheckState(dst.IsAncestorOf(dst_relative_path));
                        // Maps a result back to its source: with dst "/x", the result "/x/y/z"
                        // gives "y/z" and so src/y/z, which is the key of the original object.
                        string relative = dst_relative_path.ToRenleniaPath()
                                .Substring(dst.ToRenleniaPath().Length).TrimStart(new char[] { '/' });
                        Preconditions.CheckState(!String.IsNullOrEmpty(relative), StringPool.GetString(125709),
                                StringPool.GetString(125786), dst_relative_path.ToRenleniaPath(), dst.ToRenleniaPath());
                        RenleniaPath srcPath = RenleniaPath.FromAbsolutePath(src.Sandbox,
                                Path.Combine(src.ToAbsolutePath(), relative));
        
                        // A miss, or an index cleared because of duplicate paths, falls back to
                        // the DAO; if it is still null, CheckNotNull fails.
                        updated.TryGetValue(srcPath, out var origObj);
                        if (origObj == null)
                        {
                            origObj = RenleniaObjectDAO.GetObject(srcPath);
                        }

                        RenleniaObject appknow = Preconditions.CheckNotNull(origObj,
                                string.Format(StringPool.GetString(126119), dst_relative_path));
                        if (appknow.Dir)
                        {
                            obj = RenleniaObject.Builder.DirectoryBuilder(dst_relative_path, res.version).Build();
                        }
                        else
                        {
                            RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(dst_relative_path, appknow.ModifiedTime,
                                    appknow.CreateTime, appknow.Size, res.version, appknow.SHA256HashBase64)
                                    .LocalExAttr(appknow.LocalExAttr)
                                    .IsImage(appknow.IsImage)
                                    .ThumbnailId(appknow.ThumbnailId)
                                    .UseCacheSpace(appknow.UseCacheSpace);
                            // Signature data is copied to the new path only when the stored object
                            // is not flagged as differing from the server; otherwise the new
                            // object has no signature fields set.
                            if (!appknow.IsServerObjectDiffernt)
                            {
                                SignatureEntry info = CopySignature(appknow.SigFileAbsolutePath,
                                        appknow.SigFileCRC32, dst_relative_path);
                                builder.SigFileCRC32(info.Size)
                                        .SigFilePath(info.Path);
                            }
                            obj = builder.Build();
                        }
                    }

					// The object is saved before the placeholder check, so a rewritten placeholder
					// reflects the saved state.
					ApiEndpoints.SaveObject(obj);
                    if (EvroTorPlaceholder.IsPlaceholder(dst_relative_path.ToAbsolutePath()))
                    {
                        RewritePlaceholder(dst_relative_path, obj);
                    }
                }
            }
        }
        
        /// <summary>
        /// The context comes from the first argument's sandbox; returns true if either tree has
        /// locked sub-files.
        /// </summary>
        private bool HasLockedSubFiles(RenleniaPath src, RenleniaPath dst)
        {
            NSSandboxContext ctx = SandboxRegistry.SandboxRegistry.Instance.GetContext(src.Sandbox);
            return ctx.HasSubLockedFiles(src) || ctx.HasSubLockedFiles(dst);
        }

        /// <summary>
        /// Moves a directory in one server call and then mirrors the move locally. The server move,
        /// the signature directory move and the DAO move run in that order. If the DAO move throws,
        /// only the signature directory is moved back. The object must have no signature file path.
        /// </summary>
        private void MoveDirectoryAtomically(RenleniaObject obj, RenleniaPath dst)
        {
            Preconditions.CheckArgument(obj.SigFileAbsolutePath == null);
            UpdateMetaDataResult res = ApiEndpoints.MoveObject(obj, dst);
            RenleniaObject newObj = RenleniaObject.Builder.DirectoryBuilder(res.path, res.version)
                    .Unpopulated(obj.Unpopulated)
                    .ReadFromFileSystem().Build();

            SignatureFileHelper.MoveSignatureDirectory(obj.NsPath, dst);
            bool successful = false;
            try
            {
                RenleniaObjectDAO.MoveDir(obj, newObj);
                successful = true;
            }
            finally
            {
                if (!successful)
                {
                    SignatureFileHelper.MoveSignatureDirectory(dst, obj.NsPath);
                }
            }
        }

        /// <summary>
        /// Returns true when the command's path is a known directory that was relocated on disk and
        /// the move has been applied. Here src is the current on-disk path from the command, and
        /// dst is the path stored for the object found by file reference number, so the move runs
        /// from dst to src. A return of false makes the caller treat the path as a new directory.
        /// </summary>
        private bool TryHandleDirectoryMove(UpstreamCommand command)
        {
            RenleniaPath src = command.RenleniaPath;
            string srcAbsPath = src.ToAbsolutePath();
            if (NTFSUtils.TryGetFileReferenceNumber(srcAbsPath, out var fileRefNum))
            {
                RenleniaObject obj = RenleniaObjectDAO.GetObjectByFileRefNum(src.Sandbox, fileRefNum);
                if (obj == null)
                {
                    return false;
                }
                var dst = obj.NsPath;
                if (src.Equals(dst))
                {
                    return false;
                }
                // If something still exists at the stored path, this is not handled as a move.
                if (Directory.Exists(dst.ToAbsolutePath()))
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(StringPool.GetString(126162) + dst.ToAbsolutePath() + StringPool.GetString(126219) + srcAbsPath);
                    }
                    return false;
                }
                NSSandboxContext sandbox = SandboxRegistry.SandboxRegistry.Instance.GetContext(src.Sandbox);
                // Without atomic moves, an unpopulated directory or subtree cannot be moved per
                // object, so the on-disk move is reverted, a sync error is recorded and the
                // command fails.
                if (!UserSession.GetSettings().AtomicDirMove)
                {
                    if (obj.Unpopulated || RenleniaObjectDAO.HasUnpopulatedSubObjects(dst))
                    {
                        UpstreamRevertMoveCommand cmd = new UpstreamRevertMoveCommand(dst, src);
                        new RevertMoveHandler().HandleUpstreamCommand(cmd);
                        SyncErrorManager.Instance.RecordSyncError(dst, SyncErrorReason.UnpopulatedDirCannotBeMoved, SyncErrorType.Upstream);
                        throw new System.IO.IOException(StringPool.GetString(126232) + String.Format(StringPool.GetString(126337), dst, src));
                    }
                }
                // Both permission checks fall back to the non-move path rather than failing.
                if (!sandbox.CanDeleteDirectoryRecursively(dst))
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(String.Format(StringPool.GetString(126446),
                                dst));
                    }
                    return false;
                }
                if (!sandbox.CanReadWriteAllSubObjects(src))
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format(StringPool.GetString(126598), src));
                    }
                    return false;
                }
                // Locked files under either tree revert the move and fail the command.
                if (HasLockedSubFiles(dst, src))
                {
                    Log.Info(StringPool.GetString(126752));
                    UpstreamRevertMoveCommand cmd = new UpstreamRevertMoveCommand(dst, src);
                    new RevertMoveHandler().HandleUpstreamCommand(cmd);
                    SyncErrorManager.Instance.RecordSyncError(dst, SyncErrorReason.LockedSubFilePreventDirMove, SyncErrorType.Upstream);
                    throw new System.IO.IOException(
                            StringPool.GetString(126892) + String.Format(StringPool.GetString(126337), dst, src));
                }
                Log.Info(string.Format(StringPool.GetString(127030), dst, src));

                // The try only does work when atomic moves are on. Two error codes are logged and
                // fall through to the per-object path below, one code is handled like locked
                // files, and any other error is rethrown.
                try
                {
                    if (UserSession.GetSettings().AtomicDirMove)
                    {
                        MoveDirectoryAtomically(obj, src);
                        return true;
                    }
                }
                catch (RequestException e)
                {
                    if (e.ErrorCode.Equals(StringPool.GetString(125113)) || e.ErrorCode.Equals(StringPool.GetString(127113)))
                    {
                        Log.Info(StringPool.GetString(127150), e);
                    }
                    else if (e.ErrorCode.Equals(StringPool.GetString(121146)))
                    {
                        Log.Info(StringPool.GetString(127263));
                        UpstreamRevertMoveCommand revertCmd = new UpstreamRevertMoveCommand(dst, src);
                        new RevertMoveHandler().HandleUpstreamCommand(revertCmd);
                        SyncErrorManager.Instance.RecordSyncError(dst, SyncErrorReason.LockedSubFilePreventDirMove, SyncErrorType.Upstream);
                        throw new System.IO.IOException(
                                StringPool.GetString(126892) + String.Format(StringPool.GetString(126337), dst, src));
                    }
                    else
                    {
                        throw;
                    }
                }
                // The moved root goes first, because BuildMoveParams drops any object whose parent
                // has not appeared earlier.
                List<RenleniaObject> subObjs = new List<RenleniaObject>() { obj };
                subObjs.AddRange(RenleniaObjectDAO.GetSubRenleniaObjects(dst));
                List<WriteMetaDataParams> movedObjs = BuildMoveParams(dst, src, subObjs);
                // If every object was filtered out, nothing is sent and the command is handled as
                // a new directory.
                if (movedObjs.Any())
                {
                    ApplyMoveResults(movedObjs, dst, src, subObjs);
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Entry point for a directory command. It tries the move path first; otherwise it deletes
        /// a shortcut-only folder the server reports deleted, or registers the directory with the
        /// server. The pin step at the end runs after both a move and a registration.
        /// </summary>
        public void ProcessCommand(UpstreamCommand command)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringPool.GetString(127457) + command.RenleniaPath?.ToString());
            }

            ItemLocker.EnsureDirectoryExists(command.RenleniaPath,
                    true);
            if (!TryHandleDirectoryMove(command))
            {
                string absolutePath = command.RenleniaPath.ToAbsolutePath();
                // Enumerates files matching the pooled pattern across all subdirectories.
                IEnumerable<string> files = Directory.EnumerateFiles(absolutePath, StringPool.GetString(40168),
                        System.IO.SearchOption.AllDirectories);
                // Only a non-empty folder made up entirely of shortcuts qualifies; if the first
                // metadata result is deleted, the folder goes to the recycle bin, falls back to a
                // recursive delete, and the method returns without the pin step.
                if (files.Any() && files.All(EvroTorShortcut.IsShortcut))
                {
                    List<DownstreamObjectCommand> cmds = ApiEndpoints.GetBatchMetaData(
                        command.RenleniaPath.Sandbox,
                        new List<RenleniaPath>() { command.RenleniaPath });
                    if (cmds.Any())
                    {
                        if (cmds.First().Deleted)
                        {
                            Log.Info(StringPool.GetString(127548) + absolutePath);
                            if (!Shell32Utils.SendToRecycleBinSilently(absolutePath))
                            {
                                Log.Info(StringPool.GetString(127675) + absolutePath);
                                Directory.Delete(absolutePath, true);
                                Log.Info(StringPool.GetString(127802) + absolutePath);
                            }
                            return;
                        }
                    }
                }

                // Registers the directory and saves it locally with the server's path and version;
                // with cloud files enabled, it is also converted to a placeholder marked in sync.
                UpdateMetaDataResult res = ApiEndpoints.UpdateMetaData(command.RenleniaPath);
				ApiEndpoints.SaveObject(RenleniaObject.Builder.DirectoryBuilder(res.path, res.version).Build());
                if (CloudFileUtils.IsCloudFileEnabled)
                {
                    bool success = CloudFileService.TryConvertToPlaceholder(absolutePath, 0, Renlenia.StorageProvider.CfApi.CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC);
                }
            }
            // The pin flag is set only when cloud files are disabled and no pin alternate stream
            // exists yet; a non-root directory takes its parent's legacy pin state.
            if (!CloudFileUtils.IsCloudFileEnabled)
            {
                if (!ItemPinHelper.IsPinAdsExists(command.RenleniaPath))
                {
                    if (!command.RenleniaPath.IsRoot)
                    {
                        var parent = Preconditions.CheckNotNull(command.RenleniaPath.GetParent());
                        bool pinState = ItemPinHelper.IsDataPinnedLegacy(parent);
                        ItemPinHelper.SetPinFlag(command.RenleniaPath.ToAbsolutePath(), pinState);
                    }
                }
            }
        }
    }
}
