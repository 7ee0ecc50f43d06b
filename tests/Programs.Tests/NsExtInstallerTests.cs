using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Programs.Tests
{
    // The registrar (005) run through its own DoJob against Mono's file-backed registry.
    public class NsExtInstallerTests
    {
        private const string Clsid = "{C18463BF-812E-4BA5-ABD3-C5EA6C473AE2}";
        private const string MyComputerNameSpace = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace";

        private static void DoJob(params string[] args)
        {
            Assembly.Load("NsExtInstaller").GetType("ShellExtensionInstaller.ShellExtensionRegistrar")
                .GetMethod("DoJob", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        private static object Pinned()
        {
            using (var key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid))
            {
                return key?.GetValue("System.IsPinnedToNameSpaceTree");
            }
        }

        // The LogicNP registration tool is a Windows host program; a shell script under its name
        // (on PATH) stands in for it and records its arguments.
        private static string InstallDirWithToolStandIn()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            foreach (var tool in new[] { "RegisterExtensionDotNet40.exe", "RegisterExtensionDotNet40_x86.exe" })
            {
                var script = Path.Combine(dir, tool);
                File.WriteAllText(script, "#!/bin/sh\necho \"$0 $@\" >> \"" + dir + "/tool.log\"\n");
                System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            }
            return dir;
        }

        [Fact]
        public void InstallAllPinsTheExtensionUnderThisPcAndUninstallUnpinsIt()
        {
            var dir = InstallDirWithToolStandIn();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            // Clear what earlier runs left (the entry was once written as a value), so the checks see this run.
            using (var key = Registry.LocalMachine.CreateSubKey(MyComputerNameSpace))
            {
                key.DeleteValue(Clsid, false);
                key.DeleteSubKeyTree(Clsid, false);
            }
            try
            {
                DoJob("Install All", dir);
                var toolLog = File.ReadAllText(Path.Combine(dir, "tool.log"));
                Assert.Contains("/exefilename:RegisterExtensionDotNet40_x86.exe /dllfilename:Renlenia.ShellNamespace.dll", toolLog);
                Assert.Equal(1, Pinned());
                using (var key = Registry.LocalMachine.OpenSubKey(MyComputerNameSpace))
                {
                    Assert.Contains(Clsid, key.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
                    Assert.Null(key.GetValue(Clsid));
                }

                DoJob("Uninstall", dir);
                Assert.Null(Pinned());
                using (var key = Registry.LocalMachine.OpenSubKey(MyComputerNameSpace))
                {
                    Assert.DoesNotContain(Clsid, key.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        // With no machine registration of the CLSID, RestoreExplorerDefaultCLSID moves
        // HKLM Software\Classes\CLSID\Hklm to ...\CLSID\Hkcu (the path format drops the CLSID).
        [Fact]
        public void RestoreExplorerDefaultClsidMovesTheKeyWithItsSubkeys()
        {
            const string classes = @"Software\Classes\CLSID\";
            Registry.LocalMachine.DeleteSubKeyTree(classes + Clsid, false);
            Registry.LocalMachine.DeleteSubKeyTree(classes + "Hkcu", false);
            try
            {
                using (var source = Registry.LocalMachine.CreateSubKey(classes + @"Hklm\InprocServer32"))
                {
                    source.SetValue("ThreadingModel", "Apartment");
                }

                DoJob("RestoreExplorerDefaultCLSID");

                Assert.Null(Registry.LocalMachine.OpenSubKey(classes + "Hklm"));
                using (var moved = Registry.LocalMachine.OpenSubKey(classes + @"Hkcu\InprocServer32"))
                {
                    Assert.NotNull(moved);
                    Assert.Equal("Apartment", moved.GetValue("ThreadingModel"));
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(classes + "Hklm", false);
                Registry.LocalMachine.DeleteSubKeyTree(classes + "Hkcu", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"CLSID\Renlenia.ShellNamespace.dll", false);
            }
        }

        [Fact]
        public void WithoutTheRegistrationToolNothingIsRegistered()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Clsid, false);
            DoJob("Install All", Path.GetTempPath());
            Assert.Null(Pinned());
        }
    }
}
