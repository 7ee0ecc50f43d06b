using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SyvoNor.Utils;

namespace Renlenia.NamespaceExt
{
    /// <summary>Shell helpers of the namespace items: a file's type name, and dropped content handed over as a COM stream.</summary>
    internal static class Utils
    {
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>The shell's type name of the file's extension ("Text Document"); the file need not exist.</summary>
        public static string GetFileTypeFromExtension(string path)
        {
            var info = new SHFILEINFO();
            var result = Shell32Utils.SHGetFileInfo(Path.GetExtension(path) ?? string.Empty, FILE_ATTRIBUTE_NORMAL, ref info,
                (uint)Marshal.SizeOf(info), SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES);
            return result == IntPtr.Zero ? string.Empty : info.szTypeName;
        }

        /// <summary>
        /// Reads a dropped item's content given as a COM IStream pointer (FileContents in TYMED_ISTREAM) into
        /// memory and releases the pointer; any other object gives null.
        /// </summary>
        public static Stream GetStreamFromStorage(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero) return null;
            var comObject = Marshal.GetObjectForIUnknown(pointer);
            try
            {
                if (!(comObject is IStream source)) return null;
                var memory = new MemoryStream();
                var buffer = new byte[4096];
                var readPtr = Marshal.AllocCoTaskMem(sizeof(int));
                try
                {
                    while (true)
                    {
                        source.Read(buffer, buffer.Length, readPtr);
                        int read = Marshal.ReadInt32(readPtr);
                        if (read <= 0) break;
                        memory.Write(buffer, 0, read);
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(readPtr);
                }
                memory.Position = 0;
                return memory;
            }
            finally
            {
                Marshal.ReleaseComObject(comObject);
                Marshal.Release(pointer);
            }
        }
    }
}
