using System.IO;
using System.Net;
using Xunit;
using CurlRequest = Renlenia.LibCurl.Http.HttpWebRequest;
using CurlResponse = Renlenia.LibCurl.Http.HttpWebResponse;
using CurlWebException = Renlenia.LibCurl.Http.WebException;

namespace Common.Tests
{
    public class LibCurlTests
    {
        [Fact]
        public void PostReachesLocalListenerAndAnswerComesBack()
        {
            using (var server = new LocalHttpServer(201, "{\"ok\":1}"))
            {
                var request = (CurlRequest)Renlenia.LibCurl.Http.WebRequest.Create(server.Url + "api/task");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("x-test", "v1");
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write("{\"e\":\"x\"}");
                }
                using (var response = (CurlResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                    Assert.Equal("{\"ok\":1}", reader.ReadToEnd());
                }
                var got = server.Received.Result;
                Assert.Equal("POST", got.Method);
                Assert.Equal("v1", got.Headers["x-test"]);
                Assert.Equal("{\"e\":\"x\"}", got.Body);
            }
        }

        [Fact]
        public void ErrorStatusThrowsWithTheResponseAttached()
        {
            using (var server = new LocalHttpServer(429, "slow down"))
            {
                var request = (CurlRequest)Renlenia.LibCurl.Http.WebRequest.Create(server.Url);
                var e = Assert.Throws<CurlWebException>(() => request.GetResponse());
                Assert.Equal(WebExceptionStatus.ProtocolError, e.Status);
                Assert.Equal((HttpStatusCode)429, ((CurlResponse)e.Response).StatusCode);
            }
        }
    }
}
