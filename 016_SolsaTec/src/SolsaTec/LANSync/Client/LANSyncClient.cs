/*
 * Fetches file content and event-id responses from a neighbouring peer over TCP on the LAN sync
 * server port. Each call generates a fresh AES-128 IV and serializes an encrypted request header
 * with the sandbox context. It then connects with a one-second limit, writes the header and parses
 * the peer's reply header. GetFile returns a decrypting, speed-checked stream over the still-open
 * socket, while GetEventIdResponse reads one response and closes the connection.
 */
using App.Resources;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.LANSync.Server;
using SyvoNor.Utils;
using System;
using System.IO;
using System.Net.Sockets;
using Preconditions = SyvoNor.Utils.Preconditions;

namespace SolsaTec.LANSync.Client
{
    public class LANSyncClient
    {
        private readonly NSSandboxContext sandboxContext;
        private readonly NSPeer neighbor;
        private static ILog LOG = LogManager.GetLogger(typeof(LANSyncClient));

        public LANSyncClient(NSSandboxContext sandboxContext, NSPeer peer) {
            Preconditions.CheckNotNull(sandboxContext);
            var neighbor = Preconditions.CheckNotNull(peer);
            this.sandboxContext = sandboxContext;
            this.neighbor = peer;
        }

        private static readonly TimeSpan CONNECT_TIMEOUT = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Gives a receive timeout in milliseconds that steps up with the expected file size, so
        /// larger files give the peer longer to answer. A 5 MB file (5,242,880 bytes) is below the
        /// 10 MB step and gets 5000.
        /// </summary>
        private int GetTimeout(long fileSize)
        {
            if (fileSize < 1024L * 1024)
                return 3000;
            if (fileSize < 10L * 1024 * 1024)
                return 5000;
            if (fileSize < 100L * 1024 * 1024)
                return 15000;
            if (fileSize < 1000L * 1024 * 1024)
                return 40000;
            return 60000;
        }

        /// <summary>
        /// Sets the limit passed to the speed-check stream. It is the 80 KB cap when the global
        /// throttle is unlimited, otherwise a quarter of the throttle rate capped at that value, so
        /// a rate of 100000 yields 25000.
        /// </summary>
        private long DynamicSpeedLimit
        {
            get
            {
                RateLimiter throttle = ClientConfigurator.Instance.Throttle;
                if (throttle.IsUnlimited())
                    return MAX_BUF_SIZE;

                return
                    Math.Min(MAX_BUF_SIZE, throttle.Rate / 4);
            }
        }

        const long MAX_BUF_SIZE = 81920; // 80KB

        /// <summary>
        /// Throws when the command is not a file or has no positive size. The TcpClient is closed
        /// on every path except the one that returns a content stream. That stream reads from the
        /// client's socket, so the caller takes over the connection through the result.
        /// </summary>
        public GetFileResult GetFile(DownstreamObjectCommand command) {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Accquire file: " + command.RenleniaPath);
            }
            SyvoNor.Utils.Preconditions.CheckNotNull(command != null, StringTable.DecodeString(52822));
            SyvoNor.Utils.Preconditions.CheckArgument(command.ObjectType == ObjectType.FILE, StringTable.DecodeString(52881));
            SyvoNor.Utils.Preconditions.CheckArgument(command.Size > 0, StringTable.DecodeString(52944));

            // generate

            byte[] aes128IV = CipherUtils.GenerateAES128IV();
            string sha256HashBase64 = command.SHA256HashBase64;
            long size = command.Size;
            string origSha256HashBase64 = null;
            long origSize = 0;

            // The original hash and size are only sent when the extended attributes mark an
            // original object; otherwise they go out as null and 0.
            if (command.ExAttr != null)
            {
                if (command.ExAttr.IsOrigObjectSet)
                {
                    origSha256HashBase64 = command.ExAttr.OrigSHA256HashBase64;
                    origSize = command.ExAttr.OrigSize;
                }
            }

            byte[] getFileBytes = new GetFileHeaderPart(sha256HashBase64, size, origSha256HashBase64,
                    origSize).SerializeAsLANSyncHeader(sandboxContext, aes128IV);

