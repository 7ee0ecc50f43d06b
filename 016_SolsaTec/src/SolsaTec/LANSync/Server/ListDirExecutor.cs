/*
 * Answers a LAN sync peer's request to list one directory of the sandbox named in the request
 * header. The request body is a 4-byte big-endian length followed by that many bytes of UTF-8 JSON
 * holding the path. The directory and its children are read from the local object DB, turned into
 * JSON beans, serialized, AES-128 encrypted with the sandbox's LAN sync key and the IV from the
 * request, and written after a success header. A path with no DB record gets a not-found header
 * with no body.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SyvoNor.Utils;
using SolsaTec.Commands;

namespace SolsaTec.LANSync.Server {
    internal class ListDirExecutor : LANSyncExecutor {
        private static readonly ILog log = LogManager.GetLogger(typeof(ListDirExecutor));

        public ListDirExecutor(LANSyncHeader requestHeader,
            TcpClient tcpClient) : base(requestHeader, tcpClient) {
        }

        /// <summary>
        /// Requests and responses use the same shape; in a response, contentSize holds the length
        /// of the serialized listing before encryption.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private class ListDirParams {
            [JsonProperty] public string path;
            [JsonProperty] public long contentSize;

            private ListDirParams() {
            }

            public ListDirParams(string path, long size) {
                this.path = path;
                this.contentSize = size;
            }
            /// <summary>
            /// Framing example: bytes 00 00 00 0A followed by 10 JSON bytes give a length of 10. A
            /// message shorter than 4 bytes, or shorter than 4 plus the declared length, is
            /// rejected as peer misbehaviour.
            /// </summary>
            public static ListDirParams Deserialize(byte[] msgBytes) {
                if (msgBytes.Length < 4) {
                    throw new LANSyncPeerMisbehavingException("can not find message length");
                }
                int jsonBytesLength = BinaryNumberUtils.BigEndianBytesToInt32(msgBytes, 0);
                if (msgBytes.Length < 4 + jsonBytesLength) {
                    throw new LANSyncPeerMisbehavingException("invalid message bytes");
                }
                string json = StringUtils.UTF8BytesToString(msgBytes, 4, jsonBytesLength);
                ListDirParams self = JsonUtils.DeserializeObject<ListDirParams>(json);
                return self;
            }

            /// <summary>
            /// Writes the same frame that Deserialize reads: a big-endian length prefix, then the
            /// JSON bytes.
            /// </summary>
            public byte[] Serialize() {
                byte[] jsonBytes = StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(this));
                MemoryStream ms = new MemoryStream();
                byte[] jsonBytesLength = BinaryNumberUtils.ToBigEndianBytes(jsonBytes.Length);
                ms.Write(jsonBytesLength, 0, jsonBytesLength.Length);
                ms.Write(jsonBytes, 0, jsonBytes.Length);
                return ms.ToArray();
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        private class RenleniaObjectBean {

            [JsonProperty]
            public string path;

            [JsonProperty]
            public string objectType;

            [JsonProperty]
            public long version;

            [JsonProperty]
            public string hash;

            [JsonProperty]
            public long size;

            [JsonProperty]
            public long mtime;

            private RenleniaObjectBean() {
            }

            /// <summary>
            /// The root has no DB record, so it is described with fixed values: version 1, no hash,
            /// mtime -1 and size 0.
            /// </summary>
            public static RenleniaObjectBean RootObject() {
                return new RenleniaObjectBean {
                    path = "/",
                    objectType = "directory",
                    hash = null,
                    version = 1,
                    mtime = -1,
                    size = 0
                };
            }
            /// <summary>
            /// Directories report mtime -1 and size 0. Files report seconds since 1970, converted
            /// from UTC ticks, with negative results clamped to 0.
            /// </summary>
            public static RenleniaObjectBean FromObject(RenleniaObject obj) {
                RenleniaObjectBean bean = new RenleniaObjectBean();
                bean.path = obj.Path.ToRenleniaPath();
                bean.version = obj.Version;
                bean.hash = obj.SHA256HashBase64;

                if (obj.Dir) {
                    bean.objectType = "directory";
                    bean.mtime = -1;
                    bean.size = 0;
                } else {
                    bean.objectType = "file";
                    bean.mtime = BasicUtils.FromUtcTicksToSecondsSince1970(obj.ModifiedTime);
                    bean.mtime = bean.mtime < 0 ? 0 : bean.mtime;
                    bean.size = obj.Size;
                }
                return bean;
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        private class ListDirResult {
            [JsonProperty]
            public RenleniaObjectBean dirObject;
            [JsonProperty]
            public List<RenleniaObjectBean> contents;
            [JsonProperty]
            public bool isSyncing;
            private ListDirResult() {}
            public ListDirResult(RenleniaObjectBean dirObject, List<RenleniaObjectBean> contents, bool isSyncing) {
                this.dirObject = dirObject;
                this.contents = contents;
                this.isSyncing = isSyncing;
            }

            public byte[] Serialize() {
                string resultJson = JsonUtils.SerializeObject(this);
                return StringUtils.StringToUTF8Bytes(resultJson);
            }
        }
        public override void Process() {
            ListDirParams reqParams = ListDirParams.Deserialize(RequestHeader.MsgBytes);
            log.DebugFormat("Get ListDirRequest with path {0} for {1}", reqParams.path, TcpClient.Client.RemoteEndPoint);
            RenleniaPath dirPath = GetDirPath(reqParams);
            ListDirResult listResult = ListDirectory(dirPath);
            NetworkStream networkStream = TcpClient.GetStream();
            // A null listing means the path has no local record.
            if (listResult != null) {
                NSSandboxContext sandboxCtx = RequestHeader.SandboxContext;
                byte[] sessionKeyBytes = sandboxCtx.LANSyncAES128Key;
                byte[] ivBytes = RequestHeader.Aes128IV;
                byte[] encrypedListResult = listResult.Serialize();
                byte[] resultCiphered = null;
                // The IV from the request is reused for the response, so the peer decrypts with
                // the IV it sent.
                resultCiphered = SyvoNor.Utils.CipherUtils.AES128Encrypt(
                    encrypedListResult, sessionKeyBytes, ivBytes);
                LANSyncHeader.MsgCode msgCode = LANSyncHeader.MsgCode.LIST_DIR_SUCCESS;
                var respParams = new ListDirParams(reqParams.path, encrypedListResult.Length);
                byte[] bodyBytes = respParams.Serialize();
                // The header's body holds the small framed parameters, and the encrypted listing
                // follows it on the stream as a separate write.
                var header = new LANSyncHeader(sandboxCtx, ivBytes, msgCode, 0, bodyBytes);

                byte[] headerBytes = header.Serialize();
                networkStream.Write(headerBytes, 0, headerBytes.Length);
                networkStream.Write(resultCiphered, 0, resultCiphered.Length);
                log.DebugFormat("Respond ListDir successfully to {0}", TcpClient.Client.RemoteEndPoint);
            } else {
                ResponseWithCode(networkStream, LANSyncHeader.MsgCode.LIST_DIR_NOT_FOUND);
                log.DebugFormat("directory {0}" + "is NOT found for peer {1}", dirPath, TcpClient.Client.RemoteEndPoint);
            }

        }

        private RenleniaPath GetDirPath(ListDirParams reqParams) {
            NSSandbox sandbox = RequestHeader.SandboxContext.Name;
            RenleniaPath dirPath = RenleniaPath.FromRenleniaPath(sandbox, reqParams.path);
            return dirPath;
        }

        /// <summary>
        /// A directory counts as syncing when it is the current command's path, or when the runtime
        /// context has it pending or in progress; the flag is sent to the peer with the listing.
        /// </summary>
        private bool IsDirSyncing(RenleniaPath dirPath) {
            ICommand command = RuntimeContext.GetContext().CurrentCommand;
            if (command != null && command.RenleniaPath.Equals(dirPath)) {
                return true;
            }
            if (RuntimeContext.GetContext().HasPendingPath(dirPath)) {
                return true;
            }
            if (RuntimeContext.GetContext().HasSyncingPath(dirPath)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The root is listed without a DB lookup. A non-root path with no record returns null, and
        /// a path that is a file returns its own bean with empty contents.
        /// </summary>
        private ListDirResult ListDirectory(RenleniaPath dirPath) {
            bool dirIsSyncing = IsDirSyncing(dirPath);
            RenleniaObjectBean parent;
            if (dirPath.IsRoot) {
                parent = RenleniaObjectBean.RootObject();
            } else {
                RenleniaObject dirObj = RenleniaObjectDAO.GetObject(dirPath);
                if (dirObj == null) {
                    return null;
                }
                parent = RenleniaObjectBean.FromObject(dirObj);
                if (!dirObj.Dir) {
                    return new ListDirResult(parent, new List<RenleniaObjectBean>(), dirIsSyncing);
                }
            }

            List<RenleniaObject> contents = RenleniaObjectDAO.GetSubRenleniaObjects(dirPath);
            List<RenleniaObjectBean> beans = new List<RenleniaObjectBean>(contents.Count);
            foreach (RenleniaObject obj in contents) {
                beans.Add(RenleniaObjectBean.FromObject(obj));
            }
            return new ListDirResult(parent, beans, dirIsSyncing);
        }

        /// <summary>
        /// Sends only a header, with no body, reusing the request's sandbox and IV.
        /// </summary>
        private void ResponseWithCode(NetworkStream networkStream, LANSyncHeader.MsgCode code) {
            LANSyncHeader seq = new LANSyncHeader(
                RequestHeader.SandboxContext,
                RequestHeader.Aes128IV, code, 0);
            byte[] bytes = seq.Serialize();
            networkStream.Write(bytes, 0, bytes.Length);
        }
    }
}
