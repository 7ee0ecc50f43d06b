/*
 * Declares structs and enums that mirror Windows shell and COM types so they can cross into native
 * code through P/Invoke or COM interop. Each struct uses sequential layout, which keeps fields in
 * the declared order at the offsets native code expects. Each enum's numbers must match the native
 * values bit for bit.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.EZNamespaceExtensions.PropertySystem;

namespace LogicNP.EZNamespaceExtensions
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct BIND_OPTS
    {
        /// <summary>
        /// cbStruct carries the struct's own byte size, here four uints or 16 bytes, so native code
        /// can tell which layout it was handed.
        /// </summary>
        internal uint cbStruct;
        internal uint rfFlags;
        internal uint grfMode;
        internal uint dwTickCountDeadline;
    }

    internal enum CATEGORYINFO_FLAGS
    {
        CATINFO_NORMAL = 0,
        CATINFO_COLLAPSED = 1,
        CATINFO_HIDDEN = 2,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CATEGORY_INFO
    {
        internal CATEGORYINFO_FLAGS cif;
        /// <summary>
        /// The name is marshaled inline as a fixed block of 260 UTF-16 characters rather than as a
        /// pointer, so a longer string is cut to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string wszName;
    };

    internal enum CATSORT_FLAGS
    {
        CATSORT_DEFAULT = 0,
        CATSORT_NAME = 1,
    };

    [StructLayout(LayoutKind.Sequential)]
    internal struct CWPRETSTRUCT
    {
        /// <summary>
        /// Unlike CWPSTRUCT, this layout starts with lResult, so the two structs cannot be swapped
        /// even though their last four fields match.
        /// </summary>
        internal IntPtr lResult;
        internal IntPtr lParam;
        internal IntPtr wParam;
        internal uint message;
        internal IntPtr hwnd;
    };

    [StructLayout(LayoutKind.Sequential)]
    internal struct CWPSTRUCT
    {
        internal IntPtr lParam;
        internal IntPtr wParam;
        internal uint message;
        internal IntPtr hwnd;
    };

    internal enum ASSOCF
    {
        INIT_NOREMAPCLSID = 0x00000001,
        INIT_BYEXENAME = 0x00000002,
        /// <summary>
        /// Shares 0x2 with INIT_BYEXENAME, so either name sets the same bit.
        /// </summary>
        OPEN_BYEXENAME = 0x00000002,
        INIT_DEFAULTTOSTAR = 0x00000004,
        INIT_DEFAULTTOFOLDER = 0x00000008,
        NOUSERSETTINGS = 0x00000010,
        NOTRUNCATE = 0x00000020,
        VERIFY = 0x00000040,
        REMAPRUNDLL = 0x00000080,
        NOFIXUPS = 0x00000100,
        IGNOREBASECLASS = 0x00000200
    }

    internal enum ASSOCKEY
    {
        SHELLEXECCLASS = 1,
        APP,
        CLASS,
        BASECLASS,
        MAX
    }

    internal enum ASSOCDATA
    {
        MSIDESCRIPTOR = 1,
        NOACTIVATEHANDLER,
        QUERYCLASSSTORE,
    }

    internal enum ASSOCSTR
    {
        COMMAND = 1,
        EXECUTABLE,
        FRIENDLYDOCNAME,
        FRIENDLYAPPNAME,
        NOOPEN,
        SHELLNEWVALUE,
        DDECOMMAND,
        DDEIFEXEC,
        DDEAPPLICATION,
        DDETOPIC,
        INFOTIP,
        QUICKTIP,
        TILEINFO,
        CONTENTTYPE,
        DEFAULTICON,
        SHELLEXTENSION,
        MAX
    }

    [Flags]
    public enum BrowseFlags : int
    {
        /// <summary>
        /// None, BrowseDefault and ModeDefault are all zero, so a value is built by OR-ing one
        /// window choice with one mode, e.g. BrowseNewWindow | ModeExplore = 0x22.
        /// </summary>
        None = 0x0000,

        // Browse in place.
        BrowseDefault = 0x0000,
        BrowseSameWindow = 0x0001,
        BrowseNewWindow = 0x0002,

        // Mode.
        ModeDefault = 0x0000,
        ModeOpen = 0x0010,
        ModeExplore = 0x0020,

        // Direction for existing window.
        NavigateParent = 0x2000,
        NavigateBack = 0x4000,
        NavigateForward = 0x8000,
    }

    [Flags]
    public enum ChildrenType : int
    {
        CheckingForChildren = 0x0010,
        /// <summary>
        /// Bits combine by OR, e.g. Folders | NonFolders = 0x60 asks for both kinds of child.
        /// </summary>
        Folders = 0x0020,
        NonFolders = 0x0040,
        Hidden = 0x0080,
        InitOnFirstNext = 0x0100,
        NetPrinterSrch = 0x0200,
        Shareable = 0x0400,
        Storage = 0x0800,
        NavigationEnum = 0x1000,
        FastItems = 0x2000,
        FlatList = 0x4000,
        EnableAsync = 0x8000,
        IncludeSuperHidden = 0x10000,

        /// <summary>
        /// Children are asked for as the target of a drop (013 checks it); a bit the shell's own
        /// values leave unused.
        /// </summary>
        ctFOLDERDROP = 0x20000000,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ColumnId
    {
        /// <summary>
        /// A 16-byte GUID followed by a 4-byte id together name one column.
        /// </summary>
        internal Guid guid;
        internal uint pid;
    }
}
