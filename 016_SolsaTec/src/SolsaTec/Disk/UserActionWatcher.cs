/*
 * Watches each registered root with three FileSystemWatcher instances and reports every change
 * through OnUserAction as old path, new path, change type and FILE_CHANGE or DIR_CHANGE. One
 * watcher follows file names and writes across the tree. One follows directory names across the
 * tree. The third watches the root's parent for the root folder itself being deleted or renamed. A
 * buffer overflow on the first two is reported as a DIR_CHANGE on the watched root. The watchers
 * are stored per root, added by RootReadyToWatch and disposed by RemoveWatchedRoot.
 */
using log4net;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace SolsaTec.Disk
{
   /// <summary>
   /// This class was just competent to watch the FILE CREATE,
   /// FILE MODIFY, FILE RENAME, FILE DELETE, DIR CREATE,
   /// DIR RENAME and DIR DELETE events
   /// </summary>
   public class UserActionWatcher : IDiskWatcher
   {
      private static readonly ILog LOG = LogManager.GetLogger(typeof(UserActionWatcher));
      public event ModifyActionHander OnUserAction;

      public UserActionWatcher() { }

      public bool RootReadyToWatch(string root)
      {
         // Roots may not nest. A root equal to an existing key, ignoring case, returns true
         // without new watchers. A root that is an ancestor or descendant of an existing one fails
         // the argument checks.
         foreach (var kvp in _fsWatcherDictionary)
         {
            if (kvp.Key.Equals(root, StringComparison.InvariantCultureIgnoreCase))
            { /* Duplicated request */
               return true;
            }

            Preconditions.CheckArgument(!DirectoryUtils.IsDescendant(root, kvp.Key, true), root + " is the ancestors of " + kvp.Key);
            Preconditions.CheckArgument(!DirectoryUtils.IsDescendant(kvp.Key, root, true), root + " is the ancestors of " + kvp.Key);
         }

         // Example: "C:\Data\Box" gives innerName "Box" and outterDir of length 11 - 3 - 1 = 7,
         // which is "C:\Data". The code assumes root ends in a name, not a separator.
         var innerName = Pri.LongPath.Path.GetFileName(root);
         var outterDir = root.Substring(0, root.Length - innerName.Length - 1);

         var innerFSWatcher = new FileSystemWatcher(root);
         var outterFSWatcher = new FileSystemWatcher(root);
         // Filtered to the root's own name and not recursive, so it only sees the root folder's
         // entry in its parent.
         var parentFSWatcher = new FileSystemWatcher(outterDir, innerName);

         innerFSWatcher.IncludeSubdirectories = true;
         // 16 KB is twice the 8 KB default, which makes the overflow handled in OnError less
         // likely.
         innerFSWatcher.InternalBufferSize = 16 * 1024; /* 16KB */
         outterFSWatcher.IncludeSubdirectories = true;
         outterFSWatcher.InternalBufferSize = 16 * 1024;
         parentFSWatcher.IncludeSubdirectories = false;

         // Only file names and last writes are watched here; directory creates, deletes and
         // renames come from the second watcher.
         innerFSWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
         innerFSWatcher.Created += FileChanged;
         innerFSWatcher.Deleted += FileChanged;
         innerFSWatcher.Changed += FileChanged;
         innerFSWatcher.Renamed += FileRenamed;
         innerFSWatcher.Error += OnError;

         outterFSWatcher.NotifyFilter = NotifyFilters.DirectoryName;
         outterFSWatcher.Created += DirectoryChanged;
         outterFSWatcher.Deleted += DirectoryChanged;
         outterFSWatcher.Renamed += DirectoryRenamed;
         outterFSWatcher.Error += OnError;

         // Only deletes and renames of the root folder are forwarded, as DIR_CHANGE. Its errors go
         // to OnError2, which only logs, so an overflow here triggers no root-wide report.
         parentFSWatcher.Deleted += DirectoryChanged;
         parentFSWatcher.Renamed += DirectoryRenamed;
         parentFSWatcher.Error += OnError2;

         innerFSWatcher.EnableRaisingEvents = true;
         outterFSWatcher.EnableRaisingEvents = true;
         parentFSWatcher.EnableRaisingEvents = true;
         _fsWatcherDictionary.Add(root, new RootWatchers(innerFSWatcher, outterFSWatcher, parentFSWatcher));
         return true;
      }

      private void OnError(object sender, ErrorEventArgs e)
      {
         LOG.Info("FileSystemWatcher EXCEPTION CAUGHT", e.GetException());
         // Individual changes were lost, so the watcher's whole path is reported as one changed
         // directory, with the same path as old and new. Any other error is only logged.
         if (e.GetException() is InternalBufferOverflowException)
         {
            LOG.Info("Schedule root folder InternalBufferOverflow SCAN");
            var watcher = sender as FileSystemWatcher;
            if (string.IsNullOrEmpty(watcher?.Path))
            {
               return;
            }

            OnUserAction?.Invoke(watcher.Path, watcher.Path, WatcherChangeTypes.Changed, EventType.DIR_CHANGE);
         }
      }

      private void OnError2(object sender, ErrorEventArgs e)
      {
         LOG.Info("in FileSystemWatcher#2 (Directory Watcher) EXCEPTION CAUGHT", e.GetException());
      }

      public bool RemoveWatchedRoot(string root)
      {
         // Each watcher is disabled before it is disposed; the result is false when root is not a
         // key as spelled.
         if (_fsWatcherDictionary.TryGetValue(root, out RootWatchers watchers))
         {
            watchers.fileWatcher.EnableRaisingEvents = false;
            watchers.fileWatcher.Dispose();

            watchers.directoryWatcher.EnableRaisingEvents = false;
            watchers.directoryWatcher.Dispose();

            watchers.parentWatcher.EnableRaisingEvents = false;
            watchers.parentWatcher.Dispose();

            return _fsWatcherDictionary.Remove(root);
         }

         return false;
      }

      public void Stop()
      {
         // This only disables raising. The watchers stay in the dictionary undisposed, and a later
         // RootReadyToWatch for the same root returns true as a duplicate without enabling them
         // again.
         foreach (var kvp in _fsWatcherDictionary)
         {
            kvp.Value.fileWatcher.EnableRaisingEvents = false;
            kvp.Value.directoryWatcher.EnableRaisingEvents = false;
            kvp.Value.parentWatcher.EnableRaisingEvents = false;
         }
      }

      private void FileChanged(object sender, FileSystemEventArgs e)
      {
         if (LOG.IsDebugEnabled)
         {
            LOG.Debug("User action detected, file modified: " + e.FullPath + " " + e.ChangeType);
         }
         // With no subscriber the event is dropped. Creates, deletes and changes pass the same
         // path as old and new.
         OnUserAction?.Invoke(e.FullPath, e.FullPath, e.ChangeType, EventType.FILE_CHANGE);
      }

      private void FileRenamed(object sender, RenamedEventArgs e)
      {
         if (LOG.IsDebugEnabled)
         {
            LOG.Debug("User action detected, file renamed: " + e.OldFullPath + " => " + e.FullPath);
         }
         OnUserAction?.Invoke(e.OldFullPath, e.FullPath, e.ChangeType, EventType.FILE_CHANGE);
      }

      private void DirectoryChanged(object sender, FileSystemEventArgs e)
      {
         if (LOG.IsDebugEnabled)
         {
            LOG.Debug("User action detected, directory modified: " + e.FullPath + " " + e.ChangeType);
         }
         OnUserAction?.Invoke(e.FullPath, e.FullPath, e.ChangeType, EventType.DIR_CHANGE);
      }

      private void DirectoryRenamed(object sender, RenamedEventArgs e)
      {
         if (LOG.IsDebugEnabled)
         {
            LOG.Debug("User action detected, directory renamed: " + e.OldFullPath + " => " + e.FullPath);
         }
         // Renames pass the old and new full paths in that order, matching the delegate's oldPath
         // and path parameters.
         OnUserAction?.Invoke(e.OldFullPath, e.FullPath, e.ChangeType, EventType.DIR_CHANGE);

      }

      private class RootWatchers
      {
         public readonly FileSystemWatcher fileWatcher;
         public readonly FileSystemWatcher directoryWatcher;
         public readonly FileSystemWatcher parentWatcher;

         public RootWatchers(FileSystemWatcher fileWatcher, FileSystemWatcher directoryWatcher, FileSystemWatcher parentWatcher)
         {
            this.fileWatcher = fileWatcher;
            this.directoryWatcher = directoryWatcher;
            this.parentWatcher = parentWatcher;
         }
      }

      private readonly Dictionary<string, RootWatchers> _fsWatcherDictionary = new Dictionary<string, RootWatchers>();

      public delegate void ModifyActionHander(string oldPath, string path, WatcherChangeTypes actionType, EventType eventType);
   }
}
