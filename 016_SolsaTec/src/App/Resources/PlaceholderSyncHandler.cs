/*
 * Restores conflict placeholder files to real synced objects. HandleUpstreamCommand checks that
 * the command is a file change on a placeholder, then calls Restore. Restore reads the
 * placeholder, or rebuilds its data when the data is corrupt. It deletes the placeholder when no
 * metadata, no sandbox or no read capability is found. Otherwise it rewrites the placeholder from
 * a matching local object, or it registers server metadata at the placeholder's path and swaps the
 * file through ReplacePlaceholder. The two BuildFileObject overloads take the path and version
 * from the server result and the times from the file on disk at that path.
 */
using Renlenia.Common.Exceptions;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SolsaTec.Shared;
using SyvoNor.Utils;
using log4net;
using Pri.LongPath;

namespace App.Resources
{
    class PlaceholderSyncHandler : CommandHandlerBase
    {
        /// <summary>
        /// The new modifier hides the base class logger, so entries are logged under this type.
        /// </summary>
        static readonly new ILog log = LogManager.GetLogger(typeof(PlaceholderSyncHandler));
        public void HandleUpstreamCommand(UpstreamCommand cmd)
        {
            RenleniaPath localPath = cmd.RenleniaPath;

            if (log.IsDebugEnabled)
            {
                log.Debug($"开始执行离线移动还原任务 {localPath}");
            }

            // Only file-change commands are accepted; any other type fails the argument check
            // before anything is read.
            Preconditions.CheckArgument(cmd.Type == UpstreamCommandType.FileChange,
                "不应该上传此类型：%s");

            Preconditions.CheckArgument(EvroTorPlaceholder.IsPlaceholder(localPath.ToAbsolutePath()),
                "此任务针对的应该是冲突占位文件: {0}", localPath);

            Restore(localPath);
        }

        public RenleniaObject BuildFileObject(UpdateMetaDataResult mdResult, RenleniaObject originObj)
        {
            // Server-side values in LocalExAttr take precedence. An object with Size 100 and
            // ServerSize 120 gives 120, and when LocalExAttr or its field is null the object's own
            // size and hash are used.
            long ctime = originObj.LocalExAttr?.ServerSize ?? originObj.Size;
            string hash = originObj.LocalExAttr?.ServerSHA256HashBase64 ?? originObj.SHA256HashBase64;

            // The file at the returned path is read twice, once for its write time and once for
            // its creation time.
            return RenleniaObject.Builder.FileBuilder(
                    mdResult.path,
                    new FileFingerprint(mdResult.path.ToAbsolutePath()).LastWriteTimeUTCTicks,
                    new FileFingerprint(mdResult.path.ToAbsolutePath()).CreateTimeUTCTicks,
                    ctime,
                    mdResult.version,
                    hash)
                .IsImage(originObj.IsImage)
                .ThumbnailId(originObj.ThumbnailId)
                .UseCacheSpace(false)
                .Build();
        }

        /// <summary>
        /// Size, hash, image flag and thumbnail id come from the downstream command instead of a
        /// stored object.
        /// </summary>
        private RenleniaObject BuildFileObject(UpdateMetaDataResult mdResult, DownstreamObjectCommand cmd)
        {
            return RenleniaObject.Builder.FileBuilder(mdResult.path,
                    new FileFingerprint(mdResult.path.ToAbsolutePath()).LastWriteTimeUTCTicks,
                    new FileFingerprint(mdResult.path.ToAbsolutePath()).CreateTimeUTCTicks,
                    cmd.Size,
                    mdResult.version,
                    cmd.SHA256HashBase64)
                .IsImage(cmd.IsImage)
                .ThumbnailId(cmd.TblId)
                .UseCacheSpace(false)
                .Build();
        }

        private void RestoreSyncFile(RenleniaPath renleniaPath,
            RenleniaObject newObj)
        {
            // The placeholder is written at renleniaPath but built from newObj, so both must name
            // the same path or the file would describe another object.
            Preconditions.CheckArgument(newObj.NsPath.Equals(renleniaPath), "传入的Path应与RenleniaObject的path一致！{0} != {1}",
                renleniaPath, newObj.NsPath);

            // The placeholder is rewritten in place at the same absolute path it was read from.
            var fallbackPath = renleniaPath.ToAbsolutePath();

            var syncFile = new EvroTorPlaceholder(
                RewriteToPlaceholderTask
                    .GenerateDownstreamObjCmdFromNsObj(newObj, null));

            bool wrote = syncFile.Write(fallbackPath);
        }

