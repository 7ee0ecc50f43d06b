/*
 * Maps sandboxes to folders under the mirror root supplied by UserDataPathHelper, and converts
 * between absolute paths and paths relative to that root. Allocation picks the sandbox name, or a
 * numbered variant when that folder already exists. It then either creates the folder or moves an
 * existing folder onto it. Both run under one lock, so the existence check and the creation or
 * move act as one step within the process. Every membership test goes through IsUnder, a
 * case-insensitive prefix test that also requires a separator right after the prefix.
 */
using System;
using Pri.LongPath;
using log4net;
using SyvoNor.Utils;
using static SolsaTec.Common.SignedInUsers;
using SolsaTec.Common;

namespace SolsaTec.Helpers {
    /// <summary>
    /// 所有和mirror及sandbox的路径相关的函数应该由MirrorHelper来处理，如果MirrorHelper不做则统一由SandboxHelper来处理
    /// </summary>
    public class MirrorHelper {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection when the type
        /// initializes.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Alternate data stream that marks a folder of the mirror, and its content for a folder
        /// whose files were turned back into placeholders.
        /// </summary>
        public const string MARK_ADS_NAME = "renlenia.mirror";
        public const string MARK_ADS_CONTENT_DEH = "dehydrated";

        /// <summary>
        /// Guards the gap between finding a free folder name and creating or moving into it;
        /// without it, two callers in the same process could be handed the same name.
        /// </summary>
        private static readonly object WholeMirrorLocationLock = new object();

        /// <summary>
        /// Mirror目录的根目录
        /// </summary>
        private static string WholeMirrorLocation {
            get {
                // The root is read from UserDataPathHelper on every access rather than cached, so
                // every path built here follows its current value.
                return UserDataPathHelper.RENLENIA_MIRROR_DIR;
            }
        }

        public const string MirrorRootChangedEventName = "NotifyMirrorRootChanged";

        /// <summary>
        /// 获得一个名为sandboxName的sandbox的Local Mirror Dir。这不保证该sandbox的mirror中的内容是存在的 
        /// </summary>
        /// <param name="sandboxName"></param>
        /// <returns></returns>
        public static string GetSandboxMirrorLocation(string sandboxName) {
            // Only joins the root and the name; it neither checks the folder nor applies the
            // numbering that AllocateMirrorName may add.
            Preconditions.CheckArgument(!string.IsNullOrEmpty(sandboxName), "sandbox name 不能为空。");
            return Pri.LongPath.Path.Combine(WholeMirrorLocation, sandboxName);
        }

        /// <summary>
        /// 在Mirror根目录下分配一个未被占用的目录路径：优先使用sandboxName，若已存在则使用带编号的目录名
        /// </summary>
        /// <param name="sandboxName"></param>
        /// <returns></returns>
        private static string AllocateMirrorName(string sandboxName) {
            string folderNameWithNoNum = sandboxName;
            int num = 0;
            string mirrorName = folderNameWithNoNum;
            // Numbering starts at 1 and goes up one at a time, stopping at the first number whose
            // folder does not exist.
            while (Directory.Exists(Path.Combine(WholeMirrorLocation, mirrorName))) {
                mirrorName = DirectoryUtils.GetFolderNameWithNumber(folderNameWithNoNum, ++num);
            }
            // Rebuilds the numbered name from the final count, which gives the same value the loop
            // last checked; when the plain name was free, num stays 0 and the sandbox name is used
            // as it is.
            if (num != 0) {
                folderNameWithNoNum = DirectoryUtils.GetFolderNameWithNumber(folderNameWithNoNum, num);
            }
            return Path.Combine(WholeMirrorLocation, folderNameWithNoNum);
        }

