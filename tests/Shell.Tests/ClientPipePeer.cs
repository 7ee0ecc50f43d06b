using System;
using System.Text;
using System.Threading;
using SyvoNor.NamedPipe;

namespace Shell.Tests
{
    /// <summary>
    /// The client's side of the shell pipes, played by a server on SyvoNor's AbstractNamedPipeServer
    /// answering as the client's overlay / context-menu servers do (frame: magic, code, length, body).
    /// </summary>
    internal sealed class ClientPipePeer : AbstractNamedPipeServer
    {
        private static readonly Lazy<ClientPipePeer> LazyOverlay = new Lazy<ClientPipePeer>(() => Started(new ClientPipePeer(@"\\.\pipe\ShellExtIconOverlayPipe", request =>
        {
            if (request.Code == 3)
            {
                var path = Encoding.Unicode.GetString(request.Body);
                return path.EndsWith("locked.docx")
                    ? NamedPipeFrame.NewFrameWithBody(request.MagicNumber, 19, Encoding.Unicode.GetBytes("alice"))
                    : NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 17);
            }

            return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, 160, Encoding.Unicode.GetBytes("/sync/A\0/sync/Mirror\0"));
        })));

        private static readonly Lazy<ClientPipePeer> LazyContextMenu = new Lazy<ClientPipePeer>(() => Started(new ClientPipePeer(@"\\.\pipe\ShellExtContextMenuPipe", request =>
            NamedPipeFrame.NewEmptyFrame(request.MagicNumber, (byte)(request.Code == 44 ? 225 : 226)))));

        private readonly Func<NamedPipeFrame, NamedPipeFrame> answer;

        private ClientPipePeer(string name, Func<NamedPipeFrame, NamedPipeFrame> answer) : base(name, 2)
        {
            this.answer = answer;
        }

        /// <summary>ShellExtIconOverlayPipe: state of a path (code 3) and the sync folders (code 2).</summary>
        public static ClientPipePeer Overlay => LazyOverlay.Value;

        /// <summary>ShellExtContextMenuPipe: takes command 44, refuses the others.</summary>
        public static ClientPipePeer ContextMenu => LazyContextMenu.Value;

        public NamedPipeFrame LastRequest { get; private set; }

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            LastRequest = request;
            return answer(request);
        }

        private static ClientPipePeer Started(ClientPipePeer peer)
        {
            peer.Start();
            Thread.Sleep(200);
            return peer;
        }
    }
}
