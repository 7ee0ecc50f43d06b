/*
 * Records a directory's absolute path in an NTFS alternate data stream named ORIG_DIR, reads it
 * back and deletes it. The RenleniaPath overloads turn the path into an absolute path and pass it
 * to the string versions. A read counts as found only when the stream read succeeds, its text is
 * not blank and that text is a rooted path. All three operations repeat the same key literal, so
 * they must change together.
 */
using System;
using SolsaTec.Common;
using log4net;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Helpers
{
    public class OriginalDirAdsHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(OriginalDirAdsHelper));
        public static bool SetOriginDir(RenleniaPath dirNsPath)
        {
            Preconditions.CheckNotNull(dirNsPath, ">requirement failed: dirNsPath is null.");
            string absPath = dirNsPath.ToAbsolutePath();
            return SetOriginDir(absPath);
        }

        public static bool SetOriginDir(string absPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath is nullorempty.");
            const string adsKey = "ORIG_DIR";
            // The stream's value is the absolute path the directory had when it was marked, so a
            // later read can be compared with where it is now.
            return NTFSUtils.WriteAdsString(absPath, adsKey, absPath);
        }

        public static bool TryGetOrginalDir(RenleniaPath dirNsPath, out string origDir)
        {
            Preconditions.CheckNotNull(dirNsPath, ">requirement failed: dirNsPath is null.");
            var absPath = dirNsPath.ToAbsolutePath();
            return TryGetOrginalDir(absPath, out origDir);
        }

        /// <summary>
        /// Private, so readers must go through the RenleniaPath overload.
        /// </summary>
        private static bool TryGetOrginalDir(string absPath, out string origDir)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath is nullorempty.");
            const string adsKey = "ORIG_DIR";
            (bool success, string adsString) = NTFSUtils.ReadAdsString(absPath, adsKey);
            // origDir is set before the checks, so a caller gets the raw stream text even when
            // false is returned.
            origDir = adsString;
            if (!success || string.IsNullOrWhiteSpace(origDir))
            {
                return false;
            }

            try
            {
                // Relative text is rejected. Any exception from the check is logged at Info level
                // and treated as not found.
                return Path.IsPathRooted(origDir);
            }
            catch (Exception e)
            {
                LOG.Info($"try get origdir failed for {absPath}. ads_content={origDir}", e);
                return false;
            }
        }

        public static void RemoveOriginalDirAds(string absPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath is nullorempty.");
            const string adsKey = "ORIG_DIR";
            // The result of the delete is not checked.
            NTFSUtils.DeleteAds(absPath, adsKey);
        }
    }
}
