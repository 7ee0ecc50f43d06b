using System;
using System.Runtime.InteropServices;

namespace Renlenia.COMLocalServer.ShellServices.CopyHook
{
    /// <summary>The shell operation a copy hook is asked about (FO_* and the pre-scan codes).</summary>
    public enum ShellFileOperation : uint
    {
        FO_MOVE = 0x0001,
        FO_COPY = 0x0002,
        FO_DELETE = 0x0003,
        FO_RENAME = 0x0004,
        PRE_MOVE_SCAN = 0x0011,
        PRE_DELETE_SCAN = 0x0013
    }

    [Flags]
    public enum FILEOP_FLAGS : uint
    {
        FOF_MULTIDESTFILES = 0x0001,
        FOF_CONFIRMMOUSE = 0x0002,
        FOF_SILENT = 0x0004,
        FOF_RENAMEONCOLLISION = 0x0008,
        FOF_NOCONFIRMATION = 0x0010,
        FOF_WANTMAPPINGHANDLE = 0x0020,
        FOF_ALLOWUNDO = 0x0040,
        FOF_FILESONLY = 0x0080,
        FOF_SIMPLEPROGRESS = 0x0100,
        FOF_NOCONFIRMMKDIR = 0x0200,
        FOF_NOERRORUI = 0x0400,
        FOF_NOCOPYSECURITYATTRIBS = 0x0800
    }

    [Flags]
    public enum FileFlagsAndAttributes : uint
    {
        None = 0,
        ReadOnly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Normal = 0x00000080,
        ReparsePoint = 0x00000400,
        Offline = 0x00001000,
        Pinned = 0x00080000,
        Unpinned = 0x00100000,
        RecallOnDataAccess = 0x00400000
    }

    /// <summary>The copy hook's answer: go on, skip this item, or cancel the whole operation.</summary>
    public enum MB_RESULT : uint
    {
        IDOK = 1,
        IDCANCEL = 2,
        IDYES = 6,
        IDNO = 7
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7BF992A9-AF7A-4DBA-B2E5-4D080B1ECBC6")]
    public interface IStorageProviderCopyHook
    {
        [PreserveSig]
        int CopyCallback([Optional] IntPtr hwnd, ShellFileOperation operation, FILEOP_FLAGS flags,
            [MarshalAs(UnmanagedType.LPWStr)] string srcDir, FileFlagsAndAttributes srcAttribs,
            [Optional, MarshalAs(UnmanagedType.LPWStr)] string destDir, FileFlagsAndAttributes destAttribs,
            out MB_RESULT result);
    }
}
