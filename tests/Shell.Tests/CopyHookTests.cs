using System;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Renlenia.COMLocalServer.ShellServices.CopyHook;
using SyvoNor.NamedPipe;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class CopyHookTests : IDisposable
    {
        private sealed class CopyHookPeer : AbstractNamedPipeServer
        {
            public CopyHookPeer() : base(CopyHookPipeClient.PipeName, 2)
            {
            }

            public JObject LastOperation { get; private set; }

            protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
            {
                LastOperation = JObject.Parse(Encoding.UTF8.GetString(request.Body));
                var allowed = !((string)LastOperation["Source"]).EndsWith("protected", StringComparison.Ordinal);
                return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, (byte)(allowed ? 225 : 226));
            }
        }

        private static readonly Lazy<CopyHookPeer> Peer = new Lazy<CopyHookPeer>(() =>
        {
            var peer = new CopyHookPeer();
            peer.Start();
            Thread.Sleep(200);
            return peer;
        });

        private readonly string root = Path.Combine(Path.GetTempPath(), "shell-hook-" + Guid.NewGuid().ToString("N"));

        public CopyHookTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "protected"));
            Directory.CreateDirectory(Path.Combine(root, "free"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static MB_RESULT Ask(ShellFileOperation operation, string source)
        {
            new StorageProviderCopyHook().CopyCallback(IntPtr.Zero, operation, 0, source, FileFlagsAndAttributes.Directory, source + "2", FileFlagsAndAttributes.Directory, out var result);
            return result;
        }

        /// <summary>Explorer asks before renaming or deleting a folder; the client decides.</summary>
        [Fact]
        public void FolderOperationsAreDecidedByTheClient()
        {
            var peer = Peer.Value;
            Assert.Equal(MB_RESULT.IDCANCEL, Ask(ShellFileOperation.FO_RENAME, Path.Combine(root, "protected")));
            Assert.Equal((int)Renlenia.Common.Models.CopyHook.CopyHookOperation.Rename, (int)peer.LastOperation["Operation"]);
            Assert.Equal(MB_RESULT.IDYES, Ask(ShellFileOperation.FO_DELETE, Path.Combine(root, "free")));

            // Files are not asked about; the pre-move scan is not answered.
            Assert.Equal(MB_RESULT.IDYES, Ask(ShellFileOperation.FO_RENAME, Path.Combine(root, "a.txt")));
            Assert.Equal(MB_RESULT.IDNO, Ask(ShellFileOperation.PRE_MOVE_SCAN, Path.Combine(root, "free")));
        }
    }
}
