/*
 * Keeps the top level of the mirror directory in line with the registered sandboxes. Start first
 * scans the entries already present, then turns on a file system watcher so that later creations
 * and changes raise events. Entries that are not link files and that no sandbox claims go through
 * ExcludeIfOutsideSandbox, which excludes them from cloud sync and records an upstream sync error.
 * Changed link files are matched to a sandbox, either by their shortcut target or by their
 * placeholder file id. Their pinned and unpinned attribute bits then drive hydration, dehydration
 * and the pin state of the sandbox path. One shared instance is created lazily.
 */
using static Renlenia.StorageProvider.CfApi;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.IO;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using Renlenia.Common.Helpers;
using Renlenia.StorageProvider;

namespace Downstream
{
    internal sealed class MirrorWatcher
    {
        /// <summary>
        /// Both values are tested as bit masks against the integer form of an entry's attributes in
        /// OnChanged.
        /// </summary>
        private const int FileAttributePinned = 0x80000;
        private const int FileAttributeUnpinned = 0x100000;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MirrorWatcher));
        private readonly System.IO.FileSystemWatcher _watcher;
        /// <summary>
        /// Lazy construction makes the first read of Instance build the only watcher; the
        /// constructor is private, so no other instance can exist.
        /// </summary>
        private static readonly System.Lazy<MirrorWatcher> LazyInstance = new System.Lazy<MirrorWatcher>(() => new MirrorWatcher());
        
        public static MirrorWatcher Instance { get { return LazyInstance.Value; } }
        /// <summary>
        /// Marked volatile so Start and Stop read the latest value when called from different
        /// threads; it is set only after events are enabled.
        /// </summary>
        private volatile bool _started = false;

        private MirrorWatcher()
        {
            // Path is left unset here and is assigned in Start. Including Attributes in the filter
            // is what makes pin and unpin attribute flips raise Changed.
            _watcher = new System.IO.FileSystemWatcher
            {
                IncludeSubdirectories = false,
                NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName | System.IO.NotifyFilters.Attributes | System.IO.NotifyFilters.CreationTime
            };
            _watcher.Created += OnCreated;
            _watcher.Changed += OnChanged;
            _watcher.Renamed += OnRenamed;
            _watcher.Error += OnError;
        }

        /// <summary>
        /// If the mirror directory does not exist, nothing happens and _started stays false, so a
        /// later call tries again.
        /// </summary>
        public void Start()
        {
            var mirrorDir = UserDataPathHelper.RENLENIA_MIRROR_DIR;
            if (!_started)
            {
                if (Pri.LongPath.Directory.Exists(mirrorDir))
                {
                    // The scan runs before events are enabled, because the watcher reports only
                    // changes made after it starts.
                    ScanExisting(mirrorDir);
                    _watcher.Path = mirrorDir;
                    _watcher.EnableRaisingEvents = true;
                    _started = true;
                }
            }
        }

        /// <summary>The registered context of a found sandbox; null when none was found.</summary>
        private static NSSandboxContext ToContext(NSSandbox found)
        {
            return found == null ? null : SandboxRegistry.SandboxRegistry.Instance.FindContext(found);
        }

        private void ScanExisting(string directory)
        {
            // Only direct children are visited, matching the watcher's IncludeSubdirectories =
            // false.
            foreach (var path in System.IO.Directory.EnumerateFileSystemEntries(directory, StringPool.GetString(40168), System.IO.SearchOption.TopDirectoryOnly))
            {
                var isDirectory = Pri.LongPath.File.GetAttributes(path).HasFlag(System.IO.FileAttributes.Directory);
                if (!isDirectory)
                {
                    var isLink = Pri.LongPath.Path.GetExtension(path).Equals(StringPool.GetString(37935), StringComparison.OrdinalIgnoreCase);
                    // Link files are skipped during the scan, whereas OnChanged processes them.
                    if (isLink)
                    {
                        continue;
                    }
                }
                ExcludeIfOutsideSandbox(path, isDirectory);
            }
        }

        public void Stop()
        {
            if (_started)
            {
                // The watcher is disabled but kept, so a later Start rescans the directory and
                // reuses the same handlers.
                _watcher.EnableRaisingEvents = false;
                _started = false;
            }
        }

        private void OnError(object sender, System.IO.ErrorEventArgs e)
        {
            Log.Error(StringPool.GetString(161994), e.GetException());
        }

        /// <summary>
        /// Renames are subscribed but this handler takes no action.
        /// </summary>
        private void OnRenamed(object sender, System.IO.RenamedEventArgs e)
        { }

        private void OnChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                var path = e.FullPath;
                // The entry may be gone by the time the event is handled, so a missing path ends
                // handling quietly.
                var exists = IOUtils.Exists(path);
                if (!exists)
                {
                    return;
                }
                var isDirectory = Pri.LongPath.File.GetAttributes(path).HasFlag(System.IO.FileAttributes.Directory);
                if (!isDirectory)
                {
                    var isLink = Pri.LongPath.Path.GetExtension(path).Equals(StringPool.GetString(37935), StringComparison.OrdinalIgnoreCase);
                    if (isLink)
                    {
                        NSSandboxContext sandbox;
                        // A link file that is not yet a cloud file item is resolved through its
                        // shortcut target and, when a sandbox owns that target, converted to a
                        // placeholder marked in sync. An existing placeholder is matched by its
                        // file id instead.
                        var isCloudFileItem = CloudFileUtils.IsCloudFileItem(path);
                        if (!isCloudFileItem)
                        {
                            var target = ShellLinkHelper.GetShellLinkTarget(path);
                            sandbox = ToContext(SandboxRegistry.SandboxRegistry.Instance.FindSandboxByPath(target));
                            if (sandbox != null)
                            {
                                CloudFileService.TryConvertToPlaceholder(path, sandbox.Name.ID, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC);
                            }
                        }
                        else
                        {
                            var fileId = CloudFileService.GetPlaceholderFileId(path);
                            sandbox = ToContext(SandboxRegistry.SandboxRegistry.Instance.FindSandboxByFileId(fileId));
                        }
                        // Sandboxes whose context is itself a placeholder skip this branch and
                        // fall through to the pin reset below.
                        if (sandbox != null && !sandbox.IsPlaceholder)
                        {
                            var sandboxPath = sandbox.Name.LocalAbsPath;
                            var attributes = (int)Pri.LongPath.File.GetAttributes(path);
                            // With the unpinned bit set on a full file, its content is written to
                            // an alternate stream first and then dehydrated; the sandbox path is
                            // unpinned only if dehydration succeeds.
                            if ((attributes & FileAttributeUnpinned) > 0)
                            {
                                if (!CloudFileUtils.IsSparsePlaceholder(path))
                                {
                                    MirrorLinkManager.WriteContentToAds(path);
                                    if (CloudFileService.DehydratePlaceholder(path))
                                    {
                                        CloudFileService.TrySetPinState(sandboxPath, false, false);
                                    }
                                }
                            }
                            else if ((attributes & FileAttributePinned) > 0
                                && CloudFileUtils.IsSparsePlaceholder(path)
                                && CloudFileService.HydratePlaceholder(path, out _))
                            {
                                CloudFileService.TrySetPinState(sandboxPath, true, false);
                            }
                            return;
                        }
                        // Attributes are read again here. An unpinned link with no usable sandbox
                        // has its pin state reset to unspecified, recursively.
                        if (((int)Pri.LongPath.File.GetAttributes(path) & FileAttributeUnpinned) > 0)
                        {
                            CloudFileService.TrySetPinState(path, CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE, false);
                        }
                        // Changed link files always return before ExcludeIfOutsideSandbox.
                        return;
                    }
                }
                ExcludeIfOutsideSandbox(path, isDirectory);
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and not rethrown, so a failure on one entry
                // does not escape the watcher's event thread.
                Log.Warn(StringPool.GetString(162119), ex);
            }
        }

        private void OnCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                var path = e.FullPath;
                var exists = IOUtils.Exists(path);
                if (!exists)
                {
                    return;
                }
                var isDirectory = Pri.LongPath.File.GetAttributes(path).HasFlag(System.IO.FileAttributes.Directory);
                if (!isDirectory)
                {
                    var isLink = Pri.LongPath.Path.GetExtension(path).Equals(StringPool.GetString(37935), StringComparison.OrdinalIgnoreCase);
                    if (isLink)
                    {
                        return;
                    }
                }
                ExcludeIfOutsideSandbox(path, isDirectory);
            }
            catch (Exception ex)
            {
                Log.Warn(StringPool.GetString(162119), ex);
            }
        }

        /// <summary>
        /// Nothing happens when a sandbox claims the path. A file that no sandbox claims is always
        /// excluded. A directory is excluded only if it lacks the named alternate data stream and
        /// is not a reparse point with a target.
        /// </summary>
        private void ExcludeIfOutsideSandbox(string path, bool isDirectory)
        {
            var sandbox = SandboxRegistry.SandboxRegistry.Instance.FindSandboxByPath(path);
            if (sandbox == null)
            {
                var hasNoMarkerStream = !isDirectory
                    || !NTFSUtils.IsAdsStreamExists(path, StringPool.GetString(77145));
                if (hasNoMarkerStream)
                {
                    var isNotLinkedDirectory = !isDirectory
                                               || !NTFSUtils.IsReparsePointWithTarget(new Pri.LongPath.DirectoryInfo(path));
                    if (isNotLinkedDirectory)
                    {
                        CloudFileService.ExcludeItem(path);
                        SyncErrorManager.Instance.RecordSyncError(path, SyncErrorReason.OutSideOfSandboxes, SyncErrorType.Upstream);
                    }
                }
            }
        }
    }
}
