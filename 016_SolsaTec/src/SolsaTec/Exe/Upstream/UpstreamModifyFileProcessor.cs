/*
 * Uploads a changed version of a file that already has a local record, or only refreshes that
 * record if the content is unchanged. Process hashes the current stream into a block list and
 * compares its hash and size with the stored object. On a match it rewrites the record with the
 * new fingerprint and nothing is uploaded. Otherwise the inherited SynchronizeFileToServer sends
 * the content, and SynchronizeMetaData registers the next version with the server. The local
 * record is then replaced, holding either a fresh rdiff signature of the content or the local size
 * and hash when the server received a transformed copy.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System.IO;

namespace SolsaTec.Exe.Upstream {
    /// <summary>
    /// Adds the modify flow to the shared upload logic, and Process is its only public entry point.
    /// </summary>
    class UpstreamModifyFileProcessor : UpstreamUpdateFileProcessor {
        private static ILog log = LogManager.GetLogger(typeof(UpstreamModifyFileProcessor));

        /// <summary>
        /// Builds and sends the server-side modify request from an upload result. The announced
        /// hash and size describe what the server holds: the transformed block list if there is
        /// one, otherwise the local one. Only one object name is set, checked in the order delta,
        /// then full object, then block list name. The new version is always one above the old
        /// object's.
        /// </summary>
        private UpdateMetaDataResult SynchronizeMetaData(SyncResult syncRet, BlockListName localObjectBlockListName, RenleniaObject oldObject,
            FileFingerprint srcFileInfo) {


            // A write time before 1970 gives a negative second count, and the next line clamps it
            // to 0.
            long lastModifiedTimeSecondsSinceEpoc = BasicUtils.FromUtcTicksToSecondsSince1970(srcFileInfo.LastWriteTimeUTCTicks);
            lastModifiedTimeSecondsSinceEpoc = lastModifiedTimeSecondsSinceEpoc < 0 ? 0 : lastModifiedTimeSecondsSinceEpoc;

            ModifyFileParam modifyFileParam = new ModifyFileParam();

            BlockListName blockListName = localObjectBlockListName;

            // A transformed upload, such as a scaled-down JPEG, is not byte-equal to the local
            // file, so the local size and hash travel in the extended attribute next to the time.
            if (syncRet.transformedBlockList != null) {
                //if the object in local is different from the object uploaded by us
                modifyFileParam.exAttr = new ExAttribute(localObjectBlockListName.Size,
                    localObjectBlockListName.SHA256HashBase64,
                    lastModifiedTimeSecondsSinceEpoc);
                blockListName = syncRet.transformedBlockList;
            } else {
                modifyFileParam.exAttr = new ExAttribute(lastModifiedTimeSecondsSinceEpoc);
            }

            //modify the file on server
            modifyFileParam.compressible = syncRet.isCompressible;
            modifyFileParam.hashBase64 = blockListName.SHA256HashBase64;
            modifyFileParam.size = blockListName.Size;

            // Example: an old object at version 3 is sent as version 4.
            modifyFileParam.newVersion = oldObject.Version + 1;

            modifyFileParam.oldObject = oldObject;

            // With no delta or full object name, the content either went up as blocks or was
            // already on the server, and it is referenced by its block list name.
            if (syncRet.deltaObjectName != null) {
                modifyFileParam.deltaObjectNameBase64 = syncRet.deltaObjectName;
            } else if (syncRet.fullObjectName != null) {
                modifyFileParam.fullObjectNameBase64 = syncRet.fullObjectName;
            } else {
                modifyFileParam.blockListNameBase64 = blockListName.NameBase64;
            }

            try {
                return RenleniaRequestHelper.ModifyFile(modifyFileParam);
            } catch (RequestException e) {
                // On this error code the local record is rebuilt from the old object's path,
                // times, size, version, hash and local attribute, with no signature path or CRC
                // set on the builder, before the error is rethrown.
                if (e.ErrorCode.Equals("DeltaObjectNotAccepted")) {
                    //very special case: the object in local is differnt from the object that uploaded by us.  (hash code)
                    //but the same with the object previously uploaded by us. (size) 
                    log.Error("The server does not accept our delta object. Is there any data lost on the server?");
                    RenleniaObject newObject = RenleniaObject.Builder.FileBuilder(oldObject.Path, oldObject.ModifiedTime, oldObject.CreateTime,
                        oldObject.Size, oldObject.Version, oldObject.SHA256HashBase64).LocalExAttr(oldObject.LocalExAttr).Build();
                    RenleniaRequestHelper.ReplaceDBRecord(oldObject, newObject);
                }
                // The exception always propagates, so Process never saves a new record for a
                // rejected modify.
                throw e;
            }
        }

        /// <summary>
        /// Builds an rdiff signature of the current content, puts its path and CRC on the builder
        /// and replaces the local record. If building the record or the database update throws, the
        /// new signature file is deleted so that no record-less signature is left on disk.
        /// </summary>
        private void SaveFileObject(RenleniaObject.Builder nb, FileStream fs, RenleniaObject oldObject) {
            bool success = false;
            RdiffSigInfo info = null;

            try {
                info = BuildSignature(fs, nb.Path);
                nb.SigFileCRC32(info.SigFileCRC32).SigFilePath(info.SigFileAbsolutePath);

                //save the remote object info to the local object info database
                RenleniaRequestHelper.ReplaceDBRecord(oldObject, nb.Build());

                success = true;
            } finally {
                // info is still null only if BuildSignature itself threw, and then there is no
                // file to remove.
                if (!success && info != null) {
                    IOUtils.DeleteFileQuietly(info.SigFileAbsolutePath);
                }
            }
        }

        /// <summary>
        /// Expects a non-null oldObject and a readable, seekable stream of the current file. The
        /// block list computed here is used both for the unchanged check and for the upload.
        /// </summary>
        public virtual void Process(
            FileStream fs, FileFingerprint srcFileInfo,
            RenleniaObject oldObject) {

            if (log.IsDebugEnabled) {
                log.Debug("Process upstream modify file command on " + oldObject.Path);
            }
            BlockListCalculator calculator = BlockListCalculator.GetCalculator(fs);

            calculator.Calculate();
            BlockListName blockListName = calculator.BlockListName;
            // Both hash and size must match. The record then keeps its version, signature path,
            // CRC and local attribute, and only takes the new file fingerprint.
            if (oldObject.SHA256HashBase64.Equals(blockListName.SHA256HashBase64) && oldObject.Size == blockListName.Size) {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("The object{0} is not changed because the hash value remains the same.", oldObject.Path);
                }
                var builder = RenleniaObject.Builder.FileBuilder(oldObject.Path,
                                    srcFileInfo,
                                    oldObject.Version,
                                    blockListName.SHA256HashBase64)
                                .SigFilePath(oldObject.SigFileAbsolutePath)
                                .SigFileCRC32(oldObject.SigFileCRC32).LocalExAttr(oldObject.LocalExAttr);
                RenleniaRequestHelper.ReplaceDBRecord(oldObject, builder.Build());
                return;

            } else {
                //upload  the file as full object, or delta object, or blocks
                SyncResult ret = base.SynchronizeFileToServer(oldObject.Path, fs, calculator, oldObject);

                if (log.IsDebugEnabled) {
                    log.Debug(oldObject.Path + " is uploaded to server " +
                        (ret.isCompressible ? " with " : " without ") + "compression");
                }
                //synchronzie file meta data, only modify the file meta data when the file is uploaded successfully
                UpdateMetaDataResult result = SynchronizeMetaData(ret, blockListName, oldObject, srcFileInfo);

                // Path and version come from the server's reply, while the hash is still that of
                // the local content.
                RenleniaObject.Builder nb = RenleniaObject.Builder.FileBuilder(result.path, srcFileInfo,
                    result.version, blockListName.SHA256HashBase64);

                // With no transformation the server copy equals the local file, so a signature of
                // the local stream can serve as the basis for a later delta.
                if (ret.transformedBlockList == null) {
                    this.SaveFileObject(nb, fs, oldObject);
                } else {
                    log.Debug("The uploaded object is transformed, so it is different from the object on local disk. ");

                    // The transformed copy's size and hash are stored as the local attribute, and
                    // no signature is built for this record.
                    BlockListName newBlockListName = ret.transformedBlockList;
                    nb.LocalExAttr(new LocalNSExAttribute(
                        newBlockListName.Size, newBlockListName.SHA256HashBase64));

                    //store into the remote object info into the database
                    RenleniaRequestHelper.ReplaceDBRecord(oldObject, nb.Build());
                }
            }
        }
    }
}
