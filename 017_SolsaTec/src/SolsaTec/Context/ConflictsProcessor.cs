/*
 * Maps conflict copies of files and directories back to the paths they were copies of, and cleans
 * them up. A name counts as a conflict copy when it contains one of the ConflictSymbols, and the
 * part before the last occurrence of that symbol is the original name. MergeDirectories applies
 * those mappings recursively to move a conflict tree's contents into the original tree.
 * FilterConflictDirs trims a set of conflict directories down to the outermost ones.
 * SendItemToRecycleBin, which RemoveDirsToRecycleBin calls for each directory, moves leftovers to
 * the recycle bin.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Properties;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Context {
    public class ConflictsProcessor {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConflictsProcessor));

        /// <summary>
        /// GetOriginalFilePath treats names ending with this suffix, compared ignoring case, as the
        /// newer conflict style, where the whole file name, extension included, comes before the
        /// conflict marker.
        /// </summary>
        private const string conflictStyleSuffix = "_win8.1";

        public const string ConflictHowToUrl = "http://help.vendor.example/?p=1129";

        /// <summary>
        /// Symbols are checked in list order, and the first one a name contains decides where the
        /// name is cut, even if a later symbol also occurs.
        /// </summary>
        public static readonly List<string> ConflictSymbols = new List<string>
        {
            GlobalStrings.Conflict_Conflict_1,
            GlobalStrings.Conflict_Conflict_2,
            GlobalStrings.Conflict_Conflict_3,
        };

        public ConflictsProcessor()
        {
        }

        /// <summary>
        /// 返回冲突文件对应的原始文件路径
        /// </summary>
        public static string GetOriginalFilePath(string conflictFilePath)
        {
            // Example with marker S: for dir\reportS2.docx the name without extension is reportS2,
            // the cut gives report, and the result is dir\report.docx. For the new style,
            // dir\a.txtS1_win8.1 keeps its whole name, is cut to a.txt, and no extension is added
            // back.
            var isNewConflictStyle = conflictFilePath.EndsWith(conflictStyleSuffix, StringComparison.OrdinalIgnoreCase);
            var fileName = isNewConflictStyle ? Path.GetFileName(conflictFilePath) : Path.GetFileNameWithoutExtension(conflictFilePath);
            foreach (var symbol in ConflictSymbols)
            {
                if (fileName.Contains(symbol))
                {
                    string extensionName;
                    if ((isNewConflictStyle))
                    {
                        extensionName = string.Empty;
                    }
                    else
                    {
                        extensionName = Path.GetExtension(conflictFilePath);
                    }
                    var dirPath = Path.GetDirectoryName(conflictFilePath);
                    // LastIndexOf keeps any earlier occurrence of the symbol as part of the name;
                    // only the last occurrence and everything after it, suffix included, are
                    // dropped.
                    var newFileName = fileName.Substring(0, fileName.LastIndexOf(symbol, StringComparison.Ordinal));
                    return Path.Combine(dirPath, newFileName + extensionName);
                }
            }
            // A name with no symbol is returned unchanged, so callers can pass any path.
            return conflictFilePath;
        }

        /// <summary>
        /// 返回冲突目录对应的原始目录路径
        /// </summary>
        public static string GetOriginalDirPath(string conflictDirPath)
        {
            var dirName = Path.GetFileName(conflictDirPath);
            // Without a last segment name there is nothing to strip, so the input is returned as
            // is.
            if (string.IsNullOrEmpty(dirName))
            {
                return conflictDirPath;
            }
            foreach (var symbol in ConflictSymbols)
            {
                if (dirName.Contains(symbol))
                {
                    var dirPath = Path.GetDirectoryName(conflictDirPath);
                    var newDirName = dirName.Substring(0, dirName.LastIndexOf(symbol, StringComparison.Ordinal));
                    return Path.Combine(dirPath, newDirName);
                }
            }
            return conflictDirPath;
        }

        /// <summary>
        /// Reduces the dictionary to the outermost conflict directories: after the keys are sorted,
        /// each key removes every later key that equals it ignoring case or lies beneath it.
        /// Example: with C:\a, C:\a\b and C:\ab, C:\a\b is removed because the character after the
        /// C:\a prefix is the separator, while C:\ab stays. Removed keys remain in the local list
        /// and still act as roots, which only removes paths already under their own parent.
        /// </summary>
        public static void FilterConflictDirs(ConcurrentDictionary<string, ConflictDirEntry> conflictDirDict)
        {
            // The loops work on a snapshot of the keys, so TryRemove on the dictionary does not
            // disturb them.
            var keys = new List<string>(conflictDirDict.Keys);
            keys.Sort();
            for (int i = 0; i < keys.Count - 1; ++i)
            {
                var rootDir = keys[i];
                if (string.IsNullOrEmpty(rootDir))
                {
                    continue;
                }
                for (int j = i + 1; j < keys.Count; ++j)
                {
                    var nestedDir = keys[j];
                    if (string.IsNullOrEmpty(nestedDir))
                    {
                        continue;
                    }
                    if (nestedDir.Length < rootDir.Length)
                    {
                        continue;
                    }
                    if (nestedDir.Length == rootDir.Length)
                    {
                        if (!nestedDir.Equals(rootDir, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        conflictDirDict.TryRemove(nestedDir, out var entry1);
                        continue;
                    }
                    if (!nestedDir.StartsWith(rootDir, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    if (nestedDir[rootDir.Length] != Path.DirectorySeparatorChar)
                    {
                        continue;
                    }
                    conflictDirDict.TryRemove(nestedDir, out var entry2);
                }
            }
        }

        /// <summary>
        /// 目标目录中已存在的文件不会被从sourceDir移动过去
        /// </summary>
        public static void MergeDirectories(string sourceDir, string targetDir)
        {
            // Works depth first: each subdirectory is mapped to its original name, created in the
            // target if absent, and merged recursively before the files at this level are moved. A
            // file whose original name already exists in the target stays in sourceDir, so the
            // source may not be empty afterwards.
            var dirs = Directory.EnumerateDirectories(sourceDir);
            var files = Directory.EnumerateFiles(sourceDir);
            foreach (var dir in dirs)
            {
                // Reparse points that have a target are skipped, so links are neither followed nor
                // merged.
                if (NTFSUtils.IsReparsePointWithTarget(new DirectoryInfo(dir)))
                {
                    continue;
                }
                // A conflict subdirectory such as xS1 merges into the target's x, joining any
                // plain subdirectory of the same name.
                var targetDirName = Path.GetFileName(GetOriginalDirPath(dir));
                var targetNestedDir = Path.Combine(targetDir, targetDirName);
                if (!Directory.Exists(targetNestedDir))
                {
                    Directory.CreateDirectory(targetNestedDir);
                }
                MergeDirectories(dir, targetNestedDir);
            }
            foreach (var file in files)
            {
                var targetFileName = Path.GetFileName(GetOriginalFilePath(file));
                var targetFilePath = Path.Combine(targetDir, targetFileName);
                if (!File.Exists(targetFilePath))
                {
                    File.Move(file, targetFilePath);
                }
            }
        }

        /// <summary>
        /// Only existing directories are sent. The result of each send is discarded, so a failure
        /// shows up only as the warning SendItemToRecycleBin logs when it throws.
        /// </summary>
        public static void RemoveDirsToRecycleBin(List<string> dirs)
        {
            foreach (var dir in dirs)
            {
                if (Directory.Exists(dir))
                {
                    var ret = SendItemToRecycleBin(dir);
                }
            }
        }

        /// <summary>
        /// Returns true for a null or empty path, false when nothing exists at the path or the
        /// shell call throws, and otherwise whatever Shell32Utils.SendToRecycleBinSilently reports.
        /// </summary>
        public static bool SendItemToRecycleBin(string itemPath)
        {
            if (string.IsNullOrEmpty(itemPath))
            {
                return true;
            }

            try
            {
                if (!File.Exists(itemPath) && !Directory.Exists(itemPath))
                {
                    return false;
                }
                var ret = Shell32Utils.SendToRecycleBinSilently(itemPath);
                return ret;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers see only false.
                _logger.Warn("send item to recycle bin failed: " + itemPath + ", try remove it from disk directly", e);
                return false;
            }
        }
    }
}
