/*
 * Tracks file changes on NTFS volumes through a USN journal pipe client, grouping watched root
 * directories by drive letter. SyncJournalInfos seeds per-volume state from saved journal
 * positions and rebuilds each volume's client, returning the roots of volumes that cannot be
 * tracked so they can be scanned another way. RootReadyToWatch then marks roots ready and starts a
 * volume's client only once every root on it is ready. Client events are forwarded through
 * ChangeDetected and advance the volume's latest journal position. Client errors may block on a
 * repair dialog before being rethrown, and all access to the volume map is serialized by locking
 * the watcher instance.
 */
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Disk;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Runtime.ExceptionServices;
using SolsaTec.GUI;
using SyvoNor.Utils;
using System.Threading;

namespace Downstream
{
	/// <summary>
	/// Each VolumeState holds, per drive letter, the journal position a new client reads from, the
	/// active pipe client and the watched roots.
	/// </summary>
	internal class NtfsJournalDiskWatcher : IDiskWatcher
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(NtfsJournalDiskWatcher));

        private const string USN_Key = "RenleniaUSN";

        public event ChangeHandler ChangeDetected;
        /// <summary>
        /// Raised for each change a pipe client reports, with the client's journal info and whether
        /// the path needs a recursive scan.
        /// </summary>
        public delegate void ChangeHandler(string path, ImmutableNTFSJournalInfo info, EventType eventType, bool needRecursiveScan);

        /// <summary>
        /// Maps a drive letter to its state; it is read and changed only under lock(this),
        /// including from pipe client callbacks.
        /// </summary>
        private readonly Dictionary<char, VolumeState> trackers = new Dictionary<char, VolumeState>();
        /// <summary>
        /// Result of GetRootStatus: NeedsScan when the root still has its upstream-scan flag set,
        /// Ready when not, and NotFound when the volume or root is not tracked.
        /// </summary>
        public enum RootWatchStatus
        {
            NeedsScan = 0,
            Ready = 1,
            NotFound = 2
        }

        /// <summary>
        /// Starts the journal service if it is stopped and blocks until it reports Running; any
        /// failure, including a missing service, is only logged, so construction still succeeds.
        /// </summary>
        public NtfsJournalDiskWatcher()
        {
            ServiceController service = new ServiceController(SharedStrings.RENLENIA_USN_JOURNAL_SERVICE_NAME);
            try
            {
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running);
                }
                // Inside the try: where services cannot be controlled (Mono), Close throws as Status does.
                service.Close();
            }
            catch (Exception e) // could not found
            {
                log.Warn(ClientStrings.CannotStartRenleniaService, e);
            }
        }

        /// <summary>
        /// Registers each target root with its saved journal info, then rebuilds every volume's
        /// pipe client from the volume's earliest journal position without starting it. Volumes
        /// that are not NTFS or whose client cannot be built are dropped, and their roots are
        /// returned. Clients start later, in RootReadyToWatch, once every root on a volume is
        /// ready.
        /// </summary>
        public List<string> SyncJournalInfos(Dictionary<string, ImmutableNTFSJournalInfo> watchTargets)
        {
            Dictionary<string, ImmutableNTFSJournalInfo> targets =
                Preconditions.CheckNotNull(watchTargets);
            lock (this)
            {
                #region Parepare Watch Scope
                foreach (string key in targets.Keys)
                {
                    PrepareWatchScope(key, targets[key]);
                }
                List<char> removeList = new List<char>();
                foreach (VolumeState tracker in trackers.Values)
                {
                    try
                    {
                        // Any existing client is stopped before a new one is made, so two clients
                        // never read the same volume at once.
                        if (DirectoryUtils.IsOnNTFSPartition(tracker.Volume))
                        {
                            tracker.StopWatcher();
                            PurifyTracker(tracker);
                        }
                        else
                        {
                            removeList.Add(tracker.Volume);
                        }
                    }
                    catch (UsnJournalException e)               
                    {

                        // A recoverable error shows the repair dialog without waiting for it and
                        // drops the volume.
                        if (e.IsRecoverable)
                        {
                            log.Warn(string.Format("Critical Error, reason: {0}, path: {1}", e.Reason, e.Volume), e);
                            RenleniaInteractor.Ui.AsyncShowFixDiskErrorDialog(tracker.Volume, null); // we actually don't need to wait
                                                                                               // until user disposing this dialog.
                            removeList.Add(tracker.Volume);
                            continue;
                        }

                        // A missing journal cannot be recovered here, so the volume is dropped and
                        // its roots are returned for scanning.
                        if (e.Reason == UsnJournalException.FailReason.NotFindUSN)
                        {
                            log.Warn(ClientStrings.ExceptionCannotFindUsnInfo, e);
                            removeList.Add(tracker.Volume);
                            continue;
                        }

                        // A wrong journal id or an out-of-range position is recovered only if a
                        // valid position was held: every root is flagged for upstream scan and the
                        // client is rebuilt from an empty journal info. If that rebuild throws,
                        // the exception leaves this catch block and ends the sync.
                        if ((e.Reason == UsnJournalException.FailReason.IdIsWrong ||
                            e.Reason == UsnJournalException.FailReason.OutOfRange))
                        {
                            if (tracker.LatestJournalInfo.IsValid)
                            {
                                log.Info(ClientStrings.LogVolumeTrackerNeedReScanUsn, e);
                                tracker.MarkRootsForScan();
                                tracker.LatestJournalInfo = new ImmutableNTFSJournalInfo();
                                PurifyTracker(tracker);
                                continue;
                            }

                            // if it is unsure why we get a wrong usn while we didn't really have one before
                            // fall though
                        }
                        // Reached for any other reason, and for a wrong id or range when no valid
                        // position was held.
                        log.Warn(string.Format(ClientStrings.ExceptionVolumeTrackerWontWork, tracker), e);
                        removeList.Add(tracker.Volume);
                    }
                    catch (IOException e)
                    {
                        log.Info(ClientStrings.ExceptionIoErrorWhenScanningUsn, e);
                        removeList.Add(tracker.Volume);
                    }
                }

                List<string> ReadyToScanPathList = new List<string>();

                // Removal waits until after the loop because the dictionary cannot change while
                // its values are being enumerated.
                foreach (char volume in removeList)
                {
                    VolumeState removedTracker = trackers[volume];
                    removedTracker.StopWatcher();
                    // Roots of dropped volumes are returned for the caller to scan, since no
                    // journal covers them.
                    ReadyToScanPathList.AddRange(removedTracker.RootPaths);
                    trackers.Remove(volume);
                }

                #endregion


                return ReadyToScanPathList;
            }
        }
		
		/// <summary>
		/// Finds the root in its volume's state; the path match is case-insensitive.
		/// </summary>
		public RootWatchStatus GetRootStatus(string absolutePath) {
			lock(this) {
				var volume = DirectoryUtils.GetVolume(absolutePath);
				if (!trackers.TryGetValue(volume, out var tracker) || tracker == null) {
					return RootWatchStatus.NotFound;
				}

				return tracker.GetStatus(absolutePath);
			}
		}

        /// <summary>
        /// Marks a root ready and starts the volume's client once no root on it is pending. Returns
        /// false if the path, after following symlinks and domain paths, is not on NTFS, or if a
        /// new volume's client cannot be built.
        /// </summary>
        public bool RootReadyToWatch(string absoluteRootPath)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(ClientStrings.LogRootReadyToWatch + absoluteRootPath);
            }

            if (!DirectoryUtils.IsOnNTFSPartition(absoluteRootPath, followSymlink: true, followDomain: true)) 
            {
                return false;
            }

            char volume = DirectoryUtils.GetVolume(absoluteRootPath);
            lock (this)
            {
                bool trackerNotExist = !trackers.TryGetValue(volume, out VolumeState tracker);
                if (trackerNotExist)
                {
                    tracker = new VolumeState(volume);
                }
				
                #region Set New Usn Journal
                // An unknown root is added with empty journal info, so it needs an upstream scan,
                // and the client is rebuilt to include it.
                if (!tracker.ContainsRoot(absoluteRootPath))
                {
                    tracker.StopWatcher();
                    tracker.AddWatchedRoot(absoluteRootPath, new ImmutableNTFSJournalInfo(), false);
                    try
                    {
                        PurifyTracker(tracker);
                    }
                    catch (UsnJournalException e)
                    {
                        // For a volume not yet in the map, the new state is simply discarded; for
                        // an existing one, the error is logged as fatal and rethrown, leaving that
                        // volume with no client.
                        if (trackerNotExist)
                        {
                            log.Info(string.Format(StringPool.GetString(162881), volume), e);
                            return false;
                        }
                        log.Fatal(StringPool.GetString(162962), e);
                        throw;
                    }
                }
                #endregion

                // The state joins the map only after its client was built, so a failure above
                // leaves the map unchanged.
                if (trackerNotExist)
                {
                    trackers.Add(volume, tracker);
                }

                tracker.MarkRootReady(absoluteRootPath);
                // With two roots on a volume, the client starts only on the call that marks the
                // second one ready.
                if (tracker.AllRootsReady)
                {
                    tracker.WatcherClient.Start();
                }

                return true;
            }
		}
		
        /// <summary>
        /// Removes a root and, if roots remain, rebuilds the client for the rest and starts it if
        /// all are ready. When the last root goes, the volume state stays in the map with no roots
        /// and no client. Returns false if the volume or root was not tracked.
        /// </summary>
        public bool RemoveWatchedRoot(string absoluteRootPath)
        {
            char volume = DirectoryUtils.GetVolume(absoluteRootPath);
            lock (this)
            {
                VolumeState tracker;
                if (!trackers.TryGetValue(volume, out tracker))
                {
                    return false;
                }

                bool trackerChanged = tracker.RemoveRoot(absoluteRootPath);
                if (trackerChanged)
                {
                    tracker.StopWatcher();
                    if (tracker.HasRoots)
                    {
                        try
                        {
                            PurifyTracker(tracker);
                        }
                        catch (UsnJournalException e)
                        {
                            log.Fatal(StringPool.GetString(162962), e);
                            throw;
                        }
                        if (tracker.AllRootsReady)
                        {
                            tracker.WatcherClient.Start();
                        }
                    }
                }

                return trackerChanged;
            }
        }
		
        /// <summary>
        /// Stops every client but keeps all volume states and their roots.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                foreach (VolumeState tracker in trackers.Values)
                {
                    tracker.StopWatcher();
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Called with the lock held. Passing true lets the saved journal info decide whether the
        /// root needs an upstream scan.
        /// </summary>
        private void PrepareWatchScope(string rawPath, ImmutableNTFSJournalInfo info)
        {
            char volume = DirectoryUtils.GetVolume(rawPath);
            VolumeState tracker;
            if (!trackers.TryGetValue(volume, out tracker))
            {
                tracker = new VolumeState(volume);
                trackers.Add(volume, tracker);
            }
            tracker.AddWatchedRoot(rawPath, info, true);
        }

        /// <summary>
        /// Builds, but does not start, a client covering all roots from the volume's latest journal
        /// info; callers stop the previous client first. At least one root is required.
        /// </summary>
        private void PurifyTracker(VolumeState tracker)
        {
            Preconditions.CheckArgument(tracker.RootPaths.Count > 0);
            UsnJournalPipeClient watcher =
                new UsnJournalPipeClient(tracker.LatestJournalInfo, tracker.RootPaths);
            AttachHandlers(watcher);
            tracker.WatcherClient = watcher;
        }

        private void AttachHandlers(UsnJournalPipeClient watcher)
        {
            watcher.VolumeChanged += OnTrackUsnChanged;
            watcher.Error += OnHandleAsyncException;
        }
        #endregion

        #region Private methods to handle events
        /// <summary>
        /// Subscribers are notified before the lock is taken, so handlers run without holding it. A
        /// valid position from another journal then throws IdIsWrong out of this handler back to
        /// the client.
        /// </summary>
        private void OnTrackUsnChanged(char volume, string rawPath,
                                            ImmutableNTFSJournalInfo info, EventType eventType, bool needRecursiveScan)
        {
            ChangeDetected?.Invoke(rawPath, info, eventType, needRecursiveScan);

            lock (this)
            {
                VolumeState tracker;
                bool trackerExist = trackers.TryGetValue(volume, out tracker);
                if (tracker != null && info.IsValid)
                {
                    if (tracker.LatestJournalInfo.IsValid)
                    {
                        if (!tracker.LatestJournalInfo.IsSameJournal(info))
                        {
                            log.Warn(string.Format(ClientStrings.ExceptionVLMismatch, tracker.LatestJournalInfo, info));
                            throw new UsnJournalException(UsnJournalException.FailReason.IdIsWrong, volume);
                        }
                    }

                    // The position only moves forward: with latest 500, info 400 changes nothing
                    // and info 600 makes latest 600.
                    if (tracker.LatestJournalInfo.CompareTo(info) < 0)
                    {
                        tracker.LatestJournalInfo = info;
                    }
                }
            }
        }

        /// <summary>
        /// For a recoverable journal error, blocks until the repair dialog calls back. Every
        /// exception, recoverable or not, is then logged and rethrown with its original stack
        /// trace.
        /// </summary>
        private void OnHandleAsyncException(Exception exception)
        {
            if (exception is UsnJournalException e)
            {
                if (e.IsRecoverable)
                {
                    log.Info(string.Format("Critical Error, reason: {0}, path: {1}", e.Reason, e.Volume));
                    using (ManualResetEventSlim resetEvent = new ManualResetEventSlim(false))
                    {
                        RenleniaInteractor.Ui.AsyncShowFixDiskErrorDialog(e.Volume, () => resetEvent.Set());
                        resetEvent.Wait();
                    }
                } 
            }

            // Here just don't know how to handle such exception.
            log.Fatal(ClientStrings.ExceptionAsyncException, exception);
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
        #endregion

        /// <summary>
        /// Per-volume state: the journal position a new client reads from, the current client, and
        /// the watched roots in insertion order.
        /// </summary>
        private class VolumeState
        {
            #region Constructor


            public VolumeState(char volume)
            {
                Volume = volume;
                LatestJournalInfo = new ImmutableNTFSJournalInfo();
            }
            #endregion

            #region Properties

            public char Volume { get; private set; }

            public ImmutableNTFSJournalInfo LatestJournalInfo { get; set; }
            public UsnJournalPipeClient WatcherClient { get; set; }

            #endregion


            /// <summary>
            /// Returns true when the root needs an upstream scan. An invalid current position is
            /// replaced by the new info, which needs a scan only if it is invalid too. Info from
            /// another journal needs a scan and is ignored. Otherwise the earlier position is kept,
            /// so roots saved at 500 then 300 leave 300 and the client replays changes for both.
            /// </summary>
            private bool UpdateRefVolumeLatestJournalInfo(ImmutableNTFSJournalInfo info)
            {
                if (LatestJournalInfo == null || !LatestJournalInfo.IsValid)
                {
                    LatestJournalInfo = info;
                    return !info.IsValid;
                }

                if (!LatestJournalInfo.IsSameJournal(info))
                {
                    return true;
                }

                if (LatestJournalInfo.CompareTo(info) > 0)
                {
                    LatestJournalInfo = info;
                }
                return false;
            }

            #region Public operations
            /// <summary>
            /// Because of the short-circuit, a root not ready to watch always needs an upstream
            /// scan and leaves the latest position untouched. The root is appended even if the path
            /// is already present, and it starts not ready.
            /// </summary>
            public void AddWatchedRoot(string rawPath, ImmutableNTFSJournalInfo newRootInfo, bool readyToWatch)
            {
                Preconditions.CheckArgument(Pri.LongPath.Path.IsPathRooted(rawPath));
                Preconditions.CheckArgument(DirectoryUtils.GetVolume(rawPath) == Volume);

                bool needUpstreamScan = !readyToWatch || UpdateRefVolumeLatestJournalInfo(newRootInfo);
                if (needUpstreamScan)
                {
                    log.Info(string.Format(ClientStrings.LogVolumeTrackerTrackCaseExist, rawPath, readyToWatch) +
                         string.Format(ClientStrings.LogCompareUSN, LatestJournalInfo, newRootInfo));
                }
                rootSections.Add(new WatchedRoot(rawPath, needUpstreamScan));
            }

            public void MarkRootsForScan()
            {
                foreach (WatchedRoot rootSection in rootSections)
                {
                    // will force all near-monitoring root to re-scan upstream
                    rootSection.NeedUpstreamRootScan = true;
                }
            }

            public List<string> RootPaths
            {
                get
                {
                    // Builds a new list in insertion order on each call, so changing it does not
                    // affect the roots.
                    List<string> rootPaths = new List<string>(rootSections.Count);
                    foreach (WatchedRoot rootSection in rootSections)
                    {
                        rootPaths.Add(rootSection.Path);
                    }
                    return rootPaths;
                }
            }

            public bool ContainsRoot(string rawPath)
            {
                foreach (WatchedRoot section in rootSections)
                {
                    if (section.Path.Equals(rawPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Only the first case-insensitive match is changed; an unknown path is ignored.
            /// </summary>
            public void MarkRootReady(string rawPath)
            {
                foreach (WatchedRoot section in rootSections)
                {
                    if (section.Path.Equals(rawPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        section.ReadyToWatch = true;
                        return;
                    }
                }
            }

            /// <summary>
            /// Does nothing when no client exists; otherwise it stops the client and clears the
            /// reference so a new one can be assigned.
            /// </summary>
            public void StopWatcher()
            {
                if (WatcherClient != null)
                {
                    WatcherClient.Stop();
                    WatcherClient = null;
                }
            }

            /// <summary>
            /// True for a volume with no roots, since the loop starts from true.
            /// </summary>
            public bool AllRootsReady
            {
                get
                {
                    bool allRootReady = true;
                    foreach (WatchedRoot root in rootSections)
                    {
                        allRootReady = allRootReady && root.ReadyToWatch;
                    }
                    return allRootReady;
                }
            }

            public bool HasRoots
            {
                get 
                {
                    return rootSections.Count > 0;
                }
            }

            /// <summary>
            /// Removes only the first case-insensitive match and reports whether one was found.
            /// </summary>
            public bool RemoveRoot(string removeRawPath)
            {
                for (int i = 0; i < rootSections.Count; i++)
                {
                    if (rootSections[i].Path.Equals(removeRawPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        rootSections.RemoveAt(i);
                        return true;
                    }
                }
                return false;
            }

            #region Application Logic
            public RootWatchStatus GetStatus(string rawPath)
            {
                foreach (WatchedRoot section in rootSections)
                {
                    if (section.Path.Equals(rawPath, StringComparison.InvariantCultureIgnoreCase))
                    {                        
                        return section.NeedUpstreamRootScan ? RootWatchStatus.NeedsScan : RootWatchStatus.Ready;
                    }
                }
                return RootWatchStatus.NotFound;
            }
            #endregion
            #endregion


            #region Helpers
            private readonly List<WatchedRoot> rootSections = new List<WatchedRoot>();
            #endregion
        }// End of Volume Tracker

        // Marks whether a root directory is ready to scan
        private class WatchedRoot
        {
            private readonly string rootPath;
            private bool readyToWatch = false;
            private bool hasUpstreamScanned = false;

            /// <summary>
            /// The second argument is the value NeedUpstreamRootScan returns; ReadyToWatch always
            /// starts false.
            /// </summary>
            public WatchedRoot(string rootPath, bool hasUpstreamScanned)
            {
                this.rootPath = rootPath;
                this.hasUpstreamScanned = hasUpstreamScanned;
            }

            public string Path
            {
                get { return rootPath; }
            }

            public bool ReadyToWatch
            {
                get { return readyToWatch; }
                set { readyToWatch = value; }
            }

            /// <summary>
            /// Backed by hasUpstreamScanned, which holds whether the root still needs an upstream
            /// scan.
            /// </summary>
            public bool NeedUpstreamRootScan
            {
                get {
					return hasUpstreamScanned;
                }
                set
                {
                    hasUpstreamScanned = value;
                }
            }
        }// End of Root Section
    }
}
