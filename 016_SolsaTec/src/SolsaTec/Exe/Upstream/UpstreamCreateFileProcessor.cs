/*
 * Publishes a newly created local file to the server. Process ensures parent folders exist, hashes
 * the file into a block list name, and first tries MoveOrCopyFileProcessor, which reuses any local
 * record with the same sandbox, hash and size as the source of a server-side rename, move or copy.
 * Only when none succeeds is the content uploaded, the server file created via
 * SynchronizeMetaData, and the result written to the local database. A signature file is added
 * only when the server holds the same bytes as the disk.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.DAO;
using SolsaTec.Connection;
using SolsaTec.Disk;
using Json = Newtonsoft.Json;
using SyvoNor.Utils;

namespace SolsaTec.Exe.Upstream
{
    internal class UpstreamCreateFileProcessor : UpstreamUpdateFileProcessor
    {
        private static ILog log = LogManager.GetLogger(typeof(UpstreamCreateFileProcessor));

        /// <summary>
        /// Builds a signature, attaches its path and CRC to the builder and inserts the record. If
        /// any step throws after the signature exists, its file is deleted and the exception still
        /// propagates. Callers pass an existing signature path and CRC when reusing one, or null
        /// and -1 for a fresh upload.
        /// </summary>
        private void SaveFileRecord(RenleniaObject.Builder nb, string sameSigFileAbsolutePath, long sigFileCRC32, FileStream fs)
        {
            bool succeed = false;
            RdiffSigInfo signature = null;
            try
            {
                signature = BuildSignature(sameSigFileAbsolutePath, sigFileCRC32, fs, nb.Path);
                nb.SigFilePath(signature.SigFileAbsolutePath).SigFileCRC32(signature.SigFileCRC32);
                RenleniaRequestHelper.InsertToLocalDB(nb.Build());
                succeed = true;
            }
            finally
            {
                if (!succeed)
                {
                    if (signature != null)
                    {
                        IOUtils.DeleteFileQuietly(signature.SigFileAbsolutePath);
                    }
                }
            }
        }

        /// <summary>
        /// 判断操作是重命名还是移动
        /// 注意需要保证传入的参数oldPath和newPath不是根目录，否则会达不到预期的效果
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="newPath"></param>
        /// <returns></returns>
        private bool IsRenameAction(RenleniaPath oldPath, RenleniaPath newPath)
        {
            Preconditions.CheckArgument(oldPath.Sandbox.Equals(newPath.Sandbox),
                string.Format("Different sandbox: {0} vs. {1}", oldPath.Sandbox, newPath.Sandbox));
            Preconditions.CheckArgument(!oldPath.IsRoot && !newPath.IsRoot,
                "Root renlenia path in upstream command is not supported");
            RenleniaPath oldParent = oldPath.GetParent(), newParent = newPath.GetParent();
            return oldParent.Equals(newParent);
        }

        private UpdateMetaDataResult SynchronizeMetaData(BlockListName localObjectBlockListName, RenleniaPath path, SyncResult syncRet, FileFingerprint srcFileInfo)
        {
            // Modification times before 1970 give negative seconds and are clamped to 0.
            long mtime = BasicUtils.FromUtcTicksToSecondsSince1970(srcFileInfo.LastWriteTimeUTCTicks);
            mtime = mtime < 0 ? 0 : mtime;
            CreateFileParam param = new CreateFileParam();
            BlockListName bln = localObjectBlockListName;
            // When the server received a transformed object, the size and hash sent are the
            // transformed ones, while the extended attribute keeps the local file's size and hash
            // alongside mtime. Otherwise only mtime is stored.
            if (syncRet.transformedBlockList != null)
            {
                param.exAttr = new ExAttribute(localObjectBlockListName.Size, localObjectBlockListName.SHA256HashBase64, mtime);
                bln = syncRet.transformedBlockList;
            }
            else
            {
                param.exAttr = new ExAttribute(mtime);
            }
            param.size = bln.Size;
            param.hashBase64 = bln.SHA256HashBase64;
            param.path = path;
            param.compressible = syncRet.isCompressible;
            // A full object name takes precedence; the block list name is sent only when there is
            // none.
            if (syncRet.fullObjectName != null)
            {
                param.fullObjectNameBase64 = syncRet.fullObjectName;
            }
            else
            {
                param.blockListNameBase64 = bln.NameBase64;
            }
            UpdateMetaDataResult updateRet = RenleniaRequestHelper.CreateFile(param);
            return updateRet;
        }

        public virtual void Process(UpstreamCommand command, FileStream fs, FileFingerprint srcFileInfo)
        {
            log.Debug("Process upstream create file command on " + command.RenleniaPath);

            // Runs before hashing and before any move, copy or upload request is made for this
            // path.
            ParentCheckerForCreate.CheckAndCreateParents(command.RenleniaPath);

            // Calculate block list name for uploaded file.
            BlockListCalculator calculator = BlockListCalculator.GetCalculator(fs);
            calculator.Calculate();
            BlockListName blockListName = calculator.BlockListName;
            log.Debug("Get block list name: " + blockListName.SHA256HashBase64);
            // Firstly submit move or copy request if possible
            if (MoveOrCopyFileProcessor(command, fs, srcFileInfo, blockListName))
            {
                return;
            }
            SyncResult ret = SynchronizeFileToServer(command.RenleniaPath, fs, calculator);
            // A new file has no earlier version to diff against, so a delta result is treated as
            // an error and throws.
            if (ret.deltaObjectName != null)
            {
                throw new ApplicationException(
                    "Why delta object is uploaded?  I suppose the previous version does not exist");
            }
            log.Debug(command.RenleniaPath + " is uploaded to renlenia "
                                                     + (ret.isCompressible ? " with " : " without ")
                                                     + "compression");
            UpdateMetaDataResult updateRet = SynchronizeMetaData(blockListName, command.RenleniaPath, ret, srcFileInfo);
            RenleniaObject.Builder nb = RenleniaObject.Builder.FileBuilder(updateRet.path, srcFileInfo,
                updateRet.version, blockListName.SHA256HashBase64);
            // Untransformed uploads get a fresh signature (null path, CRC -1). Transformed ones
            // are stored with the transformed size and hash as local attributes and no signature,
            // while the record's own hash remains the local file's.
            if (ret.transformedBlockList == null)
            {
                SaveFileRecord(nb, null, -1, fs);
            }
            else
            {
                log.Debug(
                    "The uploaded object is transformed, so it is different from the object on local disk.  We should not generate the signature from the local object as the signature does not represent the  the object received by the server. That is, we should not do delta encoding on this file");
                BlockListName transformedBln = ret.transformedBlockList;
                nb.LocalExAttr(new LocalNSExAttribute(transformedBln.Size, transformedBln.SHA256HashBase64));
                RenleniaRequestHelper.InsertToLocalDB(nb.Build());
            }
        }

        /// <summary>
        /// Returns true once one server-side rename, move or copy succeeds and the local database
        /// is updated; false means the caller must upload. Candidates are local records with equal
        /// sandbox, SHA-256 hash and size.
        /// </summary>
        private bool MoveOrCopyFileProcessor(UpstreamCommand command, FileStream fs, FileFingerprint srcFileInfo,
            BlockListName blockListName)
        {
            RenleniaPath path = command.RenleniaPath;
            NSSandboxContext ctx = NSSandboxContainer.Instance.GetOrThrow(path.Sandbox);
            var results = RenleniaObjectDAO.GetSameRenleniaObjects(path.Sandbox, blockListName.SHA256HashBase64, blockListName.Size);
            // 优先处理移动和重命名
            foreach (RenleniaObject nbo in results)
            {
                // First pass: a writable candidate whose file no longer exists on disk is taken as
                // this file's old location, so a rename or move is sent and the old record is
                // deleted afterwards. Moves are tried across all candidates before any copy.
                if (SandboxACL.IsPermissionRW(ctx.GetPathPerm(nbo.Path)) && !File.Exists(nbo.Path.ToAbsolutePath()))
                {
                    UpstreamCommandProcessor.CheckFileLocked(nbo.Path);
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Try to send a move request from {0} to {1}", nbo.Path, command.RenleniaPath);
                    }
                    bool isRenameAction = this.IsRenameAction(nbo.Path, command.RenleniaPath);
                    try
                    {
                        var updateRet = RenleniaRequestHelper.RenameOrMoveFile(command.RenleniaPath, nbo, isRenameAction);
                        var nb = RenleniaObject.Builder.FileBuilder(updateRet.path, srcFileInfo, updateRet.version, nbo.SHA256HashBase64).LocalExAttr(nbo.LocalExAttr);
                        // The old signature is reused only when the server object matches the
                        // local one; otherwise the record is inserted without a signature.
                        if (!nbo.IsServerObjectDiffernt)
                        {
                            SaveFileRecord(nb, nbo.SigFileAbsolutePath, nbo.SigFileCRC32, fs);
                        }
                        else
                        {
                            RenleniaRequestHelper.InsertToLocalDB(nb.Build());
                        }
                        RenleniaRequestHelper.DeleteFromLocalDB(nbo);
                        return true;
                    }
                    catch (RequestException re)
                    {
                        // A ConcurrentUpdate error skips to the next candidate; any other request
                        // error propagates out of Process.
                        if ("ConcurrentUpdate".Equals(re.ErrorCode))
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat(
                                    "There is source path exception {0} during move/rename from {1} to {2}", re,
                                    nbo.Path, command.RenleniaPath);
                            }
                            continue;
                        }
                        else
                            throw re;
                    }
                }

            }
            // 处理复制操作
            foreach (var nbo in results)
            {
                // Second pass: any readable candidate, whether or not its file still exists on
                // disk, can be the source of a server copy. The source record is left untouched.
                if (SandboxACL.IsPermissionReadable(ctx.GetPathPerm(nbo.Path)))
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Try to send a copy request from {0} to {1}", nbo.Path, command.RenleniaPath);
                    }
                    try
                    {
                        var updateRet = RenleniaRequestHelper.CopyFile(command.RenleniaPath, nbo);
                        var nb =
                            RenleniaObject.Builder.FileBuilder(updateRet.path, srcFileInfo, updateRet.version,
                                nbo.SHA256HashBase64).LocalExAttr(nbo.LocalExAttr);
                        if (!nbo.IsServerObjectDiffernt)
                        {
                            SaveFileRecord(nb, nbo.SigFileAbsolutePath, nbo.SigFileCRC32, fs);
                        }
                        else
                        {
                            RenleniaRequestHelper.InsertToLocalDB(nb.Build());
                        }
                        return true;
                    }
                    catch (RequestException re)
                    {
                        if ("ConcurrentUpdate".Equals(re.ErrorCode))
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("There is a request exception {0} during copy from {1} to {2}", re,
                                    nbo.Path, command.RenleniaPath);
                            }
                            continue;
                        }
                        else
                            throw re;
                    }
                }
            }
            // Reached when there are no candidates, none has the needed permission, or every
            // attempt hit ConcurrentUpdate.
            return false;
        }
    }
}
