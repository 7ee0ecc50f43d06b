// Stand-in for the unserved Pri.LongPath package: File hands on to System.IO.File.
using System;
using System.IO;

namespace Pri.LongPath
{
    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);
        public static FileAttributes GetAttributes(string path) => System.IO.File.GetAttributes(path);
        public static FileStream OpenRead(string path) => System.IO.File.OpenRead(path);
        public static FileStream OpenWrite(string path) => System.IO.File.OpenWrite(path);
        public static FileStream Open(string path, FileMode mode, FileAccess access) => System.IO.File.Open(path, mode, access);
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => System.IO.File.Open(path, mode, access, share);
        public static FileStream Create(string path) => System.IO.File.Create(path);
        public static FileStream Create(string path, int bufferSize, FileOptions options) => System.IO.File.Create(path, bufferSize, options);
        public static void Move(string sourceFileName, string destFileName) => System.IO.File.Move(sourceFileName, destFileName);
        public static void Delete(string path) => System.IO.File.Delete(path);
        public static void Copy(string sourceFileName, string destFileName) => System.IO.File.Copy(sourceFileName, destFileName);
        public static void Copy(string sourceFileName, string destFileName, bool overwrite) => System.IO.File.Copy(sourceFileName, destFileName, overwrite);
        public static void WriteAllText(string path, string contents) => System.IO.File.WriteAllText(path, contents);
        public static void WriteAllText(string path, string contents, System.Text.Encoding encoding) => System.IO.File.WriteAllText(path, contents, encoding);
        public static string ReadAllText(string path) => System.IO.File.ReadAllText(path);
        public static string ReadAllText(string path, System.Text.Encoding encoding) => System.IO.File.ReadAllText(path, encoding);
        public static byte[] ReadAllBytes(string path) => System.IO.File.ReadAllBytes(path);
        public static void WriteAllBytes(string path, byte[] bytes) => System.IO.File.WriteAllBytes(path, bytes);
        public static string[] ReadAllLines(string path) => System.IO.File.ReadAllLines(path);
        public static DateTime GetLastWriteTime(string path) => System.IO.File.GetLastWriteTime(path);
        public static DateTime GetLastWriteTimeUtc(string path) => System.IO.File.GetLastWriteTimeUtc(path);
        public static DateTime GetLastAccessTimeUtc(string path) => System.IO.File.GetLastAccessTimeUtc(path);
        public static void SetLastWriteTime(string path, DateTime lastWriteTime) => System.IO.File.SetLastWriteTime(path, lastWriteTime);
        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc) => System.IO.File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
        public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc) => System.IO.File.SetCreationTimeUtc(path, creationTimeUtc);
        public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc) => System.IO.File.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
    }
}
