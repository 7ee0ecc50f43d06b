using System;
using System.IO;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Keeps Windows Search out of the sync folders: a folder marked "not content indexed" (an
    /// attribute its new children inherit) is skipped by the indexer.
    /// </summary>
    public static class SearchIndexUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SearchIndexUtils));

        public static bool ExcludePathFromSystemSearchIndex(string path)
        {
            return SetNotContentIndexed(path, true);
        }

        /// <summary>
        /// Gives the folder back to the indexer (used when the client stops managing it).
        /// </summary>
        public static bool RemovePathFromSystemSearchIndex(string path)
        {
            return SetNotContentIndexed(path, false);
        }

        private static bool SetNotContentIndexed(string path, bool notIndexed)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    return false;
                }
                var dir = new DirectoryInfo(path);
                dir.Attributes = notIndexed
                    ? dir.Attributes | FileAttributes.NotContentIndexed
                    : dir.Attributes & ~FileAttributes.NotContentIndexed;
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to change the search index setting of " + path, e);
                return false;
            }
        }
    }
}
