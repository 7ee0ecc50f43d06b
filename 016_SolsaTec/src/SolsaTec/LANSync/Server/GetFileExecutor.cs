/*
 * Answers a LAN peer's request for a file by content hash. The request header is decoded, local
 * records with a matching hash and size are fetched, and GetFileExecutorContext hands out a
 * readable stream for them. The reply is a success header followed by the file bytes, plain or
 * AES-128 encrypted depending on the request's flag, or a not-exist header when nothing can be
 * served; the acquired stream is closed in every case.
 */
using System.Net.Sockets;
using SolsaTec.DAO;
using SolsaTec.NamedPipeClient;
using log4net;
using SolsaTec.Context;
using System.Security.Cryptography;
using System.Collections.Generic;
using SyvoNor.Utils;

namespace SolsaTec.LANSync.Server
{
    class GetFileExecutor : LANSyncExecutor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GetFileExecutor));

        public GetFileExecutor(LANSyncHeader requestHeader, TcpClient tcpClient)
            : base(requestHeader, tcpClient)
        { }

        public override void Process()
        {
            GetFileHeaderPart fileInfo = GetFileHeaderPart.Deserialize(requestHeader.MsgBytes);
            log.DebugFormat("Get GetFileRequest with hash {0} for {1}", fileInfo.Hash,
                tcpClient.Client.RemoteEndPoint);
            var objects = FetchRenleniaObjects(fileInfo);

            NetworkStream networkStream = tcpClient.GetStream();
            GetFileExecutorContext.LANSyncTransmitFileStream fileStream = null;
            try
            {
                // With no matching records no stream is requested; a null stream from
                // AcquireFileStream leads to the same not-exist reply.
                if (objects.Count > 0)
                {
                    fileStream = GetFileExecutorContext.Instance.AcquireFileStream(objects);
                }

                if (fileStream != null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Sending file response to " + tcpClient.Client.RemoteEndPoint);
                    }
                    // The header advertises the stored object's hash and size.
                    GetFileSuccessHeaderPart responseHeader = new GetFileSuccessHeaderPart(
                        fileStream.RenleniaObject.SHA256HashBase64, fileStream.RenleniaObject.Size);
                    // The response header carries FLAG_DISABLE_DATA_CRYPT exactly when the request
                    // did, and both branches reuse the request's IV.
                    if (requestHeader.IsDataCryptDisabled())
                    {
                        byte[] responseHeaderBytes = responseHeader.SerializeAsLANSyncHeader(requestHeader.SandboxContext,
                            LANSyncHeader.FLAG_DISABLE_DATA_CRYPT, requestHeader.Aes128IV);
                        networkStream.Write(responseHeaderBytes, 0, responseHeaderBytes.Length);
                        IOUtils.StreamCopy(fileStream, networkStream);
                    }
                    else
                    {
                        byte[] responseHeaderBytes = responseHeader.SerializeAsLANSyncHeader(requestHeader.SandboxContext, 0x00,
                            requestHeader.Aes128IV);
                        networkStream.Write(responseHeaderBytes, 0, responseHeaderBytes.Length);
                        // The CryptoStream wraps the file in read mode, so bytes are encrypted
                        // with the sandbox's LAN key as StreamCopy pulls them. The header was
                        // already written before this stream was created, so it is not encrypted
                        // by it.
                        using (CryptoStream cryptoStream = new CryptoStream(fileStream,
                        CipherUtils.CreateAES128Transform(requestHeader.SandboxContext.LANSyncAES128Key,
                        requestHeader.Aes128IV, true), CryptoStreamMode.Read))
                        {
                            IOUtils.StreamCopy(cryptoStream, networkStream);
                        }
                    }
                    log.DebugFormat("Sending file successfully to {0}", tcpClient.Client.RemoteEndPoint);
                }
                else
                {
                    log.DebugFormat("No file for peer {0}", tcpClient.Client.RemoteEndPoint);
                    // The not-exist header has no body and reuses the request's sandbox context
                    // and IV.
                    LANSyncHeader responseHeader = new LANSyncHeader(requestHeader.SandboxContext, requestHeader.Aes128IV,
                        LANSyncHeader.MsgCode.LAN_SYNC_RESP_GET_FILE_NOT_EXIST, 0x00);
                    byte[] responseHeaderBytes = responseHeader.Serialize();
                    networkStream.Write(responseHeaderBytes, 0, responseHeaderBytes.Length);
                }
            }
            finally
            {
                // NOTE: The TCP outputstream will close automatically when reponse has been sent
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// When the request says the original metadata differs, matches on the original hash and
        /// size are added first, then matches on the current hash and size, so the list can hold
        /// records for both versions.
        /// </summary>
        private List<RenleniaObject> FetchRenleniaObjects(GetFileHeaderPart fileInfo)
        {
            List<RenleniaObject> objects = new List<RenleniaObject>();
            if (fileInfo.HasDifferentOriginalMetadata)
            {
                objects.AddRange(RenleniaObjectDAO.GetSameRenleniaObjects(requestHeader.SandboxContext.Name,
                    fileInfo.OrigHash, fileInfo.OrigSize));
            }
            objects.AddRange(RenleniaObjectDAO.GetSameRenleniaObjects(requestHeader.SandboxContext.Name,
                fileInfo.Hash, fileInfo.Size));
            return objects;
        }
    }
}
