/*
 * Handles an upstream file change for a file that already has a server object (targetObject).
 * UploadFile digests the local file, and if the hash and size match the stored object it only
 * refreshes the local database record. Otherwise it gets a plan from the inherited
 * UploadNewVersion, and UpdateMetaData sends it through ApiEndpoints.ModifyFile as version
 * targetObject.Version + 1. The server's reply (path and version) is then written to the local
 * database, along with either a new signature file or a local extended attribute. When the user
 * setting is on and the path is locked by a badge, a notification is shown that links to the
 * file's history.
 */
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.IO;
using SolsaTec.Extensions;
using SolsaTec.NamedPipeClient;
using SolsaTec.Common;
using SolsaTec.Notification;
using SolsaTec.GUI;

namespace Downstream
{
    /// <summary>
    /// To handle the Upstream FileChange command .
    /// </summary>
    class FileUploader : SyncHandler
    {

        private static ILog logger = LogManager.GetLogger(typeof(FileUploader));

        /// <summary>
        /// Builds the ModifyFileParam for the new version and sends it. The content reference
        /// follows the plan in this priority: a delta object if present, else a full object, else
        /// the digest's block-list record. For example, targetObject.Version 4 is sent as
        /// newVersion 5.
        /// </summary>
        private UpdateMetaDataResult UpdateMetaData(UploadPlan plan, ContentDigest digest, RenleniaObject targetObject, FileFingerprint fingerprint)
        {
            var lastWriteTimeUnixTimestampInSecond =
                    DateTimeUtils.UtcTicksToUnixEpochSeconds(
                        fingerprint.LastWriteTimeUTCTicks);
            // Negative epoch seconds, from write times before 1970, are clamped to 0.
            lastWriteTimeUnixTimestampInSecond = lastWriteTimeUnixTimestampInSecond < 0L ? 0L : lastWriteTimeUnixTimestampInSecond;
            ModifyFileParam param = new ModifyFileParam();

            ContentDigest file = digest;
            // With a LocalDigest, the hash and size sent describe the LocalDigest, and the file's
            // own digest is kept in exAttr. Without one, exAttr carries only the timestamp.
            if (plan.LocalDigest != null)
            {
                param.exAttr = new ExAttribute(digest.Length, digest.HashBase64, lastWriteTimeUnixTimestampInSecond);
                file = plan.LocalDigest;
            }
            else
            {
                param.exAttr = new ExAttribute(lastWriteTimeUnixTimestampInSecond);
            }
            param.compressible = plan.Compressible;
            param.hashBase64 = file.HashBase64;
            param.size = file.Length;
            param.newVersion = targetObject.Version + 1;
            param.oldObject = targetObject;
            if (plan.DeltaObjectNameBase64 != null)
            {
                param.deltaObjectNameBase64 = plan.DeltaObjectNameBase64;
            }
            else if (plan.FullObjectNameBase64 != null)
            {
                param.fullObjectNameBase64 = plan.FullObjectNameBase64;
            }
            else
            {
                param.blockListNameBase64 = file.RecordBase64;
            }

            try
            {

                return ApiEndpoints.ModifyFile(param);
            }
            catch (RequestException ex)
            {
                // For this one error code, the local database record is rewritten from
                // targetObject's own fields, keeping its version, hash and LocalExAttr, before
                // rethrowing. Every RequestException still reaches the caller.
                if (ex.ErrorCode.Equals(StringPool.GetString(131416)))
                {
                    logger.Error(StringPool.GetString(131461));
                    var newObject = RenleniaObject.Builder
                        .FileBuilder(
                            targetObject.NsPath,
                            targetObject.ModifiedTime,
                            targetObject.CreateTime,
                            targetObject.Size,
                            targetObject.Version,
                            targetObject.SHA256HashBase64)
                        .LocalExAttr(targetObject.LocalExAttr)
                        .Build();
                    ApiEndpoints.UpdateNSObjectToDatabase(targetObject, newObject);
                }
                throw;
            }
        }

        /// <summary>
        /// Creates a signature file from the uploaded stream and records its path in the database
        /// entry for the new version. SigFileCRC32 receives sigResult.Size as it stands.
        /// </summary>
        private void SaveSignatureFile(RenleniaObject.Builder builder, FileStream stream, RenleniaObject targetObject)
        {
            var success = false;
            SignatureEntry sigResult = null;
            try
            {
                sigResult = CreateSignatureFile(stream, builder.NsPath);
                RenleniaObject.Builder newBuilder = builder.SigFileCRC32(sigResult.Size)
                                                           .SigFilePath(sigResult.Path)
                                                           .IsImage(targetObject.IsImage);
                ApiEndpoints.UpdateNSObjectToDatabase(targetObject, builder.Build());
                success = true;
            }
            finally
            {
                // If signature creation succeeded but a later step threw, the new signature file
                // is deleted so no unreferenced file is left. If CreateSignatureFile itself threw,
                // sigResult is still null and nothing is deleted.
                if (!success && sigResult != null)
                {
                    SyvoNor.Utils.IOUtils.DeleteFileQuietly(sigResult.Path);
                }
            }
        }

