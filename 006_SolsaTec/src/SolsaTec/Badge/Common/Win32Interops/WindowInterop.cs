using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using SolsaTec.Badge.Common.Msaa;

namespace SolsaTec.Badge.Common.Win32Interops
{
    /// <summary>
    /// Window queries the plugins share: class names, top-level windows, show state, Office's
    /// window objects.
    /// </summary>
    public static class WindowInterop
    {
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;

        public static string GetWindowClassName(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero) return string.Empty;
            var builder = new StringBuilder(256);
            return NativeMethods.GetClassName(hwnd, builder, builder.Capacity) > 0 ? builder.ToString() : string.Empty;
        }

        /// <summary>Class name of the window's root owner.</summary>
        public static string GetAncestorWindowClassName(IntPtr hwnd)
        {
            return GetWindowClassName(NativeMethods.GetAncestor(hwnd, NativeMethods.AncestorFlags.RootOwner));
        }

        public static IEnumerable<IntPtr> EnumerateTopWindows(Func<IntPtr, bool> predicate)
        {
            var windows = new List<IntPtr>();
            NativeMethods.EnumWindows((hwnd, _) =>
            {
                if (predicate == null || predicate(hwnd)) windows.Add(hwnd);
                return true;
            }, IntPtr.Zero);
            return windows;
        }

        /// <summary>False when the window's placement cannot be read.</summary>
        public static bool TryGetWindowState(IntPtr hwnd, out WindowState state)
        {
            state = WindowState.Normal;
            var placement = new NativeMethods.WindowPlacement
            {
                Length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.WindowPlacement))
            };
            if (hwnd == IntPtr.Zero || !NativeMethods.GetWindowPlacement(hwnd, ref placement)) return false;
            state = placement.ShowCmd == SW_SHOWMINIMIZED ? WindowState.Minimized
                  : placement.ShowCmd == SW_SHOWMAXIMIZED ? WindowState.Maximized
                  : WindowState.Normal;
            return true;
        }

        /// <summary>The Office Window object behind a document window, or null.</summary>
        public static T GetOfficeWindow<T>(IntPtr hwnd) where T : class
        {
            return AccessibleObject.FromWindow<T>(hwnd);
        }
    }
}

namespace SolsaTec.Badge.Common
{
    using SolsaTec.Badge.Common.Win32Interops;

    public static class WindowHandleExtensions
    {
        /// <summary>The window's bounds in screen pixels.</summary>
        public static bool TryGetWindowRect(this IntPtr hwnd, out Rect rect)
        {
            rect = Rect.Empty;
            if (hwnd == IntPtr.Zero || !NativeMethods.GetWindowRect(hwnd, out var r)) return false;
            rect = new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
            return true;
        }
    }
}
