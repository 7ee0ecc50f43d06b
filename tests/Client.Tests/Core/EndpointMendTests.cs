using App.Resources;
using SolsaTec.Connection;
using Xunit;

namespace Client.Tests.Core
{
    /// <summary>
    /// The 016 endpoint choice (EndPointManager): switching the scheme of an official site.
    /// </summary>
    [Collection(ClientState.Name)]
    public class EndpointMendTests
    {
        [Fact]
        public void OfficialSiteSwitchesToHttps()
        {
            var previous = EndPointManager.Instance.SelectedPair;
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
                EndPointManager.Instance.SelectPair(previous);
            }
        }
    }
}
