using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using SolsaTec.CustomZip;
using Xunit;

namespace Client.Tests.Services
{
    /// <summary>
    /// Compress: NSZip walks a folder with NSFileSystemScanner; a failure handler that answers "stop"
    /// ends the walk.
    /// </summary>
    public class CompressTests
    {
        [Fact]
        public void StopAfterAFileFailureEndsTheZip()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zipstop-" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(dir, "folder");
            Directory.CreateDirectory(folder);
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    File.WriteAllText(Path.Combine(folder, "f" + i + ".txt"), "content " + i);
                }
                int failures = 0;
                var events = new FastZipEvents();
                // Each file is removed just before it is read, as when it is deleted during the run.
                events.ProcessFile += (sender, e) => File.Delete(e.Name);
                events.FileFailure += (sender, e) =>
                {
                    failures++;
                    e.ContinueRunning = false;
                };

                new NSZip(events).CreateZip(Path.Combine(dir, "out.zip"), dir, new string[0], new[] { folder });

                Assert.Equal(1, failures);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
