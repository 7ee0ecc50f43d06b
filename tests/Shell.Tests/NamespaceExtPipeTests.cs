using Renlenia.NamespaceExt.NamedPipe;
using SyvoNor.NamedPipe;
using Xunit;

namespace Shell.Tests
{
    [Collection("shell pipes")]
    public class NamespaceExtPipeTests
    {
        /// <summary>A PipeClientBase client that does not wake the client, on the namespace extension's pipe.</summary>
        private sealed class NamespacePipeClient : PipeClientBase
        {
            public NamespacePipeClient() : base(@"\\.\pipe\NamespaceExtPipe", false)
            {
            }

            public NamedPipeFrame Ask(byte code) => SendRequest(NamedPipeFrame.NewEmptyFrame(0xEE, code), true);
        }

        /// <summary>The client's SecondaryPipeServer answers "is the client running" (32): not signed in, 226.</summary>
        [Fact]
        public void NamespaceExtensionRequestsReachTheClient()
        {
            var server = ClientPipeServers.NamespaceExt.Value;
            Assert.Equal(226, new NamespacePipeClient().Ask(32).Code);
        }
    }
}
