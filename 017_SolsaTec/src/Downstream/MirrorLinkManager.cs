/*
 * Keeps one shell shortcut (.lnk) in the mirror directory for each non-placeholder sandbox, and
 * tracks it in two dictionaries that map each sandbox to its link and back; _syncRoot guards both.
 * CreateLink writes the shortcut, copies its bytes into an alternate data stream, converts it to a
 * cloud-files placeholder marked in sync, and records it in both maps. SyncMirrorDirectory
 * rebuilds the maps from the files on disk, creates missing links, refreshes every link's state
 * and deletes stale shortcuts. A link's in-sync and pin state follow its sandbox and whether sync
 * is paused for the sandbox's root. That update can be queued on a FIFOExecutor as an
 * UpdateLinkFileSyncStateTask.
 */
using static Renlenia.StorageProvider.CfApi;
using Humanizer;
using log4net;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Exceptions;
using SolsaTec.Helpers;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.IO;
using Directory = Pri.LongPath.Directory;
using File = System.IO.File;
using Path = Pri.LongPath.Path;

namespace Downstream {
    internal class MirrorLinkManager {
        private const string LinkExtension = ".lnk";
        private const string AdsStreamName = ":NsSndLnk";
        /// <summary>
        /// Guards both dictionaries, which are always changed together so each link path maps back
        /// to the sandbox that maps to it.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly Dictionary<NSSandbox, string> _sandboxToLink = new Dictionary<NSSandbox, string>();
        private readonly Dictionary<string, NSSandbox> _linkToSandbox = new Dictionary<string, NSSandbox>();
        private MirrorLinkManager() {
        }
        private static readonly ILog Log = LogManager.GetLogger(typeof(MirrorLinkManager));
        private static readonly Lazy<MirrorLinkManager> LazyInstance = new Lazy<MirrorLinkManager>(() => new MirrorLinkManager());
        /// <summary>
        /// Reads LazyInstance.Value during static initialization, so the single instance is built
        /// when the type is first initialized.
        /// </summary>
        public static MirrorLinkManager Instance = LazyInstance.Value;
        /// <summary>
        /// Any exception is logged as a warning and not rethrown, so a queued task ends normally.
        /// </summary>
        private void UpdateLinkFileSyncState(string linkPath, NSSandbox sandbox) {
            try {
                if (linkPath == null) {
                    return;
                }
                #region convert to placeholder
                string sandboxPath = sandbox.LocalAbsPath;
                var root = RenleniaPath.GetRoot(sandbox);
                bool syncPaused = UserSession.GetCurrent().IsSyncPaused(root);

                bool changed = false;
                // In-sync is set only when the conversion call succeeds, and it is the opposite of
                // the paused flag.
                if (CloudFileService.TryConvertToPlaceholder(linkPath, sandbox.ID)) {
                    changed = CloudFileService.TrySetInSyncState(linkPath, !syncPaused);
                }

                // Copies the sandbox folder's pin state onto the link. For example, an UNPINNED
                // folder with a tracked link gives the link UNSPECIFIED, while a PINNED folder
                // gives a PINNED link.
                if (!syncPaused) {
                    var basicInfo = CloudFileService.GetPlaceholderBasicInfo(sandboxPath);
                    var pinState = basicInfo.PinState;
                    if (_linkToSandbox.ContainsKey(linkPath) && pinState == CF_PIN_STATE.CF_PIN_STATE_UNPINNED) {
                        pinState = CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED;
                    }
                    if (CloudFileService.TrySetPinState(linkPath, pinState, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE)) {
                        changed = true;
                    }
                }

                #endregion
                // The shell is notified only when a state-setting call reported success.
                if (changed) {
                    ShellHelper.NotifyShellItemChange(linkPath);
                }
            }
            catch (Exception e) {
                Log.Warn(($"Failed to update link file {linkPath} for {sandbox}"), e);
            }
        }
        /// <summary>
        /// An untracked sandbox yields a null path, which UpdateLinkFileSyncState turns into an
        /// early return.
        /// </summary>
        private void UpdateLinkState(NSSandbox sandbox) {
            if (sandbox.IsPlaceholder) {
                return;
            }
            string linkPath = GetLinkPath(sandbox);
            UpdateLinkFileSyncState(linkPath, sandbox);
        }
        public static void QueueLinkStateUpdate(FIFOExecutor executor, NSSandbox sandbox) {
			executor.Execute(new UpdateLinkFileSyncStateTask(sandbox));
        }
#nullable enable
        private string? GetLinkPath(NSSandbox sandbox) {
            if (sandbox.IsPlaceholder) {
                return null;
            }
            lock (_syncRoot) {
                if (_sandboxToLink.TryGetValue(sandbox, out var linkPath)) {
                    return linkPath;
                }
            }
            return null;
        }
        public NSSandbox? FindSandboxByLinkPath(string linkPath) {
            // The suffix test ignores case, but the dictionary lookup uses the default
            // case-sensitive comparer, so the path must match the stored key exactly.
            if (!linkPath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) {
                return null;
            }
            lock (_syncRoot) {
                if (_linkToSandbox.TryGetValue(linkPath, out var sandbox)) {
                    return sandbox;
                }
            }
            return null;
        }
#nullable restore
        /// <summary>
        /// An untracked sandbox is a no-op. Otherwise both map entries are removed and the file is
        /// deleted while the lock is held.
        /// </summary>
        public void RemoveLink(NSSandbox sandbox) {
            lock (_syncRoot) {
                if (_sandboxToLink.TryGetValue(sandbox, out var linkPath)) {
                    _sandboxToLink.Remove(sandbox);
                    _linkToSandbox.Remove(linkPath);
                    IOUtils.DeleteFileQuietly(linkPath);
                }
            }
        }
#nullable enable
        /// <summary>
        /// Returns false for null, placeholder or already tracked sandboxes, and true otherwise,
        /// even if creating the shortcut or converting it failed.
        /// </summary>
        public bool CreateLink(NSSandbox? sandbox) {
            if (sandbox == null || sandbox.IsPlaceholder) {
                return false;
            }
            lock (_syncRoot) {
                if (_sandboxToLink.ContainsKey(sandbox)) {
                    return false;
                }
                string preferredPath = Path.Combine(UserDataPathHelper.RENLENIA_MIRROR_DIR, sandbox.Name + ".lnk");
                // Both maps store the path returned here, not preferredPath.
                string linkPath = DirectoryUtils.GetUniqueNewFilePath(preferredPath);
                bool linkCreated = Renlenia.Common.Helpers.ShellLinkHelper.CreateOrUpdateShellLink(sandbox.LocalAbsPath, linkPath);
                // The ADS copy is taken before the conversion, because WriteContentToAds returns
                // false without writing when the path is a sparse placeholder.
                WriteContentToAds(linkPath);
                bool converted = CloudFileService.TryConvertToPlaceholder(linkPath, sandbox.ID, CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC);
                _sandboxToLink.Add(sandbox, linkPath);
                _linkToSandbox.Add(linkPath, sandbox);
            }
            return true;
        }
#nullable restore
        public static bool WriteContentToAds(string path) {
            if (path.IsSparsePlaceholder()) {
                return false;
            }
            using (var memory = new MemoryStream()) {
                using (var fileStream = File.OpenRead(path)) {
#pragma warning disable CA2016 // Forward the 'CancellationToken' parameter to methods
                    fileStream.CopyTo(memory);
#pragma warning restore CA2016 // Forward the 'CancellationToken' parameter to methods
                }
                // CopyTo leaves the memory stream at its end, so rewinding to 0 is needed or the
                // stream writer would see no bytes.
                long position = memory.Seek(0, SeekOrigin.Begin);
                bool written = path.WriteAdsStream(":NsSndLnk", memory);
                return written;
            }
        }
        public static bool HasAdsStream(string path) {
            return path.IsAdsStreamExists(":NsSndLnk");
        }
        public static FileStream? OpenAdsStream(string path) {
            return path.ReadAdsStream(":NsSndLnk");
        }
        public void SyncMirrorDirectory() {
            lock (_syncRoot) {
                try {
                    Dictionary<string, string> linksByTarget = new Dictionary<string, string>();
                    foreach (string linkFile in Directory.EnumerateFiles(UserDataPathHelper.RENLENIA_MIRROR_DIR, "*.lnk", SearchOption.TopDirectoryOnly)) {
                        // A link with no resolvable target, or a second link to the same target,
                        // is deleted as stale at once, so the rest of the pass still runs.
                        string target = Renlenia.Common.Helpers.ShellLinkHelper.GetShellLinkTarget(linkFile);
                        if (target != null && !linksByTarget.ContainsKey(target)) {
                            linksByTarget.Add(target, linkFile);
                        }
                        else {
                            IOUtils.DeleteFileQuietly(linkFile);
                        }
                    }

                    // Target keys are compared as exact case-sensitive strings against
                    // LocalAbsPath. CreateLink takes _syncRoot again, which works because the lock
                    // is reentrant on the same thread.
                    foreach (NSSandboxContext context in SandboxRegistry.SandboxRegistry.Instance.SandboxContexts) {
                        if (context.IsPlaceholder) {
                            continue;
                        }
                        NSSandbox sandbox = context.Name;
                        if (!linksByTarget.TryGetValue(sandbox.LocalAbsPath, out string? linkPath)) {
                            CreateLink(sandbox);
                        }
                        else {
                            _sandboxToLink[sandbox] = linkPath;
                            _linkToSandbox[linkPath] = sandbox;
                            // Removing the matched target leaves only unmatched shortcuts in
                            // linksByTarget for the final deletion.
                            linksByTarget.Remove(sandbox.LocalAbsPath);
                        }
                    }
                    // Covers links reused from disk, links just created and links tracked before
                    // this pass.
                    foreach (var linkedSandbox in _sandboxToLink.Keys) {
                        UpdateLinkState(linkedSandbox);
                    }
                    // These shortcuts point at a valid, unique target that belongs to no current
                    // sandbox.
                    foreach (var danglingLink in linksByTarget.Values) {
                        IOUtils.DeleteFileQuietly(danglingLink);
                    }
                }
                catch (Exception e) {
                    Log.Warn(("Exception when gc dangled shell link file!"), e);
                }
            }
        }

        /// <summary>
        /// Holds only the sandbox and looks up the singleton when run, so the update reads the maps
        /// at execution time.
        /// </summary>
        [Serializable]
        private class UpdateLinkFileSyncStateTask : IRunnable {
            private readonly NSSandbox _sandbox;
            internal UpdateLinkFileSyncStateTask(NSSandbox sandbox) {
                _sandbox = sandbox;
            }
            void IRunnable.Run() {
                MirrorLinkManager.Instance.UpdateLinkState(_sandbox);
            }
        }
    }
}
