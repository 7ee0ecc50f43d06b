using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace SyvoNor.Utils
{
    /// <summary>
    /// user32/shell32/shlwapi/kernel32 calls of the GUI: file-type icons, window flashing and
    /// showing, hit-test constants, path checks.
    /// </summary>
    public static class WinAPIUtils
    {
        /// <summary>
        /// Window message and hit-test values of WM_NCHITTEST handling.
        /// </summary>
        public static class MessageParam
        {
            public const int WM_NCHITTEST = 0x0084;
            public static readonly IntPtr HTCLIENT = new IntPtr(1);
            public static readonly IntPtr HTTRANSPARENT = new IntPtr(-1);
        }

        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;
        private const uint SHGFI_LINKOVERLAY = 0x000008000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathFileExists(string pszPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, int cchBuffer);

        /// <summary>
        /// The 16x16 icon the shell shows for files with this extension.
        /// </summary>
        public static Icon GetSmallIcon(string extension)
        {
            return GetFileTypeIcon(extension, SHGFI_SMALLICON);
        }

        /// <summary>
        /// The 32x32 icon for files with this extension, with the shortcut arrow when asked.
        /// </summary>
        public static Icon GetLargerIcon(string extension, bool linkOverlay)
        {
            return GetFileTypeIcon(extension, SHGFI_LARGEICON | (linkOverlay ? SHGFI_LINKOVERLAY : 0));
        }

        private static Icon GetFileTypeIcon(string extension, uint sizeFlag)
        {
            var info = new SHFILEINFO();
            Shell32Utils.SHGetFileInfo(extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
                SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | sizeFlag);
            if (info.hIcon == IntPtr.Zero)
            {
                return null;
            }
            // The managed copy outlives the native handle.
            var icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }

        /// <summary>
        /// The screen point packed in a mouse message's lParam (signed low and high words).
        /// </summary>
        public static Point ConvertLParamToScreenPos(IntPtr lParam)
        {
            long value = lParam.ToInt64();
            return new Point((short)(value & 0xFFFF), (short)((value >> 16) & 0xFFFF));
        }
    }
}
