using SolsaTec.Connection;
using SolsaTec.Helpers;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// Requests built by RenleniaRequest and sent by RenleniaNetManager, the way the API calls do it,
    /// against a local HTTP server.
    /// </summary>
    public class ConnectionTests
    {
        private static WebEditInfo FetchWebEditInfo(string url)
        {
            var request = RenleniaRequest.MakeGetWebEditInfoRequest(url);
            using (var response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(System.Net.HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<WebEditInfo>(response);
            }
        }

        [Fact]
        public void WebEditInfoIsFetchedAndItsReplyParsed()
        {
            using (var server = new LocalServer(200, "application/json; charset=utf-8",
                       "{\"url\":\"http://127.0.0.1/edit/a.docx\",\"unlockUrl\":\"http://127.0.0.1/unlock\",\"maxSize\":1048576,\"path\":\"/docs/a.docx\",\"version\":7,\"sandboxId\":42}"))
            {
                var info = FetchWebEditInfo(server.BaseUrl + "webedit/info?id=9");

                var request = server.Request.Result;
                Assert.Equal("GET", request.HttpMethod);
                Assert.Equal("/webedit/info", request.Url.AbsolutePath);
                Assert.Equal("9", request.QueryString["id"]);
                Assert.Equal("http://127.0.0.1/edit/a.docx", info.url);
                Assert.Equal(1048576, info.maxSize);
                Assert.Equal(7, info.version);
                Assert.Equal(42, info.sandboxId);
            }
        }

        [Fact]
        public void ErrorReplyBecomesRequestExceptionWithTheServersCode()
        {
            using (var server = new LocalServer(404, "application/json",
                       "{\"errorCode\":\"ObjectNotFound\",\"detailMsg\":\"no such object\"}"))
            {
                var e = Assert.Throws<RequestException>(() => FetchWebEditInfo(server.BaseUrl + "webedit/info"));

                Assert.Equal("ObjectNotFound", e.ErrorCode);
                Assert.Equal("no such object", e.DetailMsg);
                Assert.Equal(System.Net.HttpStatusCode.NotFound, e.ReturnCode);
            }
        }

        [Fact]
        public void TextErrorReplyOfA4xxIsAnIllegalArgument()
        {
            using (var server = new LocalServer(400, "text/plain", "bad path"))
            {
                var e = Assert.Throws<RequestException>(() => FetchWebEditInfo(server.BaseUrl + "webedit/info"));

                Assert.Equal(RequestException.ERROR_CODE_ILLEGAL_ARGUMENT, e.ErrorCode);
                Assert.Equal("bad path", e.DetailMsg);
            }
        }
    }
}
