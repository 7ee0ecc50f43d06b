/*
 * Decides how much locally cached content in placeholder sync folders may stay on disk, and turns
 * older full files back into placeholders until usage drops under that limit. The constructor
 * reads a percentage quota and an age in days from the properties table. It turns them into a byte
 * limit on the temp path's volume and an expiry instant. FreeUpSpace measures the sandbox trees
 * and replaces old files in batches from the DAO. If usage is still over the limit, it falls back
 * to replacing any file, oldest access first. FreeUpAllCacheSpace reuses the same passes with both
 * thresholds zeroed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using RenleniaFile = Pri.LongPath.File;
using RenleniaFileInfo = Pri.LongPath.FileInfo;
using RenleniaDirectory = Pri.LongPath.Directory;
using RenleniaDirectoryInfo = Pri.LongPath.DirectoryInfo;

#endregion

namespace SolsaTec.Placeholder
{
    public class PlaceholderCacheCleaner
    {
        private static readonly ILog TAG = LogManager.GetLogger(typeof (PlaceholderCacheCleaner));

        /// <summary>
        /// Byte ceiling for the summed sandbox directory sizes; FreeUpSpace only does work while
        /// usage is above it.
        /// </summary>
        private long _cacheSpaceLimit;
        /// <summary>
        /// Files last accessed at or after this instant are skipped in the first pass. It is fixed
        /// when Init runs, so a long-lived instance keeps its original cutoff.
        /// </summary>
        private DateTime _cacheExpireTime;

        public PlaceholderCacheCleaner()
        {
            Init();
        }

        private void Init()
        {
            const int DEFAULT_CACHE_USAGE_PERCENT = 10;
            var cachePercentProperty = PropertyDAO.Get(RenleniaDb.Instance, "properties", "free_up_space_quota_percent");
            var cachePercent = DEFAULT_CACHE_USAGE_PERCENT;
            if ((cachePercentProperty != null) && (!string.IsNullOrEmpty(cachePercentProperty.Value)))
            {
                // int.TryParse leaves 0 on a non-numeric value, so the check below also sends
                // unparsable text back to the default, as it does for zero and negative quotas.
                int.TryParse(cachePercentProperty.Value, out cachePercent);
                if (cachePercent <= 0) cachePercent = DEFAULT_CACHE_USAGE_PERCENT;
            }
            var diskDriveInfo = new System.IO.DriveInfo(UserDataPathHelper.PATH_APP_TEMP);
            // The quota is a share of the whole volume's TotalSize, not of free space: 10 percent
            // of a 500 GB drive gives a limit of 50 GB.
            _cacheSpaceLimit = (long)((double)cachePercent / 100 * diskDriveInfo.TotalSize);

            var DEFAULT_FREE_UP_SPACE_AGE = 30;
            var freeUpAgeProperty = PropertyDAO.Get(RenleniaDb.Instance, "properties", "free_up_space_age");
            var freeUpAge = DEFAULT_FREE_UP_SPACE_AGE;
            if ((freeUpAgeProperty != null) && (!string.IsNullOrEmpty(freeUpAgeProperty.Value)))
            {
                // Same fallback as the quota: unparsable, zero or negative ages become 30 days.
                int.TryParse(freeUpAgeProperty.Value, out freeUpAge);
                if (freeUpAge <= 0) freeUpAge = DEFAULT_FREE_UP_SPACE_AGE;
            }
            // With an age of 30, anything whose last access is more than 30 days before
            // construction becomes eligible.
            _cacheExpireTime = DateTime.Now.Subtract(TimeSpan.FromDays(freeUpAge));
        }

        public long FreeUpAllCacheSpace()
        {
            // A zero limit and an expiry of now make every file accessed before this call
            // eligible. Both passes then keep replacing while any cache size remains and
            // candidates are left.
            _cacheSpaceLimit = 0;
            _cacheExpireTime = DateTime.Now;
            return FreeUpSpace();
        }

        public long FreeUpSpace()
        {
            // Usage is measured on disk once. After that it is lowered by each replaced record's
            // Size, so later checks track database sizes rather than a fresh measurement.
            var cacheSize = SumAllPlaceholderSandboxDirSize();
            if (cacheSize < _cacheSpaceLimit)
            {
                TAG.Info("Current used cache space:" +
                         BasicUtils.ToShortFormatSize((double)cacheSize) +
                         " is below the threshold:" +
                         BasicUtils.ToShortFormatSize((double)_cacheSpaceLimit) +
                         ", so no need to cleanup.");
                return 0;
            }
            var cachedSandboxList = GetPlaceholderSandboxList();
            var deletedSize = (long)0;
            var fileCntTmp = (long)0;
            const int BATCH_COUNT = 1000;
            // First pass: pages through cached objects 1000 at a time, in the order
            // GetCachedObjectsOrderBySize gives. It ends when a page comes back empty or usage
            // drops below the limit.
            while (((double)cacheSize > _cacheSpaceLimit))
            {
                var tmpObjList = GetTmpFileBatch(cachedSandboxList, BATCH_COUNT, fileCntTmp);
                if (tmpObjList.Count <= 0)
                {
                    break;
                }
                // The offset advances by the whole page whether or not its files were replaced, so
                // each call asks for the next 1000 records.
                fileCntTmp += tmpObjList.Count;
                foreach (var tmpObj in tmpObjList)
                {
                    var fileInfo = new RenleniaFileInfo(tmpObj.NsPath.ToAbsolutePath());
                    // Recently used files stay whole in this pass; the fallback below ignores age.
                    if (fileInfo.LastAccessTime >= _cacheExpireTime)
                    {
                        continue;
                    }
                    var success = RewriteToPlaceholderTask.TryReplaceWithPlaceholder(tmpObj.NsPath);
                    if (success)
                    {
                        deletedSize += tmpObj.Size;
                        cacheSize -= tmpObj.Size;
                        if ((double)cacheSize < _cacheSpaceLimit)
                        {
                            return deletedSize;
                        }
                    }
                }
            }
            #region Cache fallback
            
            // Fallback: replaces files regardless of age, oldest access first, and overshoots to
            // 80 percent of the limit, so a 50 GB limit stops only once usage is under 40 GB.
            if ((double)cacheSize > _cacheSpaceLimit)
            {
                foreach (var tmpObj in GetAllTmpFilesOrderByLastAccessTime())
                {
                    var success = RewriteToPlaceholderTask.TryReplaceWithPlaceholder(tmpObj.NsPath);
                    if (success)
                    {
                        deletedSize += tmpObj.Size;
                        cacheSize -= tmpObj.Size;
                        // sacrifice 20%
                        if ((double)cacheSize < _cacheSpaceLimit * 0.8)
                        {
                            return deletedSize;
                        }
                    }
                }
            }
            #endregion
            // The log is written only when usage is still over the limit after both passes; the
            // returned total counts replacements either way.
            if ((double)cacheSize > _cacheSpaceLimit)
            {
                TAG.Info("Free up space done! deleted:" +
                         BasicUtils.ToShortFormatSize((double)deletedSize) +
                         " , left:" + BasicUtils.ToShortFormatSize((double)cacheSize) + " while upper limit is:" +
                         BasicUtils.ToShortFormatSize((double)_cacheSpaceLimit) +
                         StringTable.DecodeString(42274));
            }
            return deletedSize;
        }

        private static List<RenleniaObject> GetTmpFileBatch(
            List<NSSandbox> sandboxes, int batchCount, long fileCnt)
        {
            // fileCnt is passed as the paging offset, so a call returns up to batchCount records
            // following those already fetched.
            return RenleniaObjectDAO.GetCachedObjectsOrderBySize(
                sandboxes,
                batchCount, fileCnt);
        }

        private static IEnumerable<RenleniaObject> GetAllTmpFilesOrderByLastAccessTime()
        {
            // Gathers every cached object from all placeholder sandboxes, then reads each file's
            // last access time from disk.
            var allFiles =
                GetPlaceholderSandboxList().SelectMany(
                    RenleniaObjectDAO.GetCachedObjectsOrderBySize);

            // The set sorts ascending by access time, so the oldest file comes first. Entries
            // whose times compare equal count as duplicates, and SortedSet keeps only the first
            // one added.
            var set = new SortedSet<Tuple<RenleniaObject, DateTime>>(new ObjectLastAccessTimeComparer());
            foreach (var file in allFiles)
            {
                var fileInfo = new RenleniaFileInfo(file.NsPath.ToAbsolutePath());
                var tuple = new Tuple<RenleniaObject, DateTime>(file, fileInfo.LastAccessTime);
                set.Add(tuple);
            }
            // The set is filled eagerly before returning; Select only maps each tuple back to its
            // object when enumerated.
            return set.Select(p => p.Item1);
        }

        public static long SumAllPlaceholderSandboxDirSize()
        {
            // Sums the recursive size of each placeholder sandbox's local root directory; an empty
            // sandbox list gives 0.
            return GetPlaceholderSandboxList().Select(
                p => new RenleniaDirectoryInfo(p.LocalAbsPath))
                .Select(DirectoryUtils.CalculateDirSizeRecursively).Sum();
        }

        /// <summary>
        /// Whether asking the user to free placeholder cache can help a full disk at
        /// <paramref name="path"/>: a placeholder sync folder lies on the same volume and holds
        /// content on disk. (No copy of the original body is in the tree; this is what the callers,
        /// SyncThread on SpaceNotEnough and the GUI's disk-space check, use it to decide.)
        /// </summary>
        public static bool ShouldManualCleanup(string path)
        {
            // An empty path has no volume to compare, so no cleanup is suggested.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                // GetFullPath resolves relative paths first, so a path on the D: drive yields the
                // root D:\, which is compared case-insensitively below.
                var root = System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path));
                // Any stops at the first match. Because of the order of the conditions, a
                // sandbox's tree is only sized when it lies on the same root.
                return GetPlaceholderSandboxList().Any(sandbox =>
                    !string.IsNullOrEmpty(sandbox.LocalAbsPath)
                    && string.Equals(System.IO.Path.GetPathRoot(sandbox.LocalAbsPath), root, StringComparison.OrdinalIgnoreCase)
                    && DirectoryUtils.CalculateDirSizeRecursively(new RenleniaDirectoryInfo(sandbox.LocalAbsPath)) > 0);
            }
            catch (Exception e)
            {
                // Any failure, such as an invalid path or an error while walking a sandbox, is
                // treated as cleanup not helping.
                TAG.Warn("Cannot tell whether placeholder cleanup helps for " + path, e);
                return false;
            }
        }

        private static List<NSSandbox> GetPlaceholderSandboxList()
        {
            return SandboxRegistry.Instance.PlaceHolderSandboxes;
        }
    }

    public class ObjectSizeComparer : IComparer<RenleniaObject>
    {
        public int Compare(RenleniaObject x, RenleniaObject y)
        {
            // A null x ranks first even when y is also null; otherwise objects order by ascending
            // Size.
            if (x == null) return -1;
            if (y == null) return 1;
            return x.Size.CompareTo(y.Size);
        }
    }

    public class ObjectLastAccessTimeComparer : IComparer<Tuple<RenleniaObject, DateTime>>
    {

        public int Compare(Tuple<RenleniaObject, DateTime> x, Tuple<RenleniaObject, DateTime> y)
        {
            // Nulls are handled as in ObjectSizeComparer; non-null tuples order by the access time
            // in Item2, so equal times compare as 0.
            if (x == null) return -1;
            if (y == null) return 1;
            return x.Item2.CompareTo(y.Item2);
        }
    }

}
