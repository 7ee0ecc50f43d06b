using System;
using System.IO;
using SolsaTec.Disk;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// The FileSystemWatcher watcher that stands in for the Windows change-journal service (see
    /// SyncTests for the change it reports): one change is never reported by two roots.
    /// </summary>
    public class LocalChangeTests : IDisposable
    {
        private readonly string parent = Path.Combine(Path.GetTempPath(), "engine-watch-" + Guid.NewGuid().ToString("N"));
        private readonly string root;
        private readonly UserActionWatcher watcher = new UserActionWatcher();

        public LocalChangeTests()
        {
            root = Path.Combine(parent, "Bound");
            Directory.CreateDirectory(root);
            Assert.True(watcher.RootReadyToWatch(root));
        }

        [Fact]
        public void AFolderInsideAWatchedRootCannotBeWatchedAsAnotherRoot()
        {
            var nested = Path.Combine(root, "Inner");
            Directory.CreateDirectory(nested);
            Assert.Throws<ArgumentException>(() => watcher.RootReadyToWatch(nested));
        }

        public void Dispose()
        {
            watcher.RemoveWatchedRoot(root);
            try { Directory.Delete(parent, true); } catch (IOException) { }
        }
    }
}
