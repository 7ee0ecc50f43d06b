using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Win32.SafeHandles;
using SyvoNor.Interop;

namespace SyvoNor.Utils
{
    /// <summary>
    /// NTFS specifics: alternate data streams (the client's marks and placeholder data beside a
    /// file), reparse points, file reference numbers and the SYSTEM entry in a folder's ACL.
    /// Streams are opened through kernel32 ("path:stream"), which only NTFS on Windows serves.
    /// </summary>
    public static class NTFSUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NTFSUtils));

        public const string RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME = ":NsPh";

        public const string RENLENIA_THUMBNAIL_ADS_STREAM_NAME = ":NsPhTbl";

        public const string RENLENIA_V1_FINGERPRINT_ADS_STREAM_NAME = ":EvroTorFP";

        // The shell-extension pipe that also answers thumbnail requests.
        public const string ThumbnailHandlerPipeName = @"\\.\pipe\ShellExtIconOverlayPipe";

        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ_WRITE_DELETE = 0x7;
        private const uint OPEN_EXISTING = 3;
        private const uint CREATE_ALWAYS = 2;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        private static readonly SecurityIdentifier SystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileW")]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "DeleteFileW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetFileInformationByHandle(SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        /// <summary>
        /// The facts about a folder the sync-folder checks need.
        /// </summary>
        public sealed class NTFSAttr
        {
            public bool IsReparsePoint { get; internal set; }

            // A junction or symbolic link, whose content lives elsewhere.
            public bool IsReparsePointWithTarget { get; internal set; }

            // Whether SYSTEM (the service and driver) is granted access by the ACL.
            public bool IsAclAllowSystem { get; internal set; }
        }

        private static string AdsPath(string path, string streamName)
        {
            return path + (streamName.StartsWith(":", StringComparison.Ordinal) ? streamName : ":" + streamName);
        }

        private static FileStream OpenAds(string path, string streamName, bool write)
        {
            SafeFileHandle handle = CreateFile(IOUtils.EnsureExtendedPrefixIfNeeded(AdsPath(path, streamName)),
                write ? GENERIC_WRITE : GENERIC_READ,
                FILE_SHARE_READ_WRITE_DELETE,
                IntPtr.Zero,
                write ? CREATE_ALWAYS : OPEN_EXISTING,
                FILE_FLAG_BACKUP_SEMANTICS,
                IntPtr.Zero);
            if (handle.IsInvalid)
            {
                int error = Marshal.GetLastWin32Error();
                handle.Dispose();
                throw new IOException("Cannot open stream " + streamName + " of " + path + ", error " + error, error);
            }
            return new FileStream(handle, write ? FileAccess.Write : FileAccess.Read);
        }

        public static bool IsReparsePoint(FileAttributes attributes)
        {
            return (attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        public static bool IsReparsePointWithTarget(WIN32_FIND_DATA findData)
        {
            return (findData.dwFileAttributes & (uint)FileAttributes.ReparsePoint) != 0
                   && (findData.dwReserved0 == IO_REPARSE_TAG_MOUNT_POINT || findData.dwReserved0 == IO_REPARSE_TAG_SYMLINK);
        }

        public static bool IsReparsePointWithTarget(Pri.LongPath.DirectoryInfo info)
        {
            return IsReparsePointWithTarget(info.FullName, info.Attributes);
        }

        public static bool IsReparsePointWithTarget(DirectoryInfo info)
        {
            return IsReparsePointWithTarget(info.FullName, info.Attributes);
        }

        private static bool IsReparsePointWithTarget(string path, FileAttributes attributes)
        {
            if (!IsReparsePoint(attributes))
            {
                return false;
            }
            if (!IsWindows)
            {
                // Outside NTFS the only reparse points are symbolic links.
                return true;
            }
            using (Kernel32.SafeFindFilesHandle handle = Kernel32.FindFirstFileEx(IOUtils.EnsureExtendedPrefixIfNeeded(path),
                FINDEX_INFO_LEVELS.FindExInfoBasic, out WIN32_FIND_DATA findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, 0))
            {
                return !handle.IsInvalid && IsReparsePointWithTarget(findData);
            }
        }

        public static NTFSAttr GetNTFSAttr(string path)
        {
            var info = new DirectoryInfo(path);
            var attr = new NTFSAttr
            {
                IsReparsePoint = IsReparsePoint(info.Attributes),
                IsReparsePointWithTarget = IsReparsePointWithTarget(info)
            };
            attr.IsAclAllowSystem = !IsWindows || IsAclAllowSystem(info);
            return attr;
        }

        private static bool IsAclAllowSystem(DirectoryInfo info)
        {
            AuthorizationRuleCollection rules = info.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (FileSystemAccessRule rule in rules)
            {
                if (rule.IdentityReference.Equals(SystemSid) && rule.AccessControlType == AccessControlType.Allow
                    && (rule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Grants SYSTEM full control on the folder, inherited by everything below, and makes the
        /// children take the inherited entries again.
        /// </summary>
        public static void AddSystemToAclAndResetSubDir(string path)
        {
            var dir = new DirectoryInfo(path);
            DirectorySecurity security = dir.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(SystemSid, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            dir.SetAccessControl(security);
            foreach (FileSystemInfo child in dir.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                if (child is DirectoryInfo childDir)
                {
                    DirectorySecurity childSecurity = childDir.GetAccessControl();
                    childSecurity.SetAccessRuleProtection(false, false);
                    childDir.SetAccessControl(childSecurity);
                }
                else if (child is FileInfo childFile)
                {
                    FileSecurity childSecurity = childFile.GetAccessControl();
                    childSecurity.SetAccessRuleProtection(false, false);
                    childFile.SetAccessControl(childSecurity);
                }
            }
        }

        public static bool TryAddSystemToAclAndResetSubDir(string path)
        {
            try
            {
                AddSystemToAclAndResetSubDir(path);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to add SYSTEM to the ACL of " + path, e);
                return false;
            }
        }

        /// <summary>
        /// The NTFS file reference number (file index) of a file or folder.
        /// </summary>
        public static bool TryGetFileReferenceNumber(string path, out long fileReferenceNumber)
        {
            fileReferenceNumber = 0;
            try
            {
                using (SafeFileHandle handle = CreateFile(IOUtils.EnsureExtendedPrefixIfNeeded(path), 0, FILE_SHARE_READ_WRITE_DELETE,
                    IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
                {
                    if (handle.IsInvalid || !GetFileInformationByHandle(handle, out BY_HANDLE_FILE_INFORMATION info))
                    {
                        return false;
                    }
                    fileReferenceNumber = ((long)info.FileIndexHigh << 32) | info.FileIndexLow;
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Info("Failed to read the file reference number of " + path, e);
                return false;
            }
        }

        public static bool IsAdsStreamExists(string path, string streamName)
        {
            try
            {
                using (OpenAds(path, streamName, false))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The stream's content as UTF-8 text; (false, null) when it cannot be read.
        /// </summary>
        public static (bool, string) ReadAdsString(string path, string streamName)
        {
            try
            {
                using (FileStream stream = OpenAds(path, streamName, false))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return (true, reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                Log.Debug("Failed to read stream " + streamName + " of " + path, e);
                return (false, null);
            }
        }

        /// <summary>
        /// The stream opened for reading (the caller disposes it); null when it is missing.
        /// </summary>
        public static FileStream ReadAdsStream(string path, string streamName)
        {
            try
            {
                return OpenAds(path, streamName, false);
            }
            catch (Exception e)
            {
                Log.Debug("Failed to open stream " + streamName + " of " + path, e);
                return null;
            }
        }

        public static bool WriteAdsString(string path, string streamName, string value)
        {
            return WriteAdsString(path, streamName, value, false);
        }

        /// <summary>
        /// Replaces the stream's content with the UTF-8 text. A failure returns false, or throws
        /// when throwOnError.
        /// </summary>
        public static bool WriteAdsString(string path, string streamName, string value, bool throwOnError)
        {
            try
            {
                using (FileStream stream = OpenAds(path, streamName, true))
                {
                    byte[] bytes = new UTF8Encoding(false).GetBytes(value ?? string.Empty);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch (Exception e) when (!throwOnError)
            {
                Log.Info("Failed to write stream " + streamName + " of " + path, e);
                return false;
            }
        }

        public static Task<bool> WriteAdsStringAsync(string path, string streamName, string value, CancellationToken cancellationToken)
        {
            return Task.Run(() => WriteAdsString(path, streamName, value), cancellationToken);
        }

        /// <summary>
        /// Replaces the stream's content with the rest of the given stream.
        /// </summary>
        public static bool WriteAdsStream(string path, string streamName, Stream content)
        {
            try
            {
                using (FileStream stream = OpenAds(path, streamName, true))
                {
                    IOUtils.StreamCopy(content, stream);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Info("Failed to write stream " + streamName + " of " + path, e);
                return false;
            }
        }

        public static bool DeleteAds(string path, string streamName)
        {
            try
            {
                return DeleteFile(IOUtils.EnsureExtendedPrefixIfNeeded(AdsPath(path, streamName)));
            }
            catch (Exception e)
            {
                Log.Info("Failed to delete stream " + streamName + " of " + path, e);
                return false;
            }
        }
    }
}
