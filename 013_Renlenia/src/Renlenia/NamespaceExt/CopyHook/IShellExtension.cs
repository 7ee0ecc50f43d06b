using System;
using System.Runtime.InteropServices;

namespace Renlenia.NamespaceExt.CopyHook
{
    /// <summary>
    /// The shell's copy-hook interface (ICopyHookW) that NsRoot implements: Explorer calls CopyCallback
    /// before it moves, copies, deletes or renames a folder; the returned DialogResult value (Yes, No,
    /// Cancel) lets the operation go on, skips it or stops it.
    /// </summary>
    [ComImport]
    [Guid("000214FC-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellExtension
    {
        [PreserveSig]
        uint CopyCallback(
            IntPtr parentWindow,
            FileOperation fileOperation,
            uint flags,
            [In, MarshalAs(UnmanagedType.LPWStr)] string source,
            uint sourceAttributes,
            [In, MarshalAs(UnmanagedType.LPWStr)] string destination,
            uint destinationAttributes);
    }
}
