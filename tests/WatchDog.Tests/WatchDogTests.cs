using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using FendaDex;
using SyvoNor.NamedPipe;
using Xunit;

namespace WatchDog.Tests
{
    /// <summary>
    /// The watchdog as FendaDex.Program joins it: its pipe server feeds the WatchDog through the
    /// program's handlers, and the WatchDog builds the next client start from what it was told.
    /// </summary>
    public class WatchDogTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Sends requests the way the client's WatchDogClient does (same pipe, same codes).</summary>
        class PipeClient : AbstractNamedPipeClient
        {
            public PipeClient() : base(@"\\.\pipe\FendaDexPipe") { }
            public void Send(byte code, string msg)
            {
                SendRequestCheckResponse(code, msg == null ? null : Encoding.UTF8.GetBytes(msg));
                // Under Mono the SyvoNor server opens a new pipe stream after each answer; a request
                // sent before that lands on the closing one and is reset.
                System.Threading.Thread.Sleep(200);
            }
        }

        static object Call(object target, string method, params object[] args) =>
            (target as Type ?? target.GetType()).GetMethod(method, Any).Invoke(target is Type ? null : target, args);

        static string NextStartArguments(FendaDex.WatchDog watchDog)
        {
            var info = new ProcessStartInfo();
            Call(watchDog, "ConfigStartInfo", info);
            return info.Arguments;
        }

        static object Counter(FendaDex.WatchDog watchDog) =>
            typeof(FendaDex.WatchDog).GetField("tearDownCounter", Any).GetValue(watchDog);

        static readonly Lazy<FendaDex.WatchDog> Served = new Lazy<FendaDex.WatchDog>(() =>
        {
            var watchDog = new FendaDex.WatchDog();
            typeof(Program).GetField("watchDog", Any).SetValue(null, watchDog);
            var server = new NamedPipeServer();
            foreach (var e in new[] { "ResetTearDownCounterEvent", "MigrateHomeEvent", "SelectiveSyncEvent", "SwitchAccountEvent" })
            {
                var ev = typeof(NamedPipeServer).GetEvent(e, Any);
                var handler = typeof(Program).GetMethod("server_" + e, Any);
                ev.GetAddMethod(true).Invoke(server, new object[] { Delegate.CreateDelegate(ev.EventHandlerType, handler) });
            }
            server.Start();
            return watchDog;
        });

        [Fact]
        public void PipeCommandsReachTheNextClientStart()
        {
            var watchDog = Served.Value;
            var client = new PipeClient();
            Call(Counter(watchDog), "CountTearDown");
            client.Send(0x22, "bWlncmF0ZQ==");
            client.Send(0x24, "msg");
            client.Send(0x25, "bob@renlenia.example");
            Assert.Equal("--restart=1 --migrate=bWlncmF0ZQ== --ignorepath=msg --switch-account=bob@renlenia.example", NextStartArguments(watchDog));
            // Each value reaches one start only; the reset request clears the restart count.
            client.Send(0x21, null);
            Assert.Equal("--restart=0", NextStartArguments(watchDog));
        }

        [Fact]
        public void UnknownRequestGetsNoOkResponse()
        {
            var unused = Served.Value;
            Assert.ThrowsAny<Exception>(() => new PipeClient().Send(38, "cache"));
        }

        [Fact]
        public void PathsWithSpacesAndQuotesStayOneArgument()
        {
            var watchDog = new FendaDex.WatchDog();
            watchDog.MigratePath = @"C:\My Files\";
            watchDog.SwitchAccount = "a\"b c";
            Assert.Equal("--restart=0 \"--migrate=C:\\My Files\\\\\" \"--switch-account=a\\\"b c\"", NextStartArguments(watchDog));
        }

        [Fact]
        public void TenthQuickStopEndsRestartsUntilReset()
        {
            var watchDog = new FendaDex.WatchDog();
            var counter = Counter(watchDog);
            for (int i = 1; i < 10; i++)
            {
                Assert.True((bool)Call(counter, "CountTearDown"), "stop " + i);
            }
            Assert.False((bool)Call(counter, "CountTearDown"));
            watchDog.ResetTearDownCounter();
            Assert.True((bool)Call(counter, "CountTearDown"));
            Assert.Equal("--restart=1", NextStartArguments(watchDog));
        }
    }
}
