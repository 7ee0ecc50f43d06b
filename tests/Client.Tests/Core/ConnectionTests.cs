using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Resources;
using Downstream;
using Newtonsoft.Json.Linq;
using SolsaTec.Common;
using SolsaTec.Connection;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// Sign-in as the sign-in dialog does it (AccountApi.Login: RenleniaRequest.MakeLoginRequest sent by
    /// RenleniaNetManager, the reply parsed), against a local HTTP server the client's endpoint points at;
    /// the requests sync builds and the choice of the server's scheme.
    /// </summary>
    [Collection(ClientState.Name)]
    public class ConnectionTests : IDisposable
    {
        private readonly ServerEndpoint previous = ProxyEndpoints.Instance.CurrentEndPoint;

        private static LocalServer Serve(int status, string contentType, string body)
        {
            var server = new LocalServer(status, contentType, body);
            var host = new Uri(server.BaseUrl).Authority;
            ProxyEndpoints.Instance.UseEndPoint(new ServerEndpoint(new EpServerInfo(host, ServerEndpoint.HttpPrefix),
                server.BaseUrl + StringPool.GetString(48275)));
            return server;
        }

        public void Dispose()
        {
            ProxyEndpoints.Instance.UseEndPoint(previous);
        }

        [Fact]
        public void SignInPostsTheCredentialsAndReadsTheToken()
        {
            using (var server = Serve(200, "application/json; charset=utf-8",
                       "{\"token\":\"t-123\",\"userName\":\"alice@example.invalid\",\"nickName\":\"Alice\"}"))
            {
                var reply = AccountApi.Login("alice@example.invalid", "pässword", null);

                var request = server.Request.Result;
                Assert.Equal("POST", request.HttpMethod);
                Assert.Equal("/cmd/loginV2", request.Url.AbsolutePath);
                var body = JObject.Parse(server.Body);
                Assert.Equal("alice@example.invalid", Encoding.UTF8.GetString(Convert.FromBase64String((string)body["username"])));
                Assert.Equal("pässword", Encoding.UTF8.GetString(Convert.FromBase64String((string)body["passwd"])));
                Assert.Equal("t-123", reply.token);
                Assert.Equal("alice@example.invalid", reply.userName);
            }
        }

        [Fact]
        public void RefusedSignInIsAnUnauthorizedRequestExceptionWithTheServersCode()
        {
            using (Serve(401, "application/json", "{\"errorCode\":\"AuthenticationFailed\",\"detailMsg\":\"wrong password\"}"))
            {
                var e = Assert.Throws<RequestException>(() => AccountApi.Login("alice@example.invalid", "wrong", null));

                Assert.Equal(RequestException.ERROR_CODE_AUTH_FAILED, e.ErrorCode);
                Assert.Equal("wrong password", e.DetailMsg);
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, e.ReturnCode);
                Assert.True(e.IsUnauthorized);
            }
        }

        [Fact]
        public void TextErrorReplyOfA4xxIsAnIllegalArgument()
        {
            using (Serve(400, "text/plain", "bad user name"))
            {
                var e = Assert.Throws<RequestException>(() => AccountApi.Login("alice", "x", null));

                Assert.Equal(RequestException.ERROR_CODE_ILLEGAL_ARGUMENT, e.ErrorCode);
                Assert.Equal("bad user name", e.DetailMsg);
            }
        }

        [Fact]
        public void PathListGoesToTheBatchCall()
        {
            // ApiEndpoints.GetBatchMetaData (sync) asks for several files with one newline-separated list.
            var sandbox = new NSSandbox(12, 77, Path.Combine(TestHome.Root, "sync12"));
            var paths = new List<RenleniaPath>
            {
                RenleniaPath.FromRenleniaPath(sandbox, "/a.txt"),
                RenleniaPath.FromRenleniaPath(sandbox, "/b.txt"),
            };

            var request = RenleniaRequest.MakeBatchGetMetaDataRequest(sandbox, paths, "header");

            Assert.Equal("/cmd/batchGetMetaDataV2", new Uri(request.URL).AbsolutePath);
        }

        [Fact]
        public void OfficialSiteSwitchesToHttps()
        {
            // The 016 endpoint choice (EndPointManager).
            var previousPair = EndPointManager.Instance.SelectedPair;
            try
            {
                var host = new EpServerInfo("www.telvenex.com", ServerEndpoints.HttpPrefix);
                EndPointManager.Instance.SelectPair(new ServerEndpoints(host, host, "http://www.telvenex.com/"));

                EndPointManager.Instance.SetUseHttps(true);

                Assert.Equal(ServerEndpoints.HttpsPrefix, EndPointManager.Instance.AppServer.ProtoScheme);
                Assert.Equal(ServerEndpoints.HttpsPrefix, EndPointManager.Instance.CometServer.ProtoScheme);
                Assert.Equal("www.telvenex.com", EndPointManager.Instance.AppServer.HostName);
            }
            finally
            {
                EndPointManager.Instance.SelectPair(previousPair);
            }
        }
    }
}
