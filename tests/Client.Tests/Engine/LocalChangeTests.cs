using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using SolsaTec.Disk;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// Local change detection without the Windows change-journal service: the FileSystemWatcher
    /// watcher reports what the user does inside a bound folder, which the upstream side turns
    /// into upload commands.
    /// </summary>
    public class LocalChangeTests : IDisposable
    {
        private readonly string parent = Path.Combine(Path.GetTempPath(), "engine-watch-" + Guid.NewGuid().ToString("N"));
        private readonly string root;
        private readonly UserActionWatcher watcher = new UserActionWatcher();
        private readonly BlockingCollection<(string path, EventType type)> seen = new BlockingCollection<(string, EventType)>();

        public LocalChangeTests()
        {
            root = Path.Combine(parent, "Bound");
            Directory.CreateDirectory(root);
            watcher.OnUserAction += (oldPath, path, action, type) => seen.Add((path, type));
            Assert.True(watcher.RootReadyToWatch(root));
            Thread.Sleep(300);
        }

        [Fact]
        public void NewFileAndNewFolderInABoundFolderAreReported()
        {
            var file = Path.Combine(root, "report.txt");
            File.WriteAllText(file, "first draft");
            Assert.True(WaitFor(file, EventType.FILE_CHANGE), "file creation not reported");

            var folder = Path.Combine(root, "Photos");
            Directory.CreateDirectory(folder);
            Assert.True(WaitFor(folder, EventType.DIR_CHANGE), "folder creation not reported");
        }

        [Fact]
        public void AFolderInsideAWatchedRootCannotBeWatchedAsAnotherRoot()
        {
            var nested = Path.Combine(root, "Inner");
            Directory.CreateDirectory(nested);
            Assert.Throws<ArgumentException>(() => watcher.RootReadyToWatch(nested));
        }

        private bool WaitFor(string path, EventType type)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                if (seen.TryTake(out var e, 500) && e.path == path && e.type == type)
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
            watcher.RemoveWatchedRoot(root);
            try { Directory.Delete(parent, true); } catch (IOException) { }
        }
    }
}
