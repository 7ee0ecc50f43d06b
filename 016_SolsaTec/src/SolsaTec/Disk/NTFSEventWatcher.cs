/*
 * Tracks which sandbox root directories are watched through the NTFS change journal, grouped by
 * drive letter, and keeps one NTFSWatcherClient per volume. StartWithInitialRoots groups the given
 * roots by volume and merges their journal infos. It starts a client for each NTFS volume and
 * hands back the roots it cannot watch. RootReadyToWatch and RemoveWatchedRoot later add or drop a
 * root by stopping the volume's client and starting a new one over the updated root list. A client
 * only starts listening once every root on its volume is marked ready. Journal events are
 * re-raised through OnNTFSAction and move the volume's stored journal info forward, all under
 * lock(this).
 */
using System;
using System.Collections.Generic;
using log4net;
using System.ServiceProcess;
using System.IO;
using System.Security.Cryptography;
using SolsaTec.DAO;
using SyvoNor.Utils;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.NamedPipeClient;
using SolsaTec.NamedPipeClient.NTFSWatcher;
using SolsaTec.Exe.Downstream;

namespace SolsaTec.Disk
{
    class NTFSEventWatcher : DiskWatcher
    {
        /// <summary>
        /// Result of NeedsUpstreamScan; UNKNOWN means the volume or the root is not tracked here.
        /// </summary>
        public enum RootPathNeedScan
        {
            YES, NO, UNKNOWN
        }

        /// <summary>
        /// Per-root state: ReadyToWatch gates when the volume's client may start listening, and
        /// NeedUpstreamRootScan records that the root was flagged for a full scan when added or
        /// after a journal reset.
        /// </summary>
        private class RootInfo
        {
            public RootInfo(String path, bool needUpstreamScan)
            {
                Path = path;
                // New roots start not ready; MarkRootReadyForNewEvents sets the flag, and
                // listening waits until every root of the volume has it.
                ReadyToWatch = false;
                NeedUpstreamRootScan = needUpstreamScan;
            }

            public String Path {
	            get;
	            set;
            }

            public bool ReadyToWatch {
	            get;
	            set;
            }

            public bool NeedUpstreamRootScan {
	            get;
	            set;
            }
        }

        /// <summary>
        /// Holds all roots of one drive letter, the journal info their shared client is started
        /// from, and that client; it does no locking and is only touched while the watcher's lock
        /// is held.
        /// </summary>
        private class VolumeInfo
        {
            /// <summary>
            /// Every lookup below matches paths case-insensitively with the invariant culture;
            /// AddNewRoot itself does not reject a duplicate path.
            /// </summary>
            private readonly List<RootInfo> allRootsInfo = 
                    new List<RootInfo>();
            private readonly char volume;

            public VolumeInfo(char volume)
            {
                this.volume = volume;
                LatestJournalInfo = new ImmutableNTFSJournalInfo();
            }

            public char Volume
            {
	            get { return volume; }
            }

            /// <returns>Whether need to scan the root path</returns>
            private bool MergeWithSmallerOne(ImmutableNTFSJournalInfo journalInfo)
            {
                // Three cases. With no valid current info the incoming one is adopted, and a scan
                // is needed only if it is itself invalid. A different journal forces a scan and
                // keeps the current info. The same journal keeps whichever compares smaller, with
                // no scan. Example: current invalid, root A brings valid info of journal J1,
                // adopted with no scan; root B brings J1 info comparing smaller, which replaces
                // it; root C brings J2 info, so C is flagged and the current info stays.
                bool needScan;
                if (LatestJournalInfo == null || !LatestJournalInfo.IsValid)
                {
                    needScan = journalInfo.IsValid == false;
                    LatestJournalInfo = journalInfo;
                }
                else if (LatestJournalInfo.IsSameJournal(journalInfo) == false)
                {
                    needScan = true;
                }
                else
                {
                    needScan = false;
                    if (LatestJournalInfo.CompareTo(journalInfo)
                            > 0)
                        LatestJournalInfo = journalInfo;
                }
                return needScan;
            }

            public void AddNewRoot(String absoluteRootPath,
                    ImmutableNTFSJournalInfo journalInfo, bool mergeJournalInfo)
            {
                Preconditions.CheckArgument(Path.IsPathRooted(absoluteRootPath));
                Preconditions.CheckArgument(
                                DirectoryUtils.GetVolume(absoluteRootPath) == volume);

                // Without merging, as for roots added at runtime by RootReadyToWatch, the root is
                // always flagged for a scan and the stored journal info is left as it is.
                bool needScan = mergeJournalInfo ? MergeWithSmallerOne(journalInfo) : true;
                if (needScan)
                {
                    log.InfoFormat("{0} need to scan, merge flag is {1},  current journal info is {2}, path journal info is {3}", 
                        absoluteRootPath, mergeJournalInfo, LatestJournalInfo, journalInfo);
                }
                allRootsInfo.Add(new RootInfo(absoluteRootPath, needScan));
            }

