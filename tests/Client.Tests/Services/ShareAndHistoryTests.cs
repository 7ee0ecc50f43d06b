using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using App.Resources;
using Client.Tests.Engine;
using Downstream;
using Renlenia.Common.Models.Outlook;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.NamedPipeServerImpl;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Xunit;

namespace Client.Tests.Services
{
    /// <summary>
    /// The Explorer dialogs' server jobs (ContextMenuHandle: PubLinkACLSettingDialog / PubByLinkWindow,
    /// FileHistoryForm / FileDownloadForm) through AccountApi, for the signed-in client against the server
    /// stand-in; the file is stored on the server as another device would. The Outlook add-in asks for
    /// share links through OutlookAddInPipeServer (started by RenleniaGUI).
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class ShareAndHistoryTests
    {
        private readonly SignedInClient client = SignedInClient.Current;

        private RenleniaPath Put(string path, params string[] versions)
        {
            var server = new ServerStandIn("http://" + ProxyEndpoints.Instance.AppServer.HostName, RuntimeContext.GetContext().SessionToken);
            foreach (var content in versions)
            {
                server.PutFile(path, Encoding.UTF8.GetBytes(content));
            }
            return RenleniaPath.FromRenleniaPath(client.Context.Name, path);
        }

        [Fact]
        public void ShareLinkWithPasswordServesTheFile()
        {
            var path = Put("/shared.txt", "shared");

            var link = AccountApi.SetPubObject(path, new PublishedObjectInfo(WebACL.PublicWebACL) { Password = "pw" });

            Assert.Equal(link.Url, AccountApi.Publish(path).Url);
            using (var web = new WebClient())
            {
                Assert.Equal("shared", web.DownloadString(link.Url + "?pwd=pw"));
                var refused = Assert.Throws<WebException>(() => web.DownloadString(link.Url));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        [Fact]
        public void FileHistoryListsTheVersionsAndAnOlderOneDownloads()
        {
            var path = Put("/history.txt", "first", "second");

            var versions = AccountApi.FetchFileHistory(path);

            Assert.Equal(2, versions.Count);
            var oldest = versions.OrderBy(v => v.Version).First();
            bool acceptDelta = false;
            using (var stream = AccountApi.GetDownloadStream(AccountApi.Download(path, 0L, oldest.Version, ref acceptDelta, null, true)))
            using (var reader = new StreamReader(stream))
            {
                Assert.Equal("first", reader.ReadToEnd());
            }
        }

        /// <summary>A link the server cannot give (no such file) is answered as a failure, not as done.</summary>
        [Fact]
        public void FailedShareLinkForTheOutlookAddInIsNotReportedAsDone()
        {
            const byte getSandboxPublicLink = 41;
            var sandbox = client.Context.Name;
            var body = Encoding.UTF8.GetBytes(JsonUtils.SerializeObject(new NsItemRequest(sandbox.ID, sandbox.Magic, "/not-on-the-server.txt")));
            var request = NamedPipeFrame.NewFrameWithBody(NamedPipeFrame.REQUEST, getSandboxPublicLink, body);

            var response = (NamedPipeFrame)typeof(OutlookAddInPipeServer)
                .GetMethod("ProcessRequest", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new OutlookAddInPipeServer(), new object[] { request });

            Assert.Equal((byte)NamedPipeResponseType.RENLENIA_NOT_RUNNING, response.Code);
        }
    }
}
