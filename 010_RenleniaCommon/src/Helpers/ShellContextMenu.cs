/*
 * Gets a native shell context-menu interface pointer, either for a folder's background or for
 * chosen items inside that folder. The parent path is parsed from the desktop folder into an item
 * ID list and bound to its own shell folder, and each file name is then parsed relative to that
 * folder. Item ID lists are freed in the finally block, and the folder COM objects are released by
 * their DisposeRequired wrappers when the using blocks end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SyvoNor.Interop;

namespace Renlenia.Common.Helpers
{
  public static class ShellContextMenu
  {
    public static IntPtr GetNativeContextMenu(string parentPath, IEnumerable<string> fileNames)
    {
      var pContextual = IntPtr.Zero;

      using (var desktopFolder = GetDesktopFolder())
      {
        var pIdlParentDir = IntPtr.Zero;
        // Starts empty so the finally loop has nothing to free if parsing the parent path fails
        // before any children are resolved.
        var childrenPointers = new IntPtr[0];
        try
        {
          var eaten = 0U;
          uint sfgaoOut;
          desktopFolder.Value.ParseDisplayName(IntPtr.Zero, null, parentPath, out sfgaoOut, out pIdlParentDir, ref eaten);

          using (var parentDirFolder = GetFolderFromPidl(desktopFolder.Value, pIdlParentDir))
          {
            var contextualGuid = typeof(IContextMenu).GUID;
            // A null list asks for the folder's background menu. An empty list is handled
            // differently: no items resolve, so the result stays IntPtr.Zero.
            if (fileNames == null)
            {
              parentDirFolder.Value.CreateViewObject(IntPtr.Zero, ref contextualGuid, out pContextual);
            }
            else
            {
              // Names whose lookup gives a zero ID list are dropped, so the menu covers only the
              // items that resolved.
              childrenPointers = fileNames.Select(file => RelativePathPidl(parentDirFolder.Value, file))
                                          .Where(pChildrenPidl => pChildrenPidl != IntPtr.Zero)
                                          .ToArray();

              if (childrenPointers.Any())
              {
                var reserved = 0U;
                parentDirFolder.Value.GetUIObjectOf(IntPtr.Zero, (uint)childrenPointers.Length, childrenPointers, ref contextualGuid, ref reserved,
                                                    out pContextual);
              }
            }
          }
        }
        finally
        {
          Marshal.FreeCoTaskMem(pIdlParentDir);
          foreach (var pidl in childrenPointers) Marshal.FreeCoTaskMem(pidl);
        }
      }

      // This is IntPtr.Zero when no items resolved. Otherwise the pointer is returned without
      // being released here.
      return pContextual;
    }

    private static IntPtr RelativePathPidl(ShellNativeMethods.IShellFolder folder, string fileName)
    {
      var fileEaten = 0U;
      uint fsgaoFile;
      IntPtr childPidl;

      folder.ParseDisplayName(IntPtr.Zero, null, fileName, out fsgaoFile, out childPidl, ref fileEaten);
      return childPidl;
    }

    private static DisposeRequired<ShellNativeMethods.IShellFolder> GetDesktopFolder()
    {
      ShellNativeMethods.IShellFolder desktopFolder;
      ShellNativeMethods.SHGetDesktopFolder(out desktopFolder);
      return new DisposeRequired<ShellNativeMethods.IShellFolder>(desktopFolder, () =>
      {
        Marshal.ReleaseComObject(desktopFolder);
      });
    }

    private static DisposeRequired<ShellNativeMethods.IShellFolder> GetFolderFromPidl(ShellNativeMethods.IShellFolder parent, IntPtr pidl)
    {
      ShellNativeMethods.IShellFolder dirFolder;
      var guidIShellFolder = new Guid(ShellNativeMethods.IID_ISHELLFOLDER);
      parent.BindToObject(pidl, null, ref guidIShellFolder, out dirFolder);
      return new DisposeRequired<ShellNativeMethods.IShellFolder>(dirFolder, () =>
      {
        Marshal.ReleaseComObject(dirFolder);
      });
    }
  }
}
