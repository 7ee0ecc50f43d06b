// Stand-in for Vanara.PInvoke.User32 (the package is not served here): the user32.dll functions,
// constants and handle type the project's code calls, declared for P/Invoke. They work on Windows
// only; nothing here is called on Linux.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    /// <summary>Handle of a WinEvent hook.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HWINEVENTHOOK
    {
        private readonly IntPtr handle;

        public HWINEVENTHOOK(IntPtr preexistingHandle) => handle = preexistingHandle;

        public static HWINEVENTHOOK NULL => new HWINEVENTHOOK(IntPtr.Zero);

        public bool IsNull => handle == IntPtr.Zero;

        public IntPtr DangerousGetHandle() => handle;
    }

    public static class User32
    {
        private const string Lib = "user32.dll";

        public delegate void WinEventProc(HWINEVENTHOOK hWinEventHook, uint winEvent, HWND hwnd, int idObject, int idChild, uint idEventThread, uint dwmsEventTime);

        [Flags]
        public enum WINEVENT : uint
        {
            WINEVENT_OUTOFCONTEXT = 0x0000,
            WINEVENT_SKIPOWNTHREAD = 0x0001,
            WINEVENT_SKIPOWNPROCESS = 0x0002,
            WINEVENT_INCONTEXT = 0x0004,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010,
            SWP_SHOWWINDOW = 0x0040,
            SWP_HIDEWINDOW = 0x0080,
        }

        public static class EventConstants
        {
            public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
            public const uint EVENT_SYSTEM_MINIMIZESTART = 0x0016;
            public const uint EVENT_SYSTEM_MINIMIZEEND = 0x0017;
            public const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;

            public static LASTINPUTINFO Default => new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
        }

        [DllImport(Lib, SetLastError = true)]
        public static extern HWINEVENTHOOK SetWinEventHook(uint eventMin, uint eventMax, HINSTANCE hmodWinEventProc, WinEventProc pfnWinEventProc, uint idProcess, uint idThread, WINEVENT dwFlags);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWinEvent(HWINEVENTHOOK hWinEventHook);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(HWND hWnd);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(HWND hWnd);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HWND hWnd, out RECT lpRect);

        [DllImport(Lib)]
        public static extern HWND GetForegroundWindow();

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(HWND hWnd);

        [DllImport(Lib, SetLastError = true)]
        public static extern HWND GetParent(HWND hWnd);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
