/*
 * Tracks NTFS change-journal watching for each drive letter. Watched root folders are grouped by
 * the volume they sit on, and each volume runs one pipe client that reports journal changes for
 * its roots. CollectUnwatchableRoots loads saved roots with their last journal info, creates a
 * client per volume and drops volumes that can not be watched. RootReadyToWatch adds roots and
 * RemoveWatchedRoot removes them, and each rebuilds the volume's client because a client is built
 * from a fixed root list. A client is started only once every root on its volume is marked ready,
 * and the volumes map is guarded by locking on the instance.
 */
using System;
using System.Collections.Generic;
using Pri.LongPath;
using SolsaTec.Disk;
using SyvoNor.Utils;
using SolsaTec.GUI;
using log4net;

namespace App.Resources
{
    /**
     * FileSystem watcher using change journals (USN Journal) available on NTFS.
     * Since volume-based watchers watch changes on the entire volume, we'll need to only listen to the
     * changes that fall under the ones we are interested in.
     *
     * @see http://msdn.microsoft.com/en-us/library/windows/desktop/aa363798(v=vs.85).aspx
     */
    internal class NtfsJournalWatcher : IDiskWatcher
    {
        /// <summary>
        /// Name of the Windows service the constructor starts when it finds it stopped.
        /// </summary>
        private const string ServiceName = "RenleniaUSN";

        /// <summary>
        /// Subscribers get the path, journal info and event type, but not the volume letter that
        /// the client reports.
        /// </summary>
        public delegate void JournalChangedHandler(string path, ImmutableNTFSJournalInfo info, EventType eventType);

        /// <summary>
        /// Result of GetRootScanState: the root needs an upstream rescan, is current, or is not
        /// registered on its volume.
        /// </summary>
        public enum RootScanState
        {
            RequiresScan,
            UpToDate,
            NotWatched
        }

        /// <summary>
        /// Raised for each change a volume client reports, before the volume's stored journal info
        /// is updated.
        /// </summary>
        public event JournalChangedHandler JournalChanged;

        /// <summary>
        /// Keyed by the drive letter from DirectoryUtils.GetVolume; public methods and the change
        /// handler touch it only under lock(this).
        /// </summary>
        private readonly Dictionary<Char, VolumeState> volumes = 
            new Dictionary<char, VolumeState>();
        private static readonly ILog Log = LogManager.GetLogger(typeof (NtfsJournalWatcher));

        class WatchedRoot
        {
            private readonly string path;
            private bool readyToWatch;
            private bool needUpstreamRootScan;

            /// <summary>
            /// A new root starts not ready, and the volume's client is started only after every
            /// root has been marked ready.
            /// </summary>
            public WatchedRoot(string path, bool needUpstreamRootScan)
            {
                this.path = path;
                ReadyToWatch = false;
                NeedUpstreamRootScan = needUpstreamRootScan;
            }

            public string Path { get { return path; } }

            public bool ReadyToWatch
            {
                get { return readyToWatch; }
                set { readyToWatch = value; }
            }

            public bool NeedUpstreamRootScan
            {
                get { return needUpstreamRootScan; }
                set { needUpstreamRootScan = value; }
            }
        }

        /// <summary>
        /// Holds one drive letter's roots, the journal info its client reads from, and the current
        /// client.
        /// </summary>
        class VolumeState
        {
            private readonly char volume;
            /// <summary>
            /// AddRoot lowers this to the earliest saved info, and OnJournalChanged raises it as
            /// events arrive.
            /// </summary>
            private ImmutableNTFSJournalInfo latestJournalInfo;
            /// <summary>
            /// Null when no client exists; StopWatcher stops the client and clears this.
            /// </summary>
            private JournalPipeClient watcherClient;
            private readonly List<WatchedRoot> roots = new List<WatchedRoot>();

