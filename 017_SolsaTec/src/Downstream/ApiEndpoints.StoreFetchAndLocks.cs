/*
 * Wraps single server calls as static helpers for storing objects and blocks, writing metadata,
 * fetching objects, polling for changes, reading event ids, managing locks and logging open-file
 * events. Each method builds a request through a RenleniaRequest factory, sends it through
 * RenleniaNetManager, checks the status code where it needs to, and deserializes the JSON body
 * when a result is expected. Most requests carry GetSessionContext(), but Poll and the two
 * web-edit methods do not. Debug messages are built only when IsDebugEnabled is true, so their
 * string work costs nothing otherwise. GetObject is the one method that hands a live response
 * stream back to its caller.
 */
using GetEmbImgSigResult = Renlenia.Common.Models.ExternalApp.GetEmbImgSigResult;
using BatchGetEmbImgSigResult = Renlenia.Common.Models.ExternalApp.BatchGetEmbImgSigResult;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using Renlenia.Common;
using Renlenia.Common.Models.ClickHouse;
using Renlenia.Common.Models.ExternalApp;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Connection.Shims;
using SolsaTec.Helpers;
using SolsaTec.LongPolling;
using SolsaTec.WebEdit;
using SyvoNor.Utils;

namespace Downstream
{
	internal partial class ApiEndpoints
	{
		/// <summary>
		/// Returns whatever SendStoreRequest yields for the store request. The stream is not read
		/// here; it is passed as is to the request builder together with its declared size and
		/// content type.
		/// </summary>
		public static string StoreMediaObject(SandboxIdentifier sandbox, Stream stream, long objectSize, string contentType)
		{
			if (logger.IsDebugEnabled)
			{
				// The null check only protects the log message; a null sandbox is still passed on
				// to the request builder.
				logger.Debug(StringPool.GetString(84186) + objectSize.ToString() + StringPool.GetString(84255) + ((sandbox != null) ? sandbox.ToString() : null));
			}
			RenleniaRequest request = RenleniaRequest.MakeStoreMMediaObjectRequest(sandbox, stream, objectSize, contentType, GetSessionContext());
			return SendStoreRequest(request);
		}