            Stream returnedStream = null;
            bool succ = false;
            TcpClient tcpClient = new TcpClient();
            try
            {
                IAsyncResult connectTask = tcpClient.BeginConnect(neighbor.LocalIP, LANSyncServer.TCP_SERVER_PORT, null, null);
                // WaitOne bounds the connect attempt to one second, and a timeout reaches the
                // caller as an IOException.
                if (!connectTask.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT, false))
                {
                    throw new IOException("Failed to connect to peer host");
                }
                tcpClient.EndConnect(connectTask);

                Stream tcpStream = tcpClient.GetStream();
                // This size-based timeout covers waiting for the reply header; it drops to 3000
                // once content reading starts.
                tcpClient.ReceiveTimeout = GetTimeout(size); // readTimeout, same with receive timeout

                tcpStream.Write(getFileBytes, 0, getFileBytes.Length);
                // read header
                LANSyncHeader lanSyncHeader = LANSyncHeader.ParseAndCheckHeader(tcpStream);
                // A refusal such as SERVER_BUSY returns only the code, and succ stays false so the
                // finally block closes the connection.
                if (lanSyncHeader.Code != LANSyncHeader.MsgCode.GET_FILE_SUCCESS)
                {
                    return new GetFileResult(lanSyncHeader.Code);
                }

                // read content
                tcpClient.ReceiveTimeout = 3000;
                var getFileContent = LegacyFileHeaderPart.FromBytes(lanSyncHeader.MsgBytes);

                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug("Peer allow us to do transmition.");
                }

                // Decryption uses the sandbox's LAN sync key with the same IV sent in the request
                // header, so the peer's content has to be encrypted with that pair. The layers are
                // decryption, then the account wrapper, then the speed check.
                returnedStream = new LANSyncSpeedCheckStream(
                    AccountApi.WrapStream(
                        new NSCryptoStream(tcpStream,
                            CipherUtils.CreateAES128Transform(sandboxContext.LANSyncAES128Key,
                                aes128IV, forEncryption: false),
                            NSCryptoStreamMode.READ),
                        false),
                    DynamicSpeedLimit);
                // The hash and size come from the peer's response header, not from the request
                // command.
                GetFileResult ret = new GetFileResult(
                    returnedStream,
                    getFileContent.Hash,
                    getFileContent.Size);
                succ = true;
                return ret;
            }
            finally
            {
                if (!succ)
                {
                    try
                    {
                        tcpClient.Close();
                    }
                    catch (Exception) {}                    
                }
            }
        }

        public EventIdResponseMetaData GetEventIdResponse(Int64 sandboxId)
        {
            LOG.DebugFormat("Get notification from sandbox {0}, peer {1}",
                sandboxContext.Name, neighbor.LocalIP);

            byte[] aes128iv = CipherUtils.GenerateAES128IV();
            EventIdRequestMetaData req = new EventIdRequestMetaData(sandboxId);
            GetEventIdHeaderPart headerPart = new GetEventIdHeaderPart(req);            

            byte[] lansyncHeader = headerPart.SerializeAsLANSyncHeader(sandboxContext,
                aes128iv);

            using (TcpClient tcpClient = new TcpClient())
            {
                var connectTask = tcpClient.BeginConnect(neighbor.LocalIP, 
                    LANSyncServer.TCP_SERVER_PORT, null, null);
                if (!connectTask.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT, false))
                {
                    throw new IOException(string.Format("Faile to connect to {0}.",
                        neighbor.LocalIP));
                }
                
                tcpClient.EndConnect(connectTask);
                
                // The 2-second receive timeout applies to the single response header. Both the
                // stream and the client are disposed on return or on any exception.
                using (NetworkStream tcpStream = tcpClient.GetStream())
                {
                    tcpClient.ReceiveTimeout = (int)TimeSpan.FromSeconds(2).TotalMilliseconds;
                    tcpStream.Write(lansyncHeader, 0, lansyncHeader.Length);

                    LANSyncHeader respHeader = LANSyncHeader.ParseAndCheckHeader(tcpStream);
                    var respData = GetEventIdHeaderPart.DeserializeResponse(respHeader.MsgBytes);
                    LOG.DebugFormat("Response data: {0}", respData);

                    return respData;
                }
            }
        }
    }
}
