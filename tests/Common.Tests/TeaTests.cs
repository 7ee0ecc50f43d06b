using System;
using Tea.Net;
using Xunit;

namespace Common.Tests
{
    public class TeaTests
    {
        [Fact]
        public void EventReachesTheCollectorSetInSettings()
        {
            using (var server = new LocalHttpServer(200, "{\"message\":\"S671\",\"sc\":1}"))
            {
                TeaAgent.ServiceUrl = server.Url;
                TeaAgent.Initialize("dev-1", "1.2.3", h => h.AddCustomHeader("package", "p"));
                TeaAgent.SendEvent(TeaEventBuilder.Create("pc_login", 1700000000).AddStringParam("type", "login").Build());

                Assert.True(server.Received.Wait(TimeSpan.FromSeconds(20)));
                var body = server.Received.Result.Body;
                Assert.Contains("\"pc_login\"", body);
                Assert.Contains("\"type\":\"login\"", body);
                Assert.Contains("\"dev-1\"", body);
            }
        }
    }
}
