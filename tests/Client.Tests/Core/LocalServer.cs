using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Client.Tests.Core
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that answers one request with a fixed status and body and keeps
    /// what was asked (the request and its body).
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }
        public Task<HttpListenerRequest> Request { get; }
        public string Body { get; private set; }

        public LocalServer(int status, string contentType, string body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Request = Task.Run(() =>
            {
                var context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Body = reader.ReadToEnd();
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                using (var output = context.Response.OutputStream)
                {
                    output.Write(bytes, 0, bytes.Length);
                }
                return context.Request;
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
