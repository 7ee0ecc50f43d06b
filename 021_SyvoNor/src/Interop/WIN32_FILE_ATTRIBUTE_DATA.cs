/*
 * Holds the file attribute record that Win32 fills in. It rebuilds 64-bit values from their paired
 * 32-bit halves: the size from nFileSizeHigh and nFileSizeLow, and each FILETIME as a UTC
 * DateTime.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SyvoNor.Interop
{
    public struct WIN32_FILE_ATTRIBUTE_DATA
    {
        public EFileAttributes dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public UInt32 nFileSizeHigh;
        public UInt32 nFileSizeLow;

        public Int64 FileSize()
        {
            // Shift binds tighter than & and &, which binds tighter than |, so this is (high <<
            // 32) | (masked low). For example, high 1 and low 5 give 4294967301.
            return (long)nFileSizeHigh << 32 | nFileSizeLow & 0xffffffffL;
        }

        public DateTime LastWriteTimeUtc()
        {
            // dwLowDateTime is a signed int in ComTypes.FILETIME, so the mask stops sign extension
            // from wiping the high half. FromFileTimeUtc throws if the resulting tick count is
            // negative.
            return DateTime.FromFileTimeUtc(((long)ftLastWriteTime.dwHighDateTime << 32) + (ftLastWriteTime.dwLowDateTime & 0xffffffffL));
        }

        public DateTime CreationTimeUtc()
        {
            return DateTime.FromFileTimeUtc(((long)ftCreationTime.dwHighDateTime << 32) + (ftCreationTime.dwLowDateTime & 0xffffffffL));
        }

        public DateTime LastAccessTimeUtc()
        {
            return DateTime.FromFileTimeUtc(((long)ftLastAccessTime.dwHighDateTime << 32) + (ftLastAccessTime.dwLowDateTime & 0xffffffffL));
        }
    }
}
