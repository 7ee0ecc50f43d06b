using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Renlenia.LibCurl.Common;
using Renlenia.LibCurl.Http.CurlHandler;
using static Renlenia.LibCurl.Common.Native.LibCurl;

namespace Renlenia.LibCurl.Http
{
    /// <summary>
    /// An HTTP(S) request run by one libcurl easy handle, shaped like System.Net.HttpWebRequest:
    /// set Method, headers and the body stream, then GetResponse performs the transfer.
    /// </summary>
    public class HttpWebRequest : WebRequest
    {
        private readonly Uri requestUri;
        private string method = "GET";
        private WebHeaderCollection headers = new WebHeaderCollection();
        private MemoryStream requestBody;

        internal HttpWebRequest(Uri requestUri)
        {
            this.requestUri = requestUri;
        }

        public override Uri RequestUri => requestUri;

        public override string Method
        {
            get { return method; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("method");
                }
                method = value;
            }
        }

        public override WebHeaderCollection Headers
        {
            get { return headers; }
            set { headers = value; }
        }

        public override string ContentType
        {
            get { return headers[HttpRequestHeader.ContentType]; }
            set { headers[HttpRequestHeader.ContentType] = value; }
        }

        public string UserAgent
        {
            get { return headers[HttpRequestHeader.UserAgent]; }
            set { headers[HttpRequestHeader.UserAgent] = value; }
        }

        /// <summary>
        /// The body is kept in memory and sent by GetResponse; closing the stream keeps its bytes.
        /// </summary>
        public override Stream GetRequestStream()
        {
            if (method == "GET" || method == "HEAD")
            {
                throw new ProtocolViolationException("Cannot send a content-body with this verb-type.");
            }
            if (requestBody == null)
            {
                requestBody = new MemoryStream();
            }
            return requestBody;
        }

        /// <summary>
        /// Performs the transfer. A status of 400 or more throws WebException with the response
        /// attached, as System.Net does; a transport failure throws WebException without one.
        /// </summary>
        public override System.Net.WebResponse GetResponse()
        {
            var body = new MemoryStream();
            var statusLine = string.Empty;
            var responseHeaders = new WebHeaderCollection();
            WriteCallback onBody = (buffer, size, nitems, user) =>
            {
                var len = (int)(size * nitems);
                var bytes = new byte[len];
                Marshal.Copy(buffer, bytes, 0, len);
                body.Write(bytes, 0, len);
                return (uint)len;
            };
            WriteCallback onHeader = (buffer, size, nitems, user) =>
            {
                var len = (int)(size * nitems);
                var line = Marshal.PtrToStringAnsi(buffer, len).TrimEnd('\r', '\n');
                if (line.StartsWith("HTTP/", StringComparison.Ordinal))
                {
                    // A new status line (after 100 Continue or a redirect) starts a new header set.
                    statusLine = line;
                    responseHeaders = new WebHeaderCollection();
                }
                else
                {
                    var colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        responseHeaders.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                    }
                }
                return (uint)len;
            };

            using (var handle = CreateEasyHandle())
            using (var headerList = new SlistHandle())
            {
                if (handle.IsInvalid)
                {
                    throw new WebException("curl_easy_init failed", null, WebExceptionStatus.UnknownError, null);
                }
                PinnedHandle bodyPin = null, headerPin = null;
                try
                {
                    Check(SetStringOption(handle, CurlOption.Url, requestUri.AbsoluteUri));
                    Check(SetLongOption(handle, CurlOption.NoSignal, 1));
                    SetTypedCallback(handle, CallbackKind.Write, onBody, IntPtr.Zero, ref bodyPin);
                    SetTypedCallback(handle, CallbackKind.Header, onHeader, IntPtr.Zero, ref headerPin);
                    SetMethodAndBody(handle);
                    foreach (string name in headers.AllKeys)
                    {
                        AppendToSlist(headerList, name + ": " + headers[name]);
                    }
                    if (!headerList.IsInvalid)
                    {
                        Check(SetPointerOption(handle, CurlOption.HttpHeader, headerList));
                    }

                    var rc = Perform(handle);
                    if (rc != CURLcode.CURLE_OK)
                    {
                        var curlError = new CurlException((int)rc, false);
                        throw new WebException(curlError.Message, curlError, ToStatus(rc), null);
                    }
                    long statusCode;
                    Check(GetInfoLong(handle, CurlInfo.ResponseCode, out statusCode));
                    GC.KeepAlive(onBody);
                    GC.KeepAlive(onHeader);

                    var response = new HttpWebResponse(requestUri, (int)statusCode, StatusDescription(statusLine),
                        responseHeaders, body.ToArray());
                    if (statusCode >= 400)
                    {
                        throw new WebException(string.Format("The remote server returned an error: ({0}) {1}.",
                                statusCode, response.StatusDescription),
                            null, WebExceptionStatus.ProtocolError, response);
                    }
                    return response;
                }
                finally
                {
                    bodyPin?.Dispose();
                    headerPin?.Dispose();
                }
            }
        }

        private unsafe void SetMethodAndBody(CurlEasyHandle handle)
        {
            var bytes = requestBody?.ToArray();
            switch (method)
            {
                case "GET":
                    Check(SetLongOption(handle, CurlOption.HttpGet, 1));
                    return;
                case "HEAD":
                    Check(SetLongOption(handle, CurlOption.NoBody, 1));
                    return;
                case "POST":
                    Check(SetLongOption(handle, CurlOption.Post, 1));
                    break;
                default:
                    Check(SetStringOption(handle, CurlOption.CustomRequest, method));
                    break;
            }
            bytes = bytes ?? new byte[0];
            Check(SetLongOption(handle, CurlOption.PostFieldSize, bytes.Length));
            // libcurl copies the bytes, so the buffer need stay pinned only for this call.
            fixed (byte* ptr = bytes.Length == 0 ? new byte[1] : bytes)
            {
                Check(SetPointerOption(handle, CurlOption.CopyPostFields, new IntPtr(ptr)));
            }
        }

        private static void Check(CURLcode rc)
        {
            if (rc != CURLcode.CURLE_OK)
            {
                var curlError = new CurlException((int)rc, false);
                throw new WebException(curlError.Message, curlError, WebExceptionStatus.UnknownError, null);
            }
        }

        private static string StatusDescription(string statusLine)
        {
            // "HTTP/1.1 200 OK" -> "OK"
            var parts = statusLine.Split(new[] { ' ' }, 3);
            return parts.Length == 3 ? parts[2] : string.Empty;
        }

        private static WebExceptionStatus ToStatus(CURLcode rc)
        {
            switch (rc)
            {
                case CURLcode.CURLE_COULDNT_RESOLVE_HOST:
                    return WebExceptionStatus.NameResolutionFailure;
                case CURLcode.CURLE_COULDNT_RESOLVE_PROXY:
                    return WebExceptionStatus.ProxyNameResolutionFailure;
                case CURLcode.CURLE_COULDNT_CONNECT:
                    return WebExceptionStatus.ConnectFailure;
                case CURLcode.CURLE_OPERATION_TIMEDOUT:
                    return WebExceptionStatus.Timeout;
                case CURLcode.CURLE_SSL_CONNECT_ERROR:
                case CURLcode.CURLE_PEER_FAILED_VERIFICATION:
                    return WebExceptionStatus.TrustFailure;
                case CURLcode.CURLE_SEND_ERROR:
                    return WebExceptionStatus.SendFailure;
                case CURLcode.CURLE_RECV_ERROR:
                    return WebExceptionStatus.ReceiveFailure;
                default:
                    return WebExceptionStatus.UnknownError;
            }
        }
    }
}
