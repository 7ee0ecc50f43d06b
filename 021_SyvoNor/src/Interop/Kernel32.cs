using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SyvoNor.Interop
{
    /// <summary>
    /// kernel32 calls of the file-system probes (attributes and directory enumeration with the
    /// reparse tag).
    /// </summary>
    public static class Kernel32
    {
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetFileAttributesW")]
        private static extern int NativeGetFileAttributes(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetFileAttributesExW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeGetFileAttributesEx(string lpFileName, GET_FILEEX_INFO_LEVELS fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA fileData);

        /// <summary>
        /// Returns INVALID_FILE_ATTRIBUTES ((DWORD)-1, read as -1) on failure. Off Windows the
        /// attributes come from System.IO.
        /// </summary>
        public static int GetFileAttributes(string lpFileName)
        {
            if (IsWindows)
            {
                return NativeGetFileAttributes(lpFileName);
            }
            try
            {
                return (int)File.GetAttributes(lpFileName);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Attributes, times and size of a file or folder; false when it cannot be read. Off
        /// Windows the data come from System.IO.
        /// </summary>
        public static bool GetFileAttributesEx(string lpFileName, GET_FILEEX_INFO_LEVELS fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA fileData)
        {
            if (IsWindows)
            {
                return NativeGetFileAttributesEx(lpFileName, fInfoLevelId, out fileData);
            }
            fileData = new WIN32_FILE_ATTRIBUTE_DATA();
            FileSystemInfo info = Directory.Exists(lpFileName) ? (FileSystemInfo)new DirectoryInfo(lpFileName) : new FileInfo(lpFileName);
            if (!info.Exists)
            {
                return false;
            }
            long size = info is FileInfo file ? file.Length : 0;
            fileData.dwFileAttributes = (EFileAttributes)(uint)info.Attributes;
            fileData.ftCreationTime = ToFileTime(info.CreationTimeUtc);
            fileData.ftLastAccessTime = ToFileTime(info.LastAccessTimeUtc);
            fileData.ftLastWriteTime = ToFileTime(info.LastWriteTimeUtc);
            fileData.nFileSizeHigh = (uint)(size >> 32);
            fileData.nFileSizeLow = (uint)(size & 0xFFFFFFFF);
            return true;
        }

        private static System.Runtime.InteropServices.ComTypes.FILETIME ToFileTime(DateTime utc)
        {
            long value = utc.ToFileTimeUtc();
            return new System.Runtime.InteropServices.ComTypes.FILETIME
            {
                dwHighDateTime = (int)(value >> 32),
                dwLowDateTime = (int)(value & 0xFFFFFFFF)
            };
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindFirstFileExW")]
        public static extern SafeFindFilesHandle FindFirstFileEx(string lpFileName, FINDEX_INFO_LEVELS fInfoLevelId,
            out WIN32_FIND_DATA lpFindFileData, FINDEX_SEARCH_OPS fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindNextFileW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FindNextFile(SafeFindFilesHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll")]
        public static extern uint GetTickCount();

        /// <summary>
        /// A find handle closed with FindClose.
        /// </summary>
        public sealed class SafeFindFilesHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            private SafeFindFilesHandle() : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return FindClose(handle);
            }
        }
    }

    public enum FINDEX_INFO_LEVELS
    {
        FindExInfoStandard = 0,
        FindExInfoBasic = 1,
        Standard = FindExInfoStandard,
        Basic = FindExInfoBasic
    }

    public enum FINDEX_SEARCH_OPS
    {
        FindExSearchNameMatch = 0,
        FindExSearchLimitToDirectories = 1,
        FindExSearchLimitToDevices = 2,
        NameMatch = FindExSearchNameMatch,
        LimitToDirectories = FindExSearchLimitToDirectories,
        LimitToDevices = FindExSearchLimitToDevices
    }

    public enum GET_FILEEX_INFO_LEVELS
    {
        GetFileExInfoStandard = 0,
        GetFileExMaxInfoLevel = 1
    }

    /// <summary>
    /// WIN32_FIND_DATAW; dwReserved0 holds the reparse tag of a reparse point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    /// <summary>
    /// FILE_ATTRIBUTE_* values.
    /// </summary>
    [Flags]
    public enum EFileAttributes : uint
    {
        Readonly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Device = 0x00000040,
        Normal = 0x00000080,
        Temporary = 0x00000100,
        SparseFile = 0x00000200,
        ReparsePoint = 0x00000400,
        Compressed = 0x00000800,
        Offline = 0x00001000,
        NotContentIndexed = 0x00002000,
        Encrypted = 0x00004000,
        IntegrityStream = 0x00008000,
        Virtual = 0x00010000,
        NoScrubData = 0x00020000,
        RecallOnOpen = 0x00040000,
        Pinned = 0x00080000,
        Unpinned = 0x00100000,
        RecallOnDataAccess = 0x00400000
    }
}
