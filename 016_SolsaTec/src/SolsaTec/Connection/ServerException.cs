/*
 * Exception with an optional HTTP status. Constructors without a status leave StatusCode at 0,
 * which is no named HttpStatusCode value, and the public setter lets it change after construction.
 */
namespace SolsaTec.Connection
{
    using System;
    using System.Net;
    
    public class ServerException : Exception
    {
        private HttpStatusCode mStatusCode;

        public ServerException() : base() { }

        public ServerException(String msg) : base(msg) { }

        public ServerException(String msg, Exception e) : base(msg, e) { }

        public ServerException(String msg, HttpStatusCode statusCode) : base(msg) { StatusCode = statusCode; }

        public ServerException(String msg, HttpStatusCode statusCode, Exception e) : base(msg, e) { StatusCode = statusCode; }

        public HttpStatusCode StatusCode
        {
            get { return mStatusCode; }
            set { mStatusCode = value; }
        }

    }
}
