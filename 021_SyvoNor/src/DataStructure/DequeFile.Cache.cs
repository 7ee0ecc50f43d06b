/*
 * Keeps a scratch folder under the system temp path, which ClearCache empties by deleting the
 * whole folder and then creating it again.
 */
using Pri.LongPath;
using Newtonsoft.Json;
using SyvoNor.Utils;
using log4net;

namespace SyvoNor.DataStructure
{
    public static class DequeFile
    {
        public static readonly string CacheDir = Path.Combine(Path.GetTempPath(), "CacheDir");

        public static void ClearCache()
        {
            if (Directory.Exists(CacheDir))
            {
                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(CacheDir));
            }
            // This runs whether or not the folder existed, so the folder is present after a call
            // even on first use.
            Directory.CreateDirectory(CacheDir);
        }
    }
}
