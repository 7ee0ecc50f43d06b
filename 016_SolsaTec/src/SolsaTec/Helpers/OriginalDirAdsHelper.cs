/*
 * Stores and reads, in an NTFS alternate data stream under SandboxHelper.ADS_ORIGIN_DIR_KEY, the
 * absolute path a folder had when it was marked. Setting writes the folder's own path into the
 * stream, so after a move the stream still names the earlier location. Reading accepts only a
 * rooted, non-blank value.
 */
using System;
using SyvoNor.Utils;
using SolsaTec.Common;
using SyvoNor.Utils.SimpleJSON;
using Pri.LongPath;
using log4net;

namespace SolsaTec.Helpers {
    public class OriginalDirAdsHelper {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(OriginalDirAdsHelper));

        public static void SetOriginDir(RenleniaPath dirNsPath) {
            Preconditions.CheckNotNull(dirNsPath, "setOriginDir dirNsPath 不能为空。");
            SetOriginDir(dirNsPath.ToAbsolutePath());
        }

        public static void SetOriginDir(string absPath) {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath不能为空。");
            // The value written is the folder's own path, so "D:\p\a" stores "D:\p\a" on that
            // folder.
            bool ret = NTFSUtils.WriteAdsString(absPath, SandboxHelper.ADS_ORIGIN_DIR_KEY, absPath);
        }

        /// <summary>
        /// 尝试获得一个目录的原始目录路径，origDir为从ADS中读取到的值
        /// </summary>
        /// <param name="dirNsPath"></param>
        /// <param name="origDir"></param>
        /// <returns></returns>
        public static bool TryGetOrginalDir(RenleniaPath dirNsPath, out string origDir) {
            var nsp = Preconditions.CheckNotNull(dirNsPath, "dirNsPath 不能为空");
            return TryGetOrginalDir(dirNsPath.ToAbsolutePath(), out origDir);
        }

        /// <summary>
        /// Returns true only if the stream was read, holds non-blank text, and that text is rooted;
        /// origDir keeps the raw value even when the result is false.
        /// </summary>
        private static bool TryGetOrginalDir(string absPath, out string origDir) {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath不能为空。");
            var tpl = NTFSUtils.ReadAdsString(absPath, SandboxHelper.ADS_ORIGIN_DIR_KEY);
            bool ret = tpl.Item1;
            origDir = tpl.Item2;
            if (!ret || StringUtils.IsNullOrWhiteSpace(origDir)) {
                return false;
            }
            try {
                // IsPathRooted can throw on malformed stream content; that is caught below, logged
                // at Info level, and treated as having no original directory.
                return Path.IsPathRooted(origDir);
            }
            // Windows Bug, 会返回诸如O:\0(O:0), O:\LU等值 
            catch (Exception e) {
                Logger.Info("试图读取目录[" + absPath + "]的原始目录名称时出现错误。值错误原始目录:" + origDir, e);
                return false;
            }
        }

        /// <summary>
        /// 移除该目录设置目录原始目录的ADS
        /// </summary>
        /// <param name="absPath"></param>
        public static void RemoveOriginalDirAds(string absPath) {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath不能为空。");
            bool ret = NTFSUtils.DeleteAds(absPath, SandboxHelper.ADS_ORIGIN_DIR_KEY);
        }
    } 
}