		/// <summary>
		/// objectSize and bodyLength are logged and passed as separate values, together with the
		/// compression method and checksum. The result comes from the same SendStoreRequest path
		/// that StoreMediaObject uses.
		/// </summary>
		public static string StoreFullObject(SandboxIdentifier sandbox, Stream stream, long objectSize, long bodyLength, CompressionMethod compression, string checksum)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Concat(new string[]
				{
					StringPool.GetString(84284),
					objectSize.ToString(),
					StringPool.GetString(84339),
					bodyLength.ToString(),
					StringPool.GetString(84255),
					(sandbox != null) ? sandbox.ToString() : null
				}));
			}
			RenleniaRequest request = RenleniaRequest.MakeStoreFullObjectRequest(sandbox, stream, compression, objectSize, bodyLength, checksum, GetSessionContext());
			return SendStoreRequest(request);
		}

		/// <summary>
		/// Addressed by path and baseVersion instead of by sandbox; otherwise it takes the same
		/// size, compression and checksum arguments as StoreFullObject and returns
		/// SendStoreRequest's result.
		/// </summary>
		public static string StoreDeltaObject(RenleniaPath path, long baseVersion, Stream stream, long objectSize, long bodyLength, CompressionMethod compression, string checksum)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Format(StringPool.GetString(84374), path, baseVersion, objectSize, bodyLength));
			}
			RenleniaRequest request = RenleniaRequest.MakeStoreDeltaObjectRequest(path, baseVersion, stream, compression, objectSize, bodyLength, checksum, GetSessionContext());
			return SendStoreRequest(request);
		}

		/// <summary>
		/// Returns nothing: SendNoResponseEntityRequest is used because no response body is read
		/// for a block upload.
		/// </summary>
		public static void StoreBlock(Stream stream, long bodyLength, string blockId, CompressionMethod compression)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(StringPool.GetString(84544) + bodyLength.ToString() + StringPool.GetString(84611) + blockId);
			}
			RenleniaNetManager.SendNoResponseEntityRequest(RenleniaRequest.MakeStoreBlockRequest(blockId, stream, compression, bodyLength, GetSessionContext()));
		}

		/// <summary>
		/// Sends the block list string for objectId and, like StoreBlock, reads no response entity.
		/// </summary>
		public static void StoreBlockList(string blockList, string objectId)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(StringPool.GetString(84666) + blockList + StringPool.GetString(84725) + objectId);
			}
			RenleniaNetManager.SendNoResponseEntityRequest(RenleniaRequest.MakeStoreBlockListRequest(objectId, blockList, GetSessionContext()));
		}

		/// <summary>
		/// The status code is not confirmed here. It is copied into the result's HttpStatusCode, so
		/// the caller decides what a non-OK answer means. The using block disposes the response
		/// after the JSON has been read.
		/// </summary>
		public static GetEmbImgSigResult GetEmbeddedImageSignature(NSSandbox sandbox, string documentPath, string imageId)
		{
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(RenleniaRequest.MakeGetEmbImgSigRequest(sandbox, documentPath, imageId, GetSessionContext())))
			{
				var getEmbImgSigResult = RenleniaNetManager.RetrieveJsonObjectFromResponse<GetEmbImgSigResult>(httpWebResponseShim);
				getEmbImgSigResult.HttpStatusCode = (int)httpWebResponseShim.StatusCode;
				return getEmbImgSigResult;
			}
		}

		/// <summary>
		/// Same pattern as GetEmbeddedImageSignature, but all image ids go in one request and one
		/// result carries the status code.
		/// </summary>
		public static BatchGetEmbImgSigResult BatchGetEmbeddedImageSignature(NSSandbox sandbox, string documentPath, IReadOnlyList<string> imageIds)
		{
			using (var httpWebResponseShim = RenleniaNetManager.SendHttpRequest(RenleniaRequest.MakeBatchGetEmbImgSigRequest(sandbox, documentPath, imageIds, GetSessionContext())))
			{
				var batchGetEmbImgSigResult = RenleniaNetManager.RetrieveJsonObjectFromResponse<BatchGetEmbImgSigResult>(httpWebResponseShim);
				batchGetEmbImgSigResult.HttpStatusCode = (int)httpWebResponseShim.StatusCode;
				return batchGetEmbImgSigResult;
			}
		}

		/// <summary>
		/// Takes the path, directory flag and version from the object and leaves initiator at its
		/// empty default.
		/// </summary>
		public static void WriteMetaData(RenleniaObject nsObject)
		{
			WriteMetaData(nsObject.NsPath, nsObject.Dir, nsObject.Version);
		}

		public static void WriteMetaData(RenleniaPath path, bool isDirectory, long version, string initiator = "")
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Format(StringPool.GetString(84784), path, isDirectory, version));
			}
			// The request carries the next version, not the current one: version 7 is sent as 8.
			// objectType is picked from isDirectory.
			var writeParams = new WriteMetaDataParams
            {
                    renleniaPath = path,
                    objectType = (isDirectory ? StringPool.GetString(82582) : StringPool.GetString(1190)),
                    operation = StringPool.GetString(82380),
                    version = version + 1L
                };
			// A null or empty initiator leaves the field unset rather than sending an empty value.
			if (!string.IsNullOrEmpty(initiator))
			{
				writeParams.initiator = initiator;
			}
            SendWriteMetaRequest(RenleniaRequest.MakeWriteObjectMetaRequest(writeParams, GetSessionContext()));
		}
		/// <summary>
		/// acceptsEncodedContent works in both directions. On entry it says whether the caller can
		/// take encoded content; on return it reports whether this response was encoded. On success
		/// the caller owns the returned stream and must dispose it.
		/// </summary>
		public static Stream GetObject(RenleniaPath path, long version, long objectSize, ref bool acceptsEncodedContent, GetRange range, bool fromHistory)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Concat(new string[]
				{
					StringPool.GetString(84893),
					(path != null) ? path.ToString() : null,
					StringPool.GetString(84954),
					version.ToString(),
					StringPool.GetString(84983),
					objectSize.ToString(),
					StringPool.GetString(85012),
					acceptsEncodedContent.ToString()
				}));
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeGetObjectRequest(path, objectSize, version, acceptsEncodedContent, range, fromHistory, GetSessionContext());
			HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest);
			// Marks the point where ownership of the response passes to the caller. Until then,
			// the finally block disposes the response on any exception.
			bool streamReturned = false;
			try
			{
				string contentType = httpWebResponseShim.ContentType;
				// The content type must match exactly. If it matches but the caller did not accept
				// encoded content, the call throws. For example, a caller passing true whose
				// server sends a different content type gets the flag back as false.
				if (contentType != null && contentType.Equals(StringPool.GetString(85045)))
				{
					if (!acceptsEncodedContent)
					{
						throw new ServerException(StringPool.GetString(85090));
					}
					acceptsEncodedContent = true;
				}
				else
				{
					acceptsEncodedContent = false;
				}
				// The status check runs after the content-type check, so an encoded response
				// refused by the caller throws a ServerException even if its status is also wrong.
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
				bool isGzipEncoded = IsGzipEncoded(httpWebResponseShim);
				Stream stream = new RenleniaNetManager.ReadWriteTimeoutSafeStream(httpWebResponseShim.GetResponseStream());
				// The GZipStream wraps the timeout-safe stream, so the caller reads decompressed
				// bytes; a non-gzip response is returned through the wrapper alone.
				stream = (isGzipEncoded ? new GZipStream(stream, CompressionMode.Decompress) : stream);
				streamReturned = true;
				return stream;
			}
			finally
			{
				if (!streamReturned && httpWebResponseShim != null)
				{
					httpWebResponseShim.Dispose();
				}
			}
		}
		/// <summary>
		/// Sends the polling contexts along with the machine name from UserSession, without the
		/// session context. Status codes are handled in order: 304 returns a sentinel, other 3xx
		/// codes throw ConnectionException, any other code except 200 fails in ConfirmStatusCode,
		/// and then the body is validated.
		/// </summary>
		public static PollingResponse Poll(IPAddress serverAddress, Dictionary<string, PollingContext> contexts)
		{
			string machineName = UserSession.GetInstance().MachineName;
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Concat(new string[]
				{
					StringPool.GetString(85254),
					(serverAddress != null) ? serverAddress.ToString() : null,
					StringPool.GetString(85305),
					(contexts != null) ? contexts.ToString() : null,
					StringPool.GetString(85320),
					machineName
				}));
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakePollingRequest(serverAddress, contexts, machineName);
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				if (logger.IsDebugEnabled)
				{
					logger.Debug(StringPool.GetString(85351) + httpWebResponseShim.StatusCode.ToString());
				}
				// Must come before the range test: 304 lies inside 300–399 and would otherwise
				// throw.
				if (httpWebResponseShim.StatusCode == HttpStatusCode.NotModified)
				{
					return PollingResponse.NoMoreChangeResopnse;
				}
				if ((int)httpWebResponseShim.StatusCode >= 300 && (int)httpWebResponseShim.StatusCode < 400)
				{
					throw new ConnectionException(string.Format(StringPool.GetString(85394), renleniaRequest, httpWebResponseShim.StatusCode));
				}
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
				PollingResponse result = RenleniaNetManager.RetrieveJsonObjectFromResponse<PollingResponse>(httpWebResponseShim);
				if (logger.IsDebugEnabled)
				{
					logger.Debug(StringPool.GetString(85574) + ((result != null) ? result.ToString() : null));
				}
				// A 200 answer that claims no change or carries no channels contradicts the 304
				// path above, so it is rejected.
				if (result.IsNotModified || result.Channels == null || result.Channels.Count == 0)
				{
					throw new ServerException(StringPool.GetString(85607));
				}
				// Each channel is checked: it needs a notification or new peers, a notification
				// needs a non-empty NotifyEtag, and new peers need a non-zero PeerTs. The first
				// failing channel throws; for example, HasNotification true with an empty etag
				// fails even if earlier channels passed. No partial result is returned.
				using (List<PollingResponse.ChannelResponse>.Enumerator enumerator = result.Channels.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						PollingResponse.ChannelResponse current = enumerator.Current;
						if (!current.HasNotification && !current.HasNewPeers)
						{
							throw new ServerException(StringPool.GetString(85704));
						}
						if (current.HasNotification && string.IsNullOrEmpty(current.NotifyEtag))
						{
							throw new ServerException(StringPool.GetString(85799));
						}
						if (current.HasNewPeers && current.PeerTs == 0)
						{
							throw new ServerException(StringPool.GetString(85926));
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Requires 200 and returns only the eventId field of the JSON body.
		/// </summary>
		public static long GetLatestEventId(NSSandbox sandbox)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(StringPool.GetString(86064) + ((sandbox != null) ? sandbox.ToString() : null));
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeGetLatestEventIdRequest(sandbox, GetSessionContext());
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
				long eventId = RenleniaNetManager.RetrieveJsonObjectFromResponse<LatestEventIdResponse>(httpWebResponseShim).eventId;
				if (logger.IsDebugEnabled)
				{
					logger.Debug(StringPool.GetString(86121) + eventId.ToString());
				}
				return eventId;
			}
		}

		/// <summary>
		/// force is allowed only when unlocking. lockFile true with force true fails the
		/// precondition before any request is sent; lockFile false with force true passes. On
		/// bools, the non-short-circuit &amp; gives the same result as &amp;&amp;.
		/// </summary>
		public static ServerLockResult UpdateFileLock(RenleniaPath path, bool lockFile, bool force = false)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Format(StringPool.GetString(86160), path, lockFile, force));
			}
			Preconditions.CheckArgument(!(force & lockFile), StringPool.GetString(86279));
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeUpdateFileLockRequest(path, lockFile, force, GetSessionContext());
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<ServerLockResult>(httpWebResponseShim);
			}
		}
		/// <summary>
		/// Like UpdateFileLock with no flags. It needs a 200 answer and returns the deserialized
		/// lock result.
		/// </summary>
		public static ServerLockResult UnlockImmediately(RenleniaPath path)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(string.Format(StringPool.GetString(86402), path));
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeUnlockImmediatelyRequest(path, GetSessionContext());
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
				return RenleniaNetManager.RetrieveJsonObjectFromResponse<ServerLockResult>(httpWebResponseShim);
			}
		}
		/// <summary>
		/// Sends to editInfo.UnlockUrl without the session context. Only a 200 status is checked,
		/// and the body is ignored.
		/// </summary>
		public static void UnlockWebEdit(WebEditInfoBean editInfo)
		{
			if (logger.IsDebugEnabled)
			{
				logger.DebugFormat(StringPool.GetString(86475), editInfo);
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeWebEditUnlockRequest(editInfo.UnlockUrl);
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
			}
		}
		/// <summary>
		/// Uses the same request builder as UnlockWebEdit but targets editInfo.LockUrl; the status
		/// is checked the same way.
		/// </summary>
		public static void ReleaseWebEditLock(WebEditInfoBean editInfo)
		{
			if (logger.IsDebugEnabled)
			{
				logger.DebugFormat(StringPool.GetString(86540), editInfo);
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeWebEditUnlockRequest(editInfo.LockUrl);
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, httpWebResponseShim.StatusCode, renleniaRequest);
			}
		}

		/// <summary>
		/// Expects 204 NoContent, not 200. The events are serialized for the log only when debug is
		/// enabled.
		/// </summary>
		public static void LogOpenFileEvents(NSSandbox sandbox, ClickHouseEvents events)
		{
			if (logger.IsDebugEnabled)
			{
				logger.DebugFormat(StringPool.GetString(86601), JsonUtils.SerializeObject(events));
			}
			RenleniaRequest renleniaRequest = RenleniaRequest.MakeLogOpenFileEventsRequest(sandbox, events, GetSessionContext());
			using (HttpWebResponseShim httpWebResponseShim = RenleniaNetManager.SendHttpRequest(renleniaRequest))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.NoContent, httpWebResponseShim.StatusCode, renleniaRequest);
			}
		}
	}
}
