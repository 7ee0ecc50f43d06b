/*
 * Watches a single settings file in the folder given by EagleSandboxPlugin.EagleAppData and turns
 * its change or rename notifications into a RefreshEagleLibrariesEvent published on the shared
 * event aggregator. A lazily created singleton owns one FileSystemWatcher. StartWatching must be
 * called to point it at the folder and switch events on. Publications are throttled to at most one
 * per second. A comparer that treats JSON tokens as equal only when they are the same object sits
 * alongside.
 */
namespace SolsaTec.Plugins
{
    using log4net;
    using SolsaTec.GUI;
    using Renlenia.Common.PubSubEvents;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Prism.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Imitate the use of the object reference as a key by the <see
    /// cref="ConditionalWeakTable"/> class. See https://github.com/JamesNK/Newtonsoft.Json/blob/2bfb83d636d412281b8e0ba439afc789f13ec910/Src/Newtonsoft.Json/Utilities/CollectionUtils.cs#L783-L801
    /// </summary>
    public sealed class IdentityEqualityComparer : IEqualityComparer<JToken>
    {
        public IdentityEqualityComparer() { }

        /// <summary>
        /// Consistent with reference equality: equal tokens here are one object, so they always
        /// share a hash.
        /// </summary>
        public int GetHashCode(JToken value) => value.GetHashCode();

        public bool Equals(JToken left, JToken right) => Object.ReferenceEquals(left, right);
    }

    public sealed class EagleSettingsFileWatcher
    {
        private static readonly ILog logger =
            LogManager.GetLogger(typeof(EagleSettingsFileWatcher));

        private static readonly Lazy<EagleSettingsFileWatcher> INSTANCE =
            new Lazy<EagleSettingsFileWatcher>(() => new EagleSettingsFileWatcher());

        public static EagleSettingsFileWatcher Instance => INSTANCE.Value;

        private readonly FileSystemWatcher watcher;
        /// <summary>
        /// Guarded by lockobj so that start and stop each take effect only once per transition.
        /// </summary>
        private bool isWatching = false;
        private readonly object lockobj = new object();

        static readonly TimeSpan MinRefreshInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// UTC ticks of the last publish; starting at zero means the first qualifying change always
        /// publishes.
        /// </summary>
        long ticks;
        private EagleSettingsFileWatcher()
        {
            watcher = new FileSystemWatcher()
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
                Filter = "setting.json",
            };
            watcher.Changed += OnEagleSettingsFileChanged;
            watcher.Renamed += OnEagleSettingsFileChanged;
            watcher.Error += OnWatcherError;
        }

        public void StartWatching()
        {
            lock (lockobj)
            {
                // If the folder is missing, nothing happens and isWatching stays false, so a later
                // call can try again.
                var libraryFolder = EagleSandboxPlugin.EagleAppData;
                if (!isWatching)
                {
                    if (Directory.Exists(libraryFolder))
                    {
                        watcher.Path = libraryFolder;
                        watcher.EnableRaisingEvents = true;
                        isWatching = true;
                    }
                }
            }
        }

        public void StopWatching()
        {
            lock (lockobj)
            {
                if (isWatching)
                {
                    watcher.EnableRaisingEvents = false;
                    isWatching = false;
                }
            }
        }

        private void OnEagleSettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"{e.ChangeType}: {e.FullPath}");
            }

            try
            {
                long now = DateTime.UtcNow.Ticks;
                // The comparison is exact and case-sensitive. For a rename, e.Name is the new
                // name.
                if (e.Name.Equals("setting.json"))
                {
                    // Example: a change 0.5 s after the last publish is dropped, while one 1.2 s
                    // after publishes. Dropped events do not update ticks.
                    if (TimeSpan.FromTicks(now - ticks) > MinRefreshInterval)
                    {
                        RenleniaInteractor.EventAggregator.GetEvent<RefreshEagleLibrariesEvent>().Publish();
                        // The time is taken again after Publish, so the one-second window counts
                        // from when publishing finished.
                        ticks = DateTime.UtcNow.Ticks;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"Exception raised when processing message to publish", ex);
            }
        }

        private void OnWatcherError(object sender, ErrorEventArgs e)
        {
            logger.Warn("Eagle Library filewatcher fault with", e.GetException());
        }
    }
}
