/*
 * Declares a plain record for one file (a validity flag, name, location, kind and size), a COM
 * interop interface for a shell folder, the flag bits passed to its EnumObjects, and a generic
 * interface that processes a command and returns one of the same type. Each type here is only a
 * declaration; nothing in this file calls another.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace App.Resources
{
  internal struct FileEntry {
    public bool IsValid;

    public string Name;

    public string Location;

    public FileDigest Kind;

    public long Size;
  }
}

namespace App.Resources
{
  /// <summary>
  /// Keep the methods in their declared order: an IUnknown-based COM interface is called by vtable
  /// slot, and PreserveSig hands back each HRESULT as an int instead of throwing.
  /// </summary>
  [ComImport]
  [Guid("000214E6-0000-0000-C000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IShellFolder
  {
    [PreserveSig]
    int ParseDisplayName([In] IntPtr hwnd, [In] IntPtr pbc, IntPtr pszDisplayName, [In] IntPtr pchEaten, IntPtr ppidl, [In] IntPtr pdwAttributes);
    [PreserveSig]
    int EnumObjects([In] IntPtr hwnd, [In] ShellFlags grfFlags, [In] IntPtr ppenumIDList);
    [PreserveSig]
    unsafe int BindToObject([In] IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, IntPtr* ppv);
    [PreserveSig]
    int BindToStorage([In] IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);
    [PreserveSig]
    int CompareIDs([In] int lParam, IntPtr pidl1, IntPtr pidl2);
    [PreserveSig]
    int CreateViewObject([In] IntPtr hwndOwner, [In] ref Guid riid, [In] IntPtr ppv);
    [PreserveSig]
    unsafe int GetAttributesOf([In] uint cidl, [In] IntPtr pidl, int* rgfInOut);
    [PreserveSig]
    unsafe int GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr apidl, ref Guid riid, IntPtr rgfReserved, IntPtr* ppv);
    [PreserveSig]
    int GetDisplayNameOf([In] IntPtr pidl, int uFlags, [In] IntPtr pName);
    [PreserveSig]
    int SetNameOf(IntPtr hwnd, [In] IntPtr pidl, [In] [MarshalAs(UnmanagedType.LPWStr)] string pszName, int uFlags, [In] IntPtr ppidlOut);
  }
}

namespace App.Resources
{
  /// <summary>
  /// Bit values, combinable with |, passed as grfFlags to EnumObjects.
  /// </summary>
  [Flags]
  internal enum ShellFlags
  {
    Flag32 = 32,
    Flag64 = 64,
    Flag128 = 128
  }
}

namespace App.Resources {
  internal interface ICommandProcessor<TCommand> where TCommand : class {
    TCommand Process(TCommand command);
  }
}
