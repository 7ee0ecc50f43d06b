using System.Linq;
using Renlenia.COMLocalServer.NamedPipe;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class ComLocalServerPipeTests
    {
        /// <summary>
        /// 009's overlay client asks the client's ShellExtensionPipeServer for the sync roots (code 2) and the
        /// state of a path (code 3); its menu client's commands reach the client's ContextMenuPipeServer.
        /// </summary>
        [Fact]
        public void MenuStateAndCommandsGoToTheClient()
        {
            var overlay = ClientPipeServers.Overlay.Value;
            var roots = IconOverlayPipeClient.Instance.GetSyncRootPaths();
            Assert.Equal(SolsaTec.Helpers.UserDataPathHelper.RENLENIA_MIRROR_DIR, roots.Last());

            // A path in no sync folder: "none" (16), with the sync roots as the body.
            var state = IconOverlayPipeClient.Instance.GetItemState("/elsewhere/a.txt");
            Assert.Equal(16, state.State);
            Assert.Equal(string.Join("\0", roots) + "\0", state.Payload);

            var contextMenu = ClientPipeServers.ContextMenu.Value;
            Assert.True(ExplorerCommandPipeClient.Instance.SendCommand(0x21, "/sync/A/a.txt"));
        }
    }
}
