/*
 * Connects two disk watchers to a single work queue for each sandbox's local root. An NTFS-journal
 * watcher is tried first for a root, and a user-action watcher is asked only when the journal
 * watcher declines it. Events from both watchers become UpstreamPreambleTask items handed to one
 * FIFOExecutor, which is created with the name passed in. ShouldWatchPath reads the journal
 * watcher's per-root status, LogJournalChanges pushes fresh journal info into it, and StopWatching
 * shuts both watchers down.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Downstream
{
    internal class JournalWatchCoordinator
    {
        /// <summary>
        /// The watcher fields are created by their initializers before this body runs, so both
        /// handlers can be attached here. The executor name is passed through unchanged.
        /// </summary>
        public JournalWatchCoordinator(System.String executorName)
        {
            journalWatcher.ChangeDetected +=
                new NtfsJournalDiskWatcher.ChangeHandler(OnChangeDetected);
            userActionWatcher.OnUserAction +=
                new SolsaTec.Disk.UserActionWatcher.ModifyActionHander(OnUserAction);
            executor = new SyvoNor.DataStructure.FIFOExecutor(executorName);
        }
        public void EnableWatch(
            SolsaTec.Context.NSSandboxContext sandbox)
        {
            // The sandbox's local absolute path is the root key, and DisableWatch must pass the
            // same string to remove it.
            System.String rootPath = sandbox.Name.LocalAbsPath;
            if (!journalWatcher.RootReadyToWatch(rootPath))
            {
                System.Boolean fallbackResult = userActionWatcher.RootReadyToWatch(rootPath);
            }
            // The flag is set after the attempt, whichever branch ran and whatever it returned.
            sandbox.IsReadyToWatch = true;
        }

        public void DisableWatch(SolsaTec.Context.NSSandboxContext sandbox)
        {
            System.String rootPath = sandbox.Name.LocalAbsPath;
            // Removal mirrors EnableWatch: the user-action watcher is asked to drop the root only
            // when the journal watcher returns false.
            if (!journalWatcher.RemoveWatchedRoot(rootPath))
            {
                System.Boolean fallbackResult = userActionWatcher.RemoveWatchedRoot(rootPath);
            }
            sandbox.IsReadyToWatch = false;
        }

        /// <summary>
        /// Decides whether the root still needs scanning, using the journal watcher's status only.
        /// Ready gives false, and NeedsScan or NotFound give true. Any other status throws
        /// ApplicationException with the status name appended to the message.
        /// </summary>
        public System.Boolean ShouldWatchPath(System.String rootPath)
        {
            NtfsJournalDiskWatcher.RootWatchStatus
                status = journalWatcher.GetRootStatus(rootPath);
            switch (status)
            {
                case NtfsJournalDiskWatcher.RootWatchStatus.Ready:
                    return false;
                case NtfsJournalDiskWatcher.RootWatchStatus.NeedsScan:
                    return true;
                case NtfsJournalDiskWatcher.RootWatchStatus.NotFound:
                    return true;
                default:
                    throw new System.ApplicationException(StringPool.GetString(161540) +
                                                          status.ToString());
            }
        }
        public void LogJournalChanges(
            System.Collections.Generic.Dictionary<System.String, SolsaTec.Disk.ImmutableNTFSJournalInfo>
                journalInfos)
        {
            // SyncJournalInfos runs whether or not debug logging is on. The roots it returns are
            // used only for the debug lines below.
            System.Collections.Generic.List<System.String> changedRoots = journalWatcher.SyncJournalInfos(journalInfos);
            if (changedRoots.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    foreach (System.String root in
                        changedRoots)
                    {
                        Log.Debug(root +
                                  StringPool.GetString(161569));
                    }
                }
            }
        }
        public void StopWatching()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringPool.GetString(161781));
            }
            // Stops the user-action watcher first, then the journal watcher. This method does not
            // touch the executor or any tasks already queued.
            userActionWatcher.Stop();
            journalWatcher.Stop();
        }
        private void OnUserAction(System.String fromPath, System.String toPath, System.IO
            .WatcherChangeTypes changeType, SolsaTec.Disk.EventType eventType)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(System.String.Format(StringPool.GetString(161838),
                    new object[] {fromPath, toPath, changeType, eventType}));
            }
            // The source path is queued on every call. For a rename, the destination follows as a
            // second task with the same event type: renaming a.txt to b.txt queues a.txt, then
            // b.txt.
            EnqueueUpstream(fromPath, eventType);
            if (changeType.Equals(System.IO.WatcherChangeTypes.Renamed))
            {
                EnqueueUpstream(toPath, eventType);
            }
        }
        private void OnChangeDetected(System.String path, SolsaTec.Disk.ImmutableNTFSJournalInfo
            journalInfo, SolsaTec.Disk.EventType eventType, System.Boolean flag)
        {
            // Journal events pass their own journal info and flag through unchanged.
            EnqueueUpstream(path, eventType, journalInfo, flag);
        }
        private void EnqueueUpstream(System.String path, SolsaTec.Disk.EventType eventType)
        {
            // User-action events carry no journal data, so a default-constructed
            // ImmutableNTFSJournalInfo and a false flag are passed.
            EnqueueUpstream(path, eventType, new SolsaTec.Disk.ImmutableNTFSJournalInfo(), false);
        }
        private void EnqueueUpstream(System.String path, SolsaTec.Disk.EventType eventType, SolsaTec.Disk.ImmutableNTFSJournalInfo
            journalInfo, System.Boolean flag = false)
        {
            // Each call wraps its arguments into one UpstreamPreambleTask and hands it to the
            // shared executor in the order the calls arrive.
            executor.Execute(new SolsaTec.Disk.UpstreamPreambleTask(
                path, eventType, journalInfo, flag));
        }
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof
            (JournalWatchCoordinator));
        private readonly SyvoNor.DataStructure.FIFOExecutor executor;
        private readonly NtfsJournalDiskWatcher journalWatcher = new NtfsJournalDiskWatcher();
        private readonly SolsaTec.Disk.UserActionWatcher userActionWatcher = new SolsaTec.Disk.UserActionWatcher();
    }
}
