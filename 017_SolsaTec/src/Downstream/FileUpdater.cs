/*
 * Uploads a point-in-time copy of a local file as a new version of its path. UploadFileIfChanged
 * copies the file into a snapshot while other writers may still hold it open, then digests that
 * snapshot. It passes the snapshot to the inherited UploadNewVersion to get an upload plan, and
 * UpdateMetaData registers the result through ApiEndpoints.UploadFile. The snapshot file is
 * deleted in a finally block whether the upload succeeds or throws.
 */
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Extensions;
using SolsaTec.NamedPipeClient;
using SyvoNor.Utils;
using System;
using System.IO;
using File = Pri.LongPath.File;

namespace Downstream
{

    /// <summary>
    /// Uploads a snapshot of a local file as its new version.
    /// </summary>
    class FileUpdater : SyncHandler
    {
        private static ILog logger = LogManager.GetLogger(typeof(FileUpdater));

        /// <summary>
        /// Registers uploaded content for renleniaPath. When the plan carries a LocalDigest, the
        /// hash, length and record sent are the LocalDigest's, while the snapshot's own length and
        /// hash travel in the extended attribute. Otherwise only the write time goes into the
        /// attribute.
        /// </summary>
        private static void UpdateMetaData(ContentDigest digest, RenleniaPath renleniaPath, UploadPlan plan, FileFingerprint fingerprint)
        {
            var lastWriteTimeUnixTimestampInSecond =
                  DateTimeUtils.UtcTicksToUnixEpochSeconds(
                      fingerprint.LastWriteTimeUTCTicks);
            // Write times before the Unix epoch give negative seconds, which are clamped to 0 so
            // the attribute never holds a negative timestamp.
            lastWriteTimeUnixTimestampInSecond = lastWriteTimeUnixTimestampInSecond < 0L ? 0L : lastWriteTimeUnixTimestampInSecond;

            ContentDigest file = digest;
            ExAttribute exAttr = null;

            if (plan.LocalDigest != null)
            {
                exAttr = new ExAttribute(digest.Length, digest.HashBase64, lastWriteTimeUnixTimestampInSecond);
                file = plan.LocalDigest;
            }
            else
            {
                exAttr = new ExAttribute(lastWriteTimeUnixTimestampInSecond);
            }

            string deltaObjName = null;
            // When the plan already names a full object, no block-list record is sent. Otherwise
            // the digest's record is sent instead, so the call gets either the full object name or
            // the record name, not both.
            if (plan.FullObjectNameBase64 == null)
            {
                deltaObjName = file.RecordBase64;
            }

            ApiEndpoints.UploadFile(renleniaPath,
                deltaObjName,
                plan.FullObjectNameBase64,
                plan.Compressible,
                file.HashBase64,
                file.Length,
                exAttr);
        }

        public void UploadFileIfChanged(RenleniaPath renleniaPath)
        {
            logger.DebugFormat(string.Format(StringPool.GetString(132913), renleniaPath));

            var localAbsPath = renleniaPath.ToAbsolutePath();
            // A missing file returns before any snapshot is made, so the finally block never runs
            // with an unset snapshot path.
            if (!File.Exists(localAbsPath))
            {
                return; // none-exist file ignored.
            }

            var fingerprint = new FileFingerprint(localAbsPath);
            string snapshotFilePath = null;

            try
            {

                // FileShare.ReadWrite lets the file be read while another process is writing to
                // it. Taking the snapshot makes the digest and the upload see the same bytes even
                // if the original keeps changing.
                using (FileStream sourceStream = File.Open(renleniaPath.ToAbsolutePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    snapshotFilePath = sourceStream.SnapshotFile();
                }


                // Both the digest and the upload read the snapshot, not the original path, so the
                // hash sent always matches the content uploaded.
                using (var source = File.OpenRead(snapshotFilePath))
                {
                    DigestBuilder digestBuilder = DigestBuilder.Create(snapshotFilePath);
                    digestBuilder.Append2();
                    ContentDigest digest = digestBuilder.Digest;

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(StringPool.GetString(127970)
                                + digest.HashBase64);
                    }
                    UploadPlan plan = UploadNewVersion(renleniaPath, source, snapshotFilePath, digestBuilder);
                    // This path only handles plans that upload full objects or block lists. A plan
                    // that names a delta object is rejected with an exception before any metadata
                    // is written.
                    if (plan.DeltaObjectNameBase64 != null)
                    {
                        throw new ApplicationException(StringPool.GetString(128013));
                    }
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(renleniaPath?.ToString() + StringPool.GetString(128167)
                                + (plan.Compressible ? StringPool.GetString(128237) : StringPool.GetString(128218)) + StringPool.GetString(128250));
                    }

                    UpdateMetaData(digest, renleniaPath, plan, fingerprint);
                }
            }
            finally
            {
                // Runs on success and on every exception after the existence check, so no snapshot
                // copy is left on disk.
                SyvoNor.Utils.IOUtils.DeleteFileQuietly(snapshotFilePath);
            }
        }
    }
}
