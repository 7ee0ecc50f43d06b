/*
 * Requests files and event ids from one peer over LANSync TCP on LANSyncServer.TCP_SERVER_PORT,
 * each call opening a fresh connection with a one-second connect timeout. Every request generates
 * a new AES-128 IV, serializes a header with the sandbox context, writes it, then parses and
 * checks the response header. GetFile keeps the connection open on success and hands back a
 * decrypting, speed-checked body stream inside a GetFileResult, while GetEventIdResponse reads one
 * reply and disposes everything.
 */
using SolsaTec.Common;
using System;
using log4net;
using SyvoNor.Utils;
using SolsaTec.Context;
using Renlenia.Common;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using SolsaTec.Commands;
using SolsaTec.LANSync.Server;
using Downstream;

namespace SolsaTec.LANSync.Client
{
    public class LANSyncClient
    {
        public LANSyncClient(NSSandboxContext sandboxContext, NSPeer peer)
        {
            NSSandboxContext sc = Preconditions.CheckNotNull(sandboxContext);
            NSPeer p = Preconditions.CheckNotNull(peer);

            this.sandboxContext = sandboxContext;
            this.peer = peer;
        }

        private static ILog log = LogManager.GetLogger(typeof(LANSyncClient));
        private static readonly TimeSpan transferrFileConnectTimeout = TimeSpan.FromSeconds(1);
        private readonly NSSandboxContext sandboxContext;
        private readonly NSPeer peer;
        private const long COPY_BUFF_SIZE = 80 * 1024;

        /// <summary>
        /// Picks the receive timeout for the response header by size tier: under 1 MiB 3 s, under
        /// 10 MiB 5 s, under 100 MiB 15 s, under 1000 MiB 40 s, otherwise 60 s; e.g. a 5 MiB file
        /// gets 5000 ms.
        /// </summary>
        private int GetReceiveTimeoutForFile(long fileSize)
        {
            if (fileSize < 1 * 1024 * 1024)
            {
                return 3 * 1000;
            }
            if (fileSize < 10 * 1024 * 1024)
            {
                return 5 * 1000;
            }
            if (fileSize < 100 * 1024 * 1024)
            {
                return 15 * 1000;
            }
            if (fileSize < 1000 * 1024 * 1024)
            {
                return 40 * 1000;
            }
            return 60 * 1000;
        }

        /// <summary>
        /// Value given to LANSyncSpeedCheckStream: a quarter of the configured bytes per second,
        /// capped at COPY_BUFF_SIZE (81920). For 100000 B/s this gives 25000; for 1048576 B/s the
        /// quarter, 262144, is capped to 81920; unlimited gives 81920.
        /// </summary>
        private long SpeedLimit
        {
            get
            {
                RateLimiter bandwidth = ClientConfig.Instance.SpeedLimit;
                if (!bandwidth.IsUnlimited())
                {
                    return Math.Min(COPY_BUFF_SIZE, bandwidth.BytesPerSecond / 4);
                }
                else
                {
                    return COPY_BUFF_SIZE;
                }
            }
        }


        /// <param name="command">Only downstream command is supported. object type must be file</param>
        public GetFileResult GetFile(DownstreamObjectCommand command)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Issuing LANSync command: " + command.RenleniaPath);
            }
            // These checks reject null commands, non-file objects and empty files before any
            // network work.
            bool dummy = Preconditions.CheckNotNull(command != null, "An not-null DownstreamObjectCommand object is need to make LANSync request.");
            Preconditions.CheckArgument(command.ObjectType == ObjectType.FILE, "LANSync only supports file now.");
            Preconditions.CheckArgument(command.Size > 0L, "LANSync only supports file size > 0 now.");

            // The same IV encrypts the request header and later decrypts the body, so it must stay
            // unchanged for the whole call.
            byte[] aes128IV = CipherUtils.GenerateAES128IV();

            var sha256 = command.SHA256HashBase64;
            var size = command.Size;
            string origSha256 = null;
            long origSize = 0;
            // Original hash and size are sent only when the extended attributes mark an original
            // object; otherwise they stay null and 0.
            if (command.ExAttr != null)
            {
                if (command.ExAttr.IsOrigObjectSet)
                {
                    origSha256 = command.ExAttr.OrigSHA256HashBase64;
                    origSize = command.ExAttr.OrigSize;
                }
            }
            GetFileHeaderPart part = new GetFileHeaderPart(sha256, size, origSha256, origSize);
            var multiplexerHeader = part.SerializeAsLANSyncHeader(sandboxContext, aes128IV);

