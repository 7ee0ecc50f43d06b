/*
 * Serves a peer's request for a stored file identified by hash and size. It decodes the request
 * and looks up matching objects in the database, then asks the shared GetFileExecutorContext for a
 * readable stream on a cached temp copy. If it gets one, it writes a metadata header with the hash
 * and size, then the file bytes; otherwise it writes a GET_FILE_ERROR header. The bytes are copied
 * unchanged when the request disables data encryption, and otherwise passed through an AES-128
 * encrypting CryptoStream built from the sandbox key and the request's IV. The acquired stream is
 * closed in a finally block, so its reference is released even if writing fails.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.LANSync;
using SolsaTec.LANSync.Server;
using SyvoNor.Utils;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace App.Resources
{
    internal class GetFileExecutor : LANSyncExecutor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GetFileExecutor));

        public GetFileExecutor(LANSyncHeader requestHeader, TcpClient tcpClient) :
            base(requestHeader, tcpClient)
        {
        }

        public override void Process()
        {
            GetFileHeaderPart gfhp = GetFileHeaderPart.Deserialize(RequestHeader.MsgBytes);
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug($"[REQ] received file request with hash: {gfhp.Hash}, " +
                    $"from {TcpClient.Client.RemoteEndPoint}");
            }
            // The list can be empty, and then no stream is acquired, tf stays null and the error
            // branch below runs.
            List<RenleniaObject> files = FindCandidateFiles(gfhp);
            NetworkStream outStream = TcpClient.GetStream();
            LANSyncTransmitFileStream tf = null;
            try
            {
                if (files.Count > 0)
                {
                    // A null result here is handled the same as having no candidates: the request
                    // gets the error header.
                    tf = GetFileExecutorContext.Instance.AcquireFileStream(files);
                }
                if (tf != null) // found file
                {
                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug("[REQ] returning file (from cache or new file) for: " +
                            TcpClient.Client.RemoteEndPoint);
                    }
                    // The header is written before the body, so the receiver learns the hash and
                    // size before any file bytes arrive.
                    LegacyFileHeaderPart metaData = new LegacyFileHeaderPart(
                        tf.RenleniaObject.SHA256HashBase64, tf.RenleniaObject.Size);
                    if (RequestHeader.IsDataCryptDisabled())
                    {
                        // data crypt is disabled, don`t encrypt the data
                        byte[] resp = metaData.SerializeAsLANSyncHeader(
                            RequestHeader.SandboxContext,
                            1,
                            RequestHeader.Aes128IV);
                        outStream.Write(resp, 0, resp.Length);
                        // just copy the stream
                        IOUtils.StreamCopy(tf, outStream);
                    }
                    else
                    {
                        byte[] resp =
                            metaData.SerializeAsLANSyncHeader(RequestHeader.SandboxContext, 0,
                                RequestHeader.Aes128IV);
                        outStream.Write(resp, 0, resp.Length);
                        // encrypt the stream
                        using (var cryptoStm = new CryptoStream(tf,
                            CipherUtils.CreateAES128Transform(RequestHeader.SandboxContext
                            .LANSyncAES128Key, RequestHeader.Aes128IV, true),
                            CryptoStreamMode.Read))
                        {
                            // In Read mode the CryptoStream pulls plaintext from tf and hands out
                            // ciphertext, so only encrypted bytes reach the socket; if disposing
                            // it also closes tf, the later Close in finally does nothing because
                            // LANSyncTransmitFileStream guards against a second dispose.
                            IOUtils.StreamCopy(cryptoStm, outStream);
                        }
                    }
                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug("[REQ] file has been sent to: " + TcpClient.Client.RemoteEndPoint);
                    }
                }
                else // file is not found, return error code
                {
                    if (LOG.IsDebugEnabled)
                    {
                        LOG.Debug("[REQ] cannot found the file, return file not found" +
                            " response to: " + TcpClient.Client.RemoteEndPoint);
                    }
                    // Only this header is written on a miss; no body follows it.
                    LANSyncHeader header =
                        new LANSyncHeader(RequestHeader.SandboxContext,
                        RequestHeader.Aes128IV,
                        LANSyncHeader.MsgCode.GET_FILE_ERROR,
                        0);
                    byte[] buffer = header.Serialize();
                    outStream.Write(buffer, 0, buffer.Length);

                }
            }
            finally
            {
                // Closing disposes the LANSyncTransmitFileStream, which drops one reference on its
                // TransmitFile; the null-conditional covers both miss paths.
                tf?.Close();
            }
        }

        /// <summary>
        /// Returns matches for the requester's original hash and size first, when the request says
        /// they differ, and then matches for the current hash and size. Results of the two queries
        /// are concatenated without removing duplicates, and the list may be empty.
        /// </summary>
        private List<RenleniaObject> FindCandidateFiles(GetFileHeaderPart gfhp)
        {
            var res = new List<RenleniaObject>();
            // while requester metadata mismatches the on-disk file,
            // we should try to use requester original metadata to find sha256hash hit.
            if (gfhp.HasDifferentOriginalMetadata)
            {
                List<RenleniaObject> origInDb =
                    RenleniaObjectDAO.GetSameRenleniaObjects(RequestHeader.SandboxContext.Name,
                        gfhp.OrigHash, gfhp.OrigSize);
                res.AddRange(origInDb);
            }
            List<RenleniaObject> objectsInDatabase =
                    RenleniaObjectDAO.GetSameRenleniaObjects(RequestHeader.SandboxContext.Name,
                        gfhp.Hash, gfhp.Size);
            res.AddRange(objectsInDatabase);
            return res;
        }
    }
}
