using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SolsaTec.Common;
using SyvoNor.Utils;
using Xunit;

namespace Programs.Tests
{
    // The uninstall cleaner (023), run from its Main. Its data step works on the signed-in accounts
    // of a private XDG_CONFIG_HOME. Its kill step stops every process of each fixed name; under
    // Mono other Mono programs are named "mono-sgen", so only the test's own "SolsaTec" copies are hit.
    public class UninstallCleanerTests
    {
        [Fact]
        public void UninstallStopsTheClientAndRemovesEachUsersData()
        {
            var configHome = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            try
            {
                Run(configHome);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            }
        }

        private static void Run(string configHome)
        {
            Assert.StartsWith(configHome, DirectoryUtils.APPDATA_RENLENIA_DIR);
            var root = Directory.CreateDirectory(Path.Combine(configHome, "root")).FullName;
            // File and folder names are the client's hidden strings, here their "S" + n placeholders.
            var dbDir = Directory.CreateDirectory(Path.Combine(DirectoryUtils.APPDATA_RENLENIA_DIR, "S219315_a")).FullName;
            File.WriteAllText(Path.Combine(dbDir, "S73803"), "");
            Directory.CreateDirectory(DirectoryUtils.CONFIG_FILE_DIR);
            File.WriteAllText(Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, "S219900"),
                "{\"activeUser\":\"alice\",\"users\":{\"alice\":\"_a\"},\"cachePath\":\"" + root + "\",\"useNewMirrorName\":true}");
            SignedInUsers.Reload();
            var user = Assert.Single(SignedInUsers.Instance.GetAllUserPaths());
            Directory.CreateDirectory(user.MirrorDir);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(user.DlCacheDir).FullName, "x"), "cached");
            Directory.CreateDirectory(user.RdiffSigDir);
            var client = Path.Combine(configHome, "SolsaTec");
            File.Copy("/bin/sleep", client);
            Process.Start("chmod", "+x " + client).WaitForExit();

            using (var running = Process.Start(client, "60"))
            using (var second = Process.Start(client, "60"))
            {
                Assembly.Load("UninstallCleaner").EntryPoint.Invoke(null, new object[] { new string[0] });
                Assert.True(running.WaitForExit(5000));
                Assert.True(second.WaitForExit(5000));
            }

            Assert.False(Directory.Exists(dbDir));
            Assert.False(Directory.Exists(user.DlCacheDir));
            Assert.False(Directory.Exists(user.RdiffSigDir));
        }
    }
}
