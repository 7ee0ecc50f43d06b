using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Resources;
using Downstream;
using FendaDex;
using SolsaTec.Common;
using SolsaTec.NamedPipeClient;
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

        /// <summary>
        /// Under Mono the SyvoNor server opens a new pipe stream after each answer; a request sent
        /// before that lands on the closing one and is reset.
        /// </summary>
        static void Pause() => System.Threading.Thread.Sleep(200);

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

        /// <summary>
        /// The client's own senders (WatchDogNotifier as the GUI calls it, WatchDogClient) over the
        /// real pipe; the client's ParseArguments reads the next start's arguments back.
        /// </summary>
        [Fact]
        public void ClientRequestsReachTheNextClientStart()
        {
            var watchDog = Served.Value;
            Call(Counter(watchDog), "CountTearDown");
            WatchDogNotifier.MigrateSandboxPath(new NSSandbox(7, 8, "/tmp/sync"), "/tmp/moved");
            Pause();
            WatchDogClient.Instance.NotifyIgnorePathChanged();
            Pause();
            WatchDogNotifier.SwitchAccount("bob@renlenia.example");
            Pause();
            string next = NextStartArguments(watchDog);
            Assert.Contains(" --ignorepath=change --switch-account=bob@renlenia.example", next);
            var parsed = WatchDogNotifier.ParseArguments(next.Split(' '));
            Assert.Equal(1, parsed.NumericId);
            Assert.Equal("/tmp/moved", parsed.Sandbox3.NewRootDir);
            Assert.Equal("/tmp/sync", parsed.Sandbox3.Sandbox.LocalAbsPath);
            Assert.True(parsed.HasArgument(WatchDogNotifier.ArgumentKey.Path));
            // Each value reaches one start only; the restart request clears the restart count.
            WatchDogNotifier.RestartWatchDog();
            Pause();
            Assert.Equal("--restart=0", NextStartArguments(watchDog));
        }

        /// <summary>The 017 client's user-root move (code 38) is the bootstrapper's: FendaDex refuses it.</summary>
        [Fact]
        public void UserRootMigrationIsRefused()
        {
            var unused = Served.Value;
            Assert.ThrowsAny<Exception>(() => WatchDogCommands.SendUserRootMigration("/tmp/a", "/tmp/b"));
            Pause();
        }

        [Fact]
        public void PathsWithSpacesAndQuotesStayOneArgument()
        {
            var watchDog = new FendaDex.WatchDog();
            watchDog.MigratePath = @"C:\My Files\";
            watchDog.SwitchAccount = "a\"b c";
            Assert.Equal("--restart=0 \"--migrate=C:\\My Files\\\\\" \"--switch-account=a\\\"b c\"", NextStartArguments(watchDog));
        }

        /// <summary>
        /// FendaDex started from a folder without SolsaTec.exe: each failed start is one more quick
        /// stop, so the watchdog lives on (and ends after the tenth, 45 s later) instead of dying.
        /// </summary>
        [Fact]
        public void ClientThatCannotStartDoesNotEndTheWatchdog()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var here = Path.GetDirectoryName(typeof(FendaDex.WatchDog).Assembly.Location);
            foreach (var file in Directory.GetFiles(here, "*.dll").Append(Path.Combine(here, "FendaDex.exe")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var start = new ProcessStartInfo("mono", "FendaDex.exe") { WorkingDirectory = dir, UseShellExecute = false };
            // Its own pipe path, away from the pipe server of the other tests.
            start.EnvironmentVariables["TMPDIR"] = dir;
            using (var watchdog = Process.Start(start))
            {
                bool ended = watchdog.WaitForExit(3000);
                if (!ended) watchdog.Kill();
                Directory.Delete(dir, true);
                Assert.False(ended);
            }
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
            // A stop more than 10 minutes after the previous one starts the count again.
            counter.GetType().GetField("lastTearDownTime", Any).SetValue(counter, DateTime.Now.AddMinutes(-11));
            Assert.True((bool)Call(counter, "CountTearDown"));
            Assert.Equal("--restart=1", NextStartArguments(watchDog));
            Call(counter, "CountTearDown");
            watchDog.ResetTearDownCounter();
            Assert.True((bool)Call(counter, "CountTearDown"));
            Assert.Equal("--restart=1", NextStartArguments(watchDog));
        }
    }
}
