/*
 * Sends the client's HTTP requests through HttpWebRequest and turns their outcomes into the
 * program's own exceptions and a shared online flag. SendHttpRequest builds a request with
 * NewHttpWebRequest and writes any POST body, either from a byte array or by streaming an opened
 * stream. It then reads the response: network failures go through ThrowConnectionException, which
 * marks the client offline, while HTTP statuses of 400 and above become a RequestException. Each
 * success or server reply sets IsOnline, and a change to online starts a latency probe. Response
 * bodies are read through ReadWriteTimeoutSafeStream so read errors surface the same way, and
 * proxy settings from configuration steer both requests and GetLocalIP.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Resources;
using log4net;
using SolsaTec;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Connection.Shims;
using CancelUploadException = SolsaTec.Exceptions.CancelUploadException;

namespace SolsaTec.Connection
{
    /// <summary>
    /// Every field and method of this class itself is static, so its state lives in _isOnline and
    /// in the process-wide ServicePointManager and WebRequest defaults.
    /// </summary>
    public class RenleniaNetManager
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(RenleniaNetManager));

        private const string CONTENT_TYPE_JSON = "application/json";

        public const string HTTP_CONTENT_JSON = CONTENT_TYPE_JSON;

        public const string HTTP_CONTENT_TEXT = CONTENT_TYPE_TEXT;

        private const string CONTENT_TYPE_TEXT = "text/plain";

        /// <summary>
        /// Built once in the static constructor and sent as the User-Agent of every request.
        /// </summary>
        private static readonly string _useragent;

        /// <summary>
        /// Serializes the certificate install and the error dialog, so concurrent requests that hit
        /// a trust failure run them one at a time.
        /// </summary>
        private static readonly object _sslLock = new object();

        /// <summary>
        /// Holds a ConnectionState as an int so Interlocked can read and swap it; it starts as
        /// Unknown, which IsOnline reports as online.
        /// </summary>
        private static int _isOnline = (int)ConnectionState.Unknown;

        /// <summary>
        /// Read once when the type initializes; InitProxyFromConfigFile and GetLocalIP both consult
        /// this same object.
        /// </summary>
        private static readonly ProxyInfo _proxyInfo = NsConfig.Instance.Proxy;

        /// <summary>
        /// Runs once before the class is first used, and the ServicePointManager settings it makes
        /// apply to every connection in the process.
        /// </summary>
        static RenleniaNetManager()
        {
            string[] strings =
            {
                "Renlenia/ ",
                 Environment.OSVersion.ToString(),
                " .NET CLR/", Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
                " (.NET; "
            };
            // For assembly version 2.1.0 this yields "Renlenia/ " followed by the OS version
            // string, then " .NET CLR/2.1.0 (.NET; ", since ToString(3) keeps only major, minor
            // and build.
            _useragent = String.Concat(strings);
            // Without this, POST bodies would wait for a 100 Continue reply before being sent.
            ServicePointManager.Expect100Continue = false;
            // 连接池大小应大于上传、下载两个线程所需的连接总数
            if (EndPointManager.Instance.IsForeignHost)
            {
                // Foreign hosts get a pool of 64 connections per endpoint, other hosts 4.
                ServicePointManager.DefaultConnectionLimit = 64;
            }
            else
            {
                ServicePointManager.DefaultConnectionLimit = 4;
            }
        }

        /// <summary>
        /// Sets WebRequest.DefaultWebProxy, which any request that does not set its own Proxy uses;
        /// null turns proxying off. Locks on the type object, the same lock GetLocalIP takes while
        /// reading the proxy.
        /// </summary>
        public static void InitProxyFromConfigFile()
        {
            lock (typeof(RenleniaNetManager))
            {
                if (_proxyInfo.IsEnabled)
                {
                    LOG.Info("Enabling proxy...");
                    WebRequest.DefaultWebProxy = _proxyInfo.CreateWebProxy();
                }
                else
                {
                    LOG.Info("No proxy detected");
                    WebRequest.DefaultWebProxy = null;
                }
            }
        }

        /// <summary>
        /// Simply send a http request to server.
        ///
        /// If an exception occurs while sending or receiving,
        /// it will be re-thrown as ConnectionException.
        /// </summary>
        public static HttpWebResponse SendHttpRequest(RenleniaRequest requestInfo)
        {
            // A null proxy leaves the request on WebRequest.DefaultWebProxy.
            return SendHttpRequest(requestInfo, null);
        }

        /// <summary>
        /// As SendHttpRequest(requestInfo), through the given proxy when one is given.
        /// </summary>
        public static HttpWebResponse SendHttpRequest(RenleniaRequest requestInfo, IWebProxy proxy)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Sending " + requestInfo);
            }
            var request = NewHttpWebRequest(requestInfo);
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
            HttpWebResponse response = null;
            try
            {
                // Compared case-sensitively to "POST", as in NewHttpWebRequest, so a body is
                // written only for requests that also got ContentType and ContentLength there.
                if (requestInfo.Method.Equals("POST"))
                {
                    if (requestInfo.Entity != null)
                    {
                        // Writes the whole array in one call, so its length is expected to equal
                        // the ContentLength set in NewHttpWebRequest.
                        using (var output = request.GetRequestStream())
                        {
                            var buffer = requestInfo.Entity;
                            output.Write(buffer, 0, buffer.Length);
                        }
                    }
                    else
                    {
                        /* Because we use the behavior that Content-Length is conveniently 0
                         * when the caller of this method has not set the Content-Length of
                         * request, here we need to explicitly specify WHETHER we will upload
                         * anything later or not. This optimization can remarkably reduce the
                         * number of HTTP connections.
                         */
                        request.AllowWriteStreamBuffering = false;
                        //content-length定义本次请求body体的尺寸
                        var length = requestInfo.ContentLength;
                        // With write buffering off and ContentLength already set, bytes go to the
                        // connection as StreamCopy writes them rather than being held in memory
                        // first.
                        var output = request.GetRequestStream();
                        var succeeded = false;
                        try
                        {
                            //发送数据
                            SetReceiveBufferSizeTo1MIfTooSmall(request);
                            // Copies exactly length bytes from OpenedStream; this method does not
                            // close OpenedStream.
                            IOUtils.StreamCopy(requestInfo.OpenedStream, output, length);
                            succeeded = true;
                        }
                        finally
                        {
                            // On success a failure while closing propagates; after a failed copy
                            // it is only logged, so the copy's own exception is the one that
                            // escapes.
                            if (succeeded)
                            {
                                output.Dispose();
                            }
                            else
                            {
                                // Means that a new exception is propagating
                                try
                                {
                                    output.Dispose();
                                }
                                catch(Exception)
                                {
                                    LOG.Debug("Exception occurred while closing upload stream.");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // on .NET+Mono It is possible that hang after GetResponse because OS' buffer write full
                    // while no one are reading (e.g POST pipeline) so set it to 1M
                    request.ServicePoint.ReceiveBufferSize = 1048576;
                }

                // GetResponse throws a WebException for error statuses, so those are handled in
                // the catch block below rather than here.
                response = (HttpWebResponse)request.GetResponse();
                IsOnline = true;
            }
            catch (WebException webEx)
            {
                // A trust failure means the TLS certificate chain was rejected.
                if (webEx.Status == WebExceptionStatus.TrustFailure)
                {
                    lock (_sslLock)
                    {
                        LOG.Info("SSL Error occurred.");
                        // The dialog appears only when installing the root certificate fails;
                        // pressing OK opens a help link, and in every case the request still fails
                        // with a ConnectionException.
                        if (!TryInstallRootCA())
                        {
                            if (MessageBox.Show(LocalizedResources.SSL_ERROR_MSG, LocalizedResources.TIPS_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                            {
                                WebLinks.OpenHelpLinkF();
                            }
                        }
                    }
                    // Never returns, so none of the branches below run for a trust failure.
                    ThrowConnectionException(webEx);
                }
                //如果Response == null，说明发生了一般的网络问题
                else if (webEx.Response == null ||
                        webEx.Status != WebExceptionStatus.ProtocolError)
                {
                    //此异常不包含response，表示未到达服务器
                    ThrowConnectionException(webEx);
                }
                else
                {
                    /*        //Response不为空且状态码超过200，
                     *        //说明在连接服务器期间发生错误，服务器返回了错误状态码
                     *
                     */
                    response = (HttpWebResponse)webEx.Response;
                    // A protocol error with a response means the server was reached, so the client
                    // counts as online even though the request failed.
                    IsOnline = true;
                    // For example a 404 becomes a RequestException, while a protocol error below
                    // 400 returns the response to the caller.
                    if ((int)response.StatusCode >= 400)
                    {
                        // The finally disposes the response after ParseRequestException has read
                        // its body, even if parsing throws.
                        try
                        {
                            //根据响应内容生成RequestException，之后会抛出该异常
                            var ae = RequestException.ParseRequestException(response);
                            if (LOG.IsDebugEnabled)
                            {
                                LOG.Debug("Detail info for request exception: " + ae);
                            }
                            throw ae;
                        }
                        finally
                        {
                            if (response != null)
                            {
                                ((IDisposable)response).Dispose();
                            }
                        }
                    }
                    // The caller owns the returned response and must dispose it.
                    return response;
                }
            }
            catch (IOException e)
            {
                ThrowConnectionException(e);
            }
            // Reached only after GetResponse succeeded, because ThrowConnectionException never
            // returns.
            return response;
        }

        /// <summary>
        /// Returns whether the root certificate install reported success; on XP or Server 2003
        /// CertUtils installs it directly, otherwise a helper under the install directory is
        /// launched.
        /// </summary>
        private static bool TryInstallRootCA()
        {
            if (BasicUtils.IsXpOrWin2K3)
            {
                return CertUtils.InstallRootCA();
            }
            string exePath = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, StringTable.DecodeString(60481));
            string arguments = StringTable.DecodeString(180488);
            string[] commandLine = { StringTable.DecodeString(3057), StringTable.DecodeString(60512), exePath, arguments };
            // Tries the maintenance service first and falls back to a UAC-elevated start,
            // returning that call's result.
            return ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(exePath, commandLine, arguments, null);
        }

        /// <summary>
        /// .NET when transmission is too slow (especially uploading file by `POST`)
        /// .NET is not have timeout to be established on send a `POST` request
        /// So the GetRequestStream will never throws `WebExceptionStatus.Timeout`
        /// So I just check it and set it to 1M if too small
        /// </summary>
        private static void SetReceiveBufferSizeTo1MIfTooSmall(HttpWebRequest o)
        {
            // Walks private framework members by reflection; if any step yields null the buffer
            // size is left as it is.
            Preconditions.CheckNotNull(o);
            try
            {
                object sp = ReflectionHelper.GetFieldValue(o, "_ServicePoint");
                if (sp != null) {
                    object re = ReflectionHelper.GetPropertyValue(sp, "PrivateRecvBufferSize");
                    if (re != null) {
                        object ifp = ReflectionHelper.GetPropertyValue(re, "_RecvBuffer");
                        if (ifp != null) {
                            int current = (int)ReflectionHelper.GetPropertyValue(ifp, "Info");
                            // For example a current size of 65536 is below 1048576 and is raised
                            // to 1048576, while a larger size is kept.
                            if (current < 1048576) {
                                LOG.Debug("Setting ReceiveBufferSize to 1M which before is " + current);
                                ReflectionHelper.SetPropertyValue(ifp, "Info", 1048576);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any reflection failure, such as a missing member or a failed cast, is only
                // logged so the upload goes ahead with the existing buffer.
                LOG.Warn("Exception occurred while setting buffer size.", e);
            }
        }

        /// <summary>
        /// Copies URL, method, headers, timeouts and, for POST, body metadata from requestInfo onto
        /// a fresh HttpWebRequest.
        /// </summary>
        private static HttpWebRequest NewHttpWebRequest(RenleniaRequest requestInfo)
        {
            // WebRequest.Create returns an HttpWebRequest for http and https URLs; any other
            // scheme makes this cast throw.
            var request = (HttpWebRequest)WebRequest.Create(requestInfo.URL);
            // Every request carries the language code from BasicUtils.LangCode under a header name
            // taken from StringTable.
            request.Headers.Add(StringTable.DecodeString(180753), BasicUtils.LangCode);
            request.Method = requestInfo.Method;
            request.UserAgent = _useragent;
            if (requestInfo.CustomHeaders.Any())
            {
                foreach (var header in requestInfo.CustomHeaders)
                {
                    // Custom headers are added after the fixed one; WebHeaderCollection.Add throws
                    // on a restricted header name.
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            if (requestInfo.ContentEncoding != null)
            {
                if (LOG.IsDebugEnabled)
                {
                    LOG.Debug(StringTable.DecodeString(180784) + requestInfo.ContentEncoding);
                }
                request.Headers.Add(HttpRequestHeader.ContentEncoding, requestInfo.ContentEncoding);
            }
            if (requestInfo.AcceptEncoding != null)
            {
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, requestInfo.AcceptEncoding);
            }
            if (requestInfo.AuthorizationHeader != null)
            {
                request.Headers.Add(HttpRequestHeader.Authorization, requestInfo.AuthorizationHeader);
            }
            // Zero or negative timeouts leave the framework defaults in place.
            if (requestInfo.ReadWriteTimeOut > 0)
            {
                request.ReadWriteTimeout = requestInfo.ReadWriteTimeOut;
            }
            if (requestInfo.Timeout > 0)
            {
                request.Timeout = requestInfo.Timeout;
            }
            if (requestInfo.Method.Equals("POST"))
            {
                request.ContentType = requestInfo.ContentType;
                // For a streamed upload this is the exact byte count SendHttpRequest later copies.
                request.ContentLength = requestInfo.ContentLength;
            }
            return request;
        }

        public static string RetrieveAsString(HttpWebResponseShim response)
        {
            return RetrieveAsString(response.GetResponseStream());
        }

        private static String RetrieveAsString(Stream inputStream)
        {
            // Disposing the reader also disposes the wrapper and thus the response stream, and
            // read failures surface as ConnectionException.
            using (var reader = new StreamReader(new ReadWriteTimeoutSafeStream(inputStream)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// This method first consume http entity(response body) with RetrieveAsString()
        /// and then converts retrieved string to a object of type T using Json.net
        ///
        /// Returned string should have content-type header of (application/json);
        ///
        /// Note: JSON.net will cache types' reflected info in thread safe manner.
        ///
        /// </summary>
        public static T RetrieveJsonObjectFromResponse<T>(HttpWebResponseShim response)
        {
            // A wrong content type throws before any of the body is read.
            CheckContentTypeIsJson(response);
            var content = RetrieveAsString(response.GetResponseStream());
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Receive json: "+content);
            }

            try
            {
                // Parse failures are wrapped in a ServerException that carries the raw text, so an
                // unexpected body can be seen in the error.
                return JsonUtils.DeserializeObject<T>(content);
            }
            catch (Exception e)
            {
                throw new ServerException("Can not parse server's response string: " + content, e);
            }
        }

        /// <summary>
        /// Checks whether response from server is of json type
        /// </summary>
        public static void CheckContentTypeIsJson(HttpWebResponseShim response)
        {
            CheckContent(response, CONTENT_TYPE_JSON);
        }

        public static void CheckContentTypeIsText(HttpWebResponseShim response)
        {
            CheckContent(response, CONTENT_TYPE_TEXT);
        }

        private static void CheckContent(HttpWebResponseShim response, string expectedType)
        {
            // StartsWith lets parameters pass, so "application/json; charset=utf-8" matches the
            // JSON check.
            if (!response.ContentType.StartsWith(expectedType))
            {
                throw new ConnectionException("Response is not +expectedType+ : " + response.ContentType);
            }
        }

        public static bool IsOnline
        {
            get
            {
                // CompareExchange with equal values acts as an atomic read; only Offline yields
                // false, so Unknown and Online both count as online.
                return Interlocked.CompareExchange(ref _isOnline, 0, 0) != (int)ConnectionState.Offline;
            }

            set
            {
                ConnectionState newValue = value ? ConnectionState.Online : ConnectionState.Offline;
                // Exchange returns the old state so the transition can be checked without a lock.
                int sanpshot = Interlocked.Exchange(ref _isOnline, (int)newValue);

                // For example Unknown to Online or Offline to Online starts the latency probe,
                // while Online to Online does nothing.
                if (sanpshot != (int)ConnectionState.Online && newValue == ConnectionState.Online)
                {
                    EndPointManager.Instance.StartLatencyProbe();
                }
            }
        }

        /// <summary>
        /// 所有兼容性处理的入口，捕获异常时尽量保证无处理遗漏。
        /// 帮助抛出自定义异常类型：ConnectionException
        /// 要求e，必须Non-null.
        /// @throws ConnectionException 其余网络异常统一为该异常类型
        /// </summary>
        public static void ThrowConnectionException(Exception e)
        {
            // Always throws, so callers can rely on it not returning.
            if (LOG.IsInfoEnabled)
            {
                LOG.Info("Exception occurred while connecting to server: ", e);
            }
            // Cancellation and pause are rethrown unchanged and leave IsOnline as it was; every
            // other exception sets the client offline before being wrapped.
            if (e is CancelUploadException || e is SyncPausedException)
            {
                throw e;
            }
            //不可控的原因，抛出
            IsOnline = false;
            throw new ConnectionException(e);
        }

        public static void ConfirmStatusCode(HttpStatusCode expectedStatusCode,
                HttpStatusCode statusCode, RenleniaRequest request)
        {
            // Requires an exact match; any other status, including another 2xx, throws a
            // ServerException carrying the status code.
            if (!statusCode.Equals(expectedStatusCode))
            {
                throw new ServerException("DAV request failed:" + request + ", status code=" + statusCode, statusCode);
            }
        }

        public static void SendNoResponseEntityRequest(RenleniaRequest request)
        {
            using (var response = SendHttpRequest(request))
            {
                // Only 204 No Content is accepted; the using block disposes the response on both
                // paths.
                if ((int)response.StatusCode != 204)
                {
                    throw new ServerException("DAV request failed:" + request + ", status code=" + response.StatusCode);
                }
            }
        }

        /// <summary>
        /// This method should only be invoked after connected to the internet.
        /// </summary>
        public static IPAddress GetLocalIP(EpServerInfo info)
        {
            // Returns the local address the operating system picks for a TCP connection to the
            // server, or to the proxy when one is enabled.
            Preconditions.CheckNotNull(info.HostName);
            String serverHost = info.HostName;
            // The scheme is compared case-insensitively; https gives port 443, anything else 80.
            int serverPort = info.ProtoScheme.Equals(ServerEndpoints.HttpsPrefix, StringComparison.InvariantCultureIgnoreCase) ? 443 : 80;
            // Read under the same type lock as InitProxyFromConfigFile, so the proxy host and port
            // are taken together.
            lock (typeof(RenleniaNetManager))
            {
                if (_proxyInfo.IsEnabled)
                {
                    var proxy = _proxyInfo.CreateProxyUri();
                    serverHost = proxy.Host;
                    serverPort = proxy.Port;
                }
            }

            try
            {
                using (var tcpClient = new TcpClient(serverHost, serverPort))
                {
                    // The connection exists only to learn the local endpoint and is closed by the
                    // using block.
                    return new IPAddress(((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.GetAddressBytes());
                }
            }
            catch (SocketException e)
            {
                ThrowConnectionException(e);
                // ThrowConnectionException always throws, but C# cannot tell that the call never
                // returns, so this line gives the path an ending.
                throw new ApplicationException(StringTable.DecodeString(180966));
            }
        }

        /// <summary>
        /// A wrapper of all exception .NET HttpWebReqeust will throw while copying
        /// input stream when issueing a request.
        /// </summary>
        public sealed class ReadWriteTimeoutSafeStream : Stream
        {
            /// <summary>
            /// Makes Dispose idempotent, so the inner stream is disposed only once.
            /// </summary>
            private bool disposed = false;
            private readonly Stream _stream;

            /// <summary>
            /// Wraps a stream so that the WebException and IOException thrown by its reads and
            /// writes become ConnectionException and mark the client offline.
            /// </summary>
            public ReadWriteTimeoutSafeStream(Stream stream)
            {
                _stream = stream;
            }

            public override bool CanRead
            {
                get
                {
                    return _stream.CanRead;
                }
            }

            public override bool CanSeek
            {
                get
                {
                    return _stream.CanSeek;
                }
            }

            public override bool CanWrite
            {
                get
                {
                    return _stream.CanWrite;
                }
            }

            [System.Runtime.InteropServices.ComVisibleAttribute(false)]
            public override bool CanTimeout
            {
                get
                {
                    return _stream.CanTimeout;
                }
            }

            [System.Runtime.InteropServices.ComVisibleAttribute(false)]
            public override int ReadTimeout
            {
                get
                {
                    return _stream.ReadTimeout;
                }

                set
                {
                    _stream.ReadTimeout = value;
                }
            }

            [System.Runtime.InteropServices.ComVisibleAttribute(false)]
            public override int WriteTimeout
            {
                get
                {
                    return _stream.WriteTimeout;
                }

                set
                {
                    _stream.WriteTimeout = value;
                }
            }

            public override void Flush()
            {
                _stream.Flush();
            }

            public override long Length
            {
                get
                {
                    return _stream.Length;
                }
            }

            /// <summary>
            /// Not used
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long length)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not used
            /// </summary>
            public override long Position
            {
                get
                {
                    throw new NotSupportedException();
                }

                set
                {
                    throw new NotSupportedException();
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                try
                {
                    // Delegates to the inner stream; only the two exception types below are
                    // translated, others pass through unchanged.
                    return _stream.Read(buffer, offset, count);
                }
                catch (WebException e)
                {
                    ThrowConnectionException(e);
                }
                catch (IOException e)
                {
                    ThrowConnectionException(e);
                }
                // Never reached, because ThrowConnectionException always throws.
                return -1;
            }

            public override int ReadByte()
            {
                try
                {
                    return _stream.ReadByte();
                }
                catch (WebException e)
                {
                    ThrowConnectionException(e);
                }
                catch (IOException e)
                {
                    ThrowConnectionException(e);
                }
                return -1;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                try
                {
                    _stream.Write(buffer, offset, count);
                }
                catch (WebException e)
                {
                    ThrowConnectionException(e);
                }
                catch (IOException e)
                {
                    ThrowConnectionException(e);
                }
            }

            public override void WriteByte(byte value)
            {
                try
                {
                    _stream.WriteByte(value);
                }
                catch (WebException e)
                {
                    ThrowConnectionException(e);
                }
                catch (IOException e)
                {
                    ThrowConnectionException(e);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (this.disposed)
                {
                    return;
                }
                // Set before disposing the inner stream, so a failure there does not lead to a
                // second attempt.
                disposed = true;
                try
                {
                    if (disposing)
                    {
                        _stream.Dispose();
                    }
                }
                finally
                {
                    // Runs in finally so the base Stream state is torn down even if the inner
                    // Dispose throws.
                    base.Dispose(disposing);
                }
            }

            public override string ToString()
            {
                return _stream.ToString();
            }

            /// <summary>
            /// Equality and hashing follow the inner stream, so a wrapper compares as its inner
            /// stream does.
            /// </summary>
            public override bool Equals(object obj)
            {
                return _stream.Equals(obj);
            }

            public override int GetHashCode()
            {
                return _stream.GetHashCode();
            }

            /// <summary>
            /// Asynchronous reads and writes are refused, so callers must use the synchronous Read
            /// and Write.
            /// </summary>
            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public override int EndRead(IAsyncResult asyncResult)
            {
                throw new NotSupportedException();
            }

            public override void EndWrite(IAsyncResult asyncResult)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Stored as an int in _isOnline; Unknown is 0 so the field's initial value matches it.
        /// </summary>
        private enum ConnectionState
        {
            Unknown = 0,
            Online = 1,
            Offline = 2,
        }
    }
}
