using System.Text;
using Renlenia.COMLocalServer.NamedPipe;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class ComLocalServerPipeTests
    {
        [Fact]
        public void MenuStateAndCommandsGoToTheClient()
        {
            var overlay = ClientPipePeer.Overlay;
            var contextMenu = ClientPipePeer.ContextMenu;
            var state = IconOverlayPipeClient.Instance.GetItemState("/sync/A/locked.docx");
            Assert.Equal(19, state.State);
            Assert.Equal("alice", state.Payload);
            Assert.Equal(new[] { "/sync/A", "/sync/Mirror" }, IconOverlayPipeClient.Instance.GetSyncRootPaths());

            Assert.True(ExplorerCommandPipeClient.Instance.SendCommand(44, "/sync/A/a.txt\r\n/sync/A/b.txt"));
            Assert.Equal("/sync/A/a.txt\r\n/sync/A/b.txt", Encoding.Unicode.GetString(contextMenu.LastRequest.Body));
            Assert.False(ExplorerCommandPipeClient.Instance.SendCommand(43, "/sync/A/a.txt"));
        }
    }
}
