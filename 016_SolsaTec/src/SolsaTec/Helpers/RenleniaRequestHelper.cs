/*
 * Wraps each client-to-server operation in a static call: it builds a RenleniaRequest, sends it
 * through RenleniaNetManager, checks the status code, and decodes either one JSON object or
 * line-delimited JSON records. The operations are login and signup, metadata writes, object, block
 * and block-list uploads, downloads, long polling, event and directory paging, sharing, and
 * sync-folder management. Upload and download bodies pass through WrapByMeterAndLimiter, which
 * stacks a rate-limiting stream over a byte-counting stream. These share the runtime context's
 * traffic meter and counters and the rate limiter from EtpConfig. Many calls attach the header
 * built by GetAuthorizationHeader from the context's user name, machine name and session token.
 * Paged calls keep requesting while the response carries an x-more-data header, and GetUserInfo
 * keeps a static first-call flag.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SyvoNor.Utils;
using System.Text;
using System.IO;
using SolsaTec.Context;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.LongPolling;
using SolsaTec.Exe.Downstream;
using SolsaTec.Common;
using SolsaTec.ContextMenuHandle.ResourceShare;
using SolsaTec.GUI;
using System.IO.Compression;
using System.Runtime.InteropServices;

using SolsaTec.Commands;
using PublishedObjectInfo = SolsaTec.Common.PublishedObjectInfo;
namespace SolsaTec.Helpers
{
    /// <summary>
    /// Holds only static members plus two nested stream wrappers; the one piece of mutable static
    /// state is userInfoGot, which is process-wide and shared by all callers.
    /// </summary>
    class RenleniaRequestHelper
    {
        /// <summary>
        /// Every debug message in this class is built inside an IsDebugEnabled check, so the string
        /// concatenation costs nothing when debug logging is off.
        /// </summary>
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(RenleniaRequestHelper));

        /// <summary>
        /// Forwards every Stream member to the wrapped stream and adds each transferred byte to the
        /// runtime context's upstream or downstream counter. The constructor starts the traffic
        /// rate meter and Dispose pauses it, so every instance must be disposed to keep those calls
        /// paired.
        /// </summary>
        public sealed class MeterStream : Stream
        {
            /// <summary>
            /// The wrapped stream; every override delegates to it, and it is disposed along with
            /// this wrapper when Dispose runs with disposing set to true.
            /// </summary>
            private Stream stream;
            /// <summary>
            /// Guards Dispose so a second Dispose call returns at once and PauseTrafficRateMeter is
            /// not called twice for one StartTrafficRateMeter.
            /// </summary>
            private bool bDisposed;
            /// <summary>
            /// Sets the counting direction. When true, the wrapped stream is local data going to
            /// the server, so reads count as upstream and writes as downstream. When false, it is a
            /// server stream, so reads count as downstream and writes as upstream.
            /// </summary>
            private bool bLocalStream;

            public MeterStream(Stream stream, bool bLocalStream)
            {
                this.stream = stream;
                this.bLocalStream = bLocalStream;
                // Paired with PauseTrafficRateMeter in Dispose, so the meter runs only while at
                // least this wrapper is alive and undisposed.
                RuntimeContext.GetContext().StartTrafficRateMeter();
            }

            public override bool CanRead
            {
                get { return stream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return stream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return stream.CanWrite; }
            }

            [ComVisible(false)]
            public override bool CanTimeout
            {
                get { return stream.CanTimeout; }
            }

            [ComVisible(false)]
            public override int ReadTimeout
            {
                set { stream.ReadTimeout = value; }
                get { return stream.ReadTimeout; }
            }

            [ComVisible(false)]
            public override int WriteTimeout
            {
                set { stream.WriteTimeout = value; }
                get { return stream.WriteTimeout; }
            }

            public override void Flush()
            {
                stream.Flush();
            }

            public override long Length
            {
                get { return stream.Length; }
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                return stream.Seek(offset, origin);
            }

            public override void SetLength(long length)
            {
                stream.SetLength(length);
            }

            public override long Position
            {
                set { stream.Position = value; }
                get { return stream.Position; }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Counts the bytes actually returned, not the bytes requested. For example, a
                // request for 4096 that yields 1500 adds 1500, and end of stream returns 0 and
                // adds nothing.
                int n = stream.Read(buffer, offset, count);
                if (!this.bLocalStream)
                {
                    RuntimeContext.GetContext().AddToDownstreamByteCounter(n);
                }
                else
                {
                    RuntimeContext.GetContext().AddToUpstreamByteCounter(n);
                }
                return n;
            }

            public override int ReadByte()
            {
                int readByte = stream.ReadByte();
                // ReadByte returns -1 at end of stream, so only a real byte adds one to a counter.
                if (readByte != -1)
                {
                    if (!this.bLocalStream)
                    {
                        RuntimeContext.GetContext().AddToDownstreamByteCounter(1);
                    }
                    else
                    {
                        RuntimeContext.GetContext().AddToUpstreamByteCounter(1);
                    }
                }
                return readByte;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // The count is added only after the inner write returns. If the inner stream
                // throws, the exception skips the counter update and the counters do not include
                // bytes from a failed write.
                stream.Write(buffer, offset, count);
                if (!this.bLocalStream)
                {
                    RuntimeContext.GetContext().AddToUpstreamByteCounter(count);
                }
                else
                {
                    RuntimeContext.GetContext().AddToDownstreamByteCounter(count);
                }
            }

            public override void WriteByte(byte value)
            {
                stream.WriteByte(value);
                if (!this.bLocalStream)
                {
                    RuntimeContext.GetContext().AddToUpstreamByteCounter(1);
                }
                else
                {
                    RuntimeContext.GetContext().AddToDownstreamByteCounter(1);
                }
            }

            /// <summary>
            /// Does its work in nested finally blocks so the meter is paused even if disposing the
            /// inner stream or the base class throws. The inner stream is disposed only when
            /// disposing is true, which is the path Stream.Dispose() and using blocks take.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (bDisposed)
                {
                    return;
                }
                // Set before any work is done, so an exception thrown partway through disposal
                // still leaves later Dispose calls as no-ops.
                bDisposed = true;

                try
                {
                    if (disposing)
                    {
                        stream.Dispose();
                    }
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    finally
                    {
                        RuntimeContext.GetContext().PauseTrafficRateMeter();
                    }
                }
            }

            /// <summary>
            /// Text, equality and hash code all come from the wrapped stream, so the wrapper hashes
            /// like the stream it wraps.
            /// </summary>
            public override string ToString()
            {
                return stream.ToString();
            }

            public override bool Equals(object obj)
            {
                return stream.Equals(obj);
            }

            public override int GetHashCode()
            {
                return stream.GetHashCode();
            }
        }

        /// <summary>
        /// Throttles transfers by taking tokens, one per byte, from the limiter found at
        /// EtpConfig.Instance.TrafficRateLimiter before every read or write. The constructor starts
        /// that limiter and Dispose pauses it. Tokens granted but not used on a read are handed
        /// back.
        /// </summary>
        public sealed class RateLimitStream : Stream
        {
            /// <summary>
            /// The stream being throttled. WrapByMeterAndLimiter passes a MeterStream here, so
            /// throttled bytes are then counted as they pass through.
            /// </summary>
            private Stream stream;
            /// <summary>
            /// Prevents a repeated Dispose from pausing the limiter more than once.
            /// </summary>
            private bool bDisposed;

            public RateLimitStream(Stream stream)
            {
                this.stream = stream;
                // Paired with the Pause call in Dispose; an undisposed instance leaves the limiter
                // started.
                EtpConfig.Instance.TrafficRateLimiter.Start();
            }

            public override bool CanRead
            {
                get { return stream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return stream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return stream.CanWrite; }
            }

            [ComVisible(false)]
            public override bool CanTimeout
            {
                get { return stream.CanTimeout; }
            }

            [ComVisible(false)]
            public override int ReadTimeout
            {
                set { stream.ReadTimeout = value; }
                get { return stream.ReadTimeout; }
            }

            [ComVisible(false)]
            public override int WriteTimeout
            {
                set { stream.WriteTimeout = value; }
                get { return stream.WriteTimeout; }
            }

            public override void Flush()
            {
                stream.Flush();
            }

            public override long Length
            {
                get { return stream.Length; }
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                return stream.Seek(offset, origin);
            }

            public override void SetLength(long length)
            {
                stream.SetLength(length);
            }

            public override long Position
            {
                set { stream.Position = value; }
                get { return stream.Position; }
            }

            /// <summary>
            /// Keeps reading until the caller's whole count is filled or the inner stream hits end
            /// of stream. Each pass reads at most the number of tokens the limiter grants. Example:
            /// count 10000 and grants of 4096, 4096 and 2904 that read 4096, then 3000 (1096 handed
            /// back), then 0. The final 2904 tokens are handed back and the method returns 7096.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                TrafficRateLimiter limiter = EtpConfig.Instance.TrafficRateLimiter;
                int totalRead = 0;
                while (count > 0)
                {
                    // The grant is cast to int and used as the upper bound for this pass, so a
                    // grant smaller than count yields a short chunk and another pass of the loop.
                    int maxToRead = (int)limiter.AllocateTokens(count);

                    int numRead = this.stream.Read(buffer, offset, maxToRead);
                    // Zero bytes means end of stream, so nothing from this grant was used. The
                    // whole grant is returned, and the method returns what has been read so far,
                    // which can be 0.
                    if (numRead == 0)
                    {
                        limiter.ReturnTokens(maxToRead);
                        return totalRead;
                    }

                    totalRead += numRead;
                    count -= numRead;
                    offset += numRead;

                    // A short read used fewer tokens than granted; the surplus goes back so other
                    // transfers sharing the limiter can use it.
                    if (numRead < maxToRead)
                    {
                        limiter.ReturnTokens(maxToRead - numRead);
                    }
                }
                return totalRead;
            }

            public override int ReadByte()
            {
                TrafficRateLimiter limiter = EtpConfig.Instance.TrafficRateLimiter;
                // Takes one token for the single byte and returns it if the inner stream is
                // already at end of stream.
                limiter.AllocateTokens(1);

                int numRead = this.stream.ReadByte();
                if (numRead == -1)
                {
                    limiter.ReturnTokens(1);
                }
                return numRead;
            }

            /// <summary>
            /// Splits the buffer into chunks sized by each grant and writes each chunk fully, so no
            /// tokens are ever handed back. Example: count 10000 with grants of 4096, 4096 and 1808
            /// gives three inner writes at offsets 0, 4096 and 8192.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                TrafficRateLimiter limiter = EtpConfig.Instance.TrafficRateLimiter;

                while (count > 0)
                {
                    int maxToWrite = (int)limiter.AllocateTokens(count);

                    this.stream.Write(buffer, offset, maxToWrite);

                    offset += maxToWrite;
                    count -= maxToWrite;
                }
            }

            /// <summary>
            /// One token is taken per byte written.
            /// </summary>
            public override void WriteByte(byte value)
            {
                TrafficRateLimiter limiter = EtpConfig.Instance.TrafficRateLimiter;
                limiter.AllocateTokens(1);

                this.stream.WriteByte(value);
            }

            /// <summary>
            /// Disposing this wrapper disposes the MeterStream beneath it first, which pauses the
            /// traffic meter. Only then is the limiter paused, in the innermost finally, so the
            /// pause happens even if inner disposal throws.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (bDisposed)
                {
                    return;
                }
                bDisposed = true;

                try
                {
                    if (disposing)
                    {
                        stream.Dispose();
                    }
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    finally
                    {
                        EtpConfig.Instance.TrafficRateLimiter.Pause();
                    }
                }
            }

            public override string ToString()
            {
                return stream.ToString();
            }

            public override bool Equals(object obj)
            {
                return stream.Equals(obj);
            }

            public override int GetHashCode()
            {
                return stream.GetHashCode();
            }
        }

        /// <summary>
        /// False until the first GetUserInfo call completes successfully. It is passed to the
        /// request builder so the first user-info request of the process can differ from later
        /// ones.
        /// </summary>
        private static bool userInfoGot;

        /// <summary>
        /// Sends the login request without an authorization header and with a freshly built
        /// CaptchaInfo. The status is checked against 200 before the body is decoded into
        /// UserLoginResponse, and the using block disposes the response once decoding is done.
        /// </summary>
        public static UserLoginResponse UserLogin(String userName, 
                  String password,
                  String passcode)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("UserLogin: userName = " + userName);
            }

            UserLoginResponse response = null;
            // The variable is a login request built from the three credentials; the passcode is
            // forwarded to the request builder as given.
            RenleniaRequest getLogin = RenleniaRequest.MakeLoginRequest(userName,
            	password, passcode, new CaptchaInfo()); 
            using (HttpWebResponse res = RenleniaNetManager.SendHttpRequest(getLogin))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK,
                        res.StatusCode,
                        getLogin);
                response = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserLoginResponse>(res);
            }
            return response;
        }

        /// <summary>
        /// Returns the Token field of the signup response, held in a variable called status. The
        /// two trailing builder arguments are passed as null.
        /// </summary>
        public static String UserSignup(String userName, String password, 
            String nickName)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("UserSignup: userName = " + userName
                        + " nickName = "
                        + nickName);
            }

            String status = null;
            RenleniaRequest getLogin = RenleniaRequest.MakeSignupRequest(userName, password,
                nickName, null, null);
            using (HttpWebResponse res = RenleniaNetManager.SendHttpRequest(getLogin))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK,
                        res.StatusCode,
                        getLogin);
                UserSignupResponse response = RenleniaNetManager.RetrieveJsonObjectFromResponse<UserSignupResponse>(res);
                status = response.Token;
            }
            return status;
        }

        /// <summary>
        /// Records a new file on the server as an "add" of type "file" and returns the path with
        /// the version the server assigned. The file content must be named by exactly one of a
        /// block-list name or a full-object name.
        /// </summary>
        public static UpdateMetaDataResult CreateFile(CreateFileParam param)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CreateFile: renleniaPath = " + param.path
                            + ", blockListNameBase64 = "
                            + param.blockListNameBase64
                            + ", fullObjectNameBase64 = "
                            + param.fullObjectNameBase64
                            + ", compressible = "
                            + param.compressible);
            }

            // Counts the content names that are set. One is accepted; none (0) or both (2) throws
            // ArgumentNullException. Example: block list set and full object null gives 0+1...
            // rather 1+0 = 1 and passes, while both set gives 2 and throws.
            int count = (param.blockListNameBase64 == null ? 0 : 1)
                + (param.fullObjectNameBase64 == null ? 0 : 1);
            if (count != 1)
            {
                throw new ArgumentNullException("Only one of these 2 data parameters cannot be null. And  at lease one of them cannot be null.");
            }

            RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(
                    new WriteMetaDataParams
                    {
                        blockListNameBase64 = param.blockListNameBase64,
                        compressible = param.compressible,
                        fullObjectNameBase64 = param.fullObjectNameBase64,
                        renleniaPath = param.path,
                        sha256HashBase64 = param.hashBase64,
                        size = param.size,
                        objectType = "file",
                        operation = "add",
                        exAttr = param.exAttr
                    },
                    GetAuthorizationHeader());

            // The version comes from the server's UpdateResponse through WriteObjectMetaData, not
            // from the parameters.
            return new UpdateMetaDataResult
            {
                path = param.path,
                version = WriteObjectMetaData(request)
            };
        }

        /// <summary>
        /// Does the same exactly-one content check as the other CreateFile overload. It targets a
        /// sandbox by identifier and converts the string path to UTF-8 bytes with
        /// RenleniaPathHelper. The version returned by the server is discarded.
        /// </summary>
        public static void CreateFile(SandboxIdentifier identifier, string nsPath,
                string blockListName, string fullObjectName,
                bool compressible, string sha256Hash, long size,
                ExAttribute exAttr)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CreateFile: renleniaPath = " + nsPath
                            + ", blockListNameBase64 = "
                            + blockListName
                            + ", fullObjectNameBase64 = "
                            + fullObjectName
                            + ", compressible = "
                            + compressible);
            }

            // Same rule as above: exactly one of blockListName and fullObjectName may be non-null,
            // otherwise ArgumentNullException.
            int count = (blockListName == null ? 0 : 1)
                + (fullObjectName == null ? 0 : 1);
            if (count != 1)
            {
                throw new ArgumentNullException("Only one of these 2 data parameters cannot be null. And  at lease one of them cannot be null.");
            }

            var entity = new RenleniaRequest.CreateFileRequestEntity();
            entity.blockList = blockListName;
            entity.compressible = compressible;
            entity.fullObject = fullObjectName;
            // The entity carries the path as UTF-8 bytes, not as a string.
            entity.path = RenleniaPathHelper.ToRenleniaPathUTF8Bytes(nsPath);
            entity.hash = sha256Hash;
            entity.size = size;
            entity.objectType = "file";
            entity.operation = "add";
            entity.exAttr = exAttr;

            RenleniaRequest request = RenleniaRequest.MakeUploadFileRequest(
                    entity,
                    identifier, 
                    GetAuthorizationHeader());

            WriteObjectMetaData(request);
        }

		/// <summary>
		/// Convenience form that creates the directory with no extra attributes.
		/// </summary>
		public static UpdateMetaDataResult CreateDirectory(RenleniaPath path)
		{
			return CreateDirectory(path, null);
		}

        /// <summary>
        /// Sends an "add" of type "directory" with only the path and optional extra attributes. No
        /// hash, size or version is sent, and the returned version is the one the server assigns.
        /// </summary>
        public static UpdateMetaDataResult CreateDirectory(RenleniaPath path, 
        		ExAttribute exAttr)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CreateDirectory: renleniaPath = " + path);
            }

            RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(
                    new WriteMetaDataParams
                    {
                        renleniaPath = path,
                        operation = "add",
                        objectType = "directory",
                        exAttr = exAttr
                    }, GetAuthorizationHeader());

            return  new UpdateMetaDataResult
                {
                    path = path,
                    version = WriteObjectMetaData(request)
                };
        }

        /// <summary>
        /// Sandbox-identifier form of directory creation. The path is encoded to UTF-8 bytes, and
        /// the server's version is discarded.
        /// </summary>
        public static void CreateDirectory(SandboxIdentifier identifier,
                string nsPath, ExAttribute exAttr)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CreateDirectory: renleniaPath = " + nsPath);
            }

            var entity = new RenleniaRequest.CreateDirectoryRequestEntity();
            entity.path = RenleniaPathHelper.ToRenleniaPathUTF8Bytes(nsPath);
            entity.operation = "add";
            entity.objectType = "directory";
            entity.exAttr = exAttr;

            RenleniaRequest request = RenleniaRequest
                    .MakeCreateDirectoryRequest(
                            entity, 
                            identifier,
                            GetAuthorizationHeader());

            WriteObjectMetaData(request);
        }

        /// <summary>
        /// Records new content for an existing file as an "edit" at the path of param.oldObject.
        /// The version sent is whatever the caller put in newVersion; this method does not compute
        /// it.
        /// </summary>
        public static UpdateMetaDataResult ModifyFile(ModifyFileParam param)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ModifyFile: renleniaPath = "
                            + param.oldObject.NsPath
                            + ", blockListNameBase64 = "
                            + param.blockListNameBase64
                            + ", fullObjectNameBase64 = "
                            + param.fullObjectNameBase64
                            + ", deltaObjectNameBase64 = "
                            + param.deltaObjectNameBase64 + ", newVersion = "
                            + param.newVersion + ", compressible = "
                            + param.compressible);
            }

            // Exactly one of the three content names may be set. Example: delta only gives 1 and
            // passes; full plus delta gives 2 and throws ArgumentNullException.
            int count = (param.blockListNameBase64 == null ? 0 : 1)
                + (param.fullObjectNameBase64 == null ? 0 : 1)
                + (param.deltaObjectNameBase64 == null ? 0 : 1);
            if (count != 1)
            {
                throw new ArgumentNullException("Only one of these 3 data parameters cannot be null, and  must not be null.");
            }

            RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(
                        new WriteMetaDataParams
                        {
                            objectType = "file",
                            operation = "edit",
                            renleniaPath = param.oldObject.NsPath,
                            sha256HashBase64 = param.hashBase64,
                            size = param.size,
                            version = param.newVersion,
                            compressible = param.compressible,
                            blockListNameBase64 = param.blockListNameBase64,
                            fullObjectNameBase64 = param.fullObjectNameBase64,
                            deltaObjectNameBase64 = param.deltaObjectNameBase64,
                            exAttr = param.exAttr
                        }, GetAuthorizationHeader());

            return new UpdateMetaDataResult
                {
                    path = param.oldObject.NsPath,
                    version = WriteObjectMetaData(request)
                };
        }

        /// <summary>
        /// Sends a "rename" or "move" that depends only on isRename, from oldObject.NsPath to
        /// newRenleniaPath, always with type "file". The version sent is one more than the old
        /// object's version; for example, old version 7 sends 8. The result carries whatever
        /// version the server returns.
        /// </summary>
        public static UpdateMetaDataResult RenameOrMoveFile(RenleniaPath newRenleniaPath,
                RenleniaObject oldObject, bool isRename)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("RenameOrMoveFile: newRenleniaPath = " + newRenleniaPath
                            + ", oldObject = " + oldObject + ", isRename = "
                            + isRename);
            }

            RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(
                        new WriteMetaDataParams
                        {
                            renleniaPath = newRenleniaPath,
                            origRenleniaPath = oldObject.NsPath,
                            objectType = "file",
                            operation = 
                                    (isRename ? 
                                            "rename" 
                                            : "move"),
                            version = oldObject.Version + 1
                        }, GetAuthorizationHeader());

            return new UpdateMetaDataResult
                {
                    path = newRenleniaPath,
                    version = WriteObjectMetaData(request)
                };
        }

        /// <summary>
        /// Copies oldObject to newRenleniaPath. Unlike rename and delete, the old version is sent
        /// unchanged rather than plus one.
        /// </summary>
        public static UpdateMetaDataResult CopyFile(RenleniaPath newRenleniaPath,
                RenleniaObject oldObject)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CopyFIle: newRenleniaPath = " + newRenleniaPath
                            + ", oldObject = " + oldObject);
            }

            RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(
                    new WriteMetaDataParams
                    {
                        renleniaPath = newRenleniaPath,
                        origRenleniaPath = oldObject.NsPath,
                        objectType = "file",
                        operation = "copy",
                        version = oldObject.Version
                    }, GetAuthorizationHeader());

            return new UpdateMetaDataResult
                {
                    path = newRenleniaPath,
                    version = WriteObjectMetaData(request)
                };
        }

        /// <summary>
        /// Returns false only for a 404 whose error code is "BlockListNotFound"; CheckIsExists
        /// decides this.
        /// </summary>
        public static bool CheckBlockListExists(String blockListNameBase64)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CheckBlockListExists: blockListNameBase64 = " + blockListNameBase64);
            }
            RenleniaRequest request = RenleniaRequest.MakeCheckBlockListRequest(blockListNameBase64,
                    GetAuthorizationHeader());
            return CheckIsExists(request, true);
        }

        /// <summary>
        /// Returns false only for a 404 whose error code is "BlockNotFound".
        /// </summary>
        public static bool CheckBlockExists(string blockNameBase64)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("CheckBlockExists: blockNameBase64 = " + blockNameBase64);
            }
            RenleniaRequest request = RenleniaRequest.MakeCheckBlockRequest(blockNameBase64,
                    GetAuthorizationHeader());
            return CheckIsExists(request, false);
        }

        /// <summary>
        /// The stream is wrapped with localStream true, so bytes read from it for sending count as
        /// upstream and pass through the shared rate limiter. Returns the object name from the
        /// server's response.
        /// </summary>
        public static String UploadMMediaFile(SandboxIdentifier identifier,
                    Stream stream, long size, string urlSafeBase64BlockListName)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Upload multi-media object: size = " + size + " identifier = " + identifier);
            }

            RenleniaRequest request = RenleniaRequest.MakeStoreMMediaObjectRequest(identifier,
                        WrapByMeterAndLimiter(stream, true), size, urlSafeBase64BlockListName,
                         GetAuthorizationHeader());

            return UploadObject(request);
        }

        /// <summary>
        /// Both size and bytesInStream are forwarded unchanged to the request builder along with
        /// the compression method and checksum. The stream is metered as upstream and rate limited,
        /// and the method returns the server-assigned object name.
        /// </summary>
        public static String UploadFullObject(SandboxIdentifier identifier,
                    Stream stream, long size, long bytesInStream, 
                    CompressionMethod method, String urlSafeBase64Md5sum)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Upload full object: size = " + size
                            + " bytesInStream = " + bytesInStream 
                            + " identifier = " + identifier);
            }

            RenleniaRequest request = RenleniaRequest.MakeStoreFullObjectRequest(identifier,
                        WrapByMeterAndLimiter(stream, true), method, size,
                        bytesInStream, urlSafeBase64Md5sum,
                         GetAuthorizationHeader());

            return UploadObject(request);
        }

        /// <summary>
        /// Same flow as UploadFullObject but builds a delta-object store request; the result is the
        /// name the server gives the stored delta.
        /// </summary>
        public static String UploadDeltaObject(SandboxIdentifier identifier,
                Stream stream, long size, long bytesInStream, 
                CompressionMethod method, String urlSafeBase64Md5sum)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Upload delta object: size = " + size
                            + " bytesInStream = " + bytesInStream
                            + " identifier = " + identifier);
            }

            RenleniaRequest request = RenleniaRequest.MakeStoreDeltaObjectRequest(
                        identifier, 
                        WrapByMeterAndLimiter(stream, true), method, 
                        size,
                        bytesInStream, urlSafeBase64Md5sum,
                         GetAuthorizationHeader());
            return UploadObject(request);
        }

        /// <summary>
        /// Uploads one block from a stream the caller has already opened. The body is metered and
        /// limited as upstream, and SendNoResponseEntityRequest is used because no response body is
        /// expected.
        /// </summary>
        public static void UploadBlock(Stream openedStream, long bytesInStream,
                String blockNameURLSafeBase64, CompressionMethod method)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("UploadBlock: streamOutputCount = " + bytesInStream
                            + ", blockNameURLSafeBase64 = "
                            + blockNameURLSafeBase64);
            }

            RenleniaRequest request = RenleniaRequest.MakeStoreBlockRequest(blockNameURLSafeBase64,
                        WrapByMeterAndLimiter(openedStream, true), method,
                        bytesInStream, GetAuthorizationHeader());

            RenleniaNetManager.SendNoResponseEntityRequest(request);
        }

        /// <summary>
        /// Stores the block-list text under its URL-safe Base64 name; no response body is read.
        /// </summary>
        public static void UploadBlockList(String blockList,
                    String blockListNameURLSafeBase64)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("UploadBlockList: blockList = " + blockList
                            + "blockListNameURLSafeBase64 = " + blockListNameURLSafeBase64);
            }

            RenleniaRequest request = RenleniaRequest.MakeStoreBlockListRequest(
                        blockListNameURLSafeBase64, blockList,
                        GetAuthorizationHeader());

            RenleniaNetManager.SendNoResponseEntityRequest(request);
        }

        /// <summary>
        /// Sends a "delete" whose type comes from the object's Dir flag and whose version is the
        /// old version plus one. For example, a directory at version 3 is sent as "directory" with
        /// version 4.
        /// </summary>
        public static void DeleteObject(RenleniaObject toBeDeletedObject)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("DeleteObject: toBeDeletedObject = "
                        + toBeDeletedObject);
            }

            RenleniaRequest request = RenleniaRequest.MakeWriteObjectMetaRequest(
                        new WriteMetaDataParams
                        {
                            renleniaPath = toBeDeletedObject.NsPath,
                            objectType = toBeDeletedObject.Dir 
                                    ? "directory"
                                    : "file",
                            operation = "delete",
                            version = toBeDeletedObject.Version + 1
                        }, GetAuthorizationHeader());

            WriteObjectMetaData(request);
        }

        /// <summary>
        /// acceptDeltaStream is both input and output. On entry it says whether a delta may be
        /// returned; on return it says whether the server actually sent one, based on the content
        /// type. On success the response stays open, so the returned stream is the caller's only
        /// handle to it and must be disposed.
        /// </summary>
        public static Stream DownloadFile(RenleniaPath path, long oldVersion,
                long newVersion, ref bool acceptDeltaStream, GetRange range)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadFile:  renleniaPath = " + path
                            + " oldVersion = " + oldVersion + " newVersion = "
                            + newVersion + " bDeltaStream = "
                            + acceptDeltaStream);
            }

            // The builder receives newVersion before oldVersion, the reverse of this method's
            // parameter order.
            RenleniaRequest request = RenleniaRequest.MakeGetObjectRequest(path, newVersion,
                    oldVersion, acceptDeltaStream, range, false,
                    GetAuthorizationHeader());

            HttpWebResponse response =  RenleniaNetManager.SendHttpRequest(request);
            bool returnSuccess = false;
            try
            {
                // The content type is examined before the status code is confirmed. A delta stream
                // the caller did not accept is rejected with ServerException even when the status
                // is 200.
                String contentType = response.ContentType;
                if (contentType != null
                        && contentType
                                .Equals(RenleniaRequest.CONTENT_TYPE_DELTA_STREAM))
                {
                    if (!acceptDeltaStream)
                    {
                        throw new ServerException(
                                "We set acceptDeltaStream as false but the server still returns delta stream to us");
                    }
                    else
                    {
                        acceptDeltaStream = true;
                    }
                }
                else
                {
                    // Any other content type, including a missing one, clears the flag so the
                    // caller treats the body as a full object.
                    acceptDeltaStream = false;
                }

                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

                // Builds a stack of layers: the timeout-safe response stream, then a GZipStream
                // only when Content-Encoding is gzip, then the limiter and meter with localStream
                // false. Reads from the result therefore count as downstream.
                bool bIsCompressed = RenleniaRequestHelper.IsResponseCompressed(response);
                Stream compressAdaptStream = new RenleniaNetManager.ReadWriteTimeoutSafeStream(
                              response.GetResponseStream());
                compressAdaptStream = bIsCompressed ? new GZipStream(compressAdaptStream,
                              CompressionMode.Decompress) : compressAdaptStream;

                // Set only after every wrapper has been built. Any exception before this point
                // leaves it false, and the finally block closes the response.
                returnSuccess = true;
                return WrapByMeterAndLimiter(compressAdaptStream, false);
            }
            finally
            {
                if (!returnSuccess)
                {
                    // do not forget to close response when exception is thrown
                    response.Close();
                }
            }
        }

		/// <summary>
		/// Long-polls without an authorization header, sending the local IP, the per-channel
		/// polling contexts and the machine name. A 304 returns the shared NoMoreChangeResopnse
		/// value. Otherwise it requires a 200 and validates each channel before returning.
		/// </summary>
		public static PollingResponse Polling(IPAddress localIP,
                Dictionary<String, PollingContext> pollingCtx)
		{
            String machineName = RuntimeContext.GetContext().MachineName;
			if (log.IsDebugEnabled)
			{
				log.Debug("Long Polling:  localIP = " + localIP
						+ " cxt = " + pollingCtx
                        + " machineName = " + machineName
						);
			}

			RenleniaRequest request = RenleniaRequest.MakePollingRequest(localIP,
				pollingCtx, machineName);
			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Polling status code: " + response.StatusCode);
				}
				// 304 is the only way "no change" is accepted; it is tested before
				// ConfirmStatusCode so it is not treated as a failure.
				if (response.StatusCode == HttpStatusCode.NotModified)
				{
					return PollingResponse.NoMoreChangeResopnse;
				}

				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
	        			request);

				PollingResponse pollingResponse =
						RenleniaNetManager.RetrieveJsonObjectFromResponse<PollingResponse>(response);
				if (log.IsDebugEnabled)
				{
					log.Debug("The resposne is " + pollingResponse);
				}

				// A 200 body that says not modified, or that has no channels, contradicts the
				// status and is rejected as a server error.
				if (pollingResponse.IsNotModified || pollingResponse.Channels == null ||
						pollingResponse.Channels.Count == 0)
				{
					throw new ServerException("There is no notification message in the response");
				}

				// Each channel must report a notification or new peers. A notification needs a
				// non-empty etag and new peers need a nonzero PeerTs, otherwise ServerException.
				foreach (PollingResponse.ChannelResponse cr in pollingResponse.Channels)
				{
					if (!cr.HasNotification && !cr.HasNewPeers)
					{
						throw new ServerException("Why there is not any notification and peer info");
					}
					if (cr.HasNotification && string.IsNullOrEmpty(cr.NotifyEtag))
					{
						throw new ServerException("There is more change, but the server does not attach etag to it");
					}
					if (cr.HasNewPeers && cr.PeerTs == 0)
					{
						throw new ServerException("There are more peers, but the server does not attach timestamp to it");
					}
				}

				return pollingResponse;
			}
		}

        /// <summary>
        /// Returns the eventId field of the server's reply for the sandbox after confirming a 200.
        /// </summary>
        public static long GetLatestEventId(NSSandbox sandbox)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("GetLatestEventId: sandbox = " + sandbox);
            }

            RenleniaRequest request = RenleniaRequest.MakeGetLatestEventIdRequest(
                    sandbox, GetAuthorizationHeader());

            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                var res = RenleniaNetManager
                        .RetrieveJsonObjectFromResponse<LatestEventIdResponse>(response);
                long eventId = res.eventId;
                if (log.IsDebugEnabled)
                {
                    log.Debug("Latest Event Id is " + eventId);
                }
                return eventId;
            }
        }

		/// <summary>
		/// Locks or unlocks the file at nsPath; the builder's third argument is always false here,
		/// and only the status code is checked.
		/// </summary>
		public static void UpdateFileLock(RenleniaPath nsPath, bool toLock)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("UpdateFileLock: nsPath = {0}, toLock = {1}",
						nsPath, toLock);
			}
			
			RenleniaRequest request = RenleniaRequest.MakeUpdateFileLockRequest(nsPath, toLock, false,
				GetAuthorizationHeader());
			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
	        			request);
			}
		}

        /// <summary>
        /// Sends the unlock request to info.unlockUrl as given, with no authorization header, and
        /// checks only for 200.
        /// </summary>
        public static void UnlockFileForWebEdit(WebEditInfo info)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("UnlockFileForWebEdit: info = {0}",
						info);
			}

            RenleniaRequest request = RenleniaRequest.MakeWebEditUnlockRequest(info.unlockUrl);

			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
	        			request);
			}
	        
        }

		/// <summary>
		/// Keeps, for each path, only the command with the highest event ID, and keeps the input
		/// order. The list must be in ascending event-ID order, and every event ID must be
		/// positive. Example: A@5, B@6, A@9 gives the map A→9, B→6, and the output B@6, A@9.
		/// </summary>
		private static List<DownstreamObjectCommand> DiscardPastVersions(
				List<ServerAppCommand> allCommands)
		{
			var result = new List<DownstreamObjectCommand>(allCommands.Count);

			// build map : renlenia path -> max event ID
			var maxIds = new Dictionary<string, long>();
			// Walking backwards means the first sighting of a path is its last and largest event.
			// Each earlier command for that path must have an ID no greater than it, so the
			// CheckState verifies the ascending order.
			for (int i = allCommands.Count - 1; i >= 0; i--)
			{
				var cmd = allCommands[i];
				Preconditions.CheckArgument(cmd.EventID > 0,
						"{0} is not set event id?", cmd);
				// Paths are keyed by their string form, so distinct RenleniaPath instances with
				// the same text share one entry.
				var path = cmd.RenleniaPath.ToRenleniaPath();
				if (!maxIds.ContainsKey(path))
				{
					maxIds.Add(path, cmd.EventID);
				}
				else
				{
					// accordingly, we are going through the list in REVERSE order
					Preconditions.CheckState(cmd.EventID <= maxIds[path],
							"{0} vs {1}", cmd.EventID, cmd);
				}
			}

			// The forward pass keeps input order. A path with two commands both equal to its
			// maximum ID would keep both.
			foreach (var inputCmd in allCommands)
			{
				var cmd = inputCmd as DownstreamObjectCommand;
                var path = cmd.RenleniaPath.ToRenleniaPath();
                if (cmd.EventID == maxIds[path])
                {
                    result.Add(cmd);
                }
			}

			return result;
		}

        /// <summary>
        /// Fetches all events after latestLocalEventID, page by page. Every fetched event is stored
        /// through EventDAO, and the returned response holds only the newest command per path plus
        /// the last event ID seen. The main form is then notified.
        /// </summary>
        public static DownstreamEventsResponse PollAndSaveEvents(NSSandbox sandbox,
                long latestLocalEventID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("PollEvents: latestLocalEventID = " + latestLocalEventID
                        + " sandbox = " + sandbox);
            }

            long nextEventId = latestLocalEventID;
            long lastEventId;
            // Built once and reused for every page, so all pages of one call carry the same
            // session token.
            String auth = GetAuthorizationHeader();
            bool bMoreData;
            var eventsInfo = new List<ServerAppCommand>();
            do
            {
                RenleniaRequest request = RenleniaRequest.MakeGetEventsRequest(
                        sandbox, nextEventId, auth);

                using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                    RenleniaNetManager.CheckContentTypeIsText(response);

                    // The x-latest-event header becomes both the next page's starting ID and the
                    // final result. Example: start at 100, a page says 250 with x-more-data, and
                    // the next page says 300 without it, so lastEventId is 300. long.Parse throws
                    // if the header is absent.
                    lastEventId = nextEventId = long.Parse(
                            response.Headers.Get("x-latest-event"));
                    // Only the header's presence matters; its value is ignored.
                    bMoreData = (response.Headers.Get("x-more-data") != null);

                    bool bIsCompressed = IsResponseCompressed(response);
                    Stream deCompressStream = bIsCompressed ? new GZipStream(
                            new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()),
                            CompressionMode.Decompress)
                            : new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());

                    // Disposing the reader closes the decompression stream. The outer using then
                    // disposes the response, so both are released per page.
                    using (StreamReader sr = new StreamReader(deCompressStream))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Blank lines between records are skipped; every other line must be
                            // one complete JSON event.
                            if (line == null || line.Length == 0)
                            {
                                continue;
                            }

                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat(
                                        "get json string {0} from server", line);
                            }

                            ServerAppCommand serverCommand = new ServerAppCommand(
                                    sandbox,
                                    JsonUtils
                                            .DeserializeObject<ServerAppCommand.EntityBean>(
                                                    line));
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Get downstream event: " + serverCommand);
                            }

                            eventsInfo.Add(serverCommand);
                        }
                    }
                }
            } while (bMoreData);
           
            if (log.IsDebugEnabled)
            {
                log.Debug("Downstream event response contains "
                            + eventsInfo.Count + " record");
            }

			// Storage receives every event, including superseded versions; filtering applies only
			// to the commands placed in the returned response.
			EventDAO.AddEvents(eventsInfo);
            DownstreamEventsResponse eventResponse = new DownstreamEventsResponse(
                    lastEventId, sandbox);

            eventResponse.AddCommands(DiscardPastVersions(eventsInfo));
			// Asks the main form, by method name, to refresh its recent list after the events have
			// been handed to EventDAO.
			MainFormBridge.Call("AsyncNotifyMainFormUpdateRecentList");
			return eventResponse;
        }

        /// <summary>
        /// Pings the comet sub-server currently held by EndPointMgr.
        /// </summary>
        public static void PingCometServer()
        {
            PingCometServer(EndPointMgr.Instance.CometSubServer);
        }

        /// <summary>
        /// Only 204 No Content counts as success. Any other status, including 200, raises
        /// ConnectionException.
        /// </summary>
        public static void PingCometServer(EpServerInfo host)
        {
            RenleniaRequest request = RenleniaRequest.MakeHttpPingRequest(host);
            using (HttpWebResponse response =  RenleniaNetManager.SendHttpRequest(request))
            {
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    throw new ConnectionException("After sending an request " + request
                            + " server gived a response with return code: " + response.StatusCode);
                }
            }
        }

        /// <summary>
        /// A null or empty Content-Encoding means an uncompressed body. Exactly "gzip" means
        /// compressed, and the comparison is case-sensitive, so any other value, including "GZIP",
        /// throws ApplicationException.
        /// </summary>
        public static bool IsResponseCompressed(HttpWebResponse response)
        {
            if (response.ContentEncoding != null && response.ContentEncoding.Length > 0)
            {
                if (!response.ContentEncoding.Equals("gzip"))
                {
                    throw new ApplicationException("The content encoding method returned by " +
                            "the server is " + response.ContentEncoding 
                            + " we don't support this encoding method");
                }

                if (log.IsDebugEnabled)
                {
                    log.Debug("Compressed object data is received");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches metadata for many paths in batches of 200 per request, one JSON record per line
        /// of each response. The number of records returned may differ from the number of paths
        /// asked for; the final debug log shows both counts.
        /// </summary>
        public static List<DownstreamObjectCommand> BatchGetObjectMetaData(
                NSSandbox sandbox, List<RenleniaPath> paths)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("BatchGetMetaData for " + paths + " sandobx = " + sandbox);
            }

            const int NUM_PATH_PER_REQUEST = 200;

            var result = new List<DownstreamObjectCommand>();
            // Computed once and shared by every batch request of this call.
            String authStr = GetAuthorizationHeader();
            int index = 0;
            while (index < paths.Count)
            {
                // Math.Min trims the final batch. Example: 450 paths give batches starting at 0,
                // 200 and 400 with sizes 200, 200 and 50; the loop stops when index reaches 600.
                List<RenleniaPath> subPaths = paths.GetRange(index,
                        Math.Min(paths.Count - index, NUM_PATH_PER_REQUEST));
                RenleniaRequest request = RenleniaRequest.MakeBatchGetMetaDataRequest(
                        sandbox, subPaths, authStr);

                using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK,
                            response.StatusCode, request);

                    bool bIsCompressed = IsResponseCompressed(response);
                    Stream deCompressStream = bIsCompressed ? new GZipStream(
                            new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()),
                            CompressionMode.Decompress)
                            : new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());

                    using (StreamReader sr = new StreamReader(deCompressStream))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line == null || line.Length == 0)
                            {
                                continue;
                            }

                            DownstreamObjectCommand cmd = new DownstreamObjectCommand(
                                    sandbox,
                                    JsonUtils
                                            .DeserializeObject<SolsaTec.Commands.TimestampedObjectEntityBean>(
                                                    line));
                            result.Add(cmd);
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Received meta data as command" + cmd);
                            }
                        }
                    }
                }

                index += NUM_PATH_PER_REQUEST;
            }
            
            if (log.IsDebugEnabled)
            {
                log.Debug("BatchGetObjectMetaData response contains "
                        + result.Count + " record. While the request count is "
                        + paths.Count);
            }

            return result;
        }

        /// <summary>
        /// Lists the directory, filtered by objectType, as downstream commands. Paging uses the
        /// last received path as the marker for the next request, starting from null. The loop
        /// continues while responses carry x-more-data.
        /// </summary>
        public static List<DownstreamObjectCommand> ListDir(RenleniaPath dir, String objectType)
        {
			if (log.IsDebugEnabled)
			{
				log.Debug("list dir " + dir);
			}

            String authStr = GetAuthorizationHeader();
            RenleniaPath marker = null;
            bool bMoreData;
            var result = new List<DownstreamObjectCommand>();
            do
            {
                RenleniaRequest request = RenleniaRequest.MakeListDirRequest(
                        dir, marker, objectType, authStr);

                using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK,
                            response.StatusCode, request);

                    RenleniaNetManager.CheckContentTypeIsText(response);

                    bMoreData = (response.Headers.Get("x-more-data") != null);

                    bool bIsCompressed = IsResponseCompressed(response);
                    Stream deCompressStream = bIsCompressed ? new GZipStream(
                            new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()),
                            CompressionMode.Decompress)
                            : new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());

                    using (StreamReader sr = new StreamReader(deCompressStream))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line == null || line.Length == 0)
                            {
                                continue;
                            }

                            DownstreamObjectCommand cmd = new DownstreamObjectCommand(
                                    dir.Sandbox,
                                    JsonUtils
                                            .DeserializeObject<SolsaTec.Commands.TimestampedObjectEntityBean>(
                                                    line));
                            result.Add(cmd);
                            // Updated on every line, so after a page the marker is that page's
                            // last entry, where the next request resumes.
                            marker = cmd.RenleniaPath;
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Received downstream command " + cmd);
                            }
                        }
                    }
                }
            } while (bMoreData);
            
            if (log.IsDebugEnabled)
            {
                log.Debug("ListDir response contains " + result.Count
                        + " record");
            }
            return result;
        }

        /// <summary>
        /// String-based form of ListDir for a sandbox identifier. It returns decoded path strings
        /// rather than commands, and it pages with the last path string as the marker.
        /// </summary>
        public static List<String> ListDir(SandboxIdentifier identifier, String dir, String objectType)
        {
			if (log.IsDebugEnabled)
			{
				log.Debug("list dir " + dir);
			}

            String authStr = GetAuthorizationHeader();
            String marker = null;
            bool bMoreData;
            var result = new List<String>();
            do
            {
                RenleniaRequest request = RenleniaRequest.MakeListDirRequest(
                        identifier, dir, marker, objectType, authStr);

                using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK,
                            response.StatusCode, request);

                    RenleniaNetManager.CheckContentTypeIsText(response);

                    bMoreData = (response.Headers.Get("x-more-data") != null);

                    bool bIsCompressed = IsResponseCompressed(response);
                    Stream deCompressStream = bIsCompressed ? new GZipStream(
                            new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()),
                            CompressionMode.Decompress)
                            : new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());

                    using (StreamReader sr = new StreamReader(deCompressStream))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line == null || line.Length == 0)
                            {
                                continue;
                            }

                            // Each line is parsed as a TimestampedObjectEntityBean; only its path
                            // bytes are used, decoded from UTF-8 into the result string.
                            DownstreamObjectEntityBean cmdEntity = JsonUtils
                                            .DeserializeObject<SolsaTec.Commands.TimestampedObjectEntityBean>(
                                                    line);
							String path = StringUtils.UTF8BytesToString(cmdEntity.path);
                            result.Add(path);
                            marker = path;
                            if (log.IsDebugEnabled)
                            {
                                log.Debug("Received downstream command "
                                        + cmdEntity);
                            }
                        }
                    }
                }
            } while (bMoreData);
            
            if (log.IsDebugEnabled)
            {
                log.Debug("ListDir response contains " + result.Count
                        + " dirs");
            }
			return result;
        }

        /// <summary>
        /// Publishes the object with a PublishedObjectInfo built from acl and returns the server's
        /// version of that info.
        /// </summary>
        public static PublishedObjectInfo PublishObject(RenleniaPath renleniaPath,
        		WebACL acl)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Send public object request on " + renleniaPath);
            }
            RenleniaRequest request = RenleniaRequest.MakePublishObjectRequest(renleniaPath,
                    new PublishedObjectInfo(acl), GetAuthorizationHeader());

			PublishedObjectInfo publishedInfo = null;
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
                publishedInfo =
                        RenleniaNetManager.RetrieveJsonObjectFromResponse<PublishedObjectInfo>(response);
            }
			return publishedInfo;
        }

        public static void PublishObjectByEmail(RenleniaPath renleniaPath,
                ICollection<String> recipients, bool ccToMyself,
                String body, ICollection<int> groupIds)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Send public object by email request on " + renleniaPath);
            }

        	// The ACL is fixed by server type rather than taken from the caller: AUTHORIZED on a
        	// private server, PUBLIC otherwise. It is sent as its integer value.
        	WebACL.ACL acl = (EndPointMgr.Instance.IsPrivateServer) ?
			                                         WebACL.ACL.AUTHORIZED : WebACL.ACL.PUBLIC;
            RenleniaRequest request = RenleniaRequest.MakePublishObjectByEmailRequest(
                    renleniaPath,
                    recipients, ccToMyself, body, (int)acl, groupIds,
                    GetAuthorizationHeader());
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
            }
        }

        /// <summary>
        /// The response must be a JSON object whose "versions" key holds the version list. A null
        /// body or a missing key raises ServerException.
        /// </summary>
        public static List<FileVersionObjectInfo> GetFileHistory(
                RenleniaPath renleniaPath)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("get history on " + renleniaPath);
            }
            
            RenleniaRequest request = RenleniaRequest.MakeGetFileHistoryRequest(renleniaPath,
                    GetAuthorizationHeader());

            Dictionary<String, List<FileVersionObjectInfo>> map = null;
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

				map =
				 		RenleniaNetManager.RetrieveJsonObjectFromResponse<Dictionary<String, List<FileVersionObjectInfo>>>(response);
            }
			{
				String VERSION_KEY = "versions";
				if (map != null && map.ContainsKey(VERSION_KEY))
				{
					return map[VERSION_KEY];
				}
				else
				{
					throw new ServerException("Why the response does not contains versions property");
				}
			}
        }

		/// <summary>
		/// Returns the server's published info for the path; debug logging writes it back out as
		/// JSON.
		/// </summary>
		public static PublishedObjectInfo GetPublishedObjectInfo(RenleniaPath renleniaPath)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("Send get published object info request on " + renleniaPath);
			}
			RenleniaRequest request = RenleniaRequest.MakeGetPublishedObjectInfoRequest(
					renleniaPath, GetAuthorizationHeader());
			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
			{
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
						request);
				var result = 
					RenleniaNetManager.RetrieveJsonObjectFromResponse<PublishedObjectInfo>(response);
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("receive {0} ", JsonUtils.SerializeObject(result));
				}
				return result;
			}
		}

        /// <summary>
        /// Fetches the user's profile and runs SanityCheck on it. The runtime context's NickName is
        /// updated only when it differs, and userInfoGot is set on success. If anything throws
        /// before that point, the flag stays false, so the next request is again built as a first
        /// call.
        /// </summary>
        public static UserInfoBean GetUserInfo()
        {
            if (log.IsDebugEnabled)
            {
				log.Debug("GetUserInfo");
			}

            RenleniaRequest request = RenleniaRequest.MakeGetUserInfoRequest(
                    userInfoGot, GetAuthorizationHeader());
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

                UserInfoBean userInfo =
                        RenleniaNetManager.RetrieveJsonObjectFromResponse<UserInfoBean>(response);

                userInfo.SanityCheck();

                String nickName = userInfo.nickName;
                if (!String.Equals(nickName, RuntimeContext.GetContext().NickName))
                {
                    RuntimeContext.GetContext().NickName = nickName;
                }

                if (!userInfoGot)
                {
                    userInfoGot = true;
                }

                return userInfo;
            }
		}

		/// <summary>
		/// Returns the contact list decoded from a 200 response.
		/// </summary>
		public static ContactList GetUserContacts()
		{
			RenleniaRequest request = RenleniaRequest.MakeGetContactsRequest(
					GetAuthorizationHeader());

            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

				var result = 
				 		RenleniaNetManager.RetrieveJsonObjectFromResponse<ContactList>(response);
				return result;
            }
		}

        /// <summary>
        /// Returns the team-group data for the given group ID decoded from a 200 response.
        /// </summary>
        public static TeamGroupsBean BrowseTeamGroups(int gid)
        {
            RenleniaRequest request = RenleniaRequest.MakeGetTeamGroupsRequest(gid,
                   GetAuthorizationHeader());

            TeamGroupsBean bean = null;
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

                bean =
                        RenleniaNetManager.RetrieveJsonObjectFromResponse<TeamGroupsBean>(response);
            }
            return bean;
        }

		/// <summary>
		/// RemoveUnusedData changes the caller's acl object before it is sent. The builder's fourth
		/// argument is false, and the returned folder must report IsOwner, otherwise
		/// ServerException.
		/// </summary>
		public static SandboxInfo CreateSyncFolder(String name, String desc, 
				SandboxACL acl)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("CreateSyncFolder");
			}

			acl.RemoveUnusedData();

			RenleniaRequest request = RenleniaRequest.MakeCreateSyncFolderRequest(
					name, desc, acl, false, GetAuthorizationHeader());

			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

				var result = 
				 		RenleniaNetManager.RetrieveJsonObjectFromResponse<SandboxInfo>(response);
				if (!result.IsOwner)
				{
					throw new ServerException("Why I'm not the owner?");
				}
				return result;
            }
		}

        /// <summary>
        /// Forwards to the six-argument form with a null aclPath.
        /// </summary>
        public static SandboxInfo UpdateSyncFolder(long sandboxId, long sandboxMagic,
                String name, String desc, SandboxACL acl)
        {
            return UpdateSyncFolder(sandboxId, sandboxMagic,
                    name, desc, acl, null);
        }

		/// <summary>
		/// Builds the sandbox identifier from its ID and magic. The caller's acl is changed by
		/// RemoveUnusedData before sending, and the server's updated SandboxInfo is returned.
		/// </summary>
		public static SandboxInfo UpdateSyncFolder(long sandboxId, long sandboxMagic,
				String name, String desc, SandboxACL acl, String aclPath)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("updateSyncFolder: sandboxId = " + sandboxId
						+ ", sandboxMagic = " + sandboxMagic
						+ ", name = " + name
						+ ", desc = " + desc
						+ ", acl = " + acl);
			}

			acl.RemoveUnusedData();

			RenleniaRequest request = RenleniaRequest.MakeUpdateSyncFolderRequest(
					new SandboxIdentifier(sandboxId, sandboxMagic), name, desc, acl,
					GetAuthorizationHeader());

			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

				var result = 
				 		RenleniaNetManager.RetrieveJsonObjectFromResponse<SandboxInfo>(response);
				return result;
            }
		}

		/// <summary>
		/// Returns the folder details for the sandbox named by ID and magic.
		/// </summary>
		public static SyncFolderDetailBean GetSyncFolderDetail(long sandboxId,
				long sandboxMagic)
		{
            if (log.IsDebugEnabled)
            {
                log.Debug("GetSyncFolderDetail");
            }

			RenleniaRequest request = RenleniaRequest.MakeGetSyncFolderDetailRequest(
					new SandboxIdentifier(sandboxId, sandboxMagic), GetAuthorizationHeader());

			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);

				var result = 
				 		RenleniaNetManager.RetrieveJsonObjectFromResponse<SyncFolderDetailBean>(response);
				return result;
            }
		}

		/// <summary>
		/// Returns true once a 200 is confirmed; a failed status goes through ConfirmStatusCode
		/// before the return is reached.
		/// </summary>
		public static bool DeleteSyncFolder(long sandboxId, long sandboxMagic)
		{
			log.Debug("DeleteSyncFolder");
			RenleniaRequest request = RenleniaRequest.MakeDeleteSandboxRequest(
					new SandboxIdentifier(sandboxId, sandboxMagic),
					GetAuthorizationHeader());

			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
            	RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
				return true;
            }
		}

        /// <summary>
        /// Uses the default host (null) and the SSL setting from EtpConfig.
        /// </summary>
        public static EtpConfBean GetEtpCustomizedConf()
        {
            return GetEtpCustomizedConf(null, EtpConfig.Instance.UseSSL);
        }

        /// <summary>
        /// Sent without an authorization header, so it can run before a session exists.
        /// </summary>
        public static EtpConfBean GetEtpCustomizedConf(String host, bool useSssl)
        {
			log.Debug("GetEtpCustomizedConf");
			RenleniaRequest request = RenleniaRequest.MakeGetEtpConfRequest(host, useSssl);

			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
				RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
				var result = 
				 		RenleniaNetManager.RetrieveJsonObjectFromResponse<EtpConfBean>(response);
				return result;
            }
			
        }

        /// <summary>
        /// Requests the web-edit descriptor at the given URL as is, with no authorization header.
        /// </summary>
        public static WebEditInfo GetWebEditInfo(String url)
        {
			log.DebugFormat("get web edit info: {0}", url);
            RenleniaRequest request = RenleniaRequest.MakeGetWebEditInfoRequest(url);
			using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
                var result =
                        RenleniaNetManager.RetrieveJsonObjectFromResponse<WebEditInfo>(response);
                return result;
            }
        }

        /// <summary>
        /// Returns the body of the web-edit download. Unlike DownloadFile, the stream is neither
        /// metered nor rate limited. The caller owns it and closes the response by disposing it.
        /// </summary>
        public static Stream DownloadWebEditFile(String url)
        {
			log.DebugFormat("get web edit file: {0}", url);
            RenleniaRequest request = RenleniaRequest.MakeWebEditDownloadRequest(url);
            HttpWebResponse response = null;
            bool returnSuccess = false;
            try
            {
                response = RenleniaNetManager.SendHttpRequest(request);
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
                Stream stream = new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());
                returnSuccess = true;
                return stream;
            }
            finally
            {
                // The null test covers SendHttpRequest throwing before response is assigned; on
                // success the response is left open for the returned stream.
                if (response != null && !returnSuccess)
                {
                    // do not forget to close response when exception is thrown
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Sends the caller's stream without metering or limiting; only the status code is checked.
        /// </summary>
        public static void UploadWebEditFile(String url, Stream inStream, long length)
        {
            log.Debug("upload web edit file: " + url);

            RenleniaRequest request = RenleniaRequest.MakeWebEditUploadRequest(url, inStream, length);

            using(HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
            }
        }

        /// <summary>
        /// Removes local signature data before the database row. A directory removes its whole
        /// signature directory by path, and a file removes only its own signature file.
        /// </summary>
        public static void DeleteFromLocalDB(RenleniaObject localObject)
        {
            if (localObject.Dir)
            {
                RdiffHelper.DeleteSigDirectory(localObject.NsPath);
            }
            else
            {
                RdiffHelper.DeleteSignatureQuietly(localObject.SigFileAbsolutePath);
            }

            RenleniaObjectDAO.Delete(localObject);
        }

        /// <summary>
        /// Thin pass-through to the DAO's internal insert, with no signature handling.
        /// </summary>
        public static void InsertToLocalDB(RenleniaObject o)
        {
            RenleniaObjectDAO.InsertObjectInternal(o);
        }

        /// <summary>
        /// Cleans up signature data the new record will not reuse, then replaces the row. File to
        /// file with the same signature path keeps the file, while a different or null new path
        /// deletes the old one. Directory to file deletes the signature directory, and directory to
        /// directory touches nothing.
        /// </summary>
        public static void ReplaceDBRecord(RenleniaObject oldObject, RenleniaObject newObject)
        {
            if (!oldObject.Dir)
            {
                string oldSigPath = oldObject.SigFileAbsolutePath;
                string newSigPath = newObject.SigFileAbsolutePath;
                if (oldSigPath != null && (newSigPath == null || !oldSigPath.Equals(newSigPath)))
                {
                    RdiffHelper.DeleteSignatureQuietly(oldSigPath);
                }
            }
            else
            {
                if (!newObject.Dir)
                {
                    RdiffHelper.DeleteSigDirectory(oldObject.NsPath);
                }
            }

            RenleniaObjectDAO.ReplaceObject(oldObject, newObject);
        }

        /// <summary>
        /// Shared by the three object-upload methods: confirms 200 and returns the name field of
        /// the server's reply.
        /// </summary>
        private static String UploadObject(RenleniaRequest request)
        {
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
                ObjectNameResponse result =
                        RenleniaNetManager.RetrieveJsonObjectFromResponse<ObjectNameResponse>(response);
                return result.name;
            }
        }

        /// <summary>
        /// Shared by every metadata write: confirms 200 and returns the version the server
        /// assigned.
        /// </summary>
        private static long WriteObjectMetaData(RenleniaRequest request)
        {
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode,
                        request);
                UpdateResponse result =
                        RenleniaNetManager.RetrieveJsonObjectFromResponse<UpdateResponse>(response);
                return result.version;
            }
        }

        /// <summary>
        /// A request that completes counts as present. A RequestException counts as absent only
        /// when it is a 404 with the expected error code: "BlockListNotFound" for block lists,
        /// "BlockNotFound" for blocks, compared case-sensitively. Other 404 codes, other statuses
        /// and other exception types all propagate.
        /// </summary>
        private static bool CheckIsExists(RenleniaRequest request, bool isBlockList)
        {
            bool bExists = false;
            try
            {
                RenleniaNetManager.SendNoResponseEntityRequest(request);
                bExists = true;
            }
            catch (RequestException e)
            {
                // confirm it is a 404 with error code: blockNotFound or
                // blockListNotFound
                if (e.ReturnCode == HttpStatusCode.NotFound)
                {
                    if (isBlockList ? "BlockListNotFound".Equals(e.ErrorCode)
                            : "BlockNotFound".Equals(e.ErrorCode))
                    {
                        bExists = false;
                    }
                    else
                    {
                        throw e;
                    }
                }
                else
                {
                    throw e;
                }
            }

            return bExists;
        }

        /// <summary>
        /// Builds "Base64(UTF-8 user name)-Base64(UTF-8 machine name):session token" from the
        /// runtime context. With standard Base64, user "ab" and machine "pc" give "YWI=-cGM=:"
        /// followed by the token. It is rebuilt on every call, so it reflects the current session
        /// token.
        /// </summary>
        internal static String GetAuthorizationHeader()
        {
            StringBuilder auth = new StringBuilder();
            auth
                    .Append(StringUtils
                            .BytesToBase64String(StringUtils
                                    .StringToUTF8Bytes(RuntimeContext.GetContext().UserName)));
            auth.Append("-");
            auth
                    .Append(StringUtils
                            .BytesToBase64String(StringUtils
                                    .StringToUTF8Bytes(RuntimeContext.GetContext().MachineName)));
            auth.Append(":");
            auth.Append(RuntimeContext.GetContext().SessionToken);
            return auth.ToString();
        }

        /// <summary>
        /// The limiter sits outside the meter, so data is throttled before it is counted. The meter
        /// starts first, then the limiter. Disposing the returned stream disposes the meter and
        /// then the original stream, pausing the meter before the limiter.
        /// </summary>
        public static Stream WrapByMeterAndLimiter(Stream stream, bool localStream)
        {
            MeterStream meter = new MeterStream(stream, localStream);
            RateLimitStream limiter = new RateLimitStream(meter);
            return limiter;
        }

    }
}