            // copyOver turns true only once the result holds the stream, so the finally block
            // closes the connection on every other path, including a non-success reply, and leaves
            // it open for the caller on success.
            bool copyOver = false;
            var client = new TcpClient();
            try
            {
                IAsyncResult result = client.BeginConnect(peer.LocalIP, LANSyncServer.TCP_SERVER_PORT, null, null);
                if (!result.AsyncWaitHandle.WaitOne(transferrFileConnectTimeout, false))
                {
                    throw new IOException("Timed out connect to ");
                }
                client.EndConnect(result);

                Stream receiveStream = client.GetStream();
                // The size-based timeout covers the wait for the response header; it is lowered to
                // 3 s once the body is about to be read.
                client.ReceiveTimeout = GetReceiveTimeoutForFile(size);

                //Send the request
                receiveStream.Write(multiplexerHeader, 0, multiplexerHeader.Length);
                var header = LANSyncHeader.ParseAndCheckHeader(receiveStream);
                if (header.Code != LANSyncHeader.MsgCode.GET_FILE_SUCCESS)
                {
                    // A BUSY or other non-success code goes back to the caller without a stream.
                    return new GetFileResult(header.Code);
                }
                client.ReceiveTimeout = 3000;
                // The hash and size in the result come from the server's reply header, not from
                // the command.
                var sinkHeaderPart = App.Resources.LegacyFileHeaderPart.FromBytes(header.MsgBytes);
                if (log.IsDebugEnabled)
                {
                    log.Debug("Setting up data stream");
                }
                // The body is decrypted with the sandbox LANSync key and this call's IV, wrapped
                // by ApiEndpoints.WrapStream, then passed through the speed check.
                var decryptStream = new NSCryptoStream(receiveStream, CipherUtils.CreateAES128Transform(sandboxContext.LANSyncAES128Key, aes128IV, false), NSCryptoStreamMode.Read);
                var fileBodyStream = new LANSyncSpeedCheckStream(ApiEndpoints.WrapStream(decryptStream, false), SpeedLimit);
                var fileResult = new GetFileResult(fileBodyStream, sinkHeaderPart.Hash, sinkHeaderPart.Size);
                copyOver = true;
                return fileResult;
            }
            finally
            {                   
                if (!copyOver)
                {
                    try
                    {
                        client.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// One-shot request for event-id metadata; a connect timeout raises IOException, and a 2 s
        /// receive timeout bounds the wait for the reply.
        /// </summary>
        public EventIdResponseMetaData GetEventIdResponse(long sandboxId)
        {
            log.DebugFormat("Issuing eventId request to sandbox {0}:{1}", sandboxContext.Name, peer.LocalIP);
            byte[] aes128IV = CipherUtils.GenerateAES128IV();
            GetEventIdHeaderPart headerPart = new GetEventIdHeaderPart(new EventIdRequestMetaData(sandboxId));
            var multiplexerHeader = headerPart.SerializeAsLANSyncHeader(sandboxContext, aes128IV);
            using (var client = new TcpClient())
            {
                IAsyncResult result = client.BeginConnect(peer.LocalIP, LANSyncServer.TCP_SERVER_PORT, null, null);
                if (!result.AsyncWaitHandle.WaitOne(transferrFileConnectTimeout, false))
                {
                    throw new IOException($"Timed out connect to {peer.LocalIP}");
                }
                client.EndConnect(result);
                using (var receiveStream = client.GetStream())
                {
                    client.ReceiveTimeout = (int)TimeSpan.FromSeconds(2).TotalMilliseconds;
                    receiveStream.Write(multiplexerHeader, 0, multiplexerHeader.Length);
                    var response = LANSyncHeader.ParseAndCheckHeader(receiveStream);
                    EventIdResponseMetaData metaData = GetEventIdHeaderPart.DeserializeResponse(response.MsgBytes);
                    log.DebugFormat("Got eventIdResponseMetaData: {0}", metaData);
                    return metaData;
                }
            }
        }
    }
}
