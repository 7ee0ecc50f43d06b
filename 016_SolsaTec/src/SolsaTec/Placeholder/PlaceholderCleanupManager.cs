/*
 * Keeps one process-wide registry of folders with a rewrite-to-placeholder run in progress, so
 * asking twice for the same folder starts only one background task. Each task removes its folder
 * from the registry when it completes.
 */
#region

using System.Collections.Concurrent;
using log4net;

#endregion

namespace SolsaTec.Placeholder
{
    public sealed class PlaceholderCleanupManager
    {
        private static readonly ILog TAG = LogManager.GetLogger(typeof(PlaceholderCleanupManager));

        public static PlaceholderCleanupManager Instance
        {
            get { return Singleton; }
        }

        /// <summary>
        /// Used as a concurrent set: values stay null and only the keys matter, compared with the
        /// default case-sensitive string comparison.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> folders;
        private static readonly PlaceholderCleanupManager Singleton;

        static PlaceholderCleanupManager()
        {
            Singleton = new PlaceholderCleanupManager();
        }
        private PlaceholderCleanupManager()
        {
            folders = new ConcurrentDictionary<string, object>();
        }

        public void AddNewFolderToCleanup(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath)) return;
            // TryAdd fails for a path already present, so a folder whose rewrite is still running
            // is not started again.
            if (folders.TryAdd(folderPath, null))
            {
                new RewriteToPlaceholderTask(folderPath).StartRewriteAsync();
            }
        }

        public void RemoveFolderFormMap(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath)) return;
            object tmp;
            folders.TryRemove(folderPath, out tmp);
        }
    }
}