        /// <summary>
        /// 为SandboxInfo获得一个未被占用，且与sandbox name存在联系的Mirror Location，这应该在Setup的时候执行一次。然后将SandboxInfo存到ManagedSandboxInfos与mySandboxInfos.xml中去。
        /// </summary>
        /// <param name="sndInfo"></param>
        /// <returns>返回的path要求是一个没有文件的目录</returns>
        public static string CreateNewSandboxBindLocation(SandboxInfo sndInfo) {
            Preconditions.CheckNotNull(sndInfo, "sndInfo 不能为空");
            return CreateNewSandboxBindLocation(sndInfo.Name);
        }

        /// <summary>
        /// 为Sandbox获得一个未被占用，且与sandbox name存在联系的Mirror Location，这应该在Setup的时候执行一次。然后将SandboxInfo存到ManagedSandboxInfos与mySandboxInfos.xml中去。
        /// </summary>
        /// <param name="sandbox"></param>
        /// <returns>返回的path要求是一个没有文件的目录</returns>
        public static string CreateNewSandboxBindLocation(NSSandbox sandbox) {
            NSSandbox sbx = Preconditions.CheckNotNull(sandbox, "sandbox 不能为空");
            // The name is the last segment of the sandbox's local path, so "D:\work\proj" gives
            // "proj"; a path ending in a separator yields an empty name, which the private
            // overload rejects.
            return CreateNewSandboxBindLocation(Path.GetFileName(sandbox.LocalAbsPath));
        }

        /// <summary>
        /// Both public overloads funnel here. Allocation and creation share the lock, so the
        /// returned folder is this caller's. Any failure while creating is rethrown as an
        /// ApplicationException that carries the path, with the original exception as its inner
        /// one.
        /// </summary>
        private static string CreateNewSandboxBindLocation(string sandboxName) {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(sandboxName), "name 不能为空");

            lock (WholeMirrorLocationLock) {
                string mirrorPath = AllocateMirrorName(sandboxName);
                //Create Directory if it not exist..
                try {
                    if (!Directory.Exists(mirrorPath)) {
                        Directory.CreateDirectory(mirrorPath);
                    }
                }
                catch (Exception e) {
                    throw new System.ApplicationException("创建sandbox mirror目录失败。" + mirrorPath, e);
                }
                return mirrorPath;
            }
        }

        /// <summary>
        /// 将指定目录路径移动为该sanndbox在mirror中的路径，返回移动之后的路径。
        /// </summary>
        /// <param name="sndInfo"></param>
        /// <param name="srcPath"></param>
        /// <returns></returns>
        public static string MoveToNewSandboxBindLocation(SandboxInfo sndInfo, string srcPath) {
            lock (WholeMirrorLocationLock) {
                // Directory.Delete without the recursive flag succeeds only for an empty folder,
                // so a non-empty folder at that path makes this throw before the move.
                string mirrorPath = AllocateMirrorName(sndInfo.Name);
                if (Directory.Exists(mirrorPath))
                    Directory.Delete(mirrorPath);
                // Moves the whole source folder onto the new path; afterwards the source location
                // no longer exists.
                Directory.Move(srcPath, mirrorPath);
                return mirrorPath;
            }
        }

        /// <summary>
        /// Tests against the global mirror root, while the two overloads below test against a root
        /// the caller gives, either a UserDataPath's MirrorDir or a plain string.
        /// </summary>
        public static bool IsMirrorSandbox(NSSandbox sandbox) {
            return IsPathInMirror(sandbox.LocalAbsPath);
        }

        public static bool IsMirrorSandbox(UserDataPath userPath, NSSandbox sandbox) {
            return IsUnder(userPath.MirrorDir, sandbox.LocalAbsPath);
        }

        public static bool IsMirrorSandbox(string mirrorRootPath, NSSandbox sandbox) {
            return IsUnder(mirrorRootPath, sandbox.LocalAbsPath);
        }


        /// <summary>
        /// check if <code>path</code> is under <code>parent</code>.
        /// Note:
        /// parent should be normalized.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsUnder(string parent, string path) {
            
