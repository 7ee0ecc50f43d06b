/*
 * Turns a local file into an index entry on the server: Handle copies the file to a temporary
 * snapshot, hashes the snapshot, and asks the inherited ResolveFileEntry how the content is
 * stored. It then passes the digest, the storage entry and the file's write time to UpdateIndex,
 * which picks the attribute set and content key and calls the upload endpoint. The snapshot is
 * deleted in a finally block, so it is removed even when hashing, resolving or the upload throws.
 */
using Pri.LongPath;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Extensions;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using System;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using FileStream = System.IO.FileStream;

namespace App.Resources {
    internal class LocalFileSyncer : CommandHandlerBase {

        public LocalFileSyncer() { }

        private static ILog Log = LogManager.GetLogger(typeof(LocalFileSyncer));
        /// <summary>
        /// Builds the extended attribute and chooses whose size and hash go to the server. When
        /// storageInfo.Kind is set, the attribute carries the local digest and the server gets
        /// Kind's size and hash; otherwise the attribute carries only the write time and the local
        /// digest is sent.
        /// </summary>
        private static void UpdateIndex(FileDigest digest, RenleniaPath path, FileEntry storageInfo, FileFingerprint fingerprint) {
            long tAttrMtime = SyvoNor.Utils.DateTimeUtils.UtcTicksToUnixEpochSeconds(fingerprint.LastWriteTimeUTCTicks);
            // Write times before the Unix epoch give negative seconds; for example a time one hour
            // before 1970 yields -3600, which is stored as 0.
            tAttrMtime = tAttrMtime < 0 ? 0 : tAttrMtime;

            /* 附件信息 */
            FileDigest containSpaceInfo = digest;
            ExAttribute exAttr = null;
            if (storageInfo.Kind != null) {
                exAttr = new ExAttribute(digest.Size, digest.HashBase64, tAttrMtime);
                containSpaceInfo = storageInfo.Kind;
            } else {
                exAttr = new ExAttribute(tAttrMtime);
            }

            string contentKey = null;
            // The content key is sent only when the entry has no Name; if Name is set it is passed
            // on and the key stays null.
            if (storageInfo.Name == null) {
                contentKey = containSpaceInfo.RecordBase64;
            }

            /* 更新索引 */
            Downstream.ApiEndpoints.UploadFile(path, contentKey, storageInfo.Name, storageInfo.IsValid, containSpaceInfo.HashBase64, containSpaceInfo.Size, exAttr);
        }

        /// <summary>
        /// Returns quietly if the file no longer exists.
        /// </summary>
        public void Handle(RenleniaPath path) {

            Log.DebugFormat(string.Format(StringTable.DecodeString(148291) /*@"uploadFileAndUpdateMetaData，以uuid形式上传完整文件 $ renleniaPath={0}"*/, path));
            FileInfo nativeFile = new FileInfo(path.ToAbsolutePath());
            if (!nativeFile.Exists) {
                return;
            }
            // The fingerprint is read from the live file before the snapshot is taken, so the
            // write time sent to the server is the one seen before copying.
            FileFingerprint tLocalFp = new FileFingerprint(nativeFile.FullName);
            string tSnapshotPath = null;

            try {
                /* 制作快照 */
                using (FileStream tSnapshot = File.Open(path.ToAbsolutePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    tSnapshotPath = tSnapshot.SnapshotFile();
                }

                using (FileStream tFile = File.OpenRead(tSnapshotPath)) {
                    ContentHasher tMemStream = ContentHasher.Create(tFile);
                    tMemStream.ProcessStream();
                    FileDigest tContainsSpaceInfo = tMemStream.Digest;
                    if (Log.IsDebugEnabled) {
                        Log.Debug(StringTable.DecodeString(3406) /*@"uploadFileAndUpdateMetaData, hash of full file "*/ + tContainsSpaceInfo.HashBase64);
                    }
                    /*  处理Busy逻辑 */
                    FileEntry tStorageInfo = ResolveFileEntry(path, tFile, tSnapshotPath, tMemStream);

                    // A non-null Location aborts with an exception before any index update, and
                    // the finally block still removes the snapshot.
                    if (tStorageInfo.Location != null) {
                        throw new ApplicationException(StringTable.DecodeString(3449) /*@"File is BUSY! $ 这个操作 应该在文件状态为 busy 的时候，？"*/);
                    }

                    if (Log.IsDebugEnabled) {
                        Log.Debug(path + StringTable.DecodeString(3603) /*@": 此文件以$uuid:文件大小形式"*/ + (tStorageInfo.IsValid ? StringTable.DecodeString(3673) /*@"存储"*/ : StringTable.DecodeString(3654) /*@"不存储"*/) + StringTable.DecodeString(3686) /* 于本地 */);
                    }
                    UpdateIndex(tContainsSpaceInfo, path, tStorageInfo, tLocalFp);
                }
            } finally {
                SyvoNor.Utils.IOUtils.DeleteFileQuietly(tSnapshotPath);
            }
        }
    }
}
