using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// File and folder operations that the client repeats everywhere: quiet deletes, moves,
    /// copies, stream helpers, long-path prefixes and (de)serialization of queued objects.
    /// </summary>
    public static class IOUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IOUtils));

        private const string EXTENDED_PREFIX = @"\\?\";
        private const string EXTENDED_UNC_PREFIX = @"\\?\UNC\";

        // MAX_PATH less the terminating NUL.
        private const int MAX_PATH_LENGTH = 259;

        private const int BUFFER_SIZE = 81920;

        private const int DELETE_ATTEMPTS = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetLongPathNameW(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetCompressedFileSizeW(string lpFileName, out uint lpFileSizeHigh);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);

        private const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

        /// <summary>
        /// Adds the \\?\ prefix to a long absolute Windows path so that Win32 calls accept it.
        /// Short, relative or already prefixed paths are returned unchanged.
        /// </summary>
        public static string EnsureExtendedPrefixIfNeeded(this string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= MAX_PATH_LENGTH || path.StartsWith(EXTENDED_PREFIX, StringComparison.Ordinal))
            {
                return path;
            }
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return EXTENDED_UNC_PREFIX + path.Substring(2);
            }
            if (path.Length >= 3 && path[1] == ':' && path[2] == '\\')
            {
                return EXTENDED_PREFIX + path;
            }
            return path;
        }

        public static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Deletes a file (clearing read-only first); a missing file or a failure is only logged.
        /// </summary>
        public static bool DeleteFileQuietly(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return false;
                }
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Log.Info("Failed to delete file " + path, e);
                return false;
            }
        }

        public static bool DeleteDirectoryQuietly(Pri.LongPath.DirectoryInfo dir)
        {
            return DeleteDirectoryQuietly(dir?.SysDirectoryInfo);
        }

        /// <summary>
        /// Deletes a folder tree, clearing read-only attributes on the way; failures are logged.
        /// </summary>
        public static bool DeleteDirectoryQuietly(DirectoryInfo dir)
        {
            try
            {
                if (dir == null || !dir.Exists)
                {
                    return false;
                }
                DeleteDirectory(dir);
                return true;
            }
            catch (Exception e)
            {
                Log.Info("Failed to delete directory " + dir?.FullName, e);
                return false;
            }
        }

        /// <summary>
        /// Deletes a folder tree; a failure is logged as errorMessage, a success as successMessage.
        /// </summary>
        public static bool DeleteDirectoryQuietly(Pri.LongPath.DirectoryInfo dir, string errorMessage, string successMessage)
        {
            try
            {
                DeleteDirectory(dir.SysDirectoryInfo);
                Log.Info(successMessage + " " + dir.FullName);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(errorMessage + " " + dir.FullName, e);
                return false;
            }
        }

        /// <summary>
        /// Deletes a folder tree in up to DELETE_ATTEMPTS attempts, retryDelayMs apart (a file may
        /// be held briefly by another process). Each failed attempt is logged with
        /// attemptFailedFormat ({0} the attempt, {1} the attempts), the final failure with
        /// failureMessage.
        /// </summary>
        public static bool DeleteDirectoryQuietly(Pri.LongPath.DirectoryInfo dir, string attemptFailedFormat, string failureMessage, int retryDelayMs)
        {
            for (int attempt = 1; attempt <= DELETE_ATTEMPTS; attempt++)
            {
                try
                {
                    DeleteDirectory(dir.SysDirectoryInfo);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Info(string.Format(attemptFailedFormat, attempt, DELETE_ATTEMPTS) + " " + dir.FullName, e);
                    if (attempt < DELETE_ATTEMPTS)
                    {
                        System.Threading.Thread.Sleep(retryDelayMs);
                    }
                }
            }
            Log.Warn(failureMessage + " " + dir.FullName);
            return false;
        }

        private static void DeleteDirectory(DirectoryInfo dir)
        {
            dir.Refresh();
            if (!dir.Exists)
            {
                return;
            }
            foreach (FileSystemInfo info in dir.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                if ((info.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    info.Attributes &= ~FileAttributes.ReadOnly;
                }
            }
            dir.Delete(true);
        }

        public static void StreamCopy(Stream input, Stream output)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Copies exactly size bytes; a source that ends sooner raises EndOfStreamException.
        /// </summary>
        public static void StreamCopy(Stream input, Stream output, long size)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            long left = size;
            while (left > 0)
            {
                int read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (read <= 0)
                {
                    throw new EndOfStreamException("The stream ended " + left + " bytes before the expected size " + size);
                }
                output.Write(buffer, 0, read);
                left -= read;
            }
        }

        public static int TryReadFully(Stream stream, byte[] buffer)
        {
            return TryReadFully(stream, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads until count bytes are in the buffer or the stream ends; returns the bytes read.
        /// </summary>
        public static int TryReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, offset + total, count - total);
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Sets or clears the read-only attribute; true when the call changed it, so a caller that
        /// cleared it knows to put it back.
        /// </summary>
        public static bool SetFileReadonly(string path, bool readOnly)
        {
            FileAttributes attributes = File.GetAttributes(path);
            FileAttributes updated = readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly;
            if (updated != attributes)
            {
                File.SetAttributes(path, updated);
                return true;
            }
            return false;
        }

        public static void Move(string source, string target)
        {
            if (Directory.Exists(source))
            {
                Directory.Move(source, target);
            }
            else
            {
                File.Move(source, target);
            }
        }

        /// <summary>
        /// Moves a file; with overwrite an existing target is replaced.
        /// </summary>
        public static void MoveFile(string source, string target, bool overwrite)
        {
            if (overwrite && File.Exists(target) && !string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
            {
                File.SetAttributes(target, FileAttributes.Normal);
                File.Delete(target);
            }
            File.Move(source, target);
        }

        /// <summary>
        /// Moves a folder; across volumes (where a rename cannot work) it is copied and removed.
        /// </summary>
        public static void MoveDirectory(string source, string target)
        {
            if (string.Equals(Path.GetPathRoot(Path.GetFullPath(source)), Path.GetPathRoot(Path.GetFullPath(target)), StringComparison.OrdinalIgnoreCase))
            {
                Directory.Move(source, target);
                return;
            }
            RecursiveDirectoryCopy(source, target);
            Directory.Delete(source, true);
        }

        public static void CopyDirectory(string source, string target)
        {
            RecursiveDirectoryCopy(source, target);
        }

        public static void RecursiveDirectoryCopy(string source, string target)
        {
            RecursiveDirectoryCopy(source, target, null);
        }

        /// <summary>
        /// Copies a folder tree, overwriting existing files; a file for which skipFile (given the
        /// source and the target file) returns true is not copied.
        /// </summary>
        public static void RecursiveDirectoryCopy(string source, string target, Func<string, string, bool> skipFile)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                string dst = Path.Combine(target, Path.GetFileName(file));
                if (skipFile != null && skipFile(file, dst))
                {
                    continue;
                }
                if (File.Exists(dst))
                {
                    File.SetAttributes(dst, FileAttributes.Normal);
                }
                File.Copy(file, dst, true);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                RecursiveDirectoryCopy(dir, Path.Combine(target, Path.GetFileName(dir)), skipFile);
            }
        }

        public static bool IsFileInUse(Pri.LongPath.FileInfo file)
        {
            return IsFileInUse(file.FullName);
        }

        public static bool IsFileInUse(FileInfo file)
        {
            return IsFileInUse(file.FullName);
        }

        /// <summary>
        /// True when another handle keeps the file from being opened exclusively.
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Renames a folder to "name.del.N" beside it so that it can be removed later.
        /// </summary>
        public static bool TryRenameDirToDel(string path, out string renamedPath)
        {
            renamedPath = null;
            try
            {
                string candidate = path.TrimEnd('\\', '/') + ".del";
                for (int i = 1; Directory.Exists(candidate) || File.Exists(candidate); i++)
                {
                    candidate = path.TrimEnd('\\', '/') + ".del." + i;
                }
                Directory.Move(path, candidate);
                renamedPath = candidate;
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to rename " + path, e);
                return false;
            }
        }

        /// <summary>
        /// Moves a folder to the recycle bin; where that fails it is renamed aside instead.
        /// </summary>
        public static void TryRecycleDirAndFallbackToRename(string path)
        {
            try
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path,
                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to recycle " + path + ", renaming it instead", e);
                TryRenameDirToDel(path, out _);
            }
        }

        public static bool TryRenameFileOrDir(string srcPath, string dstPath)
        {
            try
            {
                Move(srcPath, dstPath);
                return true;
            }
            catch (Exception e)
            {
                Log.Info("Failed to rename " + srcPath + " to " + dstPath, e);
                return false;
            }
        }

        /// <summary>
        /// The long form of a path (8.3 names expanded) from kernel32.
        /// </summary>
        public static string GetLongPathName(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // No 8.3 short names off Windows.
                return path;
            }
            var buffer = new StringBuilder(1024);
            uint length = GetLongPathNameW(path, buffer, (uint)buffer.Capacity);
            if (length > buffer.Capacity)
            {
                buffer = new StringBuilder((int)length);
                length = GetLongPathNameW(path, buffer, (uint)buffer.Capacity);
            }
            if (length == 0)
            {
                throw new IOException("GetLongPathName failed with error " + Marshal.GetLastWin32Error() + " for " + path);
            }
            return buffer.ToString();
        }

        public static long GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// The bytes the file takes on the disk (less than its size for a sparse or dehydrated file).
        /// </summary>
        public static long GetFileOnDiskSize(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return new FileInfo(path).Length;
            }
            uint low = GetCompressedFileSizeW(path, out uint high);
            if (low == 0xFFFFFFFF && Marshal.GetLastWin32Error() != 0)
            {
                throw new IOException("GetCompressedFileSize failed for " + path);
            }
            return ((long)high << 32) + low;
        }

        /// <summary>
        /// Asks Windows to delete the file at the next restart.
        /// </summary>
        public static bool DeleteOnReboot(string path)
        {
            return MoveFileEx(path, null, MOVEFILE_DELAY_UNTIL_REBOOT);
        }

        /// <summary>
        /// Raw deflate of a byte array (the request body encoding "deflate").
        /// </summary>
        public static byte[] DeflateBytes(byte[] input)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionMode.Compress))
                {
                    deflate.Write(input, 0, input.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>
        /// Replaces every character not allowed in a file name by the given one.
        /// </summary>
        public static string ConvertAllInvalidCharsToSpecificChar(string name, char replacement)
        {
            var builder = new StringBuilder(name);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                builder.Replace(c, replacement);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Overwrites a file's content with its AES encryption under the wipe key (the key's
        /// SHA-256 is the AES key), so the original data cannot be read back.
        /// </summary>
        public static void WipeFileByEncryption(string path, byte[] key)
        {
            File.SetAttributes(path, FileAttributes.Normal);
            byte[] plain = File.ReadAllBytes(path);
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(key);
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(aes.IV, 0, aes.IV.Length);
                        fs.Write(cipher, 0, cipher.Length);
                        fs.Flush(true);
                    }
                }
            }
        }

        public static void WipeDirByEncryptionRecursive(Pri.LongPath.DirectoryInfo dir, byte[] key)
        {
            WipeDirByEncryptionRecursive(dir.SysDirectoryInfo, key);
        }

        public static void WipeDirByEncryptionRecursive(DirectoryInfo dir, byte[] key)
        {
            foreach (FileInfo file in dir.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                try
                {
                    WipeFileByEncryption(file.FullName, key);
                }
                catch (Exception e)
                {
                    Log.Warn("Failed to wipe " + file.FullName, e);
                }
            }
        }
    }
}
