using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Common.Tests
{
    /// <summary>
    /// One-request HttpListener on 127.0.0.1: records what arrived and answers with the given
    /// status and body.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalHttpServer(int status, string answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Received = listener.GetContextAsync().ContinueWith(t =>
            {
                var ctx = t.Result;
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var request = (ctx.Request.HttpMethod, ctx.Request.Headers, body);
                ctx.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                return request;
            });
        }

        public string Url { get; }

        public Task<(string Method, System.Collections.Specialized.NameValueCollection Headers, string Body)> Received { get; }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
