/*
 * Sends object operations to a remote service. Each public method builds a RenleniaRequest
 * carrying the session id from GetSid() and sends it through RenleniaNetManager. The reply then
 * either has its 200 status checked and its JSON body deserialized, or is handed to
 * SendRequestForVersion or CheckExists for a version number or an existence flag. Metadata writes
 * for update, modify, rename and move all build WriteMetaDataParams for
 * MakeWriteObjectMetaRequest, differing only in the path, operation string, object type and
 * version they set. A copy within one sandbox is routed to MoveObject, while a copy across
 * sandboxes submits a server task, polls it and then fetches the destination version. Responses
 * opened here are disposed before returning, except the thumbnail response, whose lifetime passes
 * to the caller through the returned stream.
 */
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Connection.Shims;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using log4net;

namespace Downstream
{
    internal partial class ApiEndpoints
    {
        /// <summary>
        /// Registers uploaded file content under path and ignores the version SendRequestForVersion
        /// returns. The content is named by exactly one of blockList or fullObject, with hash, size
        /// and the compressible flag sent alongside. The log line tolerates a null path, but path
        /// is dereferenced when the request is built, so a null path fails there.
        /// </summary>
        public static void UploadFile(RenleniaPath path, string blockList, string fullObject, bool compressible, string hash, long size, ExAttribute exAttr)
        {
            // The guard skips building the concatenated message when debug logging is off, and
            // repeats in most methods below.
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Concat(new string[]
                {
                    StringPool.GetString(82601),
                    (path != null) ? path.ToString() : null,
                    StringPool.GetString(81963),
                    blockList,
                    StringPool.GetString(82012),
                    fullObject,
                    StringPool.GetString(82063),
                    compressible.ToString()
                }));
            }
            // Counts the non-null content references. For example, both set gives 2 and neither
            // gives 0, and either case throws. ArgumentNullException is thrown even when both are
            // supplied.
            if (((blockList != null) ? 1 : 0) + ((fullObject != null) ? 1 : 0) != 1)
            {
                throw new ArgumentNullException(StringPool.GetString(82098));
            }
            // The sandbox identifier is read from the path itself, so the request is addressed to
            // whichever sandbox the path belongs to.
            SendRequestForVersion(RenleniaRequest.MakeUploadFileRequest(new RenleniaRequest.CreateFileRequestEntity
            {
                blockList = blockList,
                compressible = compressible,
                fullObject = fullObject,
                path = path.ToRenleniaPathUTF8Bytes(),
                hash = hash,
                size = size,
                objectType = StringPool.GetString(1190),
                operation = StringPool.GetString(82686),
                exAttr = exAttr
            }, path.Sandbox.Identifier, GetSid()));
        }

        /// <summary>
        /// Asks the service to create a link file at path in sandbox and returns the deserialized
        /// JSON body. A non-200 status is passed to ConfirmStatusCode before any body is read, and
        /// the using block disposes the response after deserialization.
        /// </summary>
        public static CreateShortcutBean CreateShortcut(SandboxIdentifier sandbox, string path)
        {
            logger.Debug(string.Format(StringPool.GetString(82705), path, sandbox));
            RenleniaRequest renleniaRequest = RenleniaRequest.MakeCreateNslinkFileRequest(sandbox, path, GetSid());
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<CreateShortcutBean>(httpWebResponseShim);
            }
        }

        /// <summary>
        /// Returns the thumbnail body as a stream. The body is wrapped for read and write timeouts,
        /// and also decompressed on the fly when IsGzipEncoded reports gzip. On success the
        /// response is not disposed here, so the caller owns the returned stream and must dispose
        /// it.
        /// </summary>
        public static Stream GetThumbnailStream(string objectKey, string thumbnailSpec)
        {
            logger.Debug(StringPool.GetString(82808) + objectKey + StringPool.GetString(82853) + thumbnailSpec);
            RenleniaRequest renleniaRequest = RenleniaRequest.MakeGetThumbnailRequest(objectKey, thumbnailSpec, GetSid());
            HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest, null);
            // Set to true only after the stream chain is built. If the status check or stream
            // creation throws, the finally block disposes the response so the connection is not
            // left open.
            bool handedOver = false;
            Stream result;
            try
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
                bool isGzip = IsGzipEncoded(httpWebResponseShim);
                Stream stream = new RenleniaNetManager.ReadWriteTimeoutSafeStream(httpWebResponseShim.GetResponseStream());
                Stream decodedStream;
                if (!isGzip)
                {
                    decodedStream = stream;
                }
                else
                {
                    // GZipStream created without leaveOpen disposes the stream it wraps, so
                    // disposing the returned stream closes the whole chain.
                    decodedStream = new GZipStream(stream, CompressionMode.Decompress);
                }
                stream = decodedStream;
                handedOver = true;
                result = stream;
            }
            finally
            {
                if (!handedOver)
                {
                    httpWebResponseShim.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Sends the raw query string and returns the 200 response deserialized as SearchResponse.
        /// </summary>
        public static SearchResponse Search(string query)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(82872) + query);
            }
            RenleniaRequest renleniaRequest = RenleniaRequest.MakeSearchRequest(query, GetSid());
            SearchResponse result;
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
                result = RenleniaNetManager.RetrieveJsonObjectFromResponse<SearchResponse>(httpWebResponseShim);
            }
            return result;
        }

        /// <summary>
        /// Same as the two-argument overload with no extended attributes.
        /// </summary>
        public static UpdateMetaDataResult UpdateMetaData(RenleniaPath path)
        {
            return UpdateMetaData(path, null);
        }

        /// <summary>
        /// Writes metadata for path with no version, hash or size set. The returned result pairs
        /// the given path with the version that SendRequestForVersion reads back.
        /// </summary>
        public static UpdateMetaDataResult UpdateMetaData(RenleniaPath path, ExAttribute exAttr)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(82919) + ((path != null) ? path.ToString() : null));
            }
            WriteMetaDataParams metaParams = new WriteMetaDataParams
            {
                renleniaPath = path,
                operation = StringPool.GetString(82286),
                objectType = StringPool.GetString(82582),
                exAttr = exAttr
            };
            {
                RenleniaRequest renleniaRequest = RenleniaRequest.MakeWriteObjectMetaRequest(metaParams, GetSid());
                return new UpdateMetaDataResult
                {
                    path = path,
                    version = SendRequestForVersion(renleniaRequest)
                };
            }
        }

        /// <summary>
        /// Uses the same operation and object-type strings as UpdateMetaData, but takes a plain
        /// string path and converts it with RenleniaPathHelper. The sandbox is passed in explicitly
        /// rather than read from a path object. Nothing is returned to the caller.
        /// </summary>
        public static void CreateDirectory(SandboxIdentifier sandbox, string path, ExAttribute exAttr)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(82919) + path);
            }
            long version = SendRequestForVersion(RenleniaRequest.MakeCreateDirectoryRequest(new RenleniaRequest.CreateDirectoryRequestEntity
            {
                path = RenleniaPathHelper.ToRenleniaPathUTF8Bytes(path),
                operation = StringPool.GetString(82286),
                objectType = StringPool.GetString(82582),
                exAttr = exAttr
            }, sandbox, GetSid()));
        }

        /// <summary>
        /// Records a new version of an existing file at param.oldObject.NsPath, sending hash, size,
        /// newVersion, compressible and the one content name that is set. param and param.oldObject
        /// are dereferenced by the log line, so neither may be null.
        /// </summary>
        public static UpdateMetaDataResult ModifyFile(ModifyFileParam param)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Concat(new string[]
                {
                    StringPool.GetString(82984),
                    (param.oldObject.NsPath != null) ? param.oldObject.NsPath.ToString() : null,
                    StringPool.GetString(81963),
                    param.blockListNameBase64,
                    StringPool.GetString(82012),
                    param.fullObjectNameBase64,
                    StringPool.GetString(83039),
                    param.deltaObjectNameBase64,
                    StringPool.GetString(83092),
                    param.newVersion.ToString(),
                    StringPool.GetString(82063),
                    param.compressible.ToString()
                }));
            }
            // Exactly one of the three names must be set. For example, only the delta name set
            // gives 1 and passes, while a block list plus a full object gives 2 and throws.
            if (((param.blockListNameBase64 != null) ? 1 : 0) + ((param.fullObjectNameBase64 != null) ? 1 : 0) + ((param.deltaObjectNameBase64 != null) ? 1 : 0) != 1)
            {
                throw new ArgumentNullException(StringPool.GetString(83123));
            }
            WriteMetaDataParams metaParams = new WriteMetaDataParams
            {
                objectType = StringPool.GetString(1190),
                operation = StringPool.GetString(83273),
                renleniaPath = param.oldObject.NsPath,
                sha256HashBase64 = param.hashBase64,
                size = param.size,
                version = param.newVersion,
                compressible = param.compressible,
                blockListNameBase64 = param.blockListNameBase64,
                fullObjectNameBase64 = param.fullObjectNameBase64,
                deltaObjectNameBase64 = param.deltaObjectNameBase64,
                exAttr = param.exAttr
            };
            {
                RenleniaRequest renleniaRequest = RenleniaRequest.MakeWriteObjectMetaRequest(metaParams, GetSid());
                return new UpdateMetaDataResult
                {
                    path = param.oldObject.NsPath,
                    version = SendRequestForVersion(renleniaRequest)
                };
            }
        }

        /// <summary>
        /// When the two paths compare equal under Equals(destination, true),
        /// RenleniaDb.Instance.IntegrityCheck(10) runs before FatalException is thrown. The
        /// integrity check therefore happens even though the operation is aborted.
        /// </summary>
        private static void EnsureDifferentPaths(RenleniaPath source, RenleniaPath destination)
        {
            if (source.Equals(destination, true))
            {
                RenleniaDb.Instance.IntegrityCheck(10);
                throw new FatalException(StringPool.GetString(83282));
            }
        }

        /// <summary>
        /// Rejects the root as a target and refuses a rename onto the same path. The version sent
        /// is original.Version + 1, so an object at version 7 is written as 8. The result's version
        /// still comes from the server's response.
        /// </summary>
        public static UpdateMetaDataResult RenameObject(RenleniaPath newPath, RenleniaObject original)
        {
            // newPath is dereferenced here before the null-tolerant log line, so a null newPath
            // fails at this check.
            SyvoNor.Utils.Preconditions.CheckArgument(!newPath.IsRoot, StringPool.GetString(83456), Array.Empty<object>());
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(83515) + ((newPath != null) ? newPath.ToString() : null) + StringPool.GetString(83588) + ((original != null) ? original.ToString() : null));
            }
            EnsureDifferentPaths(original.NsPath, newPath);
            // Decides between the two operation strings. A new name under the same parent picks
            // the first one, and a path under a different parent picks the second.
            bool sameParent = newPath.GetParent().Equals(original.NsPath.GetParent(), true);
            WriteMetaDataParams metaParams = new WriteMetaDataParams
            {
                renleniaPath = newPath,
                origRenleniaPath = original.NsPath,
                objectType = StringPool.GetString(1190),
                operation = (sameParent ? StringPool.GetString(82402) : StringPool.GetString(82393)),
                version = original.Version + 1L
            };
            {
                RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(metaParams, GetSid());
                return new UpdateMetaDataResult
                {
                    path = newPath,
                    version = SendRequestForVersion(request)
                };
            }
        }

        /// <summary>
        /// Only valid when source and destination are in different sandboxes. Submits a copy task,
        /// then polls it every 2000 ms with no timeout or iteration cap. It returns only when the
        /// status field equals the completion string, and a non-200 poll or a missing field throws
        /// out of the loop.
        /// </summary>
        private static void SubmitCopyAndWait(RenleniaPath destination, RenleniaPath source, long version)
        {
            SyvoNor.Utils.Preconditions.CheckArgument(!source.Sandbox.Identifier.Equals(destination.Sandbox.Identifier), StringPool.GetString(83617), Array.Empty<object>());
            RenleniaRequest renleniaRequest = RenleniaRequest.MakeSubmitCopyRequest(destination, source, version, GetSid());
            string taskId;
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
                // The dictionary indexer throws KeyNotFoundException when the task-id key is
                // absent. CheckNotNull covers the key being present with a null value.
                taskId = RenleniaNetManager.RetrieveJsonObjectFromResponse<Dictionary<string, string>>(httpWebResponseShim)[StringPool.GetString(83688)];
                string checkedTaskId = SyvoNor.Utils.Preconditions.CheckNotNull<string>(taskId, StringPool.GetString(83697), Array.Empty<object>());
            }
            // The poll request is built once from the task id and reused on every iteration, and
            // it is built without GetSid().
            renleniaRequest = RenleniaRequest.MakePollCopyProgress(taskId);
            for (; ; )
            {
                using (HttpWebResponseShim progressResponse = RenleniaNetManager.SendHttpRequest(renleniaRequest, null))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, progressResponse.StatusCode, renleniaRequest);
                    if (RenleniaNetManager.RetrieveJsonObjectFromResponse<Dictionary<string, string>>(progressResponse)[StringPool.GetString(83722)].Equals(StringPool.GetString(83733)))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Requires both paths in the same sandbox and distinct. Unlike RenameObject, it sends the
        /// caller's version unchanged, and the result's version comes from the server.
        /// </summary>
        public static UpdateMetaDataResult MoveObject(RenleniaPath destination, RenleniaPath source, long version)
        {
            SyvoNor.Utils.Preconditions.CheckArgument(destination.Sandbox.Identifier.Equals(source.Sandbox.Identifier), StringPool.GetString(83748), Array.Empty<object>());
            EnsureDifferentPaths(source, destination);
            WriteMetaDataParams metaParams = new WriteMetaDataParams
            {
                renleniaPath = destination,
                origRenleniaPath = source,
                objectType = StringPool.GetString(1190),
                operation = StringPool.GetString(83857),
                version = version
            };
            {
                RenleniaRequest renleniaRequest = RenleniaRequest.MakeWriteObjectMetaRequest(metaParams, GetSid());
                return new UpdateMetaDataResult
                {
                    path = destination,
                    version = SendRequestForVersion(renleniaRequest)
                };
            }
        }

        /// <summary>
        /// Asks the server for the destination version that corresponds to source at sourceVersion,
        /// reading the version field of the UpdateResponse.
        /// </summary>
        private static long GetIdenticalVersion(RenleniaPath source, long sourceVersion, RenleniaPath destination)
        {
            RenleniaRequest renleniaRequest = RenleniaRequest.MakeGetIdenticalVersionRequest(source, sourceVersion, destination, GetSid());
            long version;
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
                version = RenleniaNetManager.RetrieveJsonObjectFromResponse<UpdateResponse>(httpWebResponseShim).version;
            }
            return version;
        }

        /// <summary>
        /// Within one sandbox this sends exactly the write-metadata request MoveObject builds.
        /// Across sandboxes it blocks until the server task completes, then makes a separate call
        /// for the destination version. Logging happens before either branch.
        /// </summary>
        public static UpdateMetaDataResult CopyObject(RenleniaPath destination, RenleniaPath source, long version)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format(StringPool.GetString(83866), source, destination, version));
            }
            // The comparison decides the branch, and it matches SubmitCopyAndWait's precondition,
            // so that precondition holds whenever the second branch runs.
            if (source.Sandbox.Identifier.Equals(destination.Sandbox.Identifier))
            {
                return MoveObject(destination, source, version);
            }
            SubmitCopyAndWait(destination, source, version);
            return new UpdateMetaDataResult
            {
                path = destination,
                version = GetIdenticalVersion(source, version, destination)
            };
        }

        /// <summary>
        /// Asks the service to restore source at the given version into target. The result pairs
        /// target with the version in the 200 response body.
        /// </summary>
        public static UpdateMetaDataResult RestoreFile(RenleniaPath target, RenleniaPath source, long version)
        {
            ILog iLog = logger;
            if (iLog.IsDebugEnabled)
            {
                iLog.Debug(string.Format(StringPool.GetString(83941), source, target, version));
            }
            RenleniaRequest renleniaRequest = RenleniaRequest.MakeRestoreFileRequest(target, source, version, GetSid());
            UpdateResponse updateResponse;
            UpdateMetaDataResult result;
            using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
                updateResponse = RenleniaNetManager.RetrieveJsonObjectFromResponse<UpdateResponse>(httpWebResponseShim);
                result = default(UpdateMetaDataResult);
                result.path = target;
                result.version = updateResponse.version;
            }
            return result;
        }

        /// <summary>
        /// Checks whether a block list exists by passing true as CheckExists's second argument. The
        /// debug line logs the full blockList value.
        /// </summary>
        public static bool CheckBlockList(string blockList)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(84024) + blockList);
            }
            return CheckExists(RenleniaRequest.MakeCheckBlockListRequest(blockList, GetSid()), true);
        }

        /// <summary>
        /// Same as CheckBlockList for a single block, but passes false as CheckExists's second
        /// argument.
        /// </summary>
        public static bool CheckBlock(string block)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(StringPool.GetString(84113) + block);
            }
            return CheckExists(RenleniaRequest.MakeCheckBlockRequest(block, GetSid()), false);
        }
    }
}
