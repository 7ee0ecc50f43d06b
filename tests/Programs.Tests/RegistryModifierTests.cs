using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Programs.Tests
{
    public class RegistryModifierTests
    {
        private static string WriteXml(string body)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, body);
            return path;
        }

        [Fact]
        public void XmlTreeIsWrittenWithPlaceholdersExpanded()
        {
            var key = @"Software\RegModTest\" + Guid.NewGuid().ToString("N");
            var xml = WriteXml($@"<RegKey Name=""HKCU""><RegKey Name=""{key}"">
  <Value Name=""Path"" Type=""REG_SZ"" Default=""AppData\app"" />
  <Value Name=""Count"" Type=""REG_DWORD"" Default=""7"" />
</RegKey></RegKey>");
            Renlenia.RegistryModifier.Program.Main(new[] { $"--path=\"{xml}\"", "--placeholder={AppData}=/home/u" });
            using (var k = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal(@"/home/u\app", k.GetValue("Path"));
                Assert.Equal(7, k.GetValue("Count"));
            }
        }

        [Fact]
        public void RemovedValuesAndKeysAreDeleted()
        {
            var key = @"Software\RegModTest\" + Guid.NewGuid().ToString("N");
            using (var k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("Keep", "other");
                k.SetValue("Drop", "old");
                k.CreateSubKey("Child").SetValue("x", "y");
            }
            var xml = WriteXml($@"<RegKey Name=""HKCU""><RegKey Name=""{key}"">
  <Value Name=""Drop"" Type=""REG_SZ"" Remove=""true"" />
  <RegKey Name=""Child"" Remove=""true"" />
</RegKey></RegKey>");
            Renlenia.RegistryModifier.Program.Main(new[] { $"--path={xml}" });
            using (var k = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal("other", k.GetValue("Keep"));
                Assert.Null(k.GetValue("Drop"));
                Assert.Null(k.OpenSubKey("Child"));
            }
        }

        [Fact]
        public void BinaryAndMultiStringValuesAreWrittenAsTheirKinds()
        {
            var key = @"Software\RegModTest\" + Guid.NewGuid().ToString("N");
            var xml = WriteXml($@"<RegKey Name=""HKCU""><RegKey Name=""{key}"">
  <Value Name=""Bin"" Type=""REG_BINARY"" Default=""0a1bff"" />
  <Value Name=""Multi"" Type=""REG_MULTI_SZ"" Default=""a\0b"" />
  <Value Name=""After"" Type=""REG_SZ"" Default=""x"" />
</RegKey></RegKey>");
            Renlenia.RegistryModifier.Program.Main(new[] { $"--path={xml}" });
            using (var k = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal(new byte[] { 0x0a, 0x1b, 0xff }, k.GetValue("Bin"));
                Assert.Equal(new[] { "a", "b" }, k.GetValue("Multi"));
                Assert.Equal("x", k.GetValue("After"));
            }
        }

        [Fact]
        public void MalformedArgumentAbortsBeforeAnyChange()
        {
            var key = @"Software\RegModTest\" + Guid.NewGuid().ToString("N");
            var xml = WriteXml($@"<RegKey Name=""HKCU""><RegKey Name=""{key}"" /></RegKey>");
            Renlenia.RegistryModifier.Program.Main(new[] { "-f", xml });
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
