/*
 * Win32 interop for listing display monitors and reading each one's bounds, work area and device
 * name. EnumDisplayMonitors calls the delegate once per monitor with its handle and rectangle, and
 * returning false stops the enumeration. That handle is then passed to GetMonitorInfo, which fills
 * a MONITORINFOEX.
 */
using System;
using System.Runtime.InteropServices;

namespace SolsaTec.Badge.UICore.Controls
{
    public static class MonitorNativeMethods
    {
        private const int CchDeviceName = 32;

        // Display Monitor
        public delegate bool EnumMonitorsDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        internal static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, EnumMonitorsDelegate lpfnEnum, IntPtr dwData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MONITORINFOEX
        {
            /// <summary>
            /// Set this to Marshal.SizeOf of the struct before calling GetMonitorInfo, or the call
            /// fails.
            /// </summary>
            public int Size;
            public RECT Monitor;
            public RECT WorkArea;
            public uint Flags;

            /// <summary>
            /// Fixed 32-character buffer, the same length as CchDeviceName.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);
    }
}
