using System;
using System.IO;
using System.Text;
using Rdiff;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// The delta step of a download: a server delta (rdiff commands) applied to the local copy
    /// gives the new version without fetching the unchanged bytes.
    /// </summary>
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