        public void UploadFile(string filePath, FileFingerprint fingerprint, RenleniaObject targetObject)
        {
            using (var fs = File.OpenRead(filePath))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(StringPool.GetString(131627) + targetObject.NsPath?.ToString());
                }
                DigestBuilder hashAndBlockList = DigestBuilder.Create(filePath);
                hashAndBlockList.Append2();
                ContentDigest hashAndBlockListResult = hashAndBlockList.Digest;

                // Identical hash and size mean the server already holds this content. Only the
                // local record is refreshed with the new fingerprint, while the existing version,
                // signature and extended attributes are kept, and nothing is uploaded.
                if (targetObject.SHA256HashBase64.Equals(hashAndBlockListResult.HashBase64) &&
                    targetObject.Size == hashAndBlockListResult.Length)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat(StringPool.GetString(131708), targetObject.NsPath);
                    }
                    var builder = RenleniaObject.Builder.FileBuilder(
                                targetObject.NsPath,
                                fingerprint,
                                targetObject.Version,
                                hashAndBlockListResult.HashBase64)
                            .SigFilePath(targetObject.SigFileAbsolutePath)
                            .SigFileCRC32(targetObject.SigFileCRC32)
                            .LocalExAttr(targetObject.LocalExAttr)
                            .IsImage(targetObject.IsImage);
                    ApiEndpoints.UpdateNSObjectToDatabase(targetObject, builder.Build());
                    return;
                }

                // The stream fs and the same DigestBuilder are passed on, so the plan is made from
                // the content that was just hashed.
                UploadPlan metaInfo = UploadNewVersion(targetObject.NsPath,
                    fs,
                    filePath,
                    hashAndBlockList,
                    targetObject);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(targetObject.NsPath?.ToString() + StringPool.GetString(131848)
                            + (metaInfo.Compressible ? StringPool.GetString(128237) : StringPool.GetString(128218)) + StringPool.GetString(128250));
                }
                UpdateMetaDataResult updateMetaDataResult = UpdateMetaData(metaInfo, hashAndBlockListResult, targetObject, fingerprint);
                // The record for the new version uses the path and version the server returned,
                // not targetObject's, because the server is the source of the new version number.
                var builder2 = RenleniaObject.Builder
                    .FileBuilder(updateMetaDataResult.path,
                        fingerprint,
                        updateMetaDataResult.version,
                        hashAndBlockListResult.HashBase64);
                // A signature file is made only when the plan has no LocalDigest. Otherwise the
                // LocalDigest's length and hash are stored as the local extended attribute.
                if (metaInfo.LocalDigest == null)
                {
                    SaveSignatureFile(builder2, fs, targetObject);
                }
                else
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(StringPool.GetString(131895));
                    }
                    ContentDigest local = metaInfo.LocalDigest;
                    RenleniaObject.Builder builder = builder2
                            .LocalExAttr(new LocalNSExAttribute(local.Length, local.HashBase64))
                            .IsImage(targetObject.IsImage);

                    ApiEndpoints.UpdateNSObjectToDatabase(targetObject, builder2.Build());
                }

                // 在upload结束后 考虑通知
                if (UserSession.GetSettings().NotifyOnFilesUpdated)
                {
                    // The notification is sent only when the setting is enabled and the badge pipe
                    // client reports the path as locked.
                    var isLockedByBadge = GrpcBadgeNamedPipeClient.Instance.IsLockedByBadge(targetObject.NsPath);
                    if (isLockedByBadge)
                    {
                        var notificationData = new NotificationData()
                        {
                            Title = StringResources.FILE_REVISION_CREATED_NOTIFICATION_TITLE,
                            Message = string.Format(StringResources.FILE_REVISION_CREATED_NOTIFICATION_MSG,
                                                     targetObject.NsPath.GetName(),
                                                     updateMetaDataResult.version),
                            Icon = NotificationIcon.Info,
                            LongDuration = false,
                            PrimaryActionText = StringResources.FILE_REVISION_CREATED_NOTIFICATION_PRIMARYACTION_TEXT,
                            PrimaryAction = () =>
                            {
                                // The action captures targetObject, so it opens the history of the
                                // path that was uploaded even if it runs later.
                                RenleniaInteractor.Ui.AsyncShowFileHistoryForm(targetObject.NsPath);
                            },
                        };
                        RenleniaInteractor.Ui.AsyncShowNotification(notificationData);
                    }
                }
            }
        }
    }
}