            public VolumeState(char volume)
            {
                this.volume = volume;
                LatestJournalInfo = new ImmutableNTFSJournalInfo();
            }

            public char Volume { get { return volume; } }

            public ImmutableNTFSJournalInfo LatestJournalInfo
            {
                get { return latestJournalInfo; }
                set { latestJournalInfo = value; }
            }

            public JournalPipeClient WatcherClient
            {
                get { return watcherClient; }
                set { watcherClient = value; }
            }

            /// <summary>
            /// Merges one saved root's journal info into LatestJournalInfo and returns whether that
            /// root needs a rescan.
            /// </summary>
            private bool UpdateJournalInfo(ImmutableNTFSJournalInfo journalInfo)
            {
                bool needRootScan;

                //Initialize latest journal
                if (LatestJournalInfo == null || !LatestJournalInfo.IsValid)
                {
                    // The first info is taken as it is, and the root needs a rescan only when that
                    // info is itself invalid.
                    needRootScan = !journalInfo.IsValid;
                    LatestJournalInfo = journalInfo;
                }
                //Not on the same journal, probably journal was reset
                else if (!LatestJournalInfo.IsSameJournal(journalInfo))
                {
                    // A different journal makes the saved info unusable, so LatestJournalInfo is
                    // left as it is and the root is flagged.
                    needRootScan = true;
                }
                else
                {
                    needRootScan = false;

                    //Keep the earliest journal position among the roots
                    if (LatestJournalInfo.CompareTo(journalInfo) > 0)
                    {
                        // Of saved infos A then B, where A compares greater than B, B is kept, so
                        // the client starts from the earliest point any root needs.
                        LatestJournalInfo = journalInfo;
                    }
                }

                return needRootScan;
            }

            public void AddRoot(string rootPath, ImmutableNTFSJournalInfo journalInfo, bool knownJournal)
            {
                // Preconditions throws when the path is not rooted or lies on another volume.
                Preconditions.CheckArgument(Path.IsPathRooted(rootPath));
                Preconditions.CheckArgument(DirectoryUtils.GetVolume(rootPath) == volume);

                // With an unknown journal the OR short-circuits, so UpdateJournalInfo runs only
                // for saved roots and the root is always flagged.
                var needUpstreamRootScan = !knownJournal || UpdateJournalInfo(journalInfo);

                if (needUpstreamRootScan)
                {
                    Log.Info(
                        string.Format("Add new watch root {0} (on {1} journal), ",
                                      rootPath, knownJournal) +
                        string.Format("LatestJournalInfo: {0}, ResetJournalInfo: {1}",
                                      LatestJournalInfo, journalInfo));
                }

                // Duplicates are not checked here; RootReadyToWatch calls ContainsRoot first, but
                // AddSavedRoot does not.
                roots.Add(new WatchedRoot(rootPath, needUpstreamRootScan));
            }

            /// <summary>
            /// Used after the journal was recreated, so every root on the volume gets rescanned.
            /// </summary>
            public void MarkAllRootsForScan()
            {
                foreach (var root in roots)
                {
                    root.NeedUpstreamRootScan = true;
                }
            }

            /// <summary>
            /// Returns a new list on each call; a client gets this list when it is built, so later
            /// root changes need a new client.
            /// </summary>
            public List<string> RootPaths
            {
                get
                {
                    var paths = new List<string>(roots.Count);
                    foreach (var root in roots)
                    {
                        paths.Add(root.Path);
                    }

                    return paths;
                }
            }

