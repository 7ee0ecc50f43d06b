using System;
using System.IO;
using System.Text;
using Rdiff;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Upstream;
using SolsaTec.Helpers;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// The delta step of a download: a server delta (rdiff commands) applied to the local copy
    /// gives the new version without fetching the unchanged bytes. On the upload side, a changed file
    /// that another program holds open is locked on the server, and the lock is recorded here so the
    /// upload that follows can release it.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class DeltaTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "engine-delta-" + Guid.NewGuid().ToString("N"));

        public DeltaTests()
        {
            Directory.CreateDirectory(dir);
        }

        [Fact]
        public void DeltaCopiesFromTheLocalCopyAndInsertsNewBytes()
        {
            var basis = Write("basis", Encoding.ASCII.GetBytes("Hello, old world!"));
            var delta = new MemoryStream();
            delta.Write(new byte[] { 0x72, 0x73, 0x02, 0x36 }, 0, 4);          // magic
            delta.Write(new byte[] { 0x45, 0, 7 }, 0, 3);                      // COPY start 0, length 7: "Hello, "
            delta.WriteByte(4); delta.Write(Encoding.ASCII.GetBytes("new "), 0, 4); // LITERAL "new "
            delta.Write(new byte[] { 0x45, 11, 6 }, 0, 3);                     // COPY start 11, length 6: "world!"
            delta.WriteByte(0);                                                // END
            var deltaFile = Write("delta", delta.ToArray());
            var output = Path.Combine(dir, "out");

            new RdiffPatch(false).Apply(basis, deltaFile, output);

            Assert.Equal("Hello, new world!", File.ReadAllText(output));
        }

        [Fact]
        public void DeltaThatReadsPastItsEndIsRejected()
        {
            var basis = Write("basis", Encoding.ASCII.GetBytes("abc"));
            var deltaFile = Write("delta", new byte[] { 0x72, 0x73, 0x02, 0x36, 0x45, 0, 9, 0 });

            Assert.Throws<RdiffException>(() => new RdiffPatch(false).Apply(basis, deltaFile, Path.Combine(dir, "out")));
        }

        [Fact]
        public void ChangedFileHeldOpenElsewhereIsLockedHereAsOnTheServer()
        {
            var client = SignedInClient.Current;
            client.UseServer();
            var path = RenleniaPath.FromRenleniaPath(client.Context.Name, "/held.txt");
            var abs = path.ToAbsolutePath();
            // A file the server and the database know, then changed on disk.
            File.WriteAllText(abs, "first version");
            new UpdateFileHelper(n => { }).Process(client.Context.Name.Identifier, "/held.txt", abs);
            RenleniaRequestHelper.InsertToLocalDB(RenleniaObject.Builder.FileBuilder(path, new FileFingerprint(abs), 1, "first").Build());
            File.WriteAllText(abs, "second version, longer");
            if (NSSandboxContainer.Instance.Get(client.Context.Name) == null)
            {
                NSSandboxContainer.Instance.Add(client.Context);
            }
            try
            {
                using (new FileStream(abs, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    new UpstreamCommandProcessor.Builder(new SolsaTec.Disk.FileSystemListener()).Build()
                        .ExecuteCommand(new UpstreamFileChangeCommand(path, UpstreamCommandDestination.ExecutionQueueTail));
                }

                var lockInfo = client.Context.GetLockInfo(path);
                Assert.NotNull(lockInfo);
                Assert.True(lockInfo.IsLockedByThisMachine());
            }
            finally
            {
                RenleniaRequestHelper.UpdateFileLock(path, false);
                client.Context.Unlock(path);
            }
        }

        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
