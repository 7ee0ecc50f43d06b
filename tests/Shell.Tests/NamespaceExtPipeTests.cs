using System.Text;
using Renlenia.NamespaceExt.NamedPipe;
using SyvoNor.NamedPipe;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class NamespaceExtPipeTests
    {
        /// <summary>
        /// 013's pipe clients derive from PipeClientBase; one that does not wake the client (as the
        /// overlay client) sends straight to the pipe and reads the client's answer.
        /// </summary>
        private sealed class OverlayStateClient : PipeClientBase
        {
            public OverlayStateClient() : base(@"\\.\pipe\ShellExtIconOverlayPipe", false)
            {
            }

            public NamedPipeFrame Ask(string path) =>
                SendRequest(NamedPipeFrame.NewFrameWithBody(0xEE, 3, Encoding.Unicode.GetBytes(path)), true);
        }

        [Fact]
        public void NamespaceExtensionRequestsReachTheClient()
        {
            var peer = ClientPipePeer.Overlay;
            var reply = new OverlayStateClient().Ask("/sync/A/locked.docx");
            Assert.Equal(19, reply.Code);
            Assert.Equal("alice", Encoding.Unicode.GetString(reply.Body));
            Assert.Equal("/sync/A/locked.docx", Encoding.Unicode.GetString(peer.LastRequest.Body));
        }
    }
}
