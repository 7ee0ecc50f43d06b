using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SolsaTec.Wpf.BlinkingTrayIcon;
using SolsaTec.Wpf.BlinkingTrayIcon.Models;
using Xunit;

namespace Wpf.Tests
{
    /// <summary>
    /// 007: the tray icon asks the gift-task server for the user's task status, signed (job T1).
    /// The server is a loopback listener answering what the test gives it.
    /// </summary>
    public class GiftTaskServerTests
    {
        private static readonly int port = FreePort();

        public GiftTaskServerTests()
        {
            // The program reads its arguments before ServerApi is first used; so does the test.
            StartupArgs.Initialize(new[] { "-UserId=u42", "-GiftServer=http://127.0.0.1:" + port });
        }

        [Fact]
        public async Task AsksSignedStatusForTheUser_AndAFailedAnswerGivesNull()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var api = new ServerApi();

                var answered = Answer(listener, 200, "{\"Status\":\"HasOne\"}");
                var response = await api.QueueTaskStatusAsync("u42");
                var request = await answered;
                Assert.Equal("HasOne", response.Status);
                Assert.Equal("/task/u42/status", request.Url.AbsolutePath);
                Assert.Equal(ServerApi.Echo, request.QueryString["echo"]);
                Assert.Equal(ServerApi.GetSignature(long.Parse(request.QueryString["timestamp"])), request.QueryString["signature"]);

                var failed = Answer(listener, 500, "");
                Assert.Null(await api.QueueTaskStatusAsync("u42"));
                await failed;
            }
        }

        [Fact]
        public async Task SignedTimestampIsUnixSecondsOfNow()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var api = new ServerApi();

                // A zone away from UTC, so local and UTC times differ.
                var zone = Environment.GetEnvironmentVariable("TZ");
                Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
                TimeZoneInfo.ClearCachedData();
                var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                HttpListenerRequest request;
                try
                {
                    var answered = Answer(listener, 200, "{\"Status\":\"HasOne\"}");
                    await api.QueueTaskStatusAsync("u42");
                    request = await answered;
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TZ", zone);
                    TimeZoneInfo.ClearCachedData();
                }
                var after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                Assert.InRange(long.Parse(request.QueryString["timestamp"]), before, after);
            }
        }

        private static async Task<HttpListenerRequest> Answer(HttpListener listener, int status, string body)
        {
            var context = await listener.GetContextAsync();
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return context.Request;
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
