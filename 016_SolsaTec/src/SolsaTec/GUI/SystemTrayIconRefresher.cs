using System;
using System.Runtime.InteropServices;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Removes the icons that killed processes leave in the Windows notification area: moving
    /// the mouse over each icon makes the taskbar drop those whose window is gone. Windows only
    /// (user32); elsewhere the call throws and callers log it.
    /// </summary>
    public static class SystemTrayIconRefresher
    {
        private const int WM_MOUSEMOVE = 0x0200;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void RefreshTrayArea()
        {
            var tray = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
            var notify = FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
            var pager = FindWindowEx(notify, IntPtr.Zero, "SysPager", null);
            RefreshToolbar(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));
            // Icons hidden behind the overflow arrow live in a window of their own.
            var overflow = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "NotifyIconOverflowWindow", null);
            RefreshToolbar(FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
        }

        private static void RefreshToolbar(IntPtr toolbar)
        {
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out var rect))
            {
                return;
            }
            for (var x = rect.Left; x < rect.Right; x += 5)
            {
                for (var y = rect.Top; y < rect.Bottom; y += 5)
                {
                    SendMessage(toolbar, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) | (x & 0xFFFF)));
                }
            }
        }
    }
}