            public bool ContainsRoot(string rootPath)
            {
                foreach (var root in roots)
                {
                    if (root.Path.Equals(rootPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

            public bool HasRoots
            {
                get
                {
                    return roots.Count > 0;
                }
            }

            public void MarkRootReady(string rootPath)
            {
                foreach (var root in roots)
                {
                    if (root.Path.Equals(rootPath, StringComparison.OrdinalIgnoreCase))
                    {
                        root.ReadyToWatch = true;
                        return;
                    }
                }
            }

            /// <summary>
            /// Does nothing when no client exists, so it can be called more than once.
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
            /// Also true for an empty root list, since the loop never runs and ret stays true.
            /// </summary>
            public bool AllRootsReady
            {
                get
                {
                    var ret = true;

                    foreach (var root in roots)
                    {
                        ret &= root.ReadyToWatch;
                    }

                    return ret;
                }
            }

            /// <summary>
            /// Removes only the first case-insensitive match and reports whether one was found.
            /// </summary>
            public bool RemoveRoot(string rootPath)
            {
                for (var i = 0; i < roots.Count; i++)
                {
                    if (roots[i].Path.Equals(rootPath, StringComparison.OrdinalIgnoreCase))
                    {
                        roots.RemoveAt(i);
                        return true;
                    }
                }

                return false;
            }

            public RootScanState GetRootState(string rootPath)
            {
                foreach (var root in roots)
                {
                    if (root.Path.Equals(rootPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return root.NeedUpstreamRootScan ? RootScanState.RequiresScan : RootScanState.UpToDate;
                    }
                }

                return RootScanState.NotWatched;
            }

        }

        /// <summary>
        /// A stopped service is started and given up to 30 seconds to run. Any failure, including a
        /// timeout from WaitForStatus, is only logged, and construction still completes.
        /// </summary>
        public NtfsJournalWatcher()
        {
            var c = new System.ServiceProcess.ServiceController(ServiceName);
            try
            {
                if (c.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    c.Start();
                    c.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception exception)
            {
                Log.Error("fail to start driver manager from user", exception);
            }
            finally
            {
                // Runs whether Start succeeded or not, releasing the controller.
                c.Close();
            }
           
        }

        /// <summary>
        /// Creates the volume entry on first use and adds the root with a known journal, so its
        /// saved info feeds the volume's start position.
        /// </summary>
        private void AddSavedRoot(string rootPath, ImmutableNTFSJournalInfo journalInfo)
        {
            var c = DirectoryUtils.GetVolume(rootPath);

            VolumeState volumeState;

            if (!volumes.TryGetValue(c, out volumeState))
            {
                volumeState = new VolumeState(c);
                volumes.Add(c,volumeState);
            }
            volumeState.AddRoot(
                rootPath, journalInfo, 
                true);


        }
        /// <summary>
        /// Builds a client for every volume without starting it. Volumes that can not be watched
        /// are removed from the map, and their roots are returned.
        /// </summary>
        public List<string> CollectUnwatchableRoots(Dictionary<string, ImmutableNTFSJournalInfo> savedRoots)
        {

            var c = Preconditions.CheckNotNull(savedRoots);
            lock (this)
            {
              
            foreach (string s in savedRoots.Keys)
            {
                AddSavedRoot(s, savedRoots[s]);
            }
            List<char> unwatchableVolumes = new List<char>();
            foreach (VolumeState state in volumes.Values)
            {
                var volumeState = state;
                try
                {
                    // A non-NTFS volume gets no client, and all of its roots are returned.
                    if (DirectoryUtils.IsOnNTFSPartition(volumeState.Volume))
                    {
                        CreateWatcherClient(volumeState);
                    }
                    else
                    {
                        unwatchableVolumes.Add(volumeState.Volume);
                    }
                }
                catch (JournalException e)
                {
                    // For these two reasons, a volume with valid saved info is retried once with
                    // all roots flagged and the info reset. A throw from that retry leaves the
                    // method uncaught.
                    if (e.Reason == JournalException.JournalErrorReason.Code7
                        || e.Reason == JournalException.JournalErrorReason.Code6)
                    {
                        if (volumeState.LatestJournalInfo.IsValid)
                        {
                            Log.Info("Change journal has been recreated, need a repair scan.", e);
                            volumeState.MarkAllRootsForScan();
                            // Reset so the new client is not handed the info from the old journal.
                            volumeState.LatestJournalInfo = new ImmutableNTFSJournalInfo();
                            CreateWatcherClient(volumeState);
                            continue;
                        }
                    }

                    Log.Warn(
                        string.Format("LinkedRootWatcher {0} can not watch changes on USN journal.", volumeState), e);

                    unwatchableVolumes.Add(volumeState.Volume);
                }
                catch (System.IO.IOException e)
                {
                    Log.Info("it seems that the no usn number transferred from driver to client", e);
                    unwatchableVolumes.Add(volumeState.Volume);
                }
            }

            // Volumes are removed after the loop because changing the dictionary while enumerating
            // its Values would make the enumeration throw.
            var unwatchableRoots = new List<string>();
            foreach (var volumeLetter in unwatchableVolumes)
            {
                var state = volumes[volumeLetter];
                unwatchableRoots.AddRange(state.RootPaths);
                volumes.Remove(volumeLetter);
            }

            return unwatchableRoots;
            }
        }

        /// <summary>
        /// An unknown volume and an unknown root on a known volume both give NotWatched.
        /// </summary>
        public RootScanState GetRootScanState(string rootPath)
        {
            lock (this)
            {
                VolumeState volumeState;
                return volumes.TryGetValue(
                    DirectoryUtils.GetVolume(rootPath), out volumeState)
                           ? volumeState.GetRootState(rootPath)
                           : RootScanState.NotWatched;
            }
        }

      

        /// <summary>
        /// Registers the root if it is new and marks it ready. Returns false for a non-NTFS path,
        /// or when the first client for a new volume can not be created.
        /// </summary>
        public bool RootReadyToWatch(string absoluteRootPath)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("UsnJournalWatcher.RootReadyToWatch " + absoluteRootPath);
            }
            if (!DirectoryUtils.IsOnNTFSPartition(absoluteRootPath, true))
            {
                return false;
            }
            var volume = DirectoryUtils.GetVolume(absoluteRootPath);
            lock (this)
            {
                VolumeState volumeState;
                var isNotFind = !volumes.TryGetValue(volume, out volumeState);
                if (isNotFind)
                {
                    // A new volume goes into the map only after its client is created, so a failed
                    // first attempt leaves no entry.
                    volumeState = new VolumeState(volume);
                }

                if (!volumeState.ContainsRoot(absoluteRootPath))
                {
                    // The running client knows only the old root list, so it is stopped and
                    // replaced by one built with the new root included.
                    volumeState.StopWatcher();
                    // Default info with knownJournal false, so this root is always flagged for an
                    // upstream rescan.
                    volumeState.AddRoot(absoluteRootPath, new ImmutableNTFSJournalInfo(), false);
                    try
                    {
                        CreateWatcherClient(volumeState);
                    }
                    catch (JournalException e)
                    {
                        //Catch it only when it's a new dictionary entry, so that if there's an error on start up.
                        //It will fatal out.
                        if (isNotFind)
                        {
                            Log.Info(string.Format(
                                "Can not create journal watcher for volume {0}.", 
                                volume), e);
                            return false;
                        }
                        // On a volume already in the map, the old client is already stopped and
                        // the new root stays listed when this rethrows.
                        Log.Fatal("Error when sync file system watch", e);
                        throw;
                    }
                }

                if (isNotFind)
                {
                    volumes.Add(volume, volumeState);
                }

                // Also runs for roots that were already listed, so a call for a saved root marks
                // it and may let the client start.
                volumeState.MarkRootReady(absoluteRootPath);

                if (volumeState.AllRootsReady)
                {
                    volumeState.WatcherClient.Start();
                }

                return true;
            }
        }
        

        /// <summary>
        /// Returns false when the volume or root is unknown. Otherwise the client is rebuilt
        /// without the root.
        /// </summary>
        public bool RemoveWatchedRoot(string absoluteRootPath)
        {
            var volume = DirectoryUtils.GetVolume(absoluteRootPath);
            lock (this)
            {
                VolumeState volumeState;
                if (!volumes.TryGetValue(volume,out volumeState))
                {
                    return false;
                }

                var ret = volumeState.RemoveRoot(absoluteRootPath);

                if (ret)
                {
                    volumeState.StopWatcher();

                    // A volume left with no roots keeps its map entry but gets no client, since
                    // CreateWatcherClient requires at least one root.
                    if (volumeState.HasRoots)
                    {
                        try
                        {
                            CreateWatcherClient(volumeState);
                        }
                        catch (JournalException e)
                        {
                            Log.Fatal("Error when sync file system watch", e);
                            throw;
                        }

                        // Restarted only when the remaining roots are all ready; otherwise a later
                        // RootReadyToWatch call starts it.
                        if (volumeState.AllRootsReady)
                        {
                            volumeState.WatcherClient.Start();
                        }
                    }
                }

                return ret;
            }
        }

      
        /// <summary>
        /// Stops and clears every client; the volume entries and their roots stay in the map.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                foreach (var volumeState in volumes.Values)
                {
                    volumeState.StopWatcher();
                }
            }
        }

     #region WatcherClient Handling

        /// <summary>
        /// Builds the client from the volume's current start info and root list and subscribes to
        /// it before storing it, but does not start it.
        /// </summary>
        private void CreateWatcherClient(VolumeState volumeState)
        {
            Preconditions.CheckArgument(volumeState.RootPaths.Count > 0);

            var c = new JournalPipeClient(volumeState.LatestJournalInfo, volumeState.RootPaths);
            AttachWatcherClient(c);
            volumeState.WatcherClient = c;
        }

        private void AttachWatcherClient(JournalPipeClient client)
        {
            client.Changed += OnJournalChanged;
            client.Error += OnWatcherError;
        }

        private void OnJournalChanged(char volume, string path, ImmutableNTFSJournalInfo journalInfo, EventType eventType)
        {
            // Copied to a local so the delegate that is null-checked is the same one invoked.
            var c = JournalChanged;
            c?.Invoke(path, journalInfo, eventType);

            // Subscribers were invoked before this point, so they do not run under the lock.
            lock (this)
            {
                VolumeState volumeState;
                // An event for a volume no longer in the map is forwarded but not recorded.
                volumes.TryGetValue(volume, out volumeState);

                if (volumeState != null)
                {
                    //If the journal has been deleted, will be reflected in the metadata
                    if (journalInfo.IsValid)
                    {
                        // Valid incoming info from a different journal than the stored valid info
                        // counts as a reset. The exception is thrown from inside the client's
                        // Changed invocation.
                        var reseted = volumeState.LatestJournalInfo.IsValid &&
                                      !volumeState.LatestJournalInfo.IsSameJournal(journalInfo);

                        if (reseted)
                        {
                            //If journal reset/forced resync, we'll need to ask for a repair sync
                            Log.Warn(string.Format("Change Journal reseted: last journal info was {0}, new journal info is {1}", volumeState.LatestJournalInfo, journalInfo));
                            throw new JournalException(JournalException.JournalErrorReason.Code7);
                        }

                        // Only moves the stored info forward, unlike AddRoot, which keeps the
                        // lowest. Info that compares equal or lower is ignored.
                        if (volumeState.LatestJournalInfo.CompareTo(journalInfo) < 0)
                        {
                            volumeState.LatestJournalInfo = journalInfo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every client error is treated as fatal: it is logged, then an asynchronous exit of the
        /// application is requested with false.
        /// </summary>
        private void OnWatcherError(System.Exception exception)
        {
            Log.Fatal("Error when wathcing file changes on volumes", exception);
            RenleniaGUI.Instance.AsyncExit(false);
        }
         
     #endregion
    }
}
