using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// The client's folders (install, per-machine and per-user data) and path helpers: ancestry,
    /// normalisation, unique names, volumes and sizes. Windows paths compare case-insensitively.
    /// </summary>
    public static class DirectoryUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DirectoryUtils));

        private const string RENLENIA = "Renlenia";

        public enum FilterOption
        {
            None,
            SkipReparsePoints
        }

        // Folder of the running program; the client's exe and its tools sit side by side.
        public static readonly string RENLENIA_INSTALL_DIR = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        public static readonly string USER_APP_DATA_DIR = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static readonly string APPDATA_RENLENIA_DIR = Path.Combine(USER_APP_DATA_DIR, RENLENIA);

        public static readonly string PATH_USER_HOME_DIR = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        // The icons the client keeps in the user's application data (it copies the install folder's
        // "icons" there); the shell extension, loaded in Explorer, reads the overlay icons from it.
        public static readonly string OVERLAY_ICON_FODLER = Path.Combine(APPDATA_RENLENIA_DIR, "icons");

        public static readonly string CONFIG_FILE_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "config");

        public static readonly string PATH_LOGS_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "logs");

        public static readonly string PATH_WEB_EDIT_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "webedit");

        public static readonly string RENLENIA_CUSTOMIZATIOM_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "customization");

        public static readonly string RENLENIA_CUSTOMIZATIOM_FILE = Path.Combine(RENLENIA_CUSTOMIZATIOM_DIR, "customization.zip");

        public static readonly string RENLENIA_CUSTOMIZATIOM_MANIFEST_FILE = Path.Combine(RENLENIA_CUSTOMIZATIOM_DIR, "manifest.json");

        public static readonly string RENLENIA_COMM_APP_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "apps");

        public static readonly string SHELL_NEW_DIR = Path.Combine(RENLENIA_INSTALL_DIR, "ShellNew");

        // The folders of the single-user layout: metadata under "db_", caches beside it.
        public static readonly string RENLENIA_DB_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "db_");

        public static readonly string RENLENIA_DB_FILE = Path.Combine(RENLENIA_DB_DIR, "renlenia.db");

        public static readonly string SERVER_DATA_FILE = Path.Combine(RENLENIA_DB_DIR, "server.dat");

        public static readonly string PATH_RDIFF_SIG_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "nss");

        public static readonly string PATH_DLCACHE_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "dlcache");

        private static readonly string PATH_APP_TEMP = Path.Combine(APPDATA_RENLENIA_DIR, "tmp");

        public static readonly string OUTLOOK_LOG_DIR = Path.Combine(APPDATA_RENLENIA_DIR, "_outlookaddin", "logs");

        public static readonly string PATH_SERVIVE_LOG_DIR =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), RENLENIA, "logs");

        public static readonly string PATH_SYNC_DIR_ICON_RW = Path.Combine(RENLENIA_INSTALL_DIR, "icons", "syncdir_rw.ico");

        public static readonly string PATH_SYNC_DIR_ICON_RO = Path.Combine(RENLENIA_INSTALL_DIR, "icons", "syncdir_ro.ico");

        public static readonly string PATH_SYNC_DIR_ICON_EX = Path.Combine(RENLENIA_INSTALL_DIR, "icons", "syncdir_ex.ico");

        public static readonly string PATH_SHARED_SYNC_FOLDER_ICONS = Path.Combine(RENLENIA_INSTALL_DIR, "icons", "shared_sync_folder.ico");

        public static readonly string PATH_PERSONAL_SYNC_FOLDER_ICON = Path.Combine(RENLENIA_INSTALL_DIR, "icons", "personal_sync_folder.ico");

        public static readonly string PATH_DIR_WALKER_EXE = Path.Combine(RENLENIA_INSTALL_DIR, "DirWalker.exe");

        // Start of the ids of the sync roots this client registers ("provider!sid!account").
        public const string CLOUD_STORAGE_PROVIDER_ID_PREFIX = RENLENIA + "!";

        // Process name of the badge helper (without ".exe").
        public const string APP_BADGE = "RenleniaBadge";

        private static readonly char[] SEPARATORS = { '\\', '/' };

        /// <summary>
        /// True when path lies below ancestor (or is ancestor itself when includeSelf).
        /// </summary>
        public static bool IsDescendant(string ancestor, string path, bool includeSelf)
        {
            if (string.IsNullOrEmpty(ancestor) || string.IsNullOrEmpty(path))
            {
                return false;
            }
            string a = ancestor.TrimEnd(SEPARATORS);
            string p = path.TrimEnd(SEPARATORS);
            if (string.Equals(a, p, StringComparison.OrdinalIgnoreCase))
            {
                return includeSelf;
            }
            return p.Length > a.Length
                   && p.StartsWith(a, StringComparison.OrdinalIgnoreCase)
                   && Array.IndexOf(SEPARATORS, p[a.Length]) >= 0;
        }

        /// <summary>
        /// A normalized path has no empty, "." or ".." segment and no trailing separator; the root
        /// (the separator alone) is normalized, and a leading separator is allowed.
        /// </summary>
        public static bool IsNormalized(string path, char separator)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path.Length == 1 && path[0] == separator)
            {
                return true;
            }
            if (path[path.Length - 1] == separator)
            {
                return false;
            }
            string[] parts = path.Split(separator);
            for (int i = 0; i < parts.Length; i++)
            {
                if ((parts[i].Length == 0 && i > 0) || parts[i] == "." || parts[i] == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An absolute local directory path ("X:\..." or a UNC path) without invalid characters
        /// and already in normal form (on another host: an absolute path of that host).
        /// </summary>
        public static bool IsDirPathValidAndNormalizedInWindows(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Elsewhere (Mono) the host's absolute paths are the ones the folders live under.
                return path[0] == Path.DirectorySeparatorChar && IsNormalized(path, Path.DirectorySeparatorChar);
            }
            bool drive = path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && path[2] == '\\';
            bool unc = path.StartsWith(@"\\", StringComparison.Ordinal);
            if (!drive && !unc)
            {
                return false;
            }
            if (path.Length == 3 && drive)
            {
                return true;
            }
            string rest = unc ? path.Substring(2) : path.Substring(3);
            foreach (string part in rest.Split('\\'))
            {
                if (part.Length == 0 || part == "." || part == ".." || part.EndsWith(" ") || part.EndsWith(".")
                    || part.IndexOfAny(new[] { ':', '*', '?', '"', '<', '>', '|', '/' }) >= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True for a bare drive ("C:" or "C:\").
        /// </summary>
        public static bool IsPartitionIdentifier(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string p = path.TrimEnd('\\', '/');
            return p.Length == 2 && char.IsLetter(p[0]) && p[1] == ':';
        }

        /// <summary>
        /// The drive letter of an absolute path, upper case ('C' for "c:\x").
        /// </summary>
        public static char GetVolume(string path)
        {
            Preconditions.CheckArgument(path != null && path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]),
                "Not a path on a drive: {0}", path);
            return char.ToUpperInvariant(path[0]);
        }

        public static bool IsNTFSPartition(string path)
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                return string.Equals(drive.DriveFormat, "NTFS", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Log.Info("Failed to read the file system of " + path, e);
                return false;
            }
        }

        public static bool IsNTFSPartition(char volume)
        {
            return IsNTFSPartition(volume + @":\");
        }

        public static bool IsOnNTFSPartition(char volume)
        {
            return IsNTFSPartition(volume);
        }

        public static bool IsOnNTFSPartition(string path, bool followSymlink)
        {
            return IsOnNTFSPartition(path, followSymlink, false);
        }

        /// <summary>
        /// Whether the folder (or, for a folder not yet created, its nearest existing ancestor) is
        /// on an NTFS volume. With followSymlink a junction or symbolic link is judged by the
        /// volume of its target; without followDomain a network drive counts as not NTFS.
        /// </summary>
        public static bool IsOnNTFSPartition(string path, bool followSymlink, bool followDomain)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string probe = path;
            while (!string.IsNullOrEmpty(probe) && !Directory.Exists(probe))
            {
                probe = Path.GetDirectoryName(probe);
            }
            if (string.IsNullOrEmpty(probe))
            {
                return false;
            }
            if (followSymlink)
            {
                probe = GetFinalPath(probe);
            }
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(probe)));
                if (!followDomain && drive.DriveType == DriveType.Network)
                {
                    return false;
                }
                return string.Equals(drive.DriveFormat, "NTFS", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Log.Info("Failed to read the file system of " + probe, e);
                return false;
            }
        }

        private const uint FILE_SHARE_ALL = 0x7;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileW")]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess,
            uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetFinalPathNameByHandleW")]
        private static extern uint GetFinalPathNameByHandle(Microsoft.Win32.SafeHandles.SafeFileHandle hFile,
            System.Text.StringBuilder lpszFilePath, uint cchFilePath, uint dwFlags);

        /// <summary>
        /// The path with links resolved (Windows); the path itself where that is not available.
        /// </summary>
        private static string GetFinalPath(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return path;
            }
            using (var handle = CreateFile(path, 0, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                {
                    return path;
                }
                var buffer = new System.Text.StringBuilder(1024);
                uint length = GetFinalPathNameByHandle(handle, buffer, (uint)buffer.Capacity, 0);
                if (length == 0 || length > buffer.Capacity)
                {
                    return path;
                }
                string final = buffer.ToString();
                return final.StartsWith(@"\\?\UNC\", StringComparison.Ordinal) ? @"\\" + final.Substring(8)
                    : final.StartsWith(@"\\?\", StringComparison.Ordinal) ? final.Substring(4) : final;
            }
        }

        public static long GetAvailableSpace(string path)
        {
            string probe = path;
            while (!string.IsNullOrEmpty(probe) && !Directory.Exists(probe))
            {
                probe = Path.GetDirectoryName(probe);
            }
            if (string.IsNullOrEmpty(probe))
            {
                probe = path;
            }
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(probe))).AvailableFreeSpace;
        }

        /// <summary>
        /// "name (n)", the form given to a folder whose name is already taken.
        /// </summary>
        public static string GetFolderNameWithNumber(string folderName, int number)
        {
            return number <= 0 ? folderName : folderName + " (" + number + ")";
        }

        public static string CombineParentAndName(string parent, string name)
        {
            return Path.Combine(parent, name);
        }

        /// <summary>
        /// The path itself when free, else "path (n)" with the smallest free n.
        /// </summary>
        public static string GetUniqueNewFolderPath(string path)
        {
            return GetUniqueNewFolderPath(path, null);
        }

        /// <summary>
        /// As above; isTaken, when given, also marks candidate paths as taken.
        /// </summary>
        public static string GetUniqueNewFolderPath(string path, Func<string, bool> isTaken)
        {
            string candidate = path;
            for (int i = 1; Directory.Exists(candidate) || File.Exists(candidate) || (isTaken != null && isTaken(candidate)); i++)
            {
                candidate = GetFolderNameWithNumber(path, i);
            }
            return candidate;
        }

        /// <summary>
        /// The path itself when free, else "name (n).ext" with the smallest free n.
        /// </summary>
        public static string GetUniqueNewFilePath(string path)
        {
            string dir = Path.GetDirectoryName(path) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            string candidate = path;
            for (int i = 1; File.Exists(candidate) || Directory.Exists(candidate); i++)
            {
                candidate = Path.Combine(dir, name + " (" + i + ")" + ext);
            }
            return candidate;
        }

        /// <summary>
        /// A new file name in the temp folder; the size is reserved once so that a full disk fails
        /// here rather than in the middle of a copy.
        /// </summary>
        public static string GetNewTempFileName(long fileSize)
        {
            string tempFileName = GetNewTempFileName();
            try
            {
                using (FileStream fs = File.OpenWrite(tempFileName))
                {
                    fs.SetLength(fileSize);
                }
            }
            finally
            {
                IOUtils.DeleteFileQuietly(tempFileName);
            }
            return tempFileName;
        }

        public static string GetNewTempFileName()
        {
            if (!Directory.Exists(PATH_APP_TEMP))
            {
                Directory.CreateDirectory(PATH_APP_TEMP);
            }
            return Path.Combine(PATH_APP_TEMP, Path.GetRandomFileName() + ".tmp");
        }

        /// <summary>
        /// Creates the parent folder of a file about to be written.
        /// </summary>
        public static void PrepareEnvironmentForCreatingFile(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        public static bool IsDirectoryEmpty(string path)
        {
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Whether a file can be created in the folder (a probe file is written and removed).
        /// </summary>
        public static bool DirectoryCanWrite(string path)
        {
            string probe = Path.Combine(path, Path.GetRandomFileName());
            try
            {
                using (File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                IOUtils.DeleteFileQuietly(probe);
            }
        }

        /// <summary>
        /// Whether the path is, or lies inside or above, a Windows system folder (Windows,
        /// Program Files, the user's profile root, the drive root).
        /// </summary>
        public static bool IsNestedWithSystemFolders(string path)
        {
            if (IsPartitionIdentifier(path))
            {
                return true;
            }
            var systemFolders = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            };
            foreach (string folder in systemFolders.Where(f => !string.IsNullOrEmpty(f)))
            {
                if (IsDescendant(folder, path, true) || IsDescendant(path, folder, true))
                {
                    return true;
                }
            }
            // The profile root itself may not be used, its sub-folders may.
            return string.Equals(path.TrimEnd('\\', '/'), PATH_USER_HOME_DIR.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The sync folder offered by default: "Renlenia" in the user's profile.
        /// </summary>
        public static string GetDefaultSyncPath()
        {
            return Path.Combine(PATH_USER_HOME_DIR, RENLENIA);
        }

        public static long CalculateDirSize(string path)
        {
            return CalculateDirSize(path, FilterOption.SkipReparsePoints);
        }

        /// <summary>
        /// Total length of the files below path; 0 when the folder does not exist.
        /// </summary>
        public static long CalculateDirSize(string path, FilterOption option)
        {
            if (!Directory.Exists(path))
            {
                return 0;
            }
            return CalculateDirSizeRecursively(new DirectoryInfo(path), option);
        }

        public static long CalculateDirSizeRecursively(DirectoryInfo dir)
        {
            return CalculateDirSizeRecursively(dir, FilterOption.None);
        }

        public static long CalculateDirSizeRecursively(Pri.LongPath.DirectoryInfo dir)
        {
            return CalculateDirSizeRecursively(dir.SysDirectoryInfo, FilterOption.None);
        }

        private static long CalculateDirSizeRecursively(DirectoryInfo dir, FilterOption option)
        {
            long size = 0;
            if (!dir.Exists)
            {
                return 0;
            }
            try
            {
                foreach (FileInfo file in dir.EnumerateFiles())
                {
                    size += file.Length;
                }
                foreach (DirectoryInfo sub in dir.EnumerateDirectories())
                {
                    if (option == FilterOption.SkipReparsePoints && (sub.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        continue;
                    }
                    size += CalculateDirSizeRecursively(sub, option);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Info("Skipped unreadable folder " + dir.FullName, e);
            }
            return size;
        }

        /// <summary>
        /// Counts the items and bytes below path (adding to the counters); returns false when the
        /// scan failed on some folder.
        /// </summary>
        public static bool ScanSizeRecursively(string path, ref int items, ref long size, bool countDirectories)
        {
            bool ok = true;
            try
            {
                foreach (string file in Directory.EnumerateFiles(path))
                {
                    items++;
                    size += new FileInfo(file).Length;
                }
                foreach (string dir in Directory.EnumerateDirectories(path))
                {
                    if (countDirectories)
                    {
                        items++;
                    }
                    ok &= ScanSizeRecursively(dir, ref items, ref size, countDirectories);
                }
            }
            catch (Exception e)
            {
                Log.Info("Failed to scan " + path, e);
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// The file count and bytes below path; with onDiskOnly, bytes count only files whose
        /// content is on the disk (not offline placeholders).
        /// </summary>
        public static (long totalFiles, long totalBytes) ScanDirSize(string path, bool onDiskOnly)
        {
            long files = 0;
            long bytes = 0;
            if (Directory.Exists(path))
            {
                foreach (FileInfo file in new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    files++;
                    if (!onDiskOnly || (file.Attributes & (FileAttributes.Offline | FileAttributes.ReparsePoint)) == 0)
                    {
                        bytes += file.Length;
                    }
                }
            }
            return (files, bytes);
        }

        /// <summary>
        /// Walks the placeholder tree of every sandbox under mirrorDir so that the cloud-files
        /// provider populates it (listing a placeholder folder populates it).
        /// </summary>
        public static void PrePopulatePlaceholderSandboxes(string mirrorDir)
        {
            if (!Directory.Exists(mirrorDir))
            {
                return;
            }
            foreach (string dir in Directory.GetDirectories(mirrorDir))
            {
                PopulateDirTreeWithChildProcess(dir, false);
            }
        }

        /// <summary>
        /// Lists the folder tree in the directory-walker helper process (so that a hang in the
        /// cloud-files callbacks cannot block the client); optionally waits for it.
        /// </summary>
        public static void PopulateDirTreeWithChildProcess(string dir, bool waitForExit)
        {
            if (!File.Exists(PATH_DIR_WALKER_EXE))
            {
                Log.Warn("Directory walker is missing: " + PATH_DIR_WALKER_EXE);
                return;
            }
            var startInfo = new ProcessStartInfo
            {
                FileName = PATH_DIR_WALKER_EXE,
                Arguments = "\"" + dir + "\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(startInfo))
            {
                if (waitForExit)
                {
                    process?.WaitForExit();
                }
            }
        }
    }
}
