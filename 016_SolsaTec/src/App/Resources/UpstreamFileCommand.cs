/*
 * Uploads a local file to the server, preferring to reuse a matching remote object over creating a
 * new one. Execute hashes the already opened stream and asks IsRemoteFileTheSame whether an
 * existing object with the same hash and size can be renamed onto the target path. If so, the
 * upload is recorded and nothing is sent. Otherwise it creates the file through CreateFileOnServer
 * and commits a built record, either directly or through SubmitFileWithSignature, which also puts
 * a signature file and deletes it again if the commit fails. CheckIfDeleteLockExists decides
 * whether a candidate remote object may be moved, releasing this machine's own lock on it.
 */
using System;
using System.IO;

using log4net;

using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Shared;
using SolsaTec.Connection;
using SolsaTec.Extensions;
using SolsaTec.Helpers;
using SyvoNor.Utils;

using File = Pri.LongPath.File;

namespace App.Resources
{
    class UpstreamFileCommand : CommandHandlerBase
    {
        private static ILog log = LogManager.GetLogger(typeof(UpstreamFileCommand));

        /// <summary>
        /// Creates and puts a signature file for the stream, stores its path and CRC32 on the
        /// builder and commits the object. Execute passes null and -1, while the rename paths pass
        /// the candidate's signature path and CRC32.
        /// </summary>
        protected void SubmitFileWithSignature(RenleniaObject.Builder nsObjectBuilder, string sigFilePath, long sigFileCRC32, FileStream hashCalculatedStream)
        {
            bool seccess = false;
            SigFileInfo result = null;

            try
            {
                result = CreateAndPutSigFile(sigFilePath, sigFileCRC32, hashCalculatedStream, nsObjectBuilder.NsPath);
                nsObjectBuilder.SigFilePath(result.AbsolutePath)
                    .SigFileCRC32(result.Crc32);
                AccountApi.NSObjectsCommit(nsObjectBuilder.Build());

                seccess = true;
            }
            finally
            {
                // An exception from the put or the commit still propagates, but first the
                // signature file already created is deleted. If CreateAndPutSigFile itself threw,
                // result is null and nothing is removed.
                if (!seccess)
                {
                    if (result != null)
                    {
                        IOUtils.DeleteFileQuietly(result.AbsolutePath);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a CreateFileParam for AccountApi.CreateFile. When the entry carries a Kind digest,
        /// the size, hash and record sent are taken from it, and the local file's size and hash
        /// travel in the extended attribute. Otherwise the local digest is sent and the attribute
        /// holds only the timestamp.
        /// </summary>
        protected UpdateMetaDataResult CreateFileOnServer(FileDigest fileMetadata, RenleniaPath path, FileEntry exAttribute, FileFingerprint fileFingerprint)
        {
            long ts = DateTimeUtils.UtcTicksToUnixEpochSeconds(fileFingerprint.LastWriteTimeUTCTicks);
            // Write times before the Unix epoch give negative seconds and are clamped; for
            // example, one hour before the epoch gives -3600 and is sent as 0.
            ts = ts < 0 ? 0 : ts;

            CreateFileParam createFileParam = new CreateFileParam();
            FileDigest thumbnailMetadata = fileMetadata;
            if (exAttribute.Kind != null)
            {
                createFileParam.exAttr = new ExAttribute(fileMetadata.Size, fileMetadata.HashBase64, ts);
                thumbnailMetadata = exAttribute.Kind;
            }
            else
            {
                createFileParam.exAttr = new ExAttribute(ts);
            }
            createFileParam.size = thumbnailMetadata.Size;
            createFileParam.hashBase64 = thumbnailMetadata.HashBase64;
            createFileParam.path = path;
            createFileParam.compressible = exAttribute.IsValid;

            // A full object name takes precedence; the block list name is sent only when Name is
            // null.
            if (exAttribute.Name != null)
            {
                createFileParam.fullObjectNameBase64 = exAttribute.Name;
            }
            else
            {
                createFileParam.blockListNameBase64 = thumbnailMetadata.RecordBase64;
            }

            return AccountApi.CreateFile(createFileParam);
        }

        /// <summary>
        /// The same stream is hashed here and later handed to the signature step in
        /// SubmitFileWithSignature.
        /// </summary>
        public virtual void Execute(UpstreamCommand command, FileStream hashCalculatedStream, string localFilePath, FileFingerprint fileFingerprint)
        {
            RenleniaPath nsPath = command.RenleniaPath;
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Concat("DoCommand :", (nsPath != null) ? nsPath.ToString() : null));
            }
            // Parent directories are ensured before anything is created or renamed under nsPath.
            SandboxDirectoryEnsurer.EnsureParentDirectories(nsPath);
            ContentHasher hasher = ContentHasher.Create(hashCalculatedStream);
            hasher.ProcessStream();
            FileDigest fileMetadata = hasher.Digest;
            if (UpstreamFileCommand.log.IsDebugEnabled)
            {
                UpstreamFileCommand.log.Debug("DoOperation: localFileMD[" + fileMetadata.HashBase64 + "]");
            }
            // Empty files skip the reuse search and go straight to the creation path instead of
            // being matched against other objects.
            if (fileFingerprint.Size > 0L && IsRemoteFileTheSame(command, hashCalculatedStream, fileFingerprint, fileMetadata))
            {
                // The upload is recorded with the file size and 0 as the last argument, since no
                // content was sent.
                SyncSession.GetInstance().SyncStatus.RecordUpload(nsPath, fileFingerprint.Size, 0L);
                return;
            }
            FileEntry fileEntry = ResolveFileEntry(nsPath, hashCalculatedStream, localFilePath, hasher);
            if (fileEntry.Location != null)
            {
                // A non-null Location from ResolveFileEntry stops the upload with
                // ApplicationException before anything is created.
                throw new ApplicationException("DoOperation: There is already same named files on server.");
            }
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Concat(nsPath, ": CreateFile result, fileMetadata.compressible: ", fileEntry.IsValid ? "Y" : "N", ", blockListNameBase64: set"));
            }
            UpdateMetaDataResult updateMetaDataResult = CreateFileOnServer(fileMetadata, nsPath, fileEntry, fileFingerprint);
            string sandboxRelativePath = nsPath.ToAbsolutePath();
            bool isInMirroredFolder = MirrorHelper.IsPathInMirror(sandboxRelativePath);
            bool isPlaceholder = EvroTorPlaceholder.IsPlaceholder(sandboxRelativePath);
            bool isDataPinned = ItemPinHelper.IsDataPinned(nsPath);
            // The object uses cache space only for a path inside a mirrored folder that is neither
            // a placeholder nor already data-pinned. For example, a mirrored, non-placeholder,
            // unpinned file gives true, and any pinned item gives false.
            bool pin = isInMirroredFolder && !isPlaceholder && !isDataPinned;
            RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(updateMetaDataResult.path, fileFingerprint, updateMetaDataResult.version, fileMetadata.HashBase64).UseCacheSpace(pin);
            // Without a Kind digest, a signature file is created from the stream. With one, the
            // Kind size and hash are recorded as the local attribute instead, and no signature is
            // put.
            if (fileEntry.Kind == null)
            {
                SubmitFileWithSignature(builder, null, -1L, hashCalculatedStream);
                return;
            }
            if (UpstreamFileCommand.log.IsDebugEnabled)
            {
                UpstreamFileCommand.log.Debug("DoOperation: local exAttribute != null");
            }
            FileDigest localNSExAttribute = fileEntry.Kind;
            builder.LocalExAttr(new LocalNSExAttribute(localNSExAttribute.Size, localNSExAttribute.HashBase64));
            AccountApi.NSObjectsCommit(builder.Build());
        }


