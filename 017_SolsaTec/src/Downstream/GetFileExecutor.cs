/*
 * Serves a peer's request for one file's content over a LAN sync connection. Process decodes the
 * request, and LoadSameObjects finds stored objects matching the requested hash and size, plus the
 * original hash and size when those differ. It asks the shared GetFileExecutorContext for a
 * transmit stream over one of them. On success it writes a header followed by the file bytes, sent
 * either plain or through AES-128. Otherwise it writes a NO_SUCH_FILE header with no body. The
 * acquired stream is closed in a finally block on every path.
 */
using Pri.LongPath;
using System.Collections.Generic;
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.LANSync;
using SolsaTec.LANSync.Server;
using SyvoNor.Utils;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Downstream
{
    internal class GetFileExecutor : SolsaTec.LANSync.Server.LANSyncExecutor
    {
        public GetFileExecutor(SolsaTec.LANSync.LANSyncHeader requestHeader, System.Net.Sockets.TcpClient tcpClient) : base(requestHeader, tcpClient)
        {
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GetFileExecutor));

        /// <summary>
        /// 处理GetFile请求
        /// </summary>
        /// <remarks>
        /// 如果有获取文件内容则返回文件内容。
        /// 反之则返回<see cref="LANSyncHeader.MsgCode.NO_SUCH_FILE"/>
        /// </remarks>
        public override void Process()
        {
            var requestMetaData = GetFileHeaderPart.Deserialize(RequestHeader.MsgBytes);
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format(StringPool.GetString(62720), requestMetaData.Hash, TcpClient.Client.RemoteEndPoint));
            }
            // Candidates come back with original-metadata matches first, and AcquireFileStream
            // tries them in that order.
            var noList = LoadSameObjects(requestMetaData);
            var stream = TcpClient.GetStream();
            SolsaTec.LANSync.Server.LANSyncTransmitFileStream inputStream = null;
            try
            {
                // An empty candidate list skips the context entirely, leaving inputStream null so
                // the not-found reply is sent.
                if (noList.Count > 0)
                {
                    inputStream = SolsaTec.LANSync.Server.GetFileExecutorContext.Instance.AcquireFileStream(noList);
                }

                if (inputStream != null)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(StringPool.GetString(62801) + TcpClient.Client.RemoteEndPoint);
                    }

                    // The reply header carries the hash and size of the object actually found.
                    // That can be the original version rather than the one whose hash was
                    // requested.
                    var getFileHeaderPart = new App.Resources.LegacyFileHeaderPart(
                            inputStream.RenleniaObject.SHA256HashBase64, inputStream.RenleniaObject.Size);

                    if (RequestHeader.IsDataCryptDisabled())
                    {
                        // The byte argument is 1 on this unencrypted path and 0 on the encrypted
                        // path below, so the header tells the peer which kind of body follows.
                        var headerBytes = getFileHeaderPart
                            .SerializeAsLANSyncHeader(RequestHeader.SandboxContext, (byte)1, RequestHeader.Aes128IV);
                        stream.Write(headerBytes, 0, headerBytes.Length);
                        IOUtils.StreamCopy(inputStream, stream);
                    }
                    else
                    {
                        var headerBytes = getFileHeaderPart
                            .SerializeAsLANSyncHeader(RequestHeader.SandboxContext, (byte)0, RequestHeader.Aes128IV);
                        stream.Write(headerBytes, 0, headerBytes.Length);
                        // Wrapping inputStream makes each chunk pass through the AES-128
                        // transform, built from the sandbox's LAN sync key and the request's IV,
                        // as it is copied to the socket.
                        using (var cryptoStream = new CryptoStream(inputStream,
                            CipherUtils.CreateAES128Transform(RequestHeader.SandboxContext.LANSyncAES128Key,
                            RequestHeader.Aes128IV, true), CryptoStreamMode.Read))
                        {
                            IOUtils.StreamCopy(cryptoStream, stream);
                        }
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format(StringPool.GetString(62852), TcpClient.Client.RemoteEndPoint));
                    }
                }
                else
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format(StringPool.GetString(62917), TcpClient.Client.RemoteEndPoint));
                    }
                    // 返回errorCode notfound
                    var lanSyncHeader = new LANSyncHeader(RequestHeader.SandboxContext, RequestHeader.Aes128IV,
                        LANSyncHeader.MsgCode.NO_SUCH_FILE, 0);
                    // Only a header is written here, reusing the request's sandbox context and IV,
                    // with no file body after it.
                    var bytes = lanSyncHeader.Serialize();
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            finally
            {
                // Closing happens even when a write to the socket throws, so the stream from the
                // context is always released.
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }
        }

        /// <summary>
        /// 用hash size加载Renlenia元数据
        /// </summary>
        private List<RenleniaObject> LoadSameObjects(GetFileHeaderPart requestMetaData)
        {
            // The original-metadata lookup runs only when the request says it differs, and its
            // matches are added ahead of the current-hash matches.
            var result = new List<RenleniaObject>();
            if (requestMetaData.HasDifferentOriginalMetadata)
            {
                var originalNoList = RenleniaObjectDAO.GetSameRenleniaObjects(RequestHeader.SandboxContext.Name,
                    requestMetaData.OrigHash,
                    requestMetaData.OrigSize);
                result.AddRange(originalNoList);
            }

            var noList = RenleniaObjectDAO.GetSameRenleniaObjects(RequestHeader.SandboxContext.Name,
                requestMetaData.Hash,
                requestMetaData.Size);
            result.AddRange(noList);

            return result;
        }
    }
}
