/*
 * Fetches one file's content from a peer on the local network over TCP. GetFile builds a request
 * header from the command's hash and size, plus the original object's hash and size when set, and
 * serializes it with the sandbox context and a fresh AES-128 IV. It connects to the peer's LocalIP
 * on port 34642 with a one-second timeout, writes the header and parses the reply header. On
 * success it returns a GetFileResult whose stream decrypts the rest of the connection and is
 * wrapped by a meter/limiter and a minimum-speed check. On any other reply code, or any exception,
 * the connection is closed.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using SolsaTec.Context;
using SolsaTec.Exceptions;
using SyvoNor.Utils;
using log4net;
using SolsaTec.Helpers;

namespace SolsaTec.LANSync
{
    public class LANSyncClient
    {
        private readonly NSSandboxContext sandboxContext;
        private readonly NSPeer peer;

        public LANSyncClient(NSSandboxContext sandboxContext, NSPeer peer)
        {
            Preconditions.CheckNotNull(sandboxContext);
            Preconditions.CheckNotNull(peer);

            this.sandboxContext = sandboxContext;
            this.peer = peer;
        }

        /// <summary>
        /// Picks the receive timeout in milliseconds by file size: under 1 MiB 3 s, under 10 MiB 5
        /// s, under 100 MiB 15 s, under 1000 MiB 40 s, otherwise 60 s. For example, a 50 MiB file
        /// gets 15000. It only governs the wait for the reply header.
        /// </summary>
        private int ReadTimeoutBySize(long size)
        {
            long MB = 1 * 1024 * 1024;
            if (size < MB)
            {
                return (int)3E3;
            }
            else if (size < 10 * MB)
            {
                return (int)5E3;
            }
            else if (size < 100 * MB)
            {
                return (int)15E3;
            }
            else if (size < 1000 * MB)
            {
                return (int)40E3;
            }

            return 1 * 60 * 1000; // 1min
        }

        private static ILog log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Immutable result of one request. A failure carries just the reply code, with a null
        /// stream, null hash and zero size. A success carries the GET_FILE_SUCCESS code, the open
        /// decrypting stream, and the hash and size taken from the peer's success header.
        /// </summary>
        public class GetFileResult
        {
            readonly LANSyncHeader.MsgCode returnCode;
            readonly Stream stream;
            readonly string sha256HashBase64;
            readonly long size;

            public GetFileResult(LANSyncHeader.MsgCode returnCode)
            {
                this.returnCode = returnCode;
                this.stream = null;
                this.sha256HashBase64 = null;
                this.size = 0;
            }

            public GetFileResult(Stream stream, string sha256HashBase64, long size)
            {
                this.returnCode = LANSyncHeader.MsgCode.GET_FILE_SUCCESS;
                this.stream = stream;
                this.sha256HashBase64 = sha256HashBase64;
                this.size = size;
            }

            public LANSyncHeader.MsgCode ReturnCode
            {
                get
                {
                    return this.returnCode;
                }
            }

            public Stream Stream
            {
                get
                {
                    return this.stream;
                }
            }

            public string Sha256HashBase64
            {
                get
                {
                    return this.sha256HashBase64;
                }
            }

            public long Size
            {
                get
                {
                    return this.size;
                }
            }
        }

        private const long TX_SPEED_BOTTOM_THRESHOLD = 80 * 1024;
        /// <summary>
        /// Minimum receive rate handed to the speed check. With no limit it is 80 KiB/s. Otherwise
        /// it is the smaller of 80 KiB/s and a quarter of the configured rate, so a 200 KiB/s limit
        /// gives 51200 bytes/s. This keeps the floor below what the limiter itself lets through.
        /// </summary>
        private long LASSyncMinTrafficRate
        {
            get
            {
                TrafficRateLimiter trafficRateLimiter = EtpConfig.Instance.TrafficRateLimiter;
                return trafficRateLimiter.IsNoLimit() ?
                    TX_SPEED_BOTTOM_THRESHOLD :
                    Math.Min(TX_SPEED_BOTTOM_THRESHOLD, trafficRateLimiter.BytesPerSecond / 4);
            }
        }

        static readonly TimeSpan CONNECT_TIMEOUT = TimeSpan.FromSeconds(1);

        public GetFileResult GetFile(DownstreamObjectCommand command)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("LAN sync get file: " + command.RenleniaPath);
            }
            Preconditions.CheckNotNull(command != null, "The command reference is null");
            Preconditions.CheckArgument(
                command.ObjectType == ObjectType.FILE,
                "The command type should be file");
            Preconditions.CheckArgument(command.Size > 0, "object size is zero or negative");

            // The same IV is used to serialize the request header and to build the decrypting
            // transform for the reply, so it must not be regenerated between the two.
            byte[] ivTx = CipherUtils.GenerateAES128IV();
            string sha256HashBase64 = command.SHA256HashBase64;
            long size = command.Size;
            string orig_sha256HashBase64 = null;
            long orig_size = 0;
            // Without an extended attribute marking an original object, the header carries a null
            // original hash and an original size of zero.
            if (command.ExAttr != null && command.ExAttr.IsOrigObjectSet)
            {
                orig_sha256HashBase64 = command.ExAttr.OrigSHA256HashBase64;
                orig_size = command.ExAttr.OrigSize;
            }

            GetFileHeaderPart getFileHeaderPart = new GetFileHeaderPart(
                sha256HashBase64, size,
                orig_sha256HashBase64, orig_size);

            byte[] buf = getFileHeaderPart.SerializeAsLANSyncHeader(sandboxContext, ivTx);

            bool success = false;
            TcpClient tcpClient = new TcpClient();
            try
            {
                // BeginConnect with a bounded wait gives a one-second connect timeout. EndConnect
                // then raises any error from the connect attempt itself.
                IAsyncResult iar = tcpClient.BeginConnect(peer.LocalIP, 34642, null, null);
                if (!iar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT, false))
                {
                    throw new IOException("Failed to connect to peer: connection timeout!");
                }
                tcpClient.EndConnect(iar);

                Stream stream = tcpClient.GetStream();
                // Set before the request is written, so the size-scaled timeout covers the wait
                // for the peer's reply header.
                tcpClient.ReceiveTimeout = ReadTimeoutBySize(size);
                stream.Write(buf, 0, buf.Length);


                LANSyncHeader header =
                    LANSyncHeader.ParseAndCheckHeader(stream);
                // Any code other than success returns a code-only result, and the finally block
                // closes the connection because success is still false.
                if (header.Code != LANSyncHeader.MsgCode.GET_FILE_SUCCESS)
                {
                    return new GetFileResult(header.Code);
                }

                // Once the header has arrived, each later read gets a flat 3 s timeout. Slow
                // overall throughput is caught by the speed-check stream instead.
                tcpClient.ReceiveTimeout = (int)3E3;
                GetFileSuccessHeaderPart getFileSuccessHeaderPart =
                    GetFileSuccessHeaderPart.Deserialize(header.MsgBytes);

                if (log.IsDebugEnabled)
                {
                    log.Debug("Get success header");
                }

                // Layers from the inside out: raw network stream, AES-128 decryption with the
                // sandbox's LAN sync key and the request IV, meter/limiter, then the speed check
                // that the caller reads from.
                Stream rawRxStream = new NSCryptoStream(
                    stream,
                    CipherUtils.CreateAES128Transform(sandboxContext.LANSyncAES128Key, ivTx, false),
                    NSCryptoStreamMode.Read);
                Stream verifiedStream = new LANSyncSpeedCheckStream(
                    RenleniaRequestHelper.WrapByMeterAndLimiter(rawRxStream, false),
                    LASSyncMinTrafficRate);
                GetFileResult result = new GetFileResult(
                    verifiedStream, getFileSuccessHeaderPart.Hash, getFileSuccessHeaderPart.Size);
                // Set only after the wrapped stream exists. Any earlier exception or early return
                // therefore closes the TcpClient, while a success leaves it open under the
                // returned stream.
                success = true;
                return result;
            }
            finally
            {
                if (!success)
                {
                    try
                    {
                        tcpClient.Close();
                    }
                    catch (Exception) { }
                }
            }
        }
    }

}