        /// <summary>
        /// Returns true only when the candidate's path no longer exists locally and the server
        /// either holds no lock on it or held this machine's lock, which is released here. A file
        /// still present locally, a foreign lock, or one of the three listed error codes while
        /// unlocking returns false; any other RequestException propagates.
        /// </summary>
        private bool CheckIfDeleteLockExists(RenleniaPath nsPath)
        {

            // A candidate still present on disk is not offered for renaming.
            if (File.Exists(nsPath.ToAbsolutePath()))
            {
                return false;
            }
            NSSandboxContext ctx = SandboxRegistry.Instance.GetContext(nsPath.Sandbox);
            LockInfo lockInfo = ctx.GetLockInfo(nsPath);
            if (lockInfo == null)
            {
                // no lock found remotely. allow to continue creating file.
                return true;
            }
            if (!lockInfo.IsLockedByThisMachine())
            {
                return false;
            }
            try
            {
                ServerLockResult entry = Downstream.ApiEndpoints.UpdateFileLock(nsPath, false, false);
                ctx.UpstreamUnlock(nsPath, entry.OperationOrderStamp);
                return true;
            }
            catch (RequestException e)
            {
                if (e.ErrorCode.Equals("WrongPathError"))
                {
                    log.Warn("WrongPathError: " + nsPath, e);
                    return false;
                }
                else if (e.ErrorCode.Equals("NotFolderError"))
                {
                    log.Warn("NotFolderError: " + nsPath, e);
                    return false;
                }
                else if (e.ErrorCode.Equals("ItemNotExistsError"))
                {
                    log.Warn("ItemNotExistsError: " + nsPath, e);
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks for objects in the same sandbox with equal hash and size and tries to rename one
        /// onto nsPath instead of uploading. The first pass takes only read-write candidates whose
        /// lock check passes, and it deletes the old record afterwards. The second pass accepts any
        /// readable candidate and renames by path and version. The first successful rename returns
        /// true, and an OplockContentionError moves on to the next candidate.
        /// </summary>
        private bool IsRemoteFileTheSame(UpstreamCommand command, FileStream hashCalculatedStream, FileFingerprint fileFingerprint, FileDigest localFileMetadata)
        {
            RenleniaPath nsPath = command.RenleniaPath;
            NSSandboxContext ctx = SandboxRegistry.Instance.GetContext(nsPath.Sandbox);
            var remoteNsObjects = RenleniaObjectDAO.GetSameRenleniaObjects(nsPath.Sandbox, localFileMetadata.HashBase64, localFileMetadata.Size);
            // Pin state is read once for the target path and reused for every candidate.
            bool isDataPinned = ItemPinHelper.IsDataPinned(nsPath);

            foreach (RenleniaObject remoteNsObject in remoteNsObjects)
            {
                if (!SandboxACL.HasReadWriteCap(ctx.GetPathCaps(remoteNsObject.NsPath))) continue;
                if (CheckIfDeleteLockExists(remoteNsObject.NsPath))
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(string.Format("IsRemoteFileTheSame: {0} not locked, own by me, therefore unlocked proceed with rename {1}.", remoteNsObject.NsPath, nsPath));
                    }
                    try
                    {
                        UpdateMetaDataResult updateMetaDataResult = AccountApi.RenameObject(nsPath, remoteNsObject);

                        string sandboxRelativePath = updateMetaDataResult.path.ToAbsolutePath();
                        bool isInMirroredFolder = MirrorHelper.IsPathInMirror(sandboxRelativePath);
                        bool isPlaceholder = EvroTorPlaceholder.IsPlaceholder(sandboxRelativePath);
                        bool pin = isInMirroredFolder && !isPlaceholder && !isDataPinned;

                        RenleniaObject.Builder builder = RenleniaObject.Builder.
                            FileBuilder(updateMetaDataResult.path, fileFingerprint, updateMetaDataResult.version, remoteNsObject.SHA256HashBase64).
                            LocalExAttr(remoteNsObject.LocalExAttr).
                            IsImage(remoteNsObject.IsImage).
                            ThumbnailId(remoteNsObject.ThumbnailId).
                            UseCacheSpace(pin);

                        // When IsServerObjectDiffernt is false, the candidate's existing signature
                        // path and CRC32 go through SubmitFileWithSignature; otherwise the record
                        // is committed directly without a signature.
                        if (!remoteNsObject.IsServerObjectDiffernt)
                        {
                            SubmitFileWithSignature(builder, remoteNsObject.SigFileAbsolutePath, remoteNsObject.SigFileCRC32, hashCalculatedStream);
                        }
                        else
                        {
                            AccountApi.NSObjectsCommit(builder.Build());
                        }

                        // The old record is removed only after the renamed record has been
                        // committed.
                        AccountApi.NSObjectsDelete(remoteNsObject);

                        return true;
                    }
                    catch (RequestException e)
                    {
                        // Contention on one candidate is logged and ignored so the loop tries the
                        // next one; other error codes end the search by propagating.
                        if ("OplockContentionError".Equals(e.ErrorCode))
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("Ignoring OplockContentionError {0} on renaming same file instead of uploading {1} to {2}", e, remoteNsObject.NsPath, nsPath);
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }

            foreach (RenleniaObject remoteNsObject in remoteNsObjects)
            {
                // The second pass walks the whole list again, including candidates seen in the
                // first pass, and requires only read capability with no lock check.
                if (!SandboxACL.HasReadCap(ctx.GetPathCaps(remoteNsObject.NsPath))) continue;
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(string.Format("IsRemoteFileTheSame: {0} readonly, proceed with rename {1}.", remoteNsObject.NsPath, nsPath));
                    }
                    try
                    {
                        // This rename passes the candidate's path and version rather than the
                        // object itself, and the old record is left in place afterwards.
                        UpdateMetaDataResult updateMetaDataResult = AccountApi.RenameObject(nsPath, remoteNsObject.NsPath, remoteNsObject.Version);

                        string sandboxRelativePath = updateMetaDataResult.path.ToAbsolutePath();
                        bool isInMirroredFolder = MirrorHelper.IsPathInMirror(sandboxRelativePath);
                        bool isPlaceholder = EvroTorPlaceholder.IsPlaceholder(sandboxRelativePath);
                        bool pin = isInMirroredFolder && !isPlaceholder && !isDataPinned;

                        RenleniaObject.Builder builder = RenleniaObject.Builder.
                            FileBuilder(updateMetaDataResult.path, fileFingerprint, updateMetaDataResult.version, remoteNsObject.SHA256HashBase64).
                            LocalExAttr(remoteNsObject.LocalExAttr).
                            IsImage(remoteNsObject.IsImage).
                            ThumbnailId(remoteNsObject.ThumbnailId).
                            UseCacheSpace(pin);
                        if (!remoteNsObject.IsServerObjectDiffernt)
                        {
                            SubmitFileWithSignature(builder, remoteNsObject.SigFileAbsolutePath, remoteNsObject.SigFileCRC32, hashCalculatedStream);
                        }
                        else
                        {
                            AccountApi.NSObjectsCommit(builder.Build());
                        }

                        return true;
                    }
                    catch (RequestException e)
                    {
                        if ("OplockContentionError".Equals(e.ErrorCode))
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("Ignoring OplockContentionError {0} on renaming same file instead of uploading {1} to {2}", e, remoteNsObject.NsPath, nsPath);
                            }
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }
            }
            // No candidate could be reused, so Execute goes on to create the file on the server.
            return false;
        }

    }
}