            public void ScanAllRoots()
            {
                // Used once a stale journal info is discarded: each root of the volume is flagged
                // for an upstream scan.
                foreach (var r in allRootsInfo)
                {
                    r.NeedUpstreamRootScan = true;
                }
            }

            public List<String> AllRootsPath
            {
                get
                {
                    // Builds a new list on every call, so callers may keep or change it without
                    // affecting allRootsInfo.
                    List<String> roots = new List<string>(allRootsInfo.Count);
                    foreach (var r in allRootsInfo)
                        roots.Add(r.Path);
                    return roots;
                }
            }

            public ImmutableNTFSJournalInfo LatestJournalInfo
            {
                get; set;
            }

            public bool HasRoot(String root)
            {
                foreach (var r in allRootsInfo)
                {
                    if (r.Path.Equals(root, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
                return false;
            }

            public bool HasRoots
            {
                get
                {
                    return allRootsInfo.Count > 0;
                }
            }

            public void MarkRootReadyForNewEvents(String root)
            {
                // Only the first matching root is marked; an unknown root is ignored.
                foreach (var r in allRootsInfo)
                {
                    if (r.Path.Equals(root, StringComparison.InvariantCultureIgnoreCase))
                    {
                        r.ReadyToWatch = true;
                        return;
                    }
                }
            }

            public void StopClient()
            {
                // Stops and forgets the client so a replacement can be registered; with no client
                // this does nothing.
                if (WatcherClient != null)
                {
                    WatcherClient.Stop();
                    WatcherClient = null;
                }
            }

            public bool IsAllRootsReadyForNewEvents
            {
                get
                {
                    // Starts true, so a volume with no roots counts as all ready.
                    bool b = true;
                    foreach (var r in allRootsInfo)
                        b = b && r.ReadyToWatch;
                    return b;
                }
            }

            public bool RemoveRoot(string root)
            {
                // Removes only the first case-insensitive match and reports whether one was found.
                for (int i = 0; i < allRootsInfo.Count; i++ )
                {
                    if (allRootsInfo[i].Path.Equals(
                                root, StringComparison.InvariantCultureIgnoreCase))
                    {
                        allRootsInfo.RemoveAt(i);
                        return true;
                    }
                }
                return false;
            }

            public RootPathNeedScan NeedUpstreamScan(string root)
            {
                foreach (var r in allRootsInfo)
                {
                    if (r.Path.Equals(root, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return r.NeedUpstreamRootScan ? RootPathNeedScan.YES : RootPathNeedScan.NO;
                    }
                }
                return RootPathNeedScan.UNKNOWN;
            }

            public NTFSWatcherClient WatcherClient
            {
                get; set;
            }
        }

        public delegate void NTFSActionHandler(String path,
                ImmutableNTFSJournalInfo info, EventType eventType);

        /// <summary>
        /// Raised from WatcherClient_OnNTFSAction for every event of every volume's client, before
        /// the lock is taken and before the stored journal info is updated.
        /// </summary>
        public event NTFSActionHandler OnNTFSAction;

        /// <summary>
        /// Windows service the constructor starts through ServiceController when it is found
        /// stopped.
        /// </summary>
        const String SERVICE_NAME = "RenleniaUSN";
        private static readonly ILog log = LogManager.GetLogger(typeof(NTFSEventWatcher));

        /// <summary>
        /// Keyed by drive letter; every read and write below happens inside lock(this).
        /// </summary>
        private readonly Dictionary<char, VolumeInfo> volumes = 
                new Dictionary<char, VolumeInfo>();

        public NTFSEventWatcher()
        {
            // If the service is stopped it is started and the constructor blocks until it reports
            // Running; any exception is only logged, so construction does not fail on the service.
            using (var ctl = new ServiceController(SERVICE_NAME))
            {
                try
                {
                    if (ctl.Status == ServiceControllerStatus.Stopped)
                    {
                        ctl.Start();
                        ctl.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch (System.Exception e)
                {
                    log.Error("error when start service", e);
                }
            }
        }

        private void AddInitialRoot(String absoluteRootPath, ImmutableNTFSJournalInfo journalInfo)
        {
            // Creates the volume entry on first use and merges the root's journal info into it,
            // which may flag the root for a scan.
            char v = DirectoryUtils.GetVolume(absoluteRootPath);
            VolumeInfo info;
            if (!volumes.TryGetValue(v, out info))
            {
                info = new VolumeInfo(v);
                volumes.Add(v, info);
            }
            info.AddNewRoot(absoluteRootPath, journalInfo, true);
        }

        public List<String> StartWithInitialRoots(
                Dictionary<String, ImmutableNTFSJournalInfo> pathToJournalInfo)
        {
            Preconditions.CheckNotNull(pathToJournalInfo);
            lock (this)
            {
                // All roots are grouped by volume before any client starts, so each volume's
                // client is created once with its full root list and merged journal info.
                foreach (var p in pathToJournalInfo.Keys)
                {
                    AddInitialRoot(p, pathToJournalInfo[p]);
                }

                var notNTFSVolumes = new List<Char>();
                foreach (var volumeInfo in volumes.Values)
                {
                    try
                    {
                        // A non-NTFS volume gets no client; its roots are returned to the caller.
                        if (SyvoNor.Utils.DirectoryUtils.IsNTFSPartition(volumeInfo.Volume))
                        {
                            StartNTFSWatcherClient(volumeInfo);
                        }
                        else
                        {
                            notNTFSVolumes.Add(volumeInfo.Volume);
                        }
                    }
                    catch (NTFSWatcherException ex)
                    {
                        // A wrong journal id or an out-of-range position, while a valid journal
                        // info is stored, makes the stored info unusable. Each root is then
                        // flagged for a scan, the info is reset to a freshly constructed one and
                        // the client is started once more. An exception from that second start is
                        // not caught here and leaves this method.
                        if (ex.Reason == NTFSWatcherException.FailReason.IdIsWrong
                                || ex.Reason == NTFSWatcherException.FailReason.OutOfRange)
                        {
                            if (volumeInfo.LatestJournalInfo.IsValid)
                            {
                                // 可恢复的错误
                                log.Info("USN or journal ID is not up to date", ex);
                                volumeInfo.ScanAllRoots();
                                volumeInfo.LatestJournalInfo = new ImmutableNTFSJournalInfo();
                                StartNTFSWatcherClient(volumeInfo);
                                continue;
                            }
                        }

                        // didn't handle the problem
                        log.Warn(String.Format(
                            "Can not watch volume {0} by NTFS change journal watcher",
                            volumeInfo), ex);
                        // Any other watcher failure, or one with no valid stored info, is handled
                        // like a non-NTFS volume.
                        notNTFSVolumes.Add(volumeInfo.Volume);
                    }
                }

                // Unwatchable volumes are removed from volumes after their roots are collected, so
                // NeedsUpstreamScan later answers UNKNOWN for those roots.
                var notNTFS = new List<String>();
                foreach (var v in notNTFSVolumes)
                {
                    VolumeInfo vi = volumes[v];
                    notNTFS.AddRange(vi.AllRootsPath);
                    this.volumes.Remove(v);
                }
                return notNTFS;
            }
        }

        public RootPathNeedScan NeedsUpstreamScan(String root)
        {
            lock (this)
            {
                VolumeInfo volume;
                // Both an untracked volume and an untracked root on a known volume give UNKNOWN.
                volumes.TryGetValue(DirectoryUtils.GetVolume(root), out volume);
                if (volume == null)
                    return RootPathNeedScan.UNKNOWN;
                return volume.NeedUpstreamScan(root);
            }
        }

        public bool RootReadyToWatch(String absoluteRootPath)
        {
            if (log.IsDebugEnabled)
                log.Debug(String.Format("root ready: {0}", absoluteRootPath));
            // Non-NTFS roots are refused before the lock is taken; false means this root is not
            // watched here.
            if (!DirectoryUtils.IsNTFSPartition(absoluteRootPath))
                return false;
            char v = DirectoryUtils.GetVolume(absoluteRootPath);

            lock (this)
            {
                VolumeInfo info;
                // A new volume is put into volumes only after its client starts, so a failed start
                // leaves no entry behind.
                bool volumeIsNew = !volumes.TryGetValue(v, out info);
                if (volumeIsNew)
                    info = new VolumeInfo(v);

                // A root that is already known keeps the running client. A new root stops the
                // volume's client and rebuilds it over the extended root list, because a client is
                // built from the full list.
                if (!info.HasRoot(absoluteRootPath))
                {
                    info.StopClient();
                    // Added without merging, so the new root is flagged for an upstream scan and
                    // the restarted client reuses the stored journal info.
                    info.AddNewRoot(absoluteRootPath, new ImmutableNTFSJournalInfo(), false);
                    try
                    {
                        StartNTFSWatcherClient(info);
                    }
                    catch (NTFSWatcherException ex)
                    {
                        // For a new volume the failure only means it cannot be watched. For an
                        // existing volume the failure is logged as fatal and rethrown, and that
                        // volume is left with no client.
                        if (volumeIsNew)
                        {
                            log.Info(String.Format("Volume {0} does not support NTFS watcher", v), ex);
                            return false;
                        }
                        else
                        {
                            log.Fatal("An existing volume does not support NTFS watcher? This should never happen", ex);
                            throw;
                        }
                    }
                }

                if (volumeIsNew)
                    volumes.Add(v, info);

                info.MarkRootReadyForNewEvents(absoluteRootPath);
                // Listening starts only when the last root of the volume reports ready; after a
                // restart for an added root this happens at once if all older roots were ready
                // already.
                if (info.IsAllRootsReadyForNewEvents)
                {
                    info.WatcherClient.StartListenEvents();
                }

                return true;
            }
        }

        public bool RemoveWatchedRoot(String absoluteRootPath)
        {
            char v = DirectoryUtils.GetVolume(absoluteRootPath);
            lock (this)
            {
                VolumeInfo info;
                if (!volumes.TryGetValue(v, out info))
                {
                    return false;
                }

                // The client is restarted over the remaining roots; if the removed root was the
                // last one, the volume keeps no client.
                bool removeSuccess = info.RemoveRoot(absoluteRootPath);
                if (removeSuccess)
                {
                    info.StopClient();
                    if (info.HasRoots)
                    {
                        try
                        {
                            StartNTFSWatcherClient(info);
                        }
                        catch (NTFSWatcherException ex)
                        {
                            log.Fatal("An existing volume does not support NTFS watcher? This should never happen", ex);
                            throw;
                        }

                        // Remaining roots keep their ready flags, so listening resumes at once
                        // when all of them were ready.
                        if (info.IsAllRootsReadyForNewEvents)
                        {
                            info.WatcherClient.StartListenEvents();
                        }

                    }
                }

                return removeSuccess;
            }
        }

        public void Stop()
        {
            // Stops every volume's client but keeps volumes, so root and journal state stay in
            // memory.
            lock (this)
            {
                foreach (var v in volumes.Values)
                {
                    v.StopClient();
                }
            }
        }

        /// <exception cref="SolsaTec.NamedPipeClient.NTFSWatcher.NTFSWatcherException"></exception>
        private void StartNTFSWatcherClient(VolumeInfo volumeInfo)
        {
            /*
             * XXX never register the client to native change journal service multiple times
             * It violates the basic assumption of current version of change journal service.
             */

            Preconditions.CheckArgument(volumeInfo.AllRootsPath.Count > 0);
            // The client receives the volume's current journal info and a new list of its root
            // paths.
            var ntfsWatcherClient = new NTFSWatcherClient(
                    volumeInfo.LatestJournalInfo, volumeInfo.AllRootsPath);

            RegisterEventListener(ntfsWatcherClient);
            volumeInfo.WatcherClient = ntfsWatcherClient;
        }

        private void RegisterEventListener(NTFSWatcherClient client)
        {
            client.OnNTFSAction +=
                    new NTFSWatcherClient.NTFSActionHandler(WatcherClient_OnNTFSAction);
            client.OnWatcherFailed +=
                    new NTFSWatcherClient.NTFSWatcherClientFailedHandle(WatcherClient_OnWatcherFailed);
        }

        private void WatcherClient_OnNTFSAction(char volume, String path, ImmutableNTFSJournalInfo journalInfo, EventType eventType)
        {
            // Subscribers get the event before the lock is taken; the stored journal info is
            // updated afterwards.
            NTFSActionHandler handler = this.OnNTFSAction;
            if (handler != null)
                handler(path, journalInfo, eventType);
            
            VolumeInfo v;
            lock (this)
            {
                volumes.TryGetValue(volume, out v);

                if (v == null)
                    return;

                // Only valid infos are considered. A different journal while a valid one is stored
                // logs a warning and throws IdIsWrong inside this callback. Otherwise the stored
                // info is replaced when it compares smaller than the event's, so it only moves
                // forward.
                if (journalInfo.IsValid)
                {
                    if (v.LatestJournalInfo.IsValid && !v.LatestJournalInfo.IsSameJournal(journalInfo))
                    {
                        log.WarnFormat("Journal id is changed from {0} to {1}",
                            v.LatestJournalInfo, journalInfo);
                        throw new NTFSWatcherException(
                            NTFSWatcherException.FailReason.IdIsWrong);
                    } 
                    else if (v.LatestJournalInfo.CompareTo(journalInfo) < 0)
                        v.LatestJournalInfo = journalInfo;
                }
            }
        }

        private void WatcherClient_OnWatcherFailed(System.Exception e)
        {
            // A failed client is not restarted here; the application is asked to exit through the
            // GUI singleton.
            log.Fatal("NTFS change journal is failed. Try to restart it", e);
            //  Restart to recover from the failure
            GUI.RenleniaGUI.Instance.AsyncExit(false);
        }
    }
}
