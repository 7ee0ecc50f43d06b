using System;
using System.Runtime.InteropServices;
using SolsaTec.Badge.Common.Win32Interops;

namespace SolsaTec.Badge.Common.Msaa
{
    /// <summary>
    /// MSAA access to the object model a window exposes (OBJID_NATIVEOM): Office windows hand out
    /// their Window automation object this way.
    /// </summary>
    public static class AccessibleObject
    {
        private const uint OBJID_NATIVEOM = 0xFFFFFFF0;
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");

        /// <summary>The window's native object model as T, or null when it has none.</summary>
        public static T FromWindow<T>(IntPtr hwnd) where T : class
        {
            var iid = IID_IDispatch;
            if (hwnd == IntPtr.Zero) return null;
            try
            {
                return NativeMethods.AccessibleObjectFromWindow(hwnd, OBJID_NATIVEOM, ref iid, out var obj) >= 0 ? obj as T : null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is COMException)
            {
                return null;
            }
        }
    }
}
