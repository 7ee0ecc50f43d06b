using System;
using System.Collections.Generic;
using System.Text;
using App;
using SyvoNor.NamedPipe;
using Xunit;

namespace WatchDog.Tests
{
    /// <summary>The bootstrapper's pipe server turns the client's WatchDogClient codes into its events.</summary>
    public class SyncClientTests
    {
        class Server : SyncClient
        {
            public NamedPipeFrame Answer(byte code, string msg) =>
                ProcessRequest(msg == null ? NamedPipeFrame.NewEmptyFrame(NamedPipeFrame.REQUEST, code)
                    : NamedPipeFrame.NewFrameWithBody(NamedPipeFrame.REQUEST, code, Encoding.UTF8.GetBytes(msg)));
        }

        [Fact]
        public void ClientCodesRaiseTheBootstrapperEvents()
        {
            var seen = new List<string>();
            var server = new Server();
            server.ConfigsUpdateEventHandler += m => seen.Add("migrate " + m);
            server.CopyClientLogInfoEvent += m => seen.Add("switch " + m);
            server.ProcessCrashed += () => seen.Add("relaunch");
            Assert.Equal(0x31, server.Answer(34, "bWln").Code);
            server.Answer(37, "bob");
            server.Answer(39, null);
            Assert.Equal(new[] { "migrate bWln", "switch bob", "relaunch" }, seen);
            // File on demand (43) has no event: refused like an unknown code.
            Assert.Throws<ArgumentException>(() => server.Answer(43, "bob"));
        }
    }
}
