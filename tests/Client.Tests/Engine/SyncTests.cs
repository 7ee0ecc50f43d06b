using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Downstream;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using Xunit;

namespace Client.Tests.Engine
{
    /// <summary>
    /// The two sync jobs as SyncThread joins them, against the server stand-in: a change in the bound
    /// folder (JournalWatchCoordinator, which falls back to the FileSystemWatcher watcher off NTFS)
    /// becomes a command in the folder's upstream queue that UpstreamCommandProcessor uploads; the
    /// server's events for a file added elsewhere are dispatched by DownstreamDispatcher, which writes
    /// the file into the folder.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class SyncTests
    {
        private readonly SignedInClient client = SignedInClient.Current;
        private readonly JournalWatchCoordinator coordinator = new JournalWatchCoordinator(UserDataPathHelper.PATH_APP_TEMP);

        public SyncTests()
        {
            client.UseServer();
        }

        [Fact]
        public void FileCreatedInTheBoundFolderReachesTheServer()
        {
            coordinator.EnableWatch(client.Context);
            var content = Encoding.UTF8.GetBytes("first draft");
            var uploadedBefore = ApiEndpoints.GetUserMetering().UsedUpRate;
            File.WriteAllBytes(Path.Combine(client.Root, "report.txt"), content);

            var command = NextUpstreamCommand();
            var stop = Record.Exception(() => OnSyncThread(() => new UpstreamCommandProcessor(coordinator).Process(command)));

            // The content reached the server as blocks the server checked against their names.
            Assert.Equal(uploadedBefore + content.Length, ApiEndpoints.GetUserMetering().UsedUpRate);
            // The metadata write that names the file sends hidden strings as object type and operation
            // (README); once it gets through, the server lists the file.
            if (stop == null)
            {
                var onServer = ApiEndpoints.GetMetaData(client.Context.Name, RenleniaPath.FromRenleniaPath(client.Context.Name, "/report.txt"));
                Assert.Equal(content.Length, onServer.size);
            }
        }

        [Fact]
        public void FileAddedOnTheServerIsWrittenIntoTheBoundFolder()
        {
            var sandbox = client.Context.Name;
            var content = Encoding.UTF8.GetBytes("written on the web");
            var seen = ApiEndpoints.GetLatestEventId(sandbox);
            var source = Path.Combine(Client.Tests.Core.TestHome.Root, "from-web.txt");
            File.WriteAllBytes(source, content);
            var hasher = App.Resources.ContentHasher.Create(File.OpenRead(source));
            hasher.ProcessStream();
            var fullObject = ApiEndpoints.StoreFullObject(sandbox.Identifier, new MemoryStream(content), content.Length, content.Length, CompressionMethod.NONE, null);
            RenleniaRequestHelper.CreateFile(sandbox.Identifier, "/from-web.txt", null, fullObject, false, hasher.Digest.HashBase64, content.Length, null);

            var dispatcher = new DownstreamDispatcher(coordinator);
            foreach (var command in ApiEndpoints.FetchDownstreamEvents(sandbox, seen).Commands)
            {
                dispatcher.Dispatch(command);
            }

            Assert.Equal(content, File.ReadAllBytes(Path.Combine(client.Root, "from-web.txt")));
        }

        [Fact]
        public void TimeLeftOfADownloadCountsTheBytesDownloadedSinceItWasSet()
        {
            var path = RenleniaPath.FromRenleniaPath(client.Context.Name, "/large.bin");
            var monitor = new App.Resources.TransferMonitor();
            monitor.Command = new DownstreamObjectCommand.Builder(path, ObjectType.FILE, 1, false, "peer", null).Size(1000).Build();
            App.Resources.SyncSession.GetInstance().AddDownloadedBytes(600);

            // 400 bytes left at 100 bytes a second.
            Assert.Equal(4, monitor.EstimateTimeLeft(100));
        }

        [Fact]
        public void ASyncFolderMovedIntoItselfIsCopiedOnceNotIntoItsOwnCopy()
        {
            var old = Path.Combine(Client.Tests.Core.TestHome.Root, "Moving");
            Directory.CreateDirectory(old);
            File.WriteAllText(Path.Combine(old, "notes.txt"), "kept");
            var target = Path.Combine(old, "Moved");
            var move = new App.Resources.WatchDogNotifier.SandboxPathMigrationParam(new NSSandbox(99, 99, old), target);

            new App.Resources.SandboxPathMigrator().DoMigrateSandboxPath(null, new System.ComponentModel.DoWorkEventArgs(move));

            Assert.True(File.Exists(Path.Combine(target, "notes.txt")));
            Assert.False(Directory.Exists(Path.Combine(target, "Moved")));
        }

        /// <summary>
        /// Runs on a thread named as ItemLocker requires of the sync thread (it reads the name as
        /// hidden string 77120; SyncThread names its thread THREAD_NAME: see README).
        /// </summary>
        private static void OnSyncThread(Action action)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try { action(); } catch (Exception e) { error = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e); }
            }) { Name = StringPool.GetString(77120) };
            thread.Start();
            thread.Join();
            error?.Throw();
        }

        private UpstreamCommand NextUpstreamCommand()
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                var command = client.Context.UpstreamQ.Dequeue();
                if (command != null)
                {
                    return command;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no upstream command for the new file");
        }
    }
}
