/*
 * Watches sandbox root folders on disk and turns file system notifications into a single
 * OnUserAction callback tagged FILE_CHANGE or DIR_CHANGE. RootReadyToWatch creates three watchers
 * per root: one for files inside the root, one for directories inside the root, and one on the
 * parent folder that catches the root itself being deleted or renamed. All three are kept in
 * _watchs so RemoveWatchedRoot and Stop can turn them off. When a watcher's buffer overflows,
 * Watcher_Error raises a DIR_CHANGE on the watcher's path so consumers can rescan.
 */
using log4net;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Disk
{
    public class UserActionWatcher : IDiskWatcher
    {
        private static ILog LOG = LogManager.GetLogger(typeof(UserActionWatcher));

        public event ModifyActionHander OnUserAction;

        /// <summary>
        /// Keyed by the root string exactly as passed to RootReadyToWatch. The default comparer is
        /// case-sensitive, so RemoveWatchedRoot needs the same spelling.
        /// </summary>
        private readonly Dictionary<String, WatchedRoot> _watchs = new Dictionary<string, WatchedRoot>();

        /// <summary>
        /// Note the slot mapping made in RootReadyToWatch: RootWatcher holds the in-root file
        /// watcher, DirectoryWatcher holds the in-root directory watcher, and ParentWatcher holds
        /// the watcher on the parent folder.
        /// </summary>
        private class WatchedRoot
        {
            public readonly FileSystemWatcher RootWatcher;
            public readonly FileSystemWatcher DirectoryWatcher;
            public readonly FileSystemWatcher ParentWatcher;

            public WatchedRoot(FileSystemWatcher rootWatcher,
                FileSystemWatcher directoryWatcher,
                FileSystemWatcher parentWatcher)
            {
                RootWatcher = rootWatcher;
                DirectoryWatcher = directoryWatcher;
                ParentWatcher = parentWatcher;
            }
        }

        /// <summary>
        /// For non-rename events, oldPath and path are the same full path. For renames, oldPath is
        /// the previous name.
        /// </summary>
        public delegate void ModifyActionHander(
            string oldPath,
            string path,
            WatcherChangeTypes actionType,
            EventType eventType);

        /// <summary>
        /// Returns true at once for a root already watched (case-insensitive match) without
        /// touching its watchers. A root nested inside, or containing, an existing root makes
        /// CheckArgument throw. Otherwise it creates, starts and registers new watchers and returns
        /// true.
        /// </summary>
        public bool RootReadyToWatch(String root)
        {
            foreach (var kvp in _watchs)
            {
                if (kvp.Key.Equals(root, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                Preconditions.CheckArgument(!DirectoryUtils.IsDescendant(root, kvp.Key, true), root + " vs " + kvp.Key);
                Preconditions.CheckArgument(!DirectoryUtils.IsDescendant(kvp.Key, root, true), root + " vs " + kvp.Key);
            }

            var index = Path.GetFileName(root);
            // Example: root "C:\a\sb" gives index "sb" (length 2), and 7-2-1=4 yields parent
            // "C:\a". The minus one drops the separator.
            String parentDirectory = root.Substring(0, root.Length - index.Length - 1);

            // listener for FIle Change inside sandbox
            var fileWatcher = new FileSystemWatcher(root);
            // listener for Folder Change inside sandbox
            var dirWatcher = new FileSystemWatcher(root);
            // listener for ROOT movement
            var rootWatcher = new FileSystemWatcher(parentDirectory, index);


            fileWatcher.IncludeSubdirectories = true;
            // Each in-root watcher gets a 16 KB buffer. An overflow reaches Watcher_Error, which
            // requests a rescan.
            fileWatcher.InternalBufferSize = 16 * 1024;
            dirWatcher.IncludeSubdirectories = true;
            dirWatcher.InternalBufferSize = 16 * 1024;
            // The parent watcher sees only entries in the parent folder whose names match the
            // root's name, so it reports the root itself being deleted or renamed.
            rootWatcher.IncludeSubdirectories = false;

            // The file watcher reports file name changes and writes. Directory creation and
            // deletion come from dirWatcher instead.
            fileWatcher.NotifyFilter = NotifyFilters.FileName
                                       | NotifyFilters.LastWrite;
            fileWatcher.Created += Watcher_FileChanged;
            fileWatcher.Deleted += Watcher_FileChanged;
            fileWatcher.Changed += Watcher_FileChanged;
            fileWatcher.Renamed += Watcher_FileRenamed;

            fileWatcher.Error +=
                Watcher_Error;

            //dirWatcher only monitor for dir here.
            dirWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            dirWatcher.Created += Watcher_DirChanged;
            dirWatcher.Deleted += Watcher_DirChanged;
            // Directory renames go through Watcher_RootChanged, which reports DIR_CHANGE with both
            // the old and the new path.
            dirWatcher.Renamed += Watcher_RootChanged;
            dirWatcher.Error +=
                Watcher_Error;

            rootWatcher.Deleted += Watcher_DirChanged;
            rootWatcher.Renamed += Watcher_RootChanged;

            rootWatcher.Error +=
                Watcher_RootError;

            // Events start flowing as soon as these are set, before the entry is added to _watchs.
            fileWatcher.EnableRaisingEvents = true;
            dirWatcher.EnableRaisingEvents = true;
            rootWatcher.EnableRaisingEvents = true;

            _watchs.Add(root, new WatchedRoot(fileWatcher, dirWatcher, rootWatcher));

            return true;
        }

        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            LOG.Info("Monitor error with", e.GetException());
            // Only a buffer overflow triggers recovery. Since events were lost, a DIR_CHANGE on
            // the watcher's own path, which is the sandbox root for the in-root watchers, asks
            // consumers to rescan. Other errors are only logged.
            if (e.GetException() is InternalBufferOverflowException)
            {
                LOG.Info("Schedule rescan for buffer overflow exception");
                var watcher = sender as FileSystemWatcher;
                if (string.IsNullOrEmpty(watcher?.Path))
                {
                    return;
                }

                OnUserAction?.Invoke(watcher.Path, watcher.Path, WatcherChangeTypes.Changed, EventType.DIR_CHANGE);
            }
        }

        /// <summary>
        /// Errors from the parent-folder watcher are only logged. No rescan is raised.
        /// </summary>
        private void Watcher_RootError(object sender, ErrorEventArgs e)
        {
            LOG.Info("RootWatcher error with", e.GetException());
        }

        /// <summary>
        /// Disables and disposes all three watchers before removing the entry. Returns false if the
        /// exact key is absent.
        /// </summary>
        public bool RemoveWatchedRoot(String root)
        {
            WatchedRoot actualWatcher;
            var ret = _watchs.TryGetValue(root, out actualWatcher);

            if (ret)
            {
                actualWatcher.RootWatcher.EnableRaisingEvents = false;
                actualWatcher.RootWatcher.Dispose();
                actualWatcher.DirectoryWatcher.EnableRaisingEvents = false;
                actualWatcher.DirectoryWatcher.Dispose();
                actualWatcher.ParentWatcher.EnableRaisingEvents = false;
                actualWatcher.ParentWatcher.Dispose();
                _watchs.Remove(root);
            }

            return ret;
        }

        /// <summary>
        /// Only disables events. The watchers stay in _watchs and are not disposed, so a later
        /// RootReadyToWatch for the same root returns true without re-enabling them.
        /// </summary>
        public void Stop()
        {
            foreach (var kvp in _watchs)
            {
                kvp.Value.RootWatcher.EnableRaisingEvents = false;
                kvp.Value.DirectoryWatcher.EnableRaisingEvents = false;
                kvp.Value.ParentWatcher.EnableRaisingEvents = false;
            }
        }

        private void Watcher_FileChanged(Object sender, FileSystemEventArgs e)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Watcher_FileChanged: " + e.FullPath + ", type: " + e.ChangeType);
            }

            // Created, deleted and changed files all map to FILE_CHANGE. The WatcherChangeTypes
            // value tells them apart.
            OnUserAction?.Invoke(e.FullPath, e.FullPath, e.ChangeType, EventType.FILE_CHANGE);
        }

        private void Watcher_FileRenamed(object sender, RenamedEventArgs e)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Watcher_RootChanged: " + e.OldFullPath + " to " + e.FullPath);
            }

            OnUserAction?.Invoke(e.OldFullPath, e.FullPath, e.ChangeType, EventType.FILE_CHANGE);
        }

        private void Watcher_DirChanged(object sender, FileSystemEventArgs e)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Watcher_DirChanged: " + e.FullPath + ", type: " + e.ChangeType);
            }

            OnUserAction?.Invoke(e.FullPath, e.FullPath, e.ChangeType, EventType.DIR_CHANGE);
        }

        private void Watcher_RootChanged(object sender, RenamedEventArgs e)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Watcher_DirChanged: " + e.OldFullPath + " to " + e.FullPath);
            }

            // Handles both directory renames inside the root and renames of the root itself, and
            // reports each as DIR_CHANGE.
            OnUserAction?.Invoke(e.OldFullPath, e.FullPath, e.ChangeType, EventType.DIR_CHANGE);
        }
    }
}
