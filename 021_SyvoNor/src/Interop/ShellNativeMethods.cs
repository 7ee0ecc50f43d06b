using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SyvoNor.Interop.PropertySystem;

namespace SyvoNor.Interop
{
    /// <summary>
    /// shell32/propsys calls: the property store of a file, PROPVARIANT building and change
    /// notifications to Explorer.
    /// </summary>
    public static class ShellNativeMethods
    {
        public const int S_OK = 0;

        public const string IID_ISHELLFOLDER = "000214E6-0000-0000-C000-000000000046";

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// SIIGBF flags of IShellItemImageFactory.GetImage.
        /// </summary>
        [Flags]
        public enum SIIGBF
        {
            RESIZETOFIT = 0x00,
            BIGGERSIZEOK = 0x01,
            MEMORYONLY = 0x02,
            ICONONLY = 0x04,
            THUMBNAILONLY = 0x08,
            INCACHEONLY = 0x10
        }

        [ComImport]
        [Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage([In, MarshalAs(UnmanagedType.Struct)] SIZE size, [In] SIIGBF flags, [Out] out IntPtr phbm);
        }

        /// <summary>
        /// IShellFolder; the methods are declared in vtable order.
        /// </summary>
        [ComImport]
        [Guid(IID_ISHELLFOLDER)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellFolder
        {
            [PreserveSig]
            int ParseDisplayName(IntPtr hwnd, IBindCtx pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);

            [PreserveSig]
            int EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);

            [PreserveSig]
            int BindToObject(IntPtr pidl, IBindCtx pbc, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellFolder ppv);

            [PreserveSig]
            int BindToStorage(IntPtr pidl, IBindCtx pbc, ref Guid riid, out IntPtr ppv);

            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

            [PreserveSig]
            int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

            [PreserveSig]
            int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgfInOut);

            [PreserveSig]
            int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid,
                ref uint rgfReserved, out IntPtr ppv);

            [PreserveSig]
            int GetDisplayNameOf(IntPtr pidl, uint uFlags, IntPtr pName);

            [PreserveSig]
            int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
        }

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder([MarshalAs(UnmanagedType.Interface)] out IShellFolder ppshf);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern int SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath, IntPtr pbc,
            ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory ppv);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [Flags]
        public enum GETPROPERTYSTOREFLAGS
        {
            GPS_DEFAULT = 0x00000000,
            GPS_HANDLERPROPERTIESONLY = 0x00000001,
            GPS_READWRITE = 0x00000002,
            GPS_TEMPORARY = 0x00000004,
            GPS_FASTPROPERTIESONLY = 0x00000008,
            GPS_OPENSLOWITEM = 0x00000010,
            GPS_DELAYCREATION = 0x00000020,
            GPS_BESTEFFORT = 0x00000040,
            GPS_NO_OPLOCK = 0x00000080,
            GPS_VOLATILEPROPERTIESONLY = 0x00002000
        }

        [Flags]
        public enum NotificationEvents : uint
        {
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEITEM = 0x00002000,
            SHCNE_ASSOCCHANGED = 0x08000000
        }

        [Flags]
        public enum NotificationFlags : uint
        {
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHW = 0x0005,
            SHCNF_FLUSH = 0x1000
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern int SHGetPropertyStoreFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            IBindCtx pbc,
            GETPROPERTYSTOREFLAGS flags,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out IPropertyStore propertyStore);

        [DllImport("propsys.dll", PreserveSig = true)]
        public static extern int InitPropVariantFromInt64Vector(
            [In, MarshalAs(UnmanagedType.LPArray)] long[] prgn,
            uint cElems,
            [Out] PropVariant ppropvar);

        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHParseDisplayName(
            [MarshalAs(UnmanagedType.LPWStr)] string pszName,
            IntPtr pbc,
            out IntPtr ppidl,
            uint sfgaoIn,
            out uint psfgaoOut);
    }
}
