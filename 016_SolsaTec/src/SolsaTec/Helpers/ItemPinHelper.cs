/*
 * Keeps the pinned state of mirrored files and folders in a named NTFS alternate data stream on
 * the item itself. Readers go through IsPinAdsExists and VerifyDataPinAdsContentValid, and
 * IsDataPinned falls back to the nearest existing ancestor folder. SetPinFlag saves the last write
 * time before changing the stream and restores it after a successful change. Touch also rewrites
 * that time with its own saved value.
 */
using System;
using log4net;
using Pri.LongPath;
using SyvoNor.Utils;
using SolsaTec.Common;
using static SolsaTec.Helpers.DirStructCacheHelper;

namespace SolsaTec.Helpers
{
    public class ItemPinHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ItemPinHelper));
        
        public static bool IsPinAdsExists(RenleniaPath nsPath)
        {
            nsPath = Preconditions.CheckNotNull(nsPath);
            return IsPinAdsExists(nsPath.ToAbsolutePath());
        }

        public static bool IsPinAdsExists(string absPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "怪异的文件路径：" + absPath);
            return NTFSUtils.IsAdsStreamExists(absPath, PIN_STREAM_NAME);
        }

        /// <summary>
        /// A failed read counts as not pinned. The stream must hold exactly one character or
        /// CheckState throws; only "1" means pinned, so "0" is a flag that is present but unpinned.
        /// </summary>
        private static bool VerifyDataPinAdsContentValid(string localFilePath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(localFilePath), "null arg");
            Preconditions.CheckArgument(Path.IsPathRooted(localFilePath), "传入路径必须为绝对路径：" + localFilePath + "@deprectated");
            var success_content = NTFSUtils.ReadAdsString(localFilePath, PIN_STREAM_NAME);
            var success = success_content.Item1;
            var content = success_content.Item2;
            if (!success)
            {
                return false;
            }
            Preconditions.CheckState(content.Length == 1, "Illegal pin ads content");
            return int.TryParse(content, out int contentInt) && contentInt == 1;
        }

        /// <summary>
        /// 检查文件或文件夹是否是被Pin状态, 若文件夹未在本地存储则向上查询,最后递归到mirror根目录(include)为止.
        /// </summary>
        public static bool IsDataPinned(RenleniaPath nsPath)
        {
            // Resolution order: a path outside the mirror is never pinned, and an item's own
            // stream decides whenever it exists. An existing folder without a stream is unpinned.
            // For a file or a missing item, the first existing ancestor folder decides, with the
            // root path included.
            if (!MirrorHelper.IsPathInMirror(nsPath))
            {
                return false;
            }

            var absPath = nsPath.ToAbsolutePath();
            if (IsPinAdsExists(absPath))
            {
                // 如果ADS存在，只根据ADS来判断Pin状态
                return VerifyDataPinAdsContentValid(absPath);
            }

            if (Directory.Exists(absPath))
            {
                return false;
            }

            // ADS stream不存在， 判断文件夹是否已在本地存储
            while (!nsPath.IsRoot)
            {
                nsPath = nsPath.GetParent();
                Preconditions.CheckNotNull(nsPath, "自身写爆了吧？");
                absPath = nsPath.ToAbsolutePath();

                if (Directory.Exists(absPath))
                {
                    if (IsPinAdsExists(absPath))
                    {
                        return VerifyDataPinAdsContentValid(absPath);
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for a missing path and on any exception. It also returns false when
        /// unpinning an item that has no pin stream, because RemoveIfExists reports false then.
        /// </summary>
        public static bool SetPinFlag(string absPath, bool pinned)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "null arg");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), "传入路径必须为绝对路径：" + absPath + "@deprectated");
            try
            {
                if (!IOUtils.Exists(absPath))
                {
                    return false;
                }
                bool isDir = (File.GetAttributes(absPath) & System.IO.FileAttributes.Directory) ==
                  System.IO.FileAttributes.Directory;

                // 为防止写ADS时AccessDeniedException 导致mtime 发生错误变化, 需要记录一下
                var mtime = GetLastWriteTime_IgnoreException(absPath, isDir);


                bool setPinFlagResult;
                if (!pinned)
                {
                    setPinFlagResult = RemoveIfExists(absPath);
                }
                else
                {
                    setPinFlagResult = NTFSUtils.WriteAdsString(absPath, PIN_STREAM_NAME, DATA_PIN_ADS_CONTENT.ToString());
                }


                if (setPinFlagResult)
                {
                    // The saved time is put back only when the stream change succeeded.
                    SetLastWriteTime_IgnoreException(absPath, isDir, mtime);
                }

                return setPinFlagResult;
            }
            catch (Exception e)
            {
                Logger.Warn("Can not write pin ads:[pinned:" + (pinned ? "true" : "false") + ",path:" + absPath, e);
                return false;
            }
        }

        private static void RemoveExistingPinAds(string localFilePath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(localFilePath));
            Preconditions.CheckArgument(Path.IsPathRooted(localFilePath), "传入路径必须为绝对路径：{0}", localFilePath);
            // RemoveIfExists checks afterwards whether the stream is gone to report the result of
            // DeleteAds.
            var success = NTFSUtils.DeleteAds(localFilePath, PIN_STREAM_NAME);
        }

        /// <summary>
        /// 删除 (如果存在) Pin文件, 不会删除其他流.
        /// 使用这个方法这可以清除一个已Pin的文件或目录
        /// </summary>
        public static bool RemoveIfExists(string absPath)
        {
            // True only when a pin stream existed and the re-check finds it gone. Unlike
            // RemovePinAds, this call does not keep the last write time.
            if (IsPinAdsExists(absPath))
            {
                RemoveExistingPinAds(absPath);
                return !IsPinAdsExists(absPath);
            }
            return false;
        }

        public static bool RemovePinAds(string absPath)
        {
            // Goes through SetPinFlag so the item's last write time is kept.
            return SetPinFlag(absPath, false);
        }

        /// <summary>
        /// Sets the last write time to now and then back to its earlier value, so the final value
        /// is unchanged. Returns false for a missing path or when any step throws.
        /// </summary>
        public static bool Touch(string absPath)
        { 
            var fsPath = Preconditions.CheckNotNull(absPath);
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), absPath  + "must be absolute");
            if(!IOUtils.Exists(absPath))
            {
                return false;
            }
            try
            {
                var isDir = (File.GetAttributes(absPath) & System.IO.FileAttributes.Directory) ==  System.IO.FileAttributes.Directory;
                var mtime = GetLastWriteTime_IgnoreException(absPath, isDir);
                SetLastWriteTime_IgnoreException(absPath, isDir, DateTime.UtcNow);
                SetLastWriteTime_IgnoreException(absPath, isDir, mtime);
                return true;
            }catch(Exception e)
            {
                Logger.Warn("Failed touch " + absPath, e);
                return false;
            }

        }


        /// <summary>
        /// Picks the directory or file API by isDir and returns UTC. Exceptions are not caught
        /// here; the callers' catch blocks handle them.
        /// </summary>
        private static DateTime GetLastWriteTime_IgnoreException(string localfile, bool isDir)
        {
            if (!isDir)
            {
                return File.GetLastWriteTimeUtc(localfile);
            }
            else
            {
                return Directory.GetLastWriteTimeUtc(localfile);
            }
        }

        private static void SetLastWriteTime_IgnoreException(string localfile, bool isDir, DateTime mtime)
        {
            if (isDir)
            {
                Directory.SetLastWriteTimeUtc(localfile, mtime);

            }
            else
            {
                File.SetLastWriteTimeUtc(localfile, mtime);
            }
        }
    }
}
