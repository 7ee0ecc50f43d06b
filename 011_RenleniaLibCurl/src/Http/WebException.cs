using System;
using System.Net;

namespace Renlenia.LibCurl.Http
{
    /// <summary>
    /// A failed libcurl request. Like System.Net's, an HTTP error status carries its response
    /// (Status is ProtocolError); a transport failure carries none and wraps the CurlException.
    /// </summary>
    public class WebException : InvalidOperationException
    {
        public WebException(string message, Exception innerException, WebExceptionStatus status, WebResponse response)
            : base(message, innerException)
        {
            Status = status;
            Response = response;
        }

        public WebExceptionStatus Status { get; }

        public WebResponse Response { get; }
    }
}
