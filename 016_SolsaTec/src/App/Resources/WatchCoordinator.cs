/*
 * Sends each watched root to an NTFS journal watcher first, falling back to a user-action watcher
 * for roots the journal watcher does not accept. Change events from both watchers are funnelled
 * into one executor as UpstreamPreambleTask items. The constructor subscribes both handlers, so
 * events can arrive as soon as a root is watched. Journal events carry the journal position they
 * arrived with, while user-action events carry an empty, invalid ImmutableNTFSJournalInfo.
 */
using SyvoNor.DataStructure;
using System.Collections.Generic;
using System.IO;
using log4net;
using SolsaTec.Disk;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace App.Resources {
    class WatchCoordinator {
        private readonly NtfsJournalWatcher journalWatcher = new NtfsJournalWatcher();
        private readonly UserActionWatcher userActionWatcher = new UserActionWatcher();
        private readonly FIFOExecutor executor = new FIFOExecutor();
        public WatchCoordinator() {
            journalWatcher.JournalChanged += new NtfsJournalWatcher.JournalChangedHandler(OnJournalChanged);
            userActionWatcher.OnUserAction += new UserActionWatcher.ModifyActionHander(OnUserAction);
        }

        private static readonly ILog Log =
            LogManager.GetLogger(typeof(WatchCoordinator));

        /// <summary>
        /// The fallback runs only when the journal watcher reports it cannot take the root, so this
        /// method registers a root with at most one of the two watchers.
        /// </summary>
        public void WatchRoot(string root) {
            if (!journalWatcher.RootReadyToWatch(root)) {
                userActionWatcher.RootReadyToWatch(root);
            }
        }

        /// <summary>
        /// Mirrors WatchRoot: the user-action watcher is asked to drop the root only when the
        /// journal watcher reports that it had nothing to remove.
        /// </summary>
        public void UnwatchRoot(string root) {
            if (!journalWatcher.RemoveWatchedRoot(root)) {
                userActionWatcher.RemoveWatchedRoot(root);
            }
        }

        /// <summary>
        /// Returns false only when the journal watcher reports the path as UpToDate; RequiresScan
        /// and NotWatched give true, and any other state throws with the state appended to the
        /// message.
        /// </summary>
        public bool CanWatch(string path) {
            NtfsJournalWatcher.RootScanState
                state = journalWatcher.GetRootScanState(path);
            switch (state) {
                case NtfsJournalWatcher.RootScanState.UpToDate: {
                    return false;
                }
                case NtfsJournalWatcher.RootScanState.RequiresScan: {
                    return true;
                }
                case NtfsJournalWatcher.RootScanState.NotWatched: {
                    return true;
                }
                default: {
                    throw new System.ApplicationException(
                        StringTable.DecodeString(156345) +
                        state);
                }
            }
        }

        public void LogUnresolvedJournals(Dictionary<string, ImmutableNTFSJournalInfo> journals) {
            List<string> roots = journalWatcher.CollectUnwatchableRoots(journals);
            // Writes at debug level only, and only when at least one root is returned.
            if (roots.Count > 0) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(156374), roots) + StringTable.DecodeString(156489));
                }
            }
        }

        public void Stop() {
            if (Log.IsDebugEnabled) {
                Log.Debug(StringTable.DecodeString(156592));
            }
            // The user-action watcher stops first, then the journal watcher; the executor is left
            // running here.
            userActionWatcher.Stop();
            journalWatcher.Stop();
        }

        private void OnUserAction(string oldPath, string path, System.IO.WatcherChangeTypes changeType, EventType eventType) {
            if (Log.IsDebugEnabled) {
                Log.Debug(string.Format(StringTable.DecodeString(156649), oldPath, path, changeType, eventType));
            }
            // The old path is always queued; a rename also queues the new path, so both locations
            // get a task, the old one first.
            this.EnqueuePreamble(oldPath, eventType);
            if (changeType.Equals(WatcherChangeTypes.Renamed)) {
                this.EnqueuePreamble(path, eventType);
            }
        }

        private void OnJournalChanged(string path, ImmutableNTFSJournalInfo journalInfo, EventType eventType) {
            this.EnqueuePreamble(path, eventType, journalInfo);
        }

        private void EnqueuePreamble(string path, EventType eventType) {
            // A default ImmutableNTFSJournalInfo holds (0, 0), whose IsValid is false, marking the
            // task as having no journal position.
            this.EnqueuePreamble(path, eventType, new ImmutableNTFSJournalInfo());
        }

        private void EnqueuePreamble(string path, EventType eventType, ImmutableNTFSJournalInfo journalInfo) {
            // Both event sources share this single executor instance.
            executor.Execute(new UpstreamPreambleTask(path, eventType, journalInfo, false));
        }
    }
}
