using System.Reflection;
using System.Text;
using Client.Tests.Engine;
using Renlenia.Common.Models.Outlook;
using SolsaTec.NamedPipeServerImpl;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Xunit;

namespace Client.Tests.Services
{
    /// <summary>
    /// The Outlook add-in asks the client (OutlookAddInPipeServer, started by RenleniaGUI) for a share
    /// link of a file in the signed-in account's sync folder, against the server stand-in.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class OutlookAddInPipeMendTests
    {
        private const byte GetSandboxPublicLink = 41;

        private readonly SignedInClient client = SignedInClient.Current;

        /// <summary>A link the server cannot give (no such file) is answered as a failure, not as done.</summary>
        [Fact]
        public void FailedShareLinkIsNotReportedAsDone()
        {
            var sandbox = client.Context.Name;
            var body = Encoding.UTF8.GetBytes(JsonUtils.SerializeObject(new NsItemRequest(sandbox.ID, sandbox.Magic, "/not-on-the-server.txt")));
            var request = NamedPipeFrame.NewFrameWithBody(NamedPipeFrame.REQUEST, GetSandboxPublicLink, body);

            var response = (NamedPipeFrame)typeof(OutlookAddInPipeServer)
                .GetMethod("ProcessRequest", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new OutlookAddInPipeServer(), new object[] { request });

            Assert.Equal((byte)NamedPipeResponseType.RENLENIA_NOT_RUNNING, response.Code);
        }
    }
}
