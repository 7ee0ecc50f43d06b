/*
 * Provides static path helpers for the sync client. ToConflictPath builds a new sibling file name
 * that is free on disk for a conflicting file. A chain of checks decides whether a path should be
 * skipped and records a SyncErrorReason. IsIgnoredFSObject runs server acceptability, length,
 * character, user-rule and size checks, then the garbage checks. The garbage checks look at name
 * segments first and then at the file on disk. Other methods work on '/'-separated server path
 * strings: parent, name, ancestry, acceptability and capability lookup. The shared inputs are
 * CustomExtRulesManager.Instance's lists, the user's MaxFileSize setting and the local snapshot
 * DAO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Downstream;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SyvoNor.Utils;
using log4net;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Helpers
{
    public static class RenleniaPathHelper
    {
        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(RenleniaPathHelper));

        /// <summary>
        /// Selects which resource suffix GetConflictSuffix returns and whether AlreadyInConflict
        /// limits repeats.
        /// </summary>
        public enum EConflictType
        {
            CASE_CONFLICT,
            CONTENT_CONFLICT
        }

        /// <summary>
        /// Builds candidates shaped as parent/name + suffix [+ serial] [-nick[-Vversion]] + ext and
        /// returns the first one that does not exist on disk. The first try has no serial. Retries
        /// append sn, which starts at a random value and goes up by one each time. Throws
        /// ApplicationException after 50 tries that all exist.
        /// </summary>
        public static RenleniaPath ToConflictPath(this RenleniaPath path,
            EConflictType type,
            string nickName)
        {
            // For CASE_CONFLICT this fails once the suffix already appears twice in the path.
            // Content conflicts are never rejected here.
            Preconditions.CheckState(!AlreadyInConflict(path, type),
                $"This path is already in conflict: {path}");
            var parent = path.GetParent().ToAbsolutePath();
            var ext = path.GetExtension();
            var name = path.GetName();
            // Strips the extension so the suffix goes before it, e.g. "report" + suffix + ".docx".
            // The extension is appended again at the end of each candidate.
            name = string.IsNullOrEmpty(ext) ? name : name.Substring(0, name.Length - ext.Length);
            var conflictSuffix = GetConflictSuffix(type);
            var conflictPath = new StringBuilder();

            var random = new Random();
            var trial = 0;
            // Gives a value from 0 to 9899. It is only appended from the second try on, and its
            // last digit also drives the short fallback name.
            var sn = random.Next(9900);
            while (trial < 50)
            {
                conflictPath.Append(parent);
                conflictPath.Append(Path.DirectorySeparatorChar);
                // Marks where the file name starts, so the 255 limits below measure only the name
                // component, not the parent directory.
                var pathPartLen = conflictPath.Length;
                conflictPath.Append(name);
                conflictPath.Append(conflictSuffix);
                if (trial != 0)
                {
                    conflictPath.Append(sn);
                }

                // append nickname if it exists
                if (!string.IsNullOrEmpty(nickName))
                {
                    // Remembers where the '-' goes so the whole nickname part can be removed if
                    // there is no room.
                    var nickIndex = conflictPath.Length;
                    conflictPath.Append('-');
                    // copy allowed letters in nickname
                    foreach (var c in nickName.Trim())
                    {
                        if (RenleniaPath.IsAllowedNameChar(c))
                        {
                            conflictPath.Append(c);
                        }
                    }
                    // append system version
                    var verSuffix = "-V" + BasicUtils.SystemVersion.Replace('.', '_');
                    var verSuffixStartPos = conflictPath.Length;
                    // Projected name length with the extension. Example: 200 chars so far plus a
                    // 5-char extension gives 205. A 10-char version suffix makes 215, which is
                    // under 255, so it is appended. At 255 or more the nickname is dropped. In
                    // between, the nickname stays but gets no version.
                    var pathLen = conflictPath.Length + ext.Length - pathPartLen;
                    if (pathLen >= 255) // no space remained
                    {
                        conflictPath.Remove(nickIndex, conflictPath.Length - nickIndex);
                    }
                    else if (pathLen + verSuffix.Length < 255)
                        // we've got extra space
                    {
                        conflictPath.Append(verSuffix);
                    }
                }

                conflictPath.Append(ext);

                // If the name is still 255 chars or more, or the whole path is over 767 UTF-8
                // bytes, the candidate is rebuilt without suffix or nickname. Example: sn 4321 and
                // "report.docx" give "1eport.docx".
                if (conflictPath.Length - pathPartLen >= 255 ||
                    StringUtils.StringToUTF8Bytes(conflictPath.ToString()).Length > 767)
                {
                    // restart clean
                    conflictPath.Remove(0, conflictPath.Length);
                    conflictPath.Append(parent);
                    conflictPath.Append(Path.DirectorySeparatorChar);
                    conflictPath.Append(sn % 10);

                    // replace the first character of the name with a digit
                    if (name.Length > 0)
                    {
                        // The digit replaces the name's first character, so the name length stays
                        // the same. For an empty name, the extension's first character is replaced
                        // instead.
                        conflictPath.Append(name.Substring(1));
                        conflictPath.Append(ext);
                    }
                    else
                    {
                        // name length == 0, likely extension had long length >= 254
                        conflictPath.Append(ext.Substring(1));
                    }
                }

                var absLocalPath = conflictPath.ToString();
                // Only the local disk is checked for an existing entry, not the server or the
                // snapshot.
                if (!IOUtils.Exists(absLocalPath))
                {
                    return RenleniaPath.FromAbsolutePath(path.Sandbox, absLocalPath);
                }
                else
                {
                    // Clears the builder because every try appends from the parent again.
                    conflictPath.Remove(0, conflictPath.Length);
                    trial++;
                    sn++;
                }
            }

            // cannot find legal name
            throw new ApplicationException("Cannot find legal new name for" + path);
        }

        /// <summary>
        /// Matched in IsNameInvalid by exact, case-sensitive equality against a whole segment. So
        /// "com1" gets NotAcceptableByServer, while "COM1" falls through to the reserved-name check
        /// and gets WindowsReservedNames.
        /// </summary>
        private static readonly string[] PartialMatchNames =
        {
            "com1",
            "com2",
            "com3",
            "com4",
            "com5",
            "com6",
            "~$"
        };

        /// <summary>
        /// A name-only check with no disk access. Every segment is scanned, and the first wiped
        /// name, exact ".DS_Store" or "._" prefix decides the reason.
        /// </summary>
        private static bool IsGarbagePath(RenleniaPath path,
            out SyncErrorReason syncErrorReason)
        {
            syncErrorReason = SyncErrorReason.Unknown;

            var names = path.SplitRenleniaPath();

            foreach (var name in names)
            {
                if (RemoteWipeHelper.IsWiped(name))
                {
                    syncErrorReason = SyncErrorReason.RemoteWipedFile;
                    return true;
                }

                if (name.Equals(".DS_Store"))
                {
                    // a DS_Store file!
                    syncErrorReason = SyncErrorReason.TempFile;
                    return true;
                }

                if (name.StartsWith("._"))
                {
                    // a hidden metadata file on Mac
                    syncErrorReason = SyncErrorReason.TempFile;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits on both separators and removes empty entries, so a doubled or trailing separator
        /// adds no empty segment and str[str.Length - 1] cannot be read on an empty string. Each
        /// segment is checked in order: trailing space or period, exact partial names, then
        /// reserved device names. The first hit returns.
        /// </summary>
        public static bool IsNameInvalid(string path,
            out SyncErrorReason syncErrorReason)
        {
            syncErrorReason = SyncErrorReason.Unknown;

            var names = path.Split(
                new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < names.Length; i++)
            {
                var str = names[i];
                var c = str[str.Length - 1];
                if (c == ' ' || c == '.')
                {
                    syncErrorReason = SyncErrorReason.NameEndsWithSpaceOrPeriod;
                    if (Logger.IsDebugEnabled) Logger.Debug(path + " contains garbage name");

                    return true;
                }

                // 以下路径无法在同步时创建, (官方客户端也无法创建, 但可以同步)
                if (PartialMatchNames.Any(s =>
                        str.Equals(s, StringComparison.Ordinal)))
                {
                    syncErrorReason = SyncErrorReason.NotAcceptableByServer;
                    Logger.Info("Skip sync a garbage name: " + path);
                    return true;
                }

                // Part before the first '.', with trailing whitespace removed. For example,
                // "con.txt" and "aux .log" reduce to "con" and "aux", which are then compared in
                // upper case.
                var tmp = str.Split(new[] { '.' })[0].TrimEnd();
                if (tmp.Length == 3)
                {
                    // 以下名称是windows的保留名称
                    var res = tmp.ToUpperInvariant();
                    if (res.Equals("CON") || res.Equals("PRN") || res.Equals("AUX") ||
                        res.Equals("NUL"))
                    {
                        syncErrorReason = SyncErrorReason.WindowsReservedNames;
                        if (Logger.IsDebugEnabled) Logger.Debug(path + " contains reserved name");
                        return true;
                    }
                }

                // Four-letter stems such as "LPT1" or "com0" match because any final digit 0–9
                // counts. "COM10" (five letters) and "LPTA" (no final digit) do not match.
                if (tmp.Length == 4)
                {
                    var res = tmp.ToUpperInvariant();
                    if (res.StartsWith("LPT") || res.StartsWith("COM"))
                    {
                        c = res[res.Length - 1];
                        if (c >= '0' && c <= '9')
                        {
                            syncErrorReason = SyncErrorReason.WindowsReservedNames;
                            if (Logger.IsDebugEnabled)
                                Logger.Debug(path + " contains reserved name");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool IsGarbageFSObject(RenleniaPath path)
        {
            SyncErrorReason _;
            return IsGarbageFSObject(path, out _);
        }

        /// <summary>
        /// Runs the name-segment checks first and only then the disk check. The second call
        /// overwrites the reason set by the first.
        /// </summary>
        public static bool IsGarbageFSObject(RenleniaPath path,
            out SyncErrorReason syncErrorReason)
        {
            if (IsGarbagePath(path, out syncErrorReason)) return true;

            return IsGarbageFSObject(path.ToAbsolutePath(), out syncErrorReason);
        }

        public static bool IsGarbageFSObject(string absPath)
        {
            SyncErrorReason _;
            return IsGarbageFSObject(absPath, out _);
        }

        /// <summary>
        /// Only files that File.Exists reports get any rule applied. The reason is preset to
        /// TempFile, so every true result reports TempFile except the hidden-attribute case.
        /// </summary>
        private static bool IsGarbageFSObject(string absPath,
            out SyncErrorReason syncErrorReason)
        {
            syncErrorReason = SyncErrorReason.Unknown;

            try
            {
                if (File.Exists(absPath))
                {
                    syncErrorReason = SyncErrorReason.TempFile;

                    var extension = Path.GetExtension(absPath);
                    // Compared before lower-casing, so this case-sensitive match is checked ahead
                    // of every rule below.
                    if (extension.Equals(".nstmp")) return true;

                    // filename check
                    extension = extension.ToLowerInvariant();
                    // ".tmp" is checked before the white list, so white-listing cannot rescue it.
                    // Every later rule, including the hidden check, is skipped for white-listed
                    // extensions.
                    if (extension.Equals(".tmp")) return true;

                    // if the file is in white list, then we do not think it is a garbage file at all
                    if (CustomExtRulesManager.Instance.WhiteList.Contains(extension))
                        return false;

                    var fileName = Path.GetFileName(absPath);
                    if (fileName != null && fileName.StartsWith("~$")) return true;

                    // 客户端产生的临时文件
                    if (extension.Equals(".nssave") || extension.Equals(".nsdownload") ||
                        extension.Equals(".nsconflict") || extension.Equals(".nsfetch"))
                        return true;
                    // Mac OSX 没写入完文件会创建一个.DS_Store, 但是完成后又会更新该文件...因此该文件产生的sync dirty事件基本上可以忽略
                    if (extension.Equals(".ds_store")) return true;

                    // office/wps temp file
                    if (extension.Equals(".wbk") || extension.Equals(".asd"))
                        return true;

                    // we don't sync backup files created by EndNote
                    if (extension.Equals(".ebk")) return true;
                    
                    // we don't sync damaged .onenote files
                    if (extension.Equals(".onetoc2")) return true;

                    // Runs last, so a hidden file is reported as HiddenFile only when no extension
                    // or name rule matched first.
                    if ((File.GetAttributes(absPath) & FileAttributes.Hidden) ==
                        FileAttributes.Hidden)
                    {
                        syncErrorReason = SyncErrorReason.HiddenFile;
                        return true;
                    }
                }
            }
            catch (IOException e)
            {
                // IO and access errors are only logged at debug level, and the method then returns
                // false.
                if (Logger.IsDebugEnabled)
                    Logger.Debug(
                        $"Exception encountered while processing check-garbage-file routine {absPath}",
                        e);
            }
            catch (UnauthorizedAccessException e)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug(
                        $"Exception encountered while processing check-garbage-file routine {absPath}",
                        e);
            }

            return false;
        }

        /// <summary>
        /// Applies the "~$" prefix and temp-extension rules to the name alone, without checking the
        /// disk. Null or empty input fails the precondition.
        /// </summary>
        public static bool IsDocumentEditTempFile(string absPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "absPath cannot be empty");
            var fileName = Path.GetFileName(absPath);
            var extension = Path.GetExtension(absPath);
            // filename check
            extension = extension.ToLowerInvariant();

            if (fileName != null && fileName.StartsWith("~$")) return true;

            // 客户端产生的临时文件
            if (extension.Equals(".nssave") ||
                extension.Equals(".nsdownload") ||
                extension.Equals(".nsconflict") || extension.Equals(".nsfetch"))
                return true;

            // office/wps temp file
            if (extension.Equals(".wbk") || extension.Equals(".asd"))
                return true;

            return false;
        }

        /// <summary>
        ///     检查扩展名或父目录是否在黑名单内
        /// </summary>
        private static bool IsIgnoredByExtRule(RenleniaPath nsPath)
        {
            // The extension is lower-cased before the black-list lookup. A path matching either
            // the black list or an ignored folder is ignored.
            var suffix = nsPath.GetExtension().ToLowerInvariant();
            return CustomExtRulesManager.Instance.BlackList.Contains(suffix) ||
                IsIgnoredByPathRule(nsPath);
        }

        /// <summary>
        ///     检查父目录是否在黑名单内
        /// </summary>
        private static bool IsIgnoredByPathRule(RenleniaPath nsPath)
        {
            // Each ignored path is compared case-insensitively with the absolute local path.
            // Because IsAncestorOf also accepts equality, the ignored folder itself is ignored
            // too.
            var absPath = nsPath.ToAbsolutePath();
            foreach (var ancestor in CustomExtRulesManager.Instance.IgnoredPaths)
                if (IsAncestorOf(ancestor, absPath, false))
                    return true;
            return false;
        }


        public static bool IsIgnoredByExtRule(DownstreamObjectCommand command)
            => IsIgnoredByExtRule(command.RenleniaPath);

        /// <summary>
        /// Runs the standard checks first. Then a plugin, if the context has one, can veto the
        /// path, which is reported as TempFile. A null plugin makes the comparison false.
        /// </summary>
        public static bool IsIgnoredFSObject(NSSandboxContext cxt,
            RenleniaPath nsPath,
            out SyncErrorReason syncErrorReason)
        {
            if (IsIgnoredFSObject(nsPath, out syncErrorReason)) return true;

            if (cxt.Plugin?.ShouldNotSync(nsPath) == true)
            {
                syncErrorReason = SyncErrorReason.TempFile;
                return true;
            }

            return false;
        }

        public static bool IsIgnoredFSObject(RenleniaPath nsPath)
        {
            SyncErrorReason _;
            return IsIgnoredFSObject(nsPath, out _);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets the reason. Cheap string checks
        /// come before the file-size and disk-attribute checks.
        /// </summary>
        public static bool IsIgnoredFSObject(RenleniaPath nsPath,
            out SyncErrorReason syncErrorReason)
        {
            if (!nsPath.IsServerAcceptable())
            {
                syncErrorReason =
                    SyncErrorReason.NotAcceptableByServer; // 文件名不符合标准服务器不接受，跳过
                return true;
            }

            var absLocalPath = nsPath.ToAbsolutePath();
            if (absLocalPath.Length > RenleniaPath.MAX_LONG_PATH_LENGTH)
            {
                syncErrorReason = SyncErrorReason.PathExtremelyLong;
                return true;
            }

            // Scans only the part after the sandbox root, skipping separators, so characters in
            // the sandbox's own location are never rejected.
            for (var i = nsPath.Sandbox.LocalAbsPath.Length; i < absLocalPath.Length; i++)
            {
                var c = absLocalPath[i];
                if (c == Path.DirectorySeparatorChar) continue;
                if (!RenleniaPath.IsAllowedNameChar(c))
                {
                    syncErrorReason = SyncErrorReason.IllegalCharactersInPath;
                    return true;
                }
            }

            if (IsIgnoredByExtRule(nsPath))
            {
                syncErrorReason = SyncErrorReason.IgnoredByUserRules;
                return true;
            }

            if (IsTargetFileTooLarge(absLocalPath))
            {
                syncErrorReason = SyncErrorReason.ExceedSingleFileSizeLimit;
                return true;
            }

            if (IsGarbageFSObject(nsPath, out syncErrorReason)) return true;

            return false;
        }

        /// <summary>
        /// Strictly greater than the configured MaxFileSize, so a file of exactly that size is
        /// allowed.
        /// </summary>
        public static bool IsTargetFileTooLarge(string absPath) =>
            IOUtils.GetFileSize(absPath) >
            UserSession.GetConfiguration().MaxFileSize;

        /// <summary>
        /// Only the exact string "/" counts as root. An empty string does not.
        /// </summary>
        public static bool IsRootPath(string nsPath) => nsPath.Equals("/");

        /// <summary>
        /// Examples: "/a/b" gives "/a", "/a" gives "/" (slash at index 0), and root gives null. A
        /// string with no '/' throws.
        /// </summary>
        public static string GetParent(string nsPath)
        {
            if (IsRootPath(nsPath)) return null;
            var index = nsPath.LastIndexOf('/');
            if (index == -1)
                throw new ApplicationException(nsPath + " is not in RenleniaPath format");
            return index == 0 ? "/" : nsPath.Substring(0, index);
        }

        /// <summary>
        /// Examples: "/a/b" gives "b" and root gives null. A string ending with '/' or containing
        /// no '/' throws.
        /// </summary>
        public static string GetName(string nsPath)
        {
            if (IsRootPath(nsPath)) return null;
            var index = nsPath.LastIndexOf('/');
            if (index == -1 || index == nsPath.Length - 1)
                throw new ApplicationException(nsPath + " is not in RenleniaPath format");
            return nsPath.Substring(index + 1);
        }

        /// <summary>
        /// Root is an ancestor of everything, and equal strings count as ancestors. Otherwise the
        /// ancestor must be a prefix followed by a separator: "/ab" is an ancestor of "/ab/c" but
        /// not of "/abc/d". '/' and both platform separators are accepted, so the method works on
        /// server and local forms.
        /// </summary>
        public static bool IsAncestorOf(string ancestor, string descendant,
            bool caseSensitive)
        {
            var stringComparison =
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (IsRootPath(ancestor)) return true;
            if (ancestor.Length > descendant.Length) return false;
            if (ancestor.Length == descendant.Length)
                return ancestor.Equals(descendant, stringComparison);

            var first = descendant.StartsWith(ancestor, stringComparison);
            var lastChar = descendant[ancestor.Length];
            var second = lastChar == '/' || lastChar == Path.DirectorySeparatorChar ||
                lastChar == Path.AltDirectorySeparatorChar;
            return first && second;
        }

        /// <summary>
        /// Server paths are compared case-sensitively.
        /// </summary>
        public static bool IsAncestorOfByServerOrder(string ancestor, string descendant)
            => IsAncestorOf(ancestor, descendant, true);

        /// <summary>
        ///     NOTE: This routine only checks paths for the /__ROOT__/dirs/files form
        /// </summary>
        public static bool IsServerAcceptable(string nsPath)
        {
            // Examples for the 767-byte UTF-8 limit: 767 ASCII characters pass and 768 fail. A
            // character encoded in 3 bytes allows 255 such characters (765 bytes), but not 256.
            if (!RenleniaPath.SERVER_ACCEPT_PATH_PATTERN.IsMatch(nsPath)) return false;

            if (ToRenleniaPathUTF8Bytes(nsPath).Length > 767) return false;

            return true;
        }

        public static byte[] ToRenleniaPathUTF8Bytes(string nsPath) =>
            StringUtils.StringToUTF8Bytes(nsPath);

        /// <summary>
        /// Returns the caps of the first entry, in list order, whose path is an ancestor of nsPath,
        /// so the order of perms decides which rule wins. Throws when no entry matches.
        /// </summary>
        public static Renlenia.Common.SandboxACL.Caps GetPathCaps(string nsPath,
            IList<CapsOnPathBean> perms)
        {
            foreach (var item in perms)
                if (IsAncestorOfByServerOrder(item.Path, nsPath))
                    return item.Caps;
            throw new ApplicationException("Unreachable path: " + perms);
        }

        /// <summary>
        /// Returns null when no registered sandbox context owns the absolute local path.
        /// </summary>
        public static RenleniaPath GetRenleniaPathFromAbsolutePath(string absLocalPath)
        {
            var sandbox = Downstream.SandboxRegistry.SandboxRegistry.Instance.FindContextByPath(absLocalPath);
            if (sandbox == null) return null;
            return RenleniaPath.FromAbsolutePath(sandbox.Name, absLocalPath);
        }

        #region 去除冲突引起重复上传/下载

        /// <summary>
        ///     获取后缀名
        /// </summary>
        private static string GetConflictSuffix(EConflictType type)
        {
            // Maps each conflict type to its resource suffix. Any other enum value throws
            // ArgumentException.
            string suffix;
            switch (type)
            {
                case EConflictType.CASE_CONFLICT:
                    suffix = StringResources.RENLENIA_PATH_CASECONFLICT_SUFFIX;
                    break;
                case EConflictType.CONTENT_CONFLICT:
                    suffix = StringResources.RENLENIA_PATH_CONFLICT_SUFFIX;
                    break;
                default:
                    throw new ArgumentException(
                        "GetConflictSuffix(): Undefined EConflictType: " + type);
            }

            return suffix;
        }

        /// <summary>
        ///     判断path是否已经处于type的模式下
        /// </summary>
        private static bool AlreadyInConflict(RenleniaPath path, EConflictType type)
        {
            if (type == EConflictType.CONTENT_CONFLICT)
                return false;

            var conflictSuffix = GetConflictSuffix(type);

            var count = StringUtils.CountMatches(path.ToRenleniaPath(), conflictSuffix);
            return count >= 2;
        }

        #endregion 去除冲突引起重复上传/下载

        /// <summary>
        ///     获取已经存在本地快照库的path祖先path
        ///     如果存在, 则返回祖先path
        ///     否则, 返回path
        /// </summary>
        public static RenleniaPath MapAncestorPath(RenleniaPath path)
        {
            var nsPath = Preconditions.CheckNotNull(path);
            Preconditions.CheckArgument(!path.IsRoot, "RootPath cannnot have parent");

            var parent = path.GetParent();
            while (!parent.IsRoot)
            {
                var parentObject = RenleniaObjectDAO.GetObject(parent);
                if (parentObject != null)
                {
                    var suffix = path.ToRenleniaPath()
                        .Substring(parent.ToRenleniaPath().Length);
                    return RenleniaPath.FromRenleniaPath(path.Sandbox,
                        parentObject.NsPath.ToRenleniaPath() + suffix);
                }

                parent = parent.GetParent();
            }

            return path;
        }

        /// <summary>
        ///     是否有程序正在读写此renlenia file
        /// </summary>
        /// <param name="path">nutsotre_path</param>
        /// <returns>is in use</returns>
        public static bool IsFileInUse(RenleniaPath path) =>
            IOUtils.IsFileInUse(path.ToAbsolutePath());
    }
}
