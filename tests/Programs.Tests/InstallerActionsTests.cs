using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using SolsaTec.Helpers;
using VelraDex;
using Xunit;

namespace Programs.Tests
{
    public class InstallerActionsTests
    {
        [Fact]
        public void RunWithoutGuiRunsTheToolAndMapsItsExitCode()
        {
            var session = new Session { ["CustomActionData"] = "/bin/sh*-c \"exit 0\"" };
            Assert.Equal(ActionResult.Success, CustomActions.RunWithoutGUI(session));
            session["CustomActionData"] = "/bin/sh*-c \"exit 3\"";
            Assert.Equal(ActionResult.Failure, CustomActions.RunWithoutGUI(session));
        }

        [Fact]
        public void DriverActionWithTooFewFieldsFails()
        {
            var session = new Session { ["CustomActionData"] = "/bin/true*install" };
            Assert.Equal(ActionResult.Failure, CustomActions.DriverAction(session));
            Assert.Contains(session.LogLines, l => l.StartsWith("Too few arguments"));
        }

        [Fact]
        public void LegacyClientIsRemovedWithItsInstallFolder()
        {
            const string code = "{08469079-FABB-412C-B2FF-0FB4F78F2721}";
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var item = hklm.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + code))
            {
                item.SetValue("InstallLocation", dir);
            }
            var session = new Session();
            Assert.Equal(ActionResult.Success, CustomActions.DetectAndUninstallLegacyClient(session));
            Assert.False(Directory.Exists(dir));
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                Assert.Null(hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + code));
            }
        }
    }
}
