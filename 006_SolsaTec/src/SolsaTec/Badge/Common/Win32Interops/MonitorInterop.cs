using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SolsaTec.Badge.Common.Win32Interops;
using Vanara.PInvoke;

namespace SolsaTec.Badge.Common.Win32Interops
{
    /// <summary>
    /// Win32 Monitor interop
    /// </summary>
    public class MonitorInterop
    {
        /// <summary>
        /// Returns NULL.
        /// </summary>
        public const uint MonitorDefaultToNull = 0;

        /// <summary>
        /// Returns a handle to the primary display monitor.
        /// </summary>
        public const uint MonitorDefaultToPrimary = 1;

        /// <summary>
        /// Returns a handle to the display monitor that is nearest to the point.
        /// </summary>
        public const uint MonitorDefaultToNearest = 2;

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MonitorInterop));

        /// <summary>
        /// GetDpiForMonitor Win32 function is available from the latest versions of Windows 8.1 
        /// </summary>
        private static readonly bool IsGetDpiForMonitorSupported = Environment.OSVersion.Version >= new Version(6, 3);

        #region native methods
        [DllImport("USER32", SetLastError = false)]
        internal static extern IntPtr MonitorFromWindow(IntPtr windowHandle, uint monitorFromFlag);

        [DllImport("USER32", SetLastError = false)]
        internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("GDI32", SetLastError = false)]
        internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("SHCORE", SetLastError = false)]
        internal static extern int GetDpiForMonitor(IntPtr monitor, MonitorDpiType monitorDpiType, out uint dpiX, out uint dpiY);
        #endregion

        /// <summary>
        /// Get scale factor of <paramref name="windowHandle"/> window, if failed, return 1d
        /// </summary>
        public static bool TryGetScaleFactor(IntPtr windowHandle, out double scaleFactor)
        {
            try
            {
                // GetScaleFactor already catches its own failures and returns 1, so this catch
                // only handles what escapes it and usually reports true.
                scaleFactor = GetScaleFactor(windowHandle);
                return true;
            }
            catch
            {
                scaleFactor = 1;
                return false;
            }
        }

        /// <summary>
        /// Get window scale factor
        /// </summary>
        public static double GetScaleFactor(IntPtr windowHandle)
        {
            var hdc = IntPtr.Zero;
            try
            {
                // An invalid handle gives a factor of 1 without throwing.
                if (!User32.IsWindow(windowHandle))
                {
                    return 1;
                }

                if (IsGetDpiForMonitorSupported)
                {
                    // With MonitorDefaultToNull a window on no monitor passes a null monitor
                    // handle, which makes GetDpiForMonitor fail and throw below.
                    var result = GetDpiForMonitor(MonitorFromWindow(windowHandle, MonitorDefaultToNull), MonitorDpiType.MdtDefault, out var dpiX, out _);
                    if (result != 0)
                    {
                        throw new Win32Exception("Can not get dpiX from hScreenDC", Marshal.GetExceptionForHR(result));
                    }

                    // The factor is 96 over the DPI, so it is below 1 on scaled screens, e.g. 144
                    // DPI gives 96 / 144 = 0.667.
                    return 96d / dpiX;
                }

                hdc = NativeMethods.GetWindowDC(windowHandle);
                if (hdc == IntPtr.Zero)
                {
                    throw new Win32Exception("Call GetMonitorHdc failed");
                }
                // LOGPIXELSX reports the system DPI for the window's device context; a returned 0
                // makes the division give infinity, not an exception.
                return 96d / GetDeviceCaps(hdc, (int)DeviceCap.Logpixelsx);
            }
            catch(Exception e)
            {
                Logger.Warn("Call MonitorInterop failed", e);
                return 1;
            }
            finally
            {
                // ReleaseDC runs even when hdc is still zero from the early return or the
                // GetDpiForMonitor branch.
                ReleaseDC(windowHandle, hdc);
            }
        }

        /// <summary>
        /// Monitor data structure
        /// </summary>
        public struct Monitorinfo
        {
            public uint CbSize { get; set; }

            public NativeMethods.Rect RcMonitor { get; set; }

            public NativeMethods.Rect RcWork { get; set; }

            public uint DwFlags { get; set; }
        }

        /// <summary>
        /// Specifies the type of dpi for obtaining device caps
        /// </summary>
        public enum DeviceCap
        {
            Driverversion = 0,
            Technology = 2,
            Horzsize = 4,
            Vertsize = 6,
            Horzres = 8,
            Vertres = 10,
            Bitspixel = 12,
            Planes = 14,
            Numbrushes = 16,
            Numpens = 18,
            Nummarkers = 20,
            Numfonts = 22,
            Numcolors = 24,
            Pdevicesize = 26,
            Curvecaps = 28,
            Linecaps = 30,
            Polygonalcaps = 32,
            Textcaps = 34,
            Clipcaps = 36,
            Rastercaps = 38,
            Aspectx = 40,
            Aspecty = 42,
            Aspectxy = 44,
            Shadeblendcaps = 45,
            /// <summary>
            /// LOGPIXELSX, horizontal logical pixels per inch, is the only entry this class reads.
            /// </summary>
            Logpixelsx = 88,
            Logpixelsy = 90,
            Sizepalette = 104,
            Numreserved = 106,
            Colorres = 108,
            Physicalwidth = 110,
            Physicalheight = 111,
            Physicaloffsetx = 112,
            Physicaloffsety = 113,
            Scalingfactorx = 114,
            Scalingfactory = 115,
            Vrefresh = 116,
            Desktopvertres = 117,
            Desktophorzres = 118,
            Bltalignment = 119
        }

        /// <summary>
        /// Specifies the type of dpi for obtaining monitor
        /// </summary>
        public enum MonitorDpiType : uint
        {
            //
            // Summary:
            //     The effective DPI. This value should be used when determining the correct scale
            //     factor for scaling UI elements. This incorporates the scale factor set by the
            //     user for this specific display.
            MdtDefault = 0,
            //
            // Summary:
            //     The effective DPI; same value as MdtDefault.
            MdtEffectiveDpi = 0,
            //
            // Summary:
            //     The angular DPI. This DPI ensures rendering at a compliant angular resolution
            //     on the screen. This does not include the scale factor set by the user for this
            //     specific display.
            MdtAngularDpi = 1,
            //
            // Summary:
            //     The raw DPI. This value is the linear DPI of the screen as measured on the screen
            //     itself. Use this value when you want to read the pixel density and not the recommended
            //     scaling setting. This does not include the scale factor set by the user for this
            //     specific display and is not guaranteed to be a supported DPI value.
            MdtRawDpi = 2,
        }
    }
}