            // A null or empty path is not under any parent, so it returns false before the
            // rooted-path checks could throw.
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            Preconditions.CheckArgument(Path.IsPathRooted(path), 
                "传入值非绝对路径。", path);
            Preconditions.CheckArgument(Path.IsPathRooted(parent),
                    "传入值非绝对路径。", path);

            // Equal lengths mean the path can only be the parent itself, compared
            // case-insensitively.
            if (path.Length == parent.Length) {
                return path.Equals(parent, StringComparison.OrdinalIgnoreCase);
            }
            else if (path.Length > parent.Length) {
                // With parent "C:\m", the path "C:\m\a" has '\' at index 4 and passes, while
                // "C:\mx" has 'x' there and fails, so a sibling that shares the prefix is not
                // matched. If the parent ends in a separator, every child fails this test.
                if (path[parent.Length] == Path.DirectorySeparatorChar) {
                    return path.StartsWith(parent, StringComparison.OrdinalIgnoreCase);
                }
                else {
                    return false;
                }
            }
            else {
                // path.Length < parent.Length
                return false;
            }
        }

        /// <summary>
        /// 判断本地目录是否是Mirror的一部分 
        /// </summary>
        /// <param name="absPath"></param>
        /// <returns></returns>
        public static bool IsPathInMirror(string absPath) {
            return IsUnder(WholeMirrorLocation, absPath);
        }

        /// <summary>
        /// 判断本地目录是否是Mirror的一部分 
        /// </summary>
        /// <param name="nsPath"></param>
        /// <returns></returns>
        public static bool IsPathInMirror(RenleniaPath nsPath) {
            return IsPathInMirror(nsPath.ToAbsolutePath());
        }

        public static string GetMirrorPath(string sandboxName, string nsPath) {
            string sndMirrorLocation = MirrorHelper.GetSandboxMirrorLocation(sandboxName);
            string ret = "";
            // Splits on '/' and drops empty segments, so "/a//b/" becomes "a\b" under the sandbox
            // folder; a path made only of slashes yields the sandbox folder itself.
            foreach (var sub in nsPath.Split(new char[] { '/' })) {
                if (!string.IsNullOrEmpty(sub)) {
                    ret = Path.Combine(ret, sub);
                }
            }
            return Path.Combine(sndMirrorLocation, ret);
        }

        /// <summary>
        /// 如果absPath是mirror的一部分，返回其相对于mirror入口的相对路径。否则返回整个absPath路径。
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static string ToRelativePath(string fullPath) {
            if (string.IsNullOrEmpty(fullPath)) {
                return string.Empty;
            }
            if (!MirrorHelper.IsPathInMirror(fullPath)) {
                return fullPath;
            }
            // Once IsPathInMirror has passed, a length no longer than the root means the path is
            // the root itself.
            if (fullPath.Length <= WholeMirrorLocation.Length) {
                return string.Empty;
            }
            // Skips the root and the separator after it, so with root "C:\m" the path "C:\m\sb\x"
            // gives "sb\x".
            return fullPath.Substring(WholeMirrorLocation.Length + 1);
        }

        /// <summary>
        /// 如果fullPath是文件，先取其所在目录；若该目录是mirror的一部分，返回其相对于mirror入口的相对路径。否则返回该目录的完整路径。
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static string ToRelativeParentPath(string fullPath) {
            if (string.IsNullOrEmpty(fullPath)) {
                return string.Empty;
            }
            
            // Only an existing file is swapped for its folder; a folder, or a path that does not
            // exist, is used as given.
            if (Pri.LongPath.File.Exists(fullPath)) {
                fullPath = Pri.LongPath.Path.GetDirectoryName(fullPath);
            }
            if (!MirrorHelper.IsPathInMirror(fullPath)) {
                return fullPath;
            }
            if (fullPath.Length <= WholeMirrorLocation.Length) {
                return string.Empty;
            }
            return fullPath.Substring(WholeMirrorLocation.Length + 1);
        }
    }
}
