using System;
using log4net;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Unpacks an update package (7z, zip, ...) into a folder; SimpleUpdateTask calls it after the
    /// download. Hands on to the served SharpCompress reader.
    /// </summary>
    internal static class SevenZipUtils
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SevenZipUtils));

        /// <summary>Extracts every entry of archivePath under targetDirectory; false when it fails.</summary>
        public static bool Unzip(string archivePath, string targetDirectory)
        {
            try
            {
                using (var archive = ArchiveFactory.Open(archivePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.IsDirectory) continue;
                        entry.WriteToDirectory(targetDirectory,
                            new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to extract " + archivePath + " to " + targetDirectory, e);
                return false;
            }
        }
    }
}
