using System;
using System.Text;
using App.Resources;
using Downstream;
using Newtonsoft.Json.Linq;
using SolsaTec.Connection;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// Sign-in as the sign-in dialog does it (AccountApi.Login: RenleniaRequest.MakeLoginRequest sent by
    /// RenleniaNetManager, the reply parsed), against a local HTTP server the client's endpoint points at.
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
    }
}
