/*
 * Handles a file change on a local placeholder by re-creating the file it refers to at the
 * placeholder's path. It reads the placeholder data, restoring it if corrupt, and resolves the
 * sandbox. If the stored object already matches, it just rewrites the placeholder. Otherwise it
 * removes any existing object through the delete handler and creates the server-side file by
 * restore, copy or rename. The local file is then deleted and downloaded again. Some request error
 * codes also rewrite or delete the placeholder before the exception is rethrown.
 */
using static Renlenia.StorageProvider.CfApi;
using log4net;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using Renlenia.StorageProvider;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SolsaTec.Placeholder.Creators;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using FileInfo = Pri.LongPath.FileInfo;

namespace Downstream
{
    class UpstreamFileChangeHandler : SyncHandler
    {
        /// <summary>
        /// Clears the object already stored at the target path before a new one is created there.
        /// </summary>
        private readonly UpstreamDeleteHandler deleteHandler;

        public UpstreamFileChangeHandler(UpstreamDeleteHandler upstreamDeleteHandler)
        {
            deleteHandler = upstreamDeleteHandler;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(UpstreamFileChangeHandler));

        /// <summary>
        /// Builds the object record for the destination. Timestamps come from the file now on disk
        /// and the version from the server result. Size and SHA-256 prefer the server values kept
        /// in LocalExAttr over the local object's own values.
        /// </summary>
        public RenleniaObject CreateObjectFromLocalState(UpdateMetaDataResult metaData, RenleniaObject localObject)
        {
            var fileFingerprint = new FileFingerprint(metaData.path.ToAbsolutePath());
            long size;
            // Falls back to the local Size when LocalExAttr gives no server size.
            size = localObject.LocalExAttr?.ServerSize ??
                    localObject.Size;

            string sha256Hash;
            sha256Hash = localObject.LocalExAttr?.ServerSHA256HashBase64;
            // The hash uses the same fallback as size, so the record reflects the server content
            // when it is known.
            if (sha256Hash == null)
            {
                sha256Hash = localObject.SHA256HashBase64;
            }

            return RenleniaObject.Builder
                .FileBuilder(metaData.path, fileFingerprint.LastWriteTimeUTCTicks,
                    fileFingerprint.CreateTimeUTCTicks, size, metaData.version,
                    sha256Hash).IsImage(localObject.IsImage)
                .ThumbnailId(localObject.ThumbnailId).UseCacheSpace(false)
                .Build();
        }

        /// <summary>
        /// Same as the public overload, except that size, hash, image flag and thumbnail id come
        /// from the placeholder's command.
        /// </summary>
        private RenleniaObject CreateObjectFromLocalState(UpdateMetaDataResult metaData, DownstreamObjectCommand command)
        {
            var fileFingerprint = new FileFingerprint(metaData.path.ToAbsolutePath());
            return RenleniaObject.Builder
                .FileBuilder(metaData.path, fileFingerprint.LastWriteTimeUTCTicks,
                    fileFingerprint.CreateTimeUTCTicks, command.Size,
                    metaData.version, command.SHA256HashBase64)
                .IsImage(command.IsImage)
                .ThumbnailId(command.TblId).UseCacheSpace(false)
                .Build();
        }

        /// <summary>
        /// Rewrites the placeholder data in place from the object without downloading. When cloud
        /// files are enabled, it first pushes the placeholder's original size and the file's
        /// current times to the cloud placeholder and marks it in sync.
        /// </summary>
        private void RewritePlaceholder(RenleniaPath nsPath, RenleniaObject nsObject)
        {
            Preconditions.CheckArgument(nsObject.NsPath.Equals(nsPath), StringPool.GetString(134288), new object[2] { nsPath, nsObject.NsPath });
            var absolutePath = nsPath.ToAbsolutePath();
            var evroTorPlaceholder = new EvroTorPlaceholder(RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(nsObject));
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                FileInfo fileInfo = new FileInfo(absolutePath);
                // FileSize is the size the placeholder records, not the on-disk length, and
                // ChangeTime reuses the last write time.
                CF_FS_METADATA cF_FS_METADATA = new CF_FS_METADATA
                {
                    FileSize = evroTorPlaceholder.OriginalFileSize,
                    BasicInfo = new FILE_BASIC_INFO
                    {
                        CreationTime = fileInfo.CreationTime.ToFileTime(),
                        ChangeTime = fileInfo.LastWriteTime.ToFileTime(),
                        FileAttributes = (uint)fileInfo.Attributes,
                        LastAccessTime = fileInfo.LastAccessTime.ToFileTime(),
                        LastWriteTime = fileInfo.LastWriteTime.ToFileTime()
                    }
                };
                CloudFileService.UpdatePlaceholderInfo(absolutePath, cF_FS_METADATA, CF_UPDATE_FLAGS.CF_UPDATE_FLAG_MARK_IN_SYNC);
            }

