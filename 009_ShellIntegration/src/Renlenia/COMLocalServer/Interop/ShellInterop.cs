using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Renlenia.COMLocalServer.Interop
{
    [Flags]
    public enum EXPCMDFLAGS : uint
    {
        ECF_DEFAULT = 0x000,
        ECF_HASSUBCOMMANDS = 0x001,
        ECF_HASSPLITBUTTON = 0x002,
        ECF_HIDELABEL = 0x004,
        ECF_ISSEPARATOR = 0x008,
        ECF_HASLUASHIELD = 0x010,
        ECF_SEPARATORBEFORE = 0x020,
        ECF_SEPARATORAFTER = 0x040,
        ECF_ISDROPDOWN = 0x080,
        ECF_TOGGLEABLE = 0x100,
        ECF_AUTOMENUICONS = 0x200
    }

    [Flags]
    public enum EXPCMDSTATE : uint
    {
        ECS_ENABLED = 0x00,
        ECS_DISABLED = 0x01,
        ECS_HIDDEN = 0x02,
        ECS_CHECKBOX = 0x04,
        ECS_CHECKED = 0x08,
        ECS_RADIOCHECK = 0x10
    }

    public enum SIGDN : uint
    {
        SIGDN_NORMALDISPLAY = 0x00000000,
        SIGDN_PARENTRELATIVEPARSING = 0x80018001,
        SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
        SIGDN_PARENTRELATIVEEDITING = 0x80031001,
        SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
        SIGDN_FILESYSPATH = 0x80058000,
        SIGDN_URL = 0x80068000
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public UIntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public POINT pt;
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    public interface IShellItem
    {
        [PreserveSig]
        int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetParent(out IShellItem ppsi);

        [PreserveSig]
        int GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [PreserveSig]
        int GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

        [PreserveSig]
        int Compare(IShellItem psi, uint hint, out int piOrder);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("b63ea76d-1f85-456f-a19c-48159efa858b")]
    public interface IShellItemArray
    {
        void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppvOut);

        void GetPropertyStore(int flags, ref Guid riid, out IntPtr ppv);

        void GetPropertyDescriptionList(IntPtr keyType, ref Guid riid, out IntPtr ppv);

        void GetAttributes(int attribFlags, uint sfgaoMask, out uint psfgaoAttribs);

        uint GetCount();

        IShellItem GetItemAt(uint dwIndex);

        void EnumItems(out IntPtr ppenumShellItems);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("a08ce4d0-fa25-44ab-b57c-c7b1c323e0b9")]
    public interface IExplorerCommand
    {
        [PreserveSig]
        int GetTitle(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [PreserveSig]
        int GetIcon(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszIcon);

        [PreserveSig]
        int GetToolTip(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszInfotip);

        [PreserveSig]
        int GetCanonicalName(out Guid pguidCommandName);

        [PreserveSig]
        int GetState(IShellItemArray psiItemArray, [MarshalAs(UnmanagedType.Bool)] bool fOkToBeSlow, out EXPCMDSTATE pCmdState);

        [PreserveSig]
        int Invoke(IShellItemArray psiItemArray, IBindCtx pbc);

        [PreserveSig]
        int GetFlags(out EXPCMDFLAGS pFlags);

        [PreserveSig]
        int EnumSubCommands(out IEnumExplorerCommand ppEnum);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("a88826f8-186f-4987-aade-ea0cef8fbfe8")]
    public interface IEnumExplorerCommand
    {
        [PreserveSig]
        int Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IExplorerCommand[] pUICommand, out uint pceltFetched);

        [PreserveSig]
        int Skip(uint celt);

        void Reset();
    }
}
