using System;
using System.IO;
using System.Net;

namespace Renlenia.LibCurl.Http
{
    /// <summary>
    /// The answer of a libcurl request: status, headers and the whole body, read into memory by
    /// the time the request returns.
    /// </summary>
    public class HttpWebResponse : WebResponse
    {
        private readonly Uri responseUri;
        private readonly WebHeaderCollection headers;
        private readonly byte[] body;

        internal HttpWebResponse(Uri responseUri, int statusCode, string statusDescription, WebHeaderCollection headers, byte[] body)
        {
            this.responseUri = responseUri;
            this.StatusCode = (HttpStatusCode)statusCode;
            this.StatusDescription = statusDescription;
            this.headers = headers;
            this.body = body;
        }

        public HttpStatusCode StatusCode { get; }

        public string StatusDescription { get; }

        public override WebHeaderCollection Headers => headers;

        public override Uri ResponseUri => responseUri;

        public override long ContentLength
        {
            get { return body.LongLength; }
            set { throw new NotSupportedException(); }
        }

        public override string ContentType
        {
            get { return headers[HttpResponseHeader.ContentType] ?? string.Empty; }
            set { throw new NotSupportedException(); }
        }

        public string ContentEncoding => headers[HttpResponseHeader.ContentEncoding] ?? string.Empty;

        public override Stream GetResponseStream()
        {
            return new MemoryStream(body, false);
        }
    }
}
