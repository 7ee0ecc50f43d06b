// Stand-in for the unserved Pri.LongPath package: Path hands on to System.IO.Path.
namespace Pri.LongPath
{
    public static class Path
    {
        public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
        public static readonly char AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
        public static readonly char VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;

        public static string Combine(string path1, string path2) => System.IO.Path.Combine(path1, path2);
        public static string Combine(params string[] paths) => System.IO.Path.Combine(paths);
        public static string GetFileName(string path) => System.IO.Path.GetFileName(path);
        public static string GetFileNameWithoutExtension(string path) => System.IO.Path.GetFileNameWithoutExtension(path);
        public static string GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(path);
        public static string GetExtension(string path) => System.IO.Path.GetExtension(path);
        public static bool IsPathRooted(string path) => System.IO.Path.IsPathRooted(path);
        public static string GetRandomFileName() => System.IO.Path.GetRandomFileName();
        public static string GetPathRoot(string path) => System.IO.Path.GetPathRoot(path);
        public static string GetFullPath(string path) => System.IO.Path.GetFullPath(path);
        public static string GetTempPath() => System.IO.Path.GetTempPath();
        public static string GetTempFileName() => System.IO.Path.GetTempFileName();
        public static char[] GetInvalidFileNameChars() => System.IO.Path.GetInvalidFileNameChars();
    }
}
