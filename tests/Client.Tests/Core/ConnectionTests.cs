using App.Resources;
using SolsaTec.Connection;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// Requests built by RenleniaRequest and sent by RenleniaNetManager, as the web-edit dialog
    /// asks for them (AccountApi.GetInfo), against a local HTTP server.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void WebEditInfoIsFetchedAndItsReplyParsed()
        {
            using (var server = new LocalServer(200, "application/json; charset=utf-8",
                       "{\"url\":\"http://127.0.0.1/edit/a.docx\",\"unlockUrl\":\"http://127.0.0.1/unlock\",\"maxSize\":1048576,\"path\":\"/docs/a.docx\",\"version\":7,\"sandboxId\":42}"))
            {
                var info = AccountApi.GetInfo(server.BaseUrl + "webedit/info?id=9");

                var request = server.Request.Result;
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
                var e = Assert.Throws<RequestException>(() => AccountApi.GetInfo(server.BaseUrl + "webedit/info"));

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
                var e = Assert.Throws<RequestException>(() => AccountApi.GetInfo(server.BaseUrl + "webedit/info"));

                Assert.Equal(RequestException.ERROR_CODE_ILLEGAL_ARGUMENT, e.ErrorCode);
                Assert.Equal("bad path", e.DetailMsg);
            }
        }
    }
}
