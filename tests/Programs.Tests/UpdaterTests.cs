using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;
using System.Text;
using SyvoNor.Utils;
using Xunit;

namespace Programs.Tests
{
    // The updater (002) through its own steps; an update package is made here: an assembly
    // holding the PEM resource, its payload signed with openssl (RSASSA-PSS, SHA-1).
    public class UpdaterTests
    {
        private static readonly Type Installer = Assembly.Load("Updater").GetType("SelfUpdate.UpdateInstaller");

        private static object Call(string method, params object[] args)
        {
            return Installer.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private static string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        private static string Run(string dir, string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        private static string Block(string label, byte[] data)
        {
            return "-----BEGIN " + label + "-----\n" + Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks) + "\n-----END " + label + "-----\n";
        }

        // Payload: <platform>/bin/app.txt; signedPayload is what the signature covers.
        private static string MakePackage(bool tamper)
        {
            var dir = NewDir();
            var content = Directory.CreateDirectory(Path.Combine(dir, "content", WinPlatformUtils.GetPlatform().ToString().ToLower(), "bin"));
            File.WriteAllText(Path.Combine(content.FullName, "app.txt"), "new version");
            ZipFile.CreateFromDirectory(Path.Combine(dir, "content"), Path.Combine(dir, "payload.zip"));
            File.WriteAllText(Path.Combine(dir, "other"), "something else");
            Run(dir, "genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out key.pem");
            var publicKey = Run(dir, "pkey -in key.pem -pubout");
            Run(dir, "dgst -sha1 -sigopt rsa_padding_mode:pss -sigopt rsa_pss_saltlen:20 -sign key.pem -out sig " + (tamper ? "other" : "payload.zip"));
            var pem = publicKey + Block("UPDATE", File.ReadAllBytes(Path.Combine(dir, "payload.zip"))) + Block("SIGNATURE", File.ReadAllBytes(Path.Combine(dir, "sig")));

            var name = new AssemblyName("Package" + Guid.NewGuid().ToString("N")) { Version = new Version(2, 3, 4, 5) };
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            var module = builder.DefineDynamicModule(name.Name, name.Name + ".dll");
            module.DefineManifestResource("Updater.publish.pem", new MemoryStream(Encoding.ASCII.GetBytes(pem)), ResourceAttributes.Public);
            builder.Save(name.Name + ".dll");
            return Path.Combine(dir, name.Name + ".dll");
        }

        [Fact]
        public void SignedPackageIsUnpackedAndItsPlatformFolderMovedUp()
        {
            var target = Path.Combine(NewDir(), "RenleniaDesktop.exe");
            Assert.True((bool)Call("TryUnzip", MakePackage(false), target));
            Call("CreateTempDir", target);
            Assert.Equal("new version", File.ReadAllText(Path.Combine(target, "bin", "app.txt")));
            Assert.Equal("2.3.4", Installer.GetField("newVersion", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Fact]
        public void PackageWhoseSignatureDoesNotMatchIsRefused()
        {
            var target = Path.Combine(NewDir(), "RenleniaDesktop.exe");
            Assert.False((bool)Call("TryUnzip", MakePackage(true), target));
            Assert.False(Directory.Exists(target));
        }

        [Fact]
        public void PackageIsRefusedWithoutTheVerifierBesideTheUpdater()
        {
            Assert.False((bool)Call("_Check", MakePackage(false)));
        }

        [Fact]
        public void CleanOutSetsBackupsAndDelFoldersAsideOnly()
        {
            var dir = NewDir();
            var safe = Path.Combine(NewDir(), "tmp");
            File.WriteAllText(Path.Combine(dir, "old.exe.bak"), "");
            File.WriteAllText(Path.Combine(dir, "keep.exe"), "");
            Directory.CreateDirectory(Path.Combine(dir, "app-1.0.0.del"));
            Directory.CreateDirectory(Path.Combine(dir, "app-1.0.0"));
            Call("CleanOut", dir, safe);
            Assert.Equal(new[] { Path.Combine(dir, "app-1.0.0"), Path.Combine(dir, "keep.exe") },
                Directory.GetFileSystemEntries(dir).OrderBy(e => e));
            Assert.Equal(2, Directory.GetFileSystemEntries(safe).Length);
        }
    }
}
