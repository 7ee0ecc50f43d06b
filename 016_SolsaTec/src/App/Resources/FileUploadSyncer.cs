/*
 * Uploads a changed local file and records the result in the local object store. SyncFile hashes
 * the open stream and compares the hash and size with the stored object. If they match, only local
 * metadata is refreshed. Otherwise it resolves a FileEntry and sends a modify request through
 * ModifyRemoteFile. It then stores the returned path and version, either with a newly generated
 * signature file or with the server-side digest held in a local extended attribute.
 */
using System.IO;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;

namespace App.Resources
{
    class FileUploadSyncer : CommandHandlerBase
    {
        /// <summary>
        /// One logger is shared by every instance of this handler.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(FileUploadSyncer));

        /// <summary>
        /// Builds the modify request from the entry and the local digest. When entry.Kind is set,
        /// the request carries entry.Kind's hash and size, and the local digest travels only inside
        /// the extended attribute. Otherwise the local digest is sent and the attribute holds only
        /// the modification time.
        /// </summary>
        private UpdateMetaDataResult ModifyRemoteFile(FileEntry entry, FileDigest digest, RenleniaObject currentObj, FileFingerprint fingerprint)
        {
            long mtime = DateTimeUtils.UtcTicksToUnixEpochSeconds(fingerprint.LastWriteTimeUTCTicks);
            // A write time before the Unix epoch converts to negative seconds and is clamped, so
            // -5 is sent as 0.
            mtime = mtime < 0L ? 0L : mtime;

            ModifyFileParam param = default(ModifyFileParam);
            FileDigest uploadedDigest = digest;
            if (entry.Kind != null)
            {
                param.exAttr = new ExAttribute(digest.Size, digest.HashBase64, mtime);
                uploadedDigest = entry.Kind;
            }
            else
            {
                param.exAttr = new ExAttribute(mtime);
            }
            param.compressible = entry.IsValid;
            param.hashBase64 = uploadedDigest.HashBase64;
            param.size = uploadedDigest.Size;
            // The request asks for the next version after the stored one, so stored version 7
            // becomes 8.
            param.newVersion = currentObj.Version + 1L;
            param.oldObject = currentObj;

            // Exactly one content reference is sent. A delta name wins over a full object name,
            // and the block list from the uploaded digest is used only when neither is present.
            if (entry.Location != null)
            {
                param.deltaObjectNameBase64 = entry.Location;
            }
            else if (entry.Name != null)
            {
                param.fullObjectNameBase64 = entry.Name;
            }
            else
            {
                param.blockListNameBase64 = uploadedDigest.RecordBase64;
            }

            try
            {
                return AccountApi.ModifyFile(param);
            }
            catch (RequestException e)
            {
                // For this one error code, the local record is rebuilt from the stored object's
                // own path, times, size, version, hash and local attribute before the exception
                // continues upward.
                if (e.ErrorCode.Equals(StringTable.DecodeString(145044)))
                {
                    log.Error(StringTable.DecodeString(145089));
                    RenleniaObject restoredObj = RenleniaObject.Builder
                        .FileBuilder(currentObj.NsPath, currentObj.ModifiedTime, currentObj.CreateTime, currentObj.Size, currentObj.Version, currentObj.SHA256HashBase64)
                        .LocalExAttr(currentObj.LocalExAttr)
                        .Build();
                    AccountApi.UpdateObject(currentObj, restoredObj);
                }
                // The exception is rethrown in every case, so the caller never receives a partial
                // result.
                throw;
            }
        }

        /// <summary>
        /// Creates a signature file from the stream and stores the object with its CRC32 and path.
        /// If anything after creation throws, the finally block deletes the new signature file so
        /// no file is left that no stored object points to.
        /// </summary>
        private void UpdateWithSignature(RenleniaObject.Builder builder, FileStream fs, RenleniaObject currentObj)
        {
            bool succeeded = false;
            SigFileInfo sigFile = null;
            try
            {
                sigFile = GenerateSigFile(fs, builder.NsPath);
                builder.SigFileCRC32(sigFile.Crc32).SigFilePath(sigFile.AbsolutePath).IsImage(currentObj.IsImage);
                AccountApi.UpdateObject(currentObj, builder.Build());
                succeeded = true;
            }
            finally
            {
                if (!succeeded && sigFile != null)
                {
                    IOUtils.DeleteFileQuietly(sigFile.AbsolutePath);
                }
            }
        }

        public virtual void SyncFile(FileStream fs, string absolutePath, FileFingerprint fingerprint, RenleniaObject currentObj)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(StringTable.DecodeString(145255) + currentObj.NsPath?.ToString());
            }

            ContentHasher hasher = ContentHasher.Create(fs);
            hasher.ProcessStream();
            FileDigest digest = hasher.Digest;

            RenleniaObject.Builder builder;
            // Same hash and same size means nothing is uploaded. The version stays the same, the
            // new fingerprint is recorded, and the existing signature file data is carried over.
            if (currentObj.SHA256HashBase64.Equals(digest.HashBase64) && currentObj.Size == digest.Size)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat(StringTable.DecodeString(145336), currentObj.NsPath);
                }

                builder = RenleniaObject.Builder
                    .FileBuilder(currentObj.NsPath, fingerprint, currentObj.Version, digest.HashBase64)
                    .SigFilePath(currentObj.SigFileAbsolutePath).SigFileCRC32(currentObj.SigFileCRC32)
                    .LocalExAttr(currentObj.LocalExAttr).IsImage(currentObj.IsImage);
                AccountApi.UpdateObject(currentObj, builder.Build());
                return;
            }

            FileEntry entry = ResolveFileEntry(currentObj.NsPath, fs, absolutePath, hasher);

            if (log.IsDebugEnabled)
            {
                log.Debug(currentObj.NsPath?.ToString() + StringTable.DecodeString(145476) +
                    (entry.IsValid ? StringTable.DecodeString(3673) : StringTable.DecodeString(3654)) +
                    StringTable.DecodeString(3686));
            }

            UpdateMetaDataResult mdResult = ModifyRemoteFile(entry, digest, currentObj, fingerprint);
            // The path and version come from the server's answer, not from the stored object.
            builder = RenleniaObject.Builder.FileBuilder(mdResult.path, fingerprint, mdResult.version, digest.HashBase64);

            // A null Kind means the local content itself was uploaded, so a fresh signature is
            // built from the same stream.
            if (entry.Kind == null)
            {
                UpdateWithSignature(builder, fs, currentObj);
                return;
            }

            log.Debug(StringTable.DecodeString(145523));
            FileDigest serverDigest = entry.Kind;
            // The server holds content described by entry.Kind, so its size and hash are kept as a
            // local extended attribute next to the local digest.
            builder.LocalExAttr(new LocalNSExAttribute(serverDigest.Size, serverDigest.HashBase64)).IsImage(currentObj.IsImage);
            AccountApi.UpdateObject(currentObj, builder.Build());
        }
    }
}
