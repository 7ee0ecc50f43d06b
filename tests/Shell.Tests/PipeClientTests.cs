using System;
using System.Linq;
using System.Text;
using System.Threading;
using Renlenia.COMLocalServer.NamedPipe;
using SyvoNor.NamedPipe;
using Xunit;

namespace Shell.Tests
{
    /// <summary>
    /// The client's side of the shell pipes, played by a server on SyvoNor's AbstractNamedPipeServer
    /// answering as the client's overlay / context-menu servers do (frame: magic, code, length, body).
    /// </summary>
    internal sealed class ClientPipePeer : AbstractNamedPipeServer
    {
        private readonly Func<NamedPipeFrame, NamedPipeFrame> answer;

        public ClientPipePeer(string name, Func<NamedPipeFrame, NamedPipeFrame> answer) : base(name, 2)
        {
            this.answer = answer;
        }

        public NamedPipeFrame LastRequest { get; private set; }

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            LastRequest = request;
            return answer(request);
        }
    }

    [Collection("shell pipes")]
    public class ComLocalServerPipeTests
    {
        private static ClientPipePeer overlay;
        private static ClientPipePeer contextMenu;

        static ComLocalServerPipeTests()
        {
            overlay = new ClientPipePeer(@"\\.\pipe\ShellExtIconOverlayPipe", request =>
            {
                if (request.Code == 3)
                {
                    var path = Encoding.Unicode.GetString(request.Body);
                    return path.EndsWith("locked.docx")
                        ? NamedPipeFrame.NewFrameWithBody(request.MagicNumber, 19, Encoding.Unicode.GetBytes("alice"))
                        : NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 17);
                }

                return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, 160, Encoding.Unicode.GetBytes("/sync/A\0/sync/Mirror\0"));
            });
            overlay.Start();
            contextMenu = new ClientPipePeer(@"\\.\pipe\ShellExtContextMenuPipe", request =>
                NamedPipeFrame.NewEmptyFrame(request.MagicNumber, (byte)(request.Code == 44 ? 225 : 226)));
            contextMenu.Start();
            Thread.Sleep(200);
        }

        [Fact]
        public void MenuStateAndCommandsGoToTheClient()
        {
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
