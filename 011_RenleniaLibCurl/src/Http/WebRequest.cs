using System;

namespace Renlenia.LibCurl.Http
{
    /// <summary>
    /// Entry point of the libcurl request classes, shaped like System.Net.WebRequest.
    /// </summary>
    public abstract class WebRequest
    {
        public static WebRequest Create(string requestUriString)
        {
            return Create(new Uri(requestUriString));
        }

        /// <summary>
        /// http and https give an HttpWebRequest; other schemes are refused as System.Net does.
        /// </summary>
        public static WebRequest Create(Uri requestUri)
        {
            if (requestUri.Scheme == Uri.UriSchemeHttp || requestUri.Scheme == Uri.UriSchemeHttps)
            {
                return new HttpWebRequest(requestUri);
            }
            throw new NotSupportedException("The URI prefix is not recognized: " + requestUri.Scheme);
        }

        public abstract Uri RequestUri { get; }

        public abstract string Method { get; set; }

        public abstract System.Net.WebHeaderCollection Headers { get; set; }

        public abstract string ContentType { get; set; }

        public abstract System.IO.Stream GetRequestStream();

        public abstract System.Net.WebResponse GetResponse();
    }
}
