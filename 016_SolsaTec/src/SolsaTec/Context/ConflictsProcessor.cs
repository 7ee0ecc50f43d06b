/*
 * Finds sync conflict copies of files and folders by marker substrings in their names, maps each
 * copy back to the path of the original it shadows, and merges or discards conflicted folders.
 * GroupConflictFiles and GroupConflictFolders fill caller-owned dictionaries keyed by original
 * path. FilterConflictDirs then prunes folder keys that lie under another key. MergeDirectories
 * moves a conflicted tree's contents into its original without overwriting anything. The
 * recycle-bin helpers remove leftovers and fall back to a permanent delete when the path is too
 * long.
 */
using System;
using log4net;
using System.Collections.Generic;
using SolsaTec.Common;
using Microsoft.VisualBasic.FileIO;
using SyvoNor.Utils;
using SolsaTec.Context;
using Pri.LongPath;
using FileInfo = Pri.LongPath.FileInfo;

namespace SolsaTec.Context
{
    public class ConflictsProcessor
    {
        public const string ConflictHowToUrl = "http://help.example/?p=1129";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ConflictsProcessor));
        /// <summary>
        /// Markers are tried in list order, and the first one found in a name decides where the
        /// name is cut; the Contains checks are ordinal and case-sensitive, which is why two
        /// spellings differing only in case are listed.
        /// </summary>
        public static readonly List<string> ConflictSymbols;

        static ConflictsProcessor()
        {
            var cht = new List<string>();
            cht.Add("[conflicted copy ");
            cht.Add("[Conflicted Copy ");
            cht.Add("[Conflict] ");
            ConflictSymbols = cht;
        }

        /// <summary>
        /// Scans only the top level of folder, once per marker, with a wildcard pattern, so a file
        /// carrying several markers is found more than once; the ContainsKey check keeps one entry
        /// per original path, and entries already in the dictionary from earlier calls are left as
        /// they are.
        /// </summary>
        public static void GroupConflictFiles(string folder, Dictionary<string, ConflictFileEntry> conflictFileDict)
        {
            foreach (var symbol in ConflictSymbols)
            {
                var contains_symbol = "*" + symbol + "*";
                var conflictedFiles = Directory.GetFiles(folder, contains_symbol, System.IO.SearchOption.TopDirectoryOnly);

                foreach (var conflictedFile in conflictedFiles)
                {
                    var originalFilePath = GetOriginalFilePath(conflictedFile);
                    if (conflictFileDict.ContainsKey(originalFilePath))
                    {
                        continue;
                    }

                    var cfe = new ConflictFileEntry(originalFilePath);
                    conflictFileDict.Add(originalFilePath, cfe);
                }
            }
        }

        /// <summary>
        /// transform: '/a/b/c[conflicitd copy]000.txt' => '/a/b/c.txt'
        /// </summary>
        /// <param name="conflictFilePath"> the conflict file path </param>
        /// <returns> the orginal file path </returns>
        public static string GetOriginalFilePath(string conflictFilePath)
        {
            // Example: "C:\d\c[conflicted copy 1].txt" has the name "c[conflicted copy 1]", which
            // is cut before the last occurrence of the marker to give "c"; that is rejoined with
            // ".txt" and the parent to give "C:\d\c.txt". A name without any marker is returned
            // unchanged.
            var fnnoe = Path.GetFileNameWithoutExtension(conflictFilePath);
            foreach (var symbol in ConflictSymbols)
            {
                if (fnnoe.Contains(symbol))
                {
                    var ext = Path.GetExtension(conflictFilePath);
                    var parent = Path.GetDirectoryName(conflictFilePath);
                    var fname = fnnoe.Substring(0, fnnoe.LastIndexOf(symbol));
                    return Path.Combine(parent, fname + ext);
                }
            }
            return conflictFilePath;
        }

        /// <summary>
        /// group all the conflict directories
        /// </summary>
        public static void GroupConflictFolders(string currentDir, Dictionary<string, ConflictDirEntry> conflictDirDict)
        {
            foreach (var symbol in ConflictSymbols)
            {
                var contains_symbol = "*" + symbol + "*";
                var conflictedDirs = Directory.GetDirectories(currentDir, contains_symbol, System.IO.SearchOption.TopDirectoryOnly);

                foreach (var cd in conflictedDirs)
                {
                    var originalDirPath = GetOriginalDirPath(cd);
                    if (conflictDirDict.ContainsKey(originalDirPath))
                    {
                        continue;
                    }

                    var cde = new ConflictDirEntry(originalDirPath);
                    conflictDirDict.Add(originalDirPath, cde);
                }
            }
        }

        public static string GetOriginalDirPath(string conflictDirPath)
        {
            // GetFileName is empty for a path ending in a separator, so such a path is returned
            // unchanged rather than cut.
            var full_name = Path.GetFileName(conflictDirPath);
            if (string.IsNullOrEmpty(full_name))
            {
                return conflictDirPath;
            }

            foreach (var symbol in ConflictSymbols)
            {
                if (full_name.Contains(symbol))
                {
                    var parent = Path.GetDirectoryName(conflictDirPath);
                    // Example: "C:\d\Photos[Conflict] 3" is cut to "Photos" and rejoined to give
                    // "C:\d\Photos". Unlike the file version, no extension is split off, so the
                    // whole last segment is searched.
                    var pure_name = full_name.Substring(0, full_name.LastIndexOf(symbol));
                    return Path.Combine(parent, pure_name);
                }
            }
            return conflictDirPath;
        }

        /// <summary>
        /// Only the first level dirs are need to be processed, the filter ensures higher level dirs in memory
        /// </summary>
        /// <param name="conflictDirDict"></param>
        public static void FilterConflictDirs(Dictionary<string, ConflictDirEntry> conflictDirDict)
        {
            // Works on a sorted snapshot of the keys, so removing entries from the dictionary does
            // not disturb the loop. Sorting places a path ahead of the keys that extend it, so a
            // nested key is met as keyTwo after its ancestor. A removed key stays in the snapshot
            // and can still act as keyOne, but it only removes keys that also lie under its own
            // ancestor.
            var keys = new List<string>(conflictDirDict.Keys);
            keys.Sort();

            for (int i = 0; i < keys.Count - 1; i++)
            {
                var keyOne = keys[i];
                if (string.IsNullOrEmpty(keyOne))
                {
                    continue;
                }

                for (int j = i + 1; j < keys.Count; j++)
                {
                    var keyTwo = keys[j];
                    if (string.IsNullOrEmpty(keyTwo))
                    {
                        continue;
                    }

                    if (IfDirInclude(keyOne, keyTwo))
                    {
                        conflictDirDict.Remove(keyTwo);
                    }
                }
            }
        }

        /// <summary>
        /// True when keyTwo equals keyOne ignoring case, or lies below it. Example: "C:\a" includes
        /// "C:\A" and "C:\a\b" but not "C:\ab", because the character right after the shared prefix
        /// must be a directory separator.
        /// </summary>
        private static bool IfDirInclude(string keyOne, string keyTwo)
        {
            if (keyTwo.Length < keyOne.Length)
            {
                return false;
            }

            if (keyTwo.Length == keyOne.Length)
            {
                if (keyTwo.Equals(keyOne, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return false;
            }

            if (!keyTwo.StartsWith(keyOne, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (keyTwo[keyOne.Length] != Path.DirectorySeparatorChar)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// the content of source dir is recursively moved to target dir, existing target files are kept
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="targetDir"></param>
        public static void MergeDirectories(string sourceDir, string targetDir)
        {
            // Both listings are taken before anything moves. Sub-folders are handled first. A
            // reparse point is skipped, so the merge does not follow links out of the tree. Every
            // other sub-folder is recreated in the target under its name with the marker stripped,
            // then merged recursively.
            var conflictedSubDirs = Directory.GetDirectories(sourceDir);
            var conflictedFiles = Directory.GetFiles(sourceDir);

            foreach (var cSubDir in conflictedSubDirs)
            {
                if (SyvoNor.Utils.NTFSUtils.IsReparsePoint(File.GetAttributes(cSubDir)))
                {
                    continue;
                }
                var originalDirPath = GetOriginalDirPath(cSubDir);
                string pureSubDirName = Path.GetFileName(originalDirPath);
                string targetSubDir = Path.Combine(targetDir, pureSubDirName);

                if (!Directory.Exists(targetSubDir))
                {
                    var pDI = Directory.CreateDirectory(targetSubDir);
                }
                MergeDirectories(cSubDir, targetSubDir);
            }

            foreach (var cFile in conflictedFiles)
            {
                string originalFilePath = GetOriginalFilePath(cFile);
                string fileName = Path.GetFileName(originalFilePath);
                string targetPath = Path.Combine(targetDir, fileName);
                // A file moves only when the stripped name is free in the target. Example:
                // "c[Conflict] x.txt" becomes "c.txt" and stays in the source if "c.txt" already
                // exists there.
                if (!Pri.LongPath.File.Exists(targetPath))
                {
                    Pri.LongPath.File.Move(cFile, targetPath);
                }
            }
        }


        /// <summary>
        /// Folders that no longer exist are skipped; IO failures are logged inside
        /// DeleteDirectoryToRecycleBin rather than thrown back here.
        /// </summary>
        public static void RemoveDirsToRecycleBin(List<string> dirs)
        {
            foreach (var dir in dirs)
            {
                if (Directory.Exists(dir))
                {
                    DeleteDirectoryToRecycleBin(dir);
                }
            }
        }

        /// <summary>
        /// Returns true when there is nothing to delete, meaning an empty path or a missing file;
        /// otherwise it returns the recycle-bin call's result, and any exception is logged and
        /// turned into false.
        /// </summary>
        public static bool DeleteFileToRecycleBin(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return true;
            }

            try
            {
                if (!File.Exists(filePath))
                {
                    return true;
                }

                return Shell32Utils.SendToRecycleBinSilently(filePath);
            }
            catch (Exception e)
            {
                LOG.Warn("Failed to delete file: " + filePath + ".", e);
                return false;
            }
        }

        public static void DeleteDirectoryToRecycleBin(string dirPath)
        {
            if (string.IsNullOrEmpty(dirPath))
            {
                return;
            }

            if (!Directory.Exists(dirPath))
            {
                return;
            }

            try
            {
                // The whole tree goes to the recycle bin; with UICancelOption.DoNothing, a cancel
                // by the user does not raise an exception.
                FileSystem.DeleteDirectory(dirPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.DoNothing);
            }
            catch (System.IO.PathTooLongException)
            {
                // When the path is too long for the recycle-bin call, the tree is deleted
                // permanently instead. Other IO failures are only logged and leave the folder in
                // place.
                LOG.Info("Delete dir to recycle bin failed: PathTooLongException, forcing delete: " + dirPath);
                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(dirPath));
            }
            catch (System.IO.IOException e)
            {
                LOG.Warn("Failed to delete directory: " + dirPath, e);
            }
        }
    }
}