            evroTorPlaceholder.Write(absolutePath, true);
        }

        /// <summary>
        /// Creates the server-side file for a placeholder that has no usable stored source, then
        /// re-downloads it locally.
        /// </summary>
        public void AddDownstreamFile(RenleniaPath nsPath, DownstreamObjectCommand command)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format(StringPool.GetString(134357), command, nsPath));
            }

            // If the placeholder points at its own path, the file is restored there. Any other
            // source is copied to nsPath at the command's version.
            UpdateMetaDataResult path = (nsPath.Equals(command.RenleniaPath) ? ApiEndpoints.RestoreFile(nsPath, command.RenleniaPath, command.Version) : ApiEndpoints.CopyObject(nsPath, command.RenleniaPath, command.Version));
            RenleniaObject nsObj = CreateObjectFromLocalState(path, command);
            DeleteAndRedownload(nsPath, nsObj);
        }

        /// <summary>
        /// The stored object at nsPath is read before the local file is deleted. Both that object
        /// and the command built from nsObject go to DownstreamWriter, which recreates the local
        /// file.
        /// </summary>
        public void DeleteAndRedownload(RenleniaPath nsPath, RenleniaObject nsObject)
        {
            Preconditions.CheckArgument(nsObject.NsPath.Equals(nsPath), StringPool.GetString(134288), new object[2] { nsPath, nsObject.NsPath });
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format(StringPool.GetString(134428), nsPath));
            }

            DownstreamObjectCommand command = RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(nsObject);
            RenleniaObject @object = RenleniaObjectDAO.GetObject(nsPath);
            IOUtils.DeleteFileQuietly(nsPath.ToAbsolutePath());
            new App.Resources.DownstreamWriter().ProcessObject(command, @object, false);
        }

        /// <summary>
        /// Re-creates a file whose source is a known, non-directory object.
        /// </summary>
        private void UpdateFromExistingObject(RenleniaPath nsPath, RenleniaObject localObject)
        {
            RenleniaPath renleniaPath = localObject.NsPath;
            bool isSameSanbox = nsPath.Sandbox.Equals(localObject.NsPath.Sandbox);
            // While the source file still exists locally it must stay, so the server object is
            // copied instead of renamed.
            bool isFileExists = File.Exists(renleniaPath.ToAbsolutePath());
            bool isNeedUpdateExAttr = false;
            SolsaTec.Helpers.UpdateMetaDataResult nextDstMetaData;
            RenleniaObject nsObj;
            if (isFileExists)
            {
                nextDstMetaData = ApiEndpoints.CopyObject(nsPath, renleniaPath, localObject.Version);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(StringPool.GetString(132781), renleniaPath, nsPath));
                }
            }
            else
            {
                RenleniaPath path = localObject.NsPath;
                // Write capability is checked on the source path, because a rename changes the
                // source.
                bool isPathWritable = Renlenia.Common.SandboxACL.HasWriteCap(SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox).GetPathCaps(path));
                // A rename needs the same sandbox and a writable source. Otherwise the fallback is
                // a copy at the source's version.
                if (isSameSanbox && isPathWritable)
                {
                    nextDstMetaData = ApiEndpoints.RenameObject(nsPath, localObject);
                    isNeedUpdateExAttr = true;
                }
                else
                {
                    nextDstMetaData = ApiEndpoints.CopyObject(nsPath, renleniaPath, localObject.Version);
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format(StringPool.GetString(132781), renleniaPath, nsPath));
                    }
                }
            }

            nsObj = CreateObjectFromLocalState(nextDstMetaData, localObject);
            DeleteAndRedownload(nsPath, nsObj);
            // LocalExAttr is updated only after a rename, and only if DeleteAndRedownload did not
            // throw.
            if (isNeedUpdateExAttr)
            {
                ApiEndpoints.UpdateLocalExAttr(localObject);
            }
        }

        public void HandleUpstreamCommand(UpstreamCommand command)
        {
            RenleniaPath nsPath = command.RenleniaPath;
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format(StringPool.GetString(134495), nsPath));
            }

            Preconditions.CheckArgument(command.Type == UpstreamCommandType.FileChange, StringPool.GetString(134548));
            // The path must hold a placeholder, or CheckArgument throws.
            Preconditions.CheckArgument(EvroTorPlaceholder.IsPlaceholder(nsPath.ToAbsolutePath()), StringPool.GetString(134591), new object[1] { nsPath });
            string absolutePath = nsPath.ToAbsolutePath();
            EvroTorPlaceholder evroTorPlaceholder;
            try
            {
                evroTorPlaceholder = EvroTorPlaceholder.Read(absolutePath);
            }
            catch (PlaceholderDataCorruptedException)
            {
                Log.Warn(string.Format(StringPool.GetString(134648), nsPath));
                // Corrupt placeholder data is rebuilt from the path. A null result is handled just
                // below.
                evroTorPlaceholder = RewriteToPlaceholderTask.RestorePlaceholderData(nsPath);
            }

            // Unreadable placeholder data cannot be acted on, so the local file is removed.
            if (evroTorPlaceholder == null)
            {
                Log.Warn(StringPool.GetString(134800) + absolutePath + StringPool.GetString(134861));
                IOUtils.DeleteFileQuietly(absolutePath);
                return;
            }

            var sandboxId = evroTorPlaceholder.SandboxId.ID;
            NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContextById(sandboxId);
            // An unknown sandbox id also leads to deleting the local file.
            if (nSSandboxContext == null)
            {
                Log.Warn(string.Format(StringPool.GetString(134982), sandboxId, nsPath));
                IOUtils.DeleteFileQuietly(absolutePath);
                return;
            }

            // The command's RenleniaPath is the source the placeholder refers to, resolved with
            // the sandbox name.
            DownstreamObjectCommand downstreamFileChangeCommand = evroTorPlaceholder.ToCommand(nSSandboxContext.Name);
            RenleniaPath sourcePath = downstreamFileChangeCommand.RenleniaPath;
            RenleniaObject @object = RenleniaObjectDAO.GetObject(nsPath);
            if (sourcePath.Equals(nsPath))
            {
                // A placeholder that points at its own path must not already have a stored object
                // there.
                Preconditions.CheckState(@object == null, StringPool.GetString(135093), new object[1] { nsPath });
            }

            // If the stored object is identical to the placeholder's file, or matches its recorded
            // server attributes, only the placeholder is rewritten and the server is not called.
            if (@object != null && (downstreamFileChangeCommand.IsIdenticalFile(@object) || downstreamFileChangeCommand.IsSameFileAsExAttr(@object)))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(StringPool.GetString(135156), @object) + string.Format(StringPool.GetString(135314), nsPath));
                }

                RewritePlaceholder(nsPath, @object);
                return;
            }

            // Without read capability on the source, nothing can be copied, so the local file is
            // deleted.
            if (!Renlenia.Common.SandboxACL.HasReadCap(nSSandboxContext.GetPathCaps(sourcePath)))
            {
                Log.Warn(string.Format(StringPool.GetString(135367), nSSandboxContext.Name, nsPath));
                IOUtils.DeleteFileQuietly(absolutePath);
                return;
            }

            try
            {
                if (@object != null)
                {
                    // The existing object is removed first so the new file can take its path.
                    deleteHandler.ProcessObjectCommand(command, @object);
                }

                ItemLocker.EnsureDirectoryExists(nsPath, true);
                RenleniaObject sourceObject = RenleniaObjectDAO.GetObject(sourcePath);
                // A known file source goes through copy or rename. A missing source or a directory
                // falls back to restore or copy from the placeholder command.
                if (sourceObject != null && !sourceObject.Dir)
                {
                    UpdateFromExistingObject(nsPath, sourceObject);
                }
                else
                {
                    AddDownstreamFile(nsPath, downstreamFileChangeCommand);
                }
            }
            catch (RequestException ex)
            {
                if (StringPool.GetString(121146).Equals(ex.ErrorCode))
                {
                    // This error code is turned into an IOException naming the source and target,
                    // which replaces the original exception.
                    throw new System.IO.IOException(string.Format(StringPool.GetString(135454), sourcePath, nsPath));
                }

                // For these three codes, the placeholder is rewritten from the stored object if
                // one exists, or otherwise the local file is deleted.
                if (StringPool.GetString(121435).Equals(ex.ErrorCode) || StringPool.GetString(121468).Equals(ex.ErrorCode) || StringPool.GetString(125017).Equals(ex.ErrorCode))
                {
                    Log.Warn(string.Format(StringPool.GetString(135596), nsPath, downstreamFileChangeCommand, ex.ErrorCode));
                    RenleniaObject renleniaObject = RenleniaObjectDAO.GetObject(nsPath);
                    if (renleniaObject != null)
                    {
                        Log.Info(string.Format(StringPool.GetString(135732), renleniaObject) + string.Format(StringPool.GetString(135862), nsPath));
                        RewritePlaceholder(nsPath, renleniaObject);
                    }
                    else
                    {
                        Log.Warn(string.Format(StringPool.GetString(135939), nsPath));
                        IOUtils.DeleteFileQuietly(absolutePath);
                    }
                }

                // Every other RequestException, including those three codes after cleanup, is
                // rethrown unchanged.
                throw;
            }
        }
    }
}
