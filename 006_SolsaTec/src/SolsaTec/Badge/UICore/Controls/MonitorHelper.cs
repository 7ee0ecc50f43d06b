/*
 * Lists every display monitor by having Win32 EnumDisplayMonitors call back once per monitor. Each
 * callback reads that monitor's MONITORINFOEX into a list, which is then mapped to MonitorInfo
 * with a primary flag and a scaled work area and bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace SolsaTec.Badge.UICore.Controls;

public static class MonitorHelper
{
    public static IEnumerable<MonitorInfo> GetMonitorInfos(double scale = 1)
    {
        var monitors = new List<MonitorNativeMethods.MONITORINFOEX>();
        MonitorNativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
            (IntPtr hMonitor, IntPtr hdcMonitor, ref MonitorNativeMethods.RECT lprcMonitor, IntPtr dwData) =>
            {
                var mi = new MonitorNativeMethods.MONITORINFOEX();
                // GetMonitorInfo requires Size to be set to the structure's size before the call.
                mi.Size = Marshal.SizeOf(typeof(MonitorNativeMethods.MONITORINFOEX));
                MonitorNativeMethods.GetMonitorInfo(hMonitor, ref mi);
                monitors.Add(mi);
                return true;
            }, IntPtr.Zero);
        return monitors.Select(x =>
            new MonitorInfo(x.Flags == 1, x.WorkArea.ToRect(scale), x.Monitor.ToRect(scale)));
    }

    /// <summary>
    /// For example, Left 100 and Right 1380 with scale 0.5 give X 50 and width 640.
    /// </summary>
    public static Rect ToRect(this MonitorNativeMethods.RECT rect, double scale = 1)
    {
        return new Rect(rect.Left * scale, rect.Top * scale, (rect.Right - rect.Left) * scale,
            (rect.Bottom - rect.Top) * scale);
    }
}