        public void ApplyDownstreamCommand(RenleniaPath renleniaPath, DownstreamObjectCommand cmd)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug($"开始下载下行冲突文件 {cmd} -> {renleniaPath}");
            }

            // When the placeholder already sits at the command's server path, the metadata is
            // registered as a new file; otherwise it is registered as a rename from the
            // placeholder path to the server path.
            UpdateMetaDataResult updateMDResult = renleniaPath.Equals(cmd.RenleniaPath) ?
                AccountApi.UpdateMetaDataForNewFile(renleniaPath, cmd.RenleniaPath, cmd.Version) :
                AccountApi.UpdateMetaDataForRenamedFile(renleniaPath, cmd.RenleniaPath, cmd.Version);
            var newObj = BuildFileObject(updateMDResult, cmd);
            ReplacePlaceholder(renleniaPath, newObj);
        }

        /// <summary>
        /// The stored object is read before the placeholder file is deleted from disk.
        /// DownstreamWriter then writes the object described by the new command, with its third
        /// argument set to false.
        /// </summary>
        public void ReplacePlaceholder(RenleniaPath renleniaPath, RenleniaObject newObj)
        {
            Preconditions.CheckArgument(newObj.NsPath.Equals(renleniaPath), "传入的Path应与RenleniaObject的path一致！{0} != {1}",
                renleniaPath, newObj.NsPath);

            if (log.IsDebugEnabled)
            {
                log.Debug($"[{renleniaPath}] 插入元数据");
            }

            DownstreamObjectCommand newCmd = RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(newObj, null);
            RenleniaObject currentObj = RenleniaObjectDAO.GetObject(renleniaPath);
            IOUtils.DeleteFileQuietly(renleniaPath.ToAbsolutePath());
            new DownstreamWriter().ProcessObject(newCmd, currentObj, false);
        }

        /// <summary>
        /// src is the placeholder path and original is the stored non-directory object at the
        /// server path; the metadata call depends on where the file still exists and on the write
        /// capability.
        /// </summary>
        private void UpdateObjectWithLocalOriginal(RenleniaPath src, RenleniaObject original)
        {
            RenleniaPath renleniaPath = original.NsPath;
            bool isSameSandbox = src.Sandbox.Equals(original.NsPath.Sandbox);
            bool localFileExists = Pri.LongPath.File.Exists(renleniaPath.ToAbsolutePath());
            bool mayWriteRemoteObj = false;
            UpdateMetaDataResult mdResult;
            if (localFileExists)
            {
                mdResult = AccountApi.UpdateMetaDataForRenamedFile(src, renleniaPath, original.Version);
                if (log.IsDebugEnabled)
                {
                    log.Debug($"[RestoreConflict/U] 恢复本地修改: [{renleniaPath}] -> [{src}]");
                }
            }
            else
            {
                // The write capability is checked on the original path within the original's
                // sandbox.
                bool hasWriteCap = SandboxACL.HasWriteCap(SandboxRegistry.Instance.FindContext(original.NsPath.Sandbox).GetPathCaps(original.NsPath));

                if (isSameSandbox && hasWriteCap)
                {
                    // Only this branch registers a new file from the original object, and only it
                    // later pushes the original's local attribute to the server.
                    mdResult = AccountApi.UpdateMetaDataForNewFile(src, original);
                    mayWriteRemoteObj = true;
                }
                else
                {
                    mdResult = AccountApi.UpdateMetaDataForRenamedFile(src, renleniaPath, original.Version);
                    if (log.IsDebugEnabled)
                    {
                        log.Debug($"[RestoreConflict/U] 恢复本地修改: [{renleniaPath}] -> [{src}]");
                    }
                }
            }
            var restoredNewObj = BuildFileObject(mdResult, original);
            ReplacePlaceholder(src, restoredNewObj);

            // This runs after ReplacePlaceholder, so it is skipped if the replacement throws.
            if (mayWriteRemoteObj)
            {
                Downstream.ApiEndpoints.UpdateLocalExAttr(original);
            }
        }

        private void Restore(RenleniaPath renleniaPath)
        {
            string absPath = renleniaPath.ToAbsolutePath();

            EvroTorPlaceholder syncFile;

            try
            {
                syncFile = EvroTorPlaceholder.Read(absPath);
            }
            catch (PlaceholderDataCorruptedException)
            {
                log.Warn($"冲突占位符数据损坏: {renleniaPath}");
                // Corrupt placeholder data is rebuilt from other sources. A null result falls
                // through to the deletion below.
                syncFile = RewriteToPlaceholderTask.RestorePlaceholderData(renleniaPath);
            }
            // No metadata means an ordinary file was placed in the conflict area, so it is deleted
            // without any server call.
            if (syncFile == null)
            {
                log.Warn("外部普通文件 " + absPath + " 被置于冲突沙盒中，无 Renlenia 元数据");
                IOUtils.DeleteFileQuietly(absPath);
                return;
            }

            long sandboxId = syncFile.SandboxId.ID;

            NSSandboxContext sandbox = SandboxRegistry.Instance.FindContextById(sandboxId);

            // A sandbox ID that is no longer registered cannot be restored, so the placeholder is
            // dropped.
            if (sandbox == null)
            {
                log.Warn($"沙盒已不存在 ID: {sandboxId}, 冲突占位: {renleniaPath} 被删除");
                IOUtils.DeleteFileQuietly(absPath);
                return;
            }

            DownstreamObjectCommand cmd = syncFile.ToCommand(sandbox.Name);

            RenleniaPath onServerPath = cmd.RenleniaPath;
            RenleniaObject original = RenleniaObjectDAO.GetObject(renleniaPath);

            if (onServerPath.Equals(renleniaPath))
            {
                // When the placeholder is at its own server path, no stored object may exist
                // there, and CheckState throws otherwise.
                Preconditions.CheckState(original == null, "本地没有此路径的数据 {0}", renleniaPath);
            }

            if (original != null)
            {
                // Matching content needs no server call: the placeholder is rewritten from the
                // local object and restore ends.
                if (cmd.IsIdenticalFile(original) || cmd.IsSameFileAsExAttr(original))
                {
                    log.Info($"下载的文件与本地文件一致, {original} => 切换原路径: {renleniaPath}");

                    RestoreSyncFile(renleniaPath, original);

                    return;
                }
            }

            // Read capability is checked on the server path, not on the placeholder path.
            if (!SandboxACL.HasReadCap(sandbox.GetPathCaps(onServerPath)))
            {
                log.Warn($"沙盒 {sandbox.Name} 对{renleniaPath}没有读权限, 冲突占位: {renleniaPath} 被删除");
                IOUtils.DeleteFileQuietly(absPath);
                return;
            }

            try
            {
                // Parent directories are created before any metadata call or file write at the
                // placeholder path.
                SandboxDirectoryEnsurer.EnsureParentDirectories(renleniaPath);

                RenleniaObject originObject = RenleniaObjectDAO.GetObject(onServerPath);

                // A stored file at the server path is reused. A missing object or a directory
                // falls back to applying the downloaded command.
                if (originObject != null && !originObject.Dir)
                {
                    UpdateObjectWithLocalOriginal(renleniaPath, originObject);
                }
                else
                {
                    ApplyDownstreamCommand(renleniaPath, cmd);
                }
            }
            catch (RequestException e)
            {
                // For the first code, an IOException naming both paths replaces the request error.
                // For the three server-side codes, the placeholder is kept by rewriting it from
                // the local object, or deleted when there is none. In every other case the
                // original exception is rethrown.
                if (StringTable.DecodeString(108847).Equals(e.ErrorCode))
                {
                    throw new System.IO.IOException($"恢复冲突文件离线移动失败：原始文件不存在 [{onServerPath}] 冲突文件 [{renleniaPath}]");
                }
                else if ((StringTable.DecodeString(83436).Equals(e.ErrorCode) || StringTable.DecodeString(126261).Equals(e.ErrorCode) || StringTable.DecodeString(141283).Equals(e.ErrorCode)))
                {
                    log.Warn($"恢复冲突文件离线移动失败：文件服务器存在问题，暂将{renleniaPath}的本地占位符视为当前系统的备份 cmd: [{cmd}] [{e.ErrorCode}]");
                    if (original != null)
                    {
                        log.Info($"下载的文件与本地文件一致, {original} => 切换原路径: {renleniaPath}");
                        RestoreSyncFile(renleniaPath, original);
                    }
                    else
                    {
                        log.Warn($"恢复冲突文件离线移动失败：文件服务器存在问题，原本的对应文件不存在 放弃还原 [{renleniaPath}]");
                        IOUtils.DeleteFileQuietly(absPath);
                    }
                }
                throw;
            }
        }
    }
}
