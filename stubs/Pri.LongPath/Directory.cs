// Stand-in for the unserved Pri.LongPath package: Directory hands on to System.IO.Directory.
using System;
using System.Collections.Generic;
using System.IO;

namespace Pri.LongPath
{
    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(path);
        public static DirectoryInfo CreateDirectory(string path) => new DirectoryInfo(System.IO.Directory.CreateDirectory(path));
        public static void Delete(string path) => System.IO.Directory.Delete(path);
        public static void Delete(string path, bool recursive) => System.IO.Directory.Delete(path, recursive);
        public static void Move(string sourceDirName, string destDirName) => System.IO.Directory.Move(sourceDirName, destDirName);
        public static string[] GetDirectories(string path) => System.IO.Directory.GetDirectories(path);
        public static string[] GetDirectories(string path, string searchPattern, SearchOption searchOption) => System.IO.Directory.GetDirectories(path, searchPattern, searchOption);
        public static string[] GetFiles(string path) => System.IO.Directory.GetFiles(path);
        public static string[] GetFiles(string path, string searchPattern) => System.IO.Directory.GetFiles(path, searchPattern);
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => System.IO.Directory.GetFiles(path, searchPattern, searchOption);
        public static string[] GetFileSystemEntries(string path) => System.IO.Directory.GetFileSystemEntries(path);
        public static IEnumerable<string> EnumerateFiles(string path) => System.IO.Directory.EnumerateFiles(path);
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) => System.IO.Directory.EnumerateFiles(path, searchPattern, searchOption);
        public static IEnumerable<string> EnumerateDirectories(string path) => System.IO.Directory.EnumerateDirectories(path);
        public static IEnumerable<string> EnumerateDirectories(string path, string searchPattern) => System.IO.Directory.EnumerateDirectories(path, searchPattern);
        public static IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption) => System.IO.Directory.EnumerateDirectories(path, searchPattern, searchOption);
        public static IEnumerable<string> EnumerateFileSystemEntries(string path) => System.IO.Directory.EnumerateFileSystemEntries(path);
        public static IEnumerable<string> EnumerateFileSystemEntries(string path, string searchPattern) => System.IO.Directory.EnumerateFileSystemEntries(path, searchPattern);
        public static DirectoryInfo GetParent(string path)
        {
            System.IO.DirectoryInfo parent = System.IO.Directory.GetParent(path);
            return parent == null ? null : new DirectoryInfo(parent);
        }
        public static DateTime GetLastWriteTimeUtc(string path) => System.IO.Directory.GetLastWriteTimeUtc(path);
        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc) => System.IO.Directory.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
    }
}
