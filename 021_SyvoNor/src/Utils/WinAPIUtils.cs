using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Windows.Forms;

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

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool NativeShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "FlashWindow")]
        private static extern bool NativeFlashWindow(IntPtr hWnd, bool bInvert);

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "AllowSetForegroundWindow")]
        private static extern bool NativeAllowSetForegroundWindow(int dwProcessId);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "PathFileExistsW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativePathFileExists(string pszPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetLongPathNameW")]
        private static extern int NativeGetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, int cchBuffer);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        // The calls below go to user32/shlwapi/kernel32 on Windows; under Mono (no such
        // libraries) WinForms and System.IO do the same work.

        /// <summary>
        /// nCmdShow 0 hides the window, any other value shows it.
        /// </summary>
        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            if (IsWindows)
            {
                return NativeShowWindow(hWnd, nCmdShow);
            }
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            bool wasVisible = control.Visible;
            control.Visible = nCmdShow != 0;
            return wasVisible;
        }

        public static bool FlashWindow(IntPtr hWnd, bool bInvert)
        {
            if (IsWindows)
            {
                return NativeFlashWindow(hWnd, bInvert);
            }
            (Control.FromHandle(hWnd) as Form)?.Activate();
            return false;
        }

        public static bool AllowSetForegroundWindow(int dwProcessId)
        {
            return !IsWindows || NativeAllowSetForegroundWindow(dwProcessId);
        }

        public static bool PathFileExists(string pszPath)
        {
            return IsWindows ? NativePathFileExists(pszPath) : File.Exists(pszPath) || Directory.Exists(pszPath);
        }

        /// <summary>
        /// As kernel32: the length written, or the buffer size needed when it is too small, 0 on
        /// failure. Off Windows there are no short names: the path is its own long form.
        /// </summary>
        public static int GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, int cchBuffer)
        {
            if (IsWindows)
            {
                return NativeGetLongPathName(lpszShortPath, lpszLongPath, cchBuffer);
            }
            if (!File.Exists(lpszShortPath) && !Directory.Exists(lpszShortPath))
            {
                return 0;
            }
            if (lpszShortPath.Length + 1 > cchBuffer)
            {
                return lpszShortPath.Length + 1;
            }
            lpszLongPath.Clear().Append(lpszShortPath);
            return lpszShortPath.Length;
        }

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
            if (!IsWindows)
            {
                // No shell to ask for file-type icons: the generic document icon.
                return (Icon)SystemIcons.WinLogo.Clone();
            }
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
