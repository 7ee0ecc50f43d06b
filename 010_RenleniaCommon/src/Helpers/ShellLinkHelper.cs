using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Renlenia.Common.Helpers
{
    /// <summary>
    /// Creates and reads shortcuts (.lnk) through the Windows shell's ShellLink object (Windows
    /// only: elsewhere the COM object cannot be created and the calls throw).
    /// </summary>
    public static class ShellLinkHelper
    {
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        /// <summary>
        /// Returns the target path of the shortcut, or null when it names none.
        /// </summary>
        public static string GetShellLinkTarget(string linkPath)
        {
            var link = new ShellLink();
            try
            {
                ((IPersistFile)link).Load(linkPath, 0);
                var target = new StringBuilder(32768);
                ((IShellLinkW)link).GetPath(target, target.Capacity, IntPtr.Zero, 0);
                return target.Length > 0 ? target.ToString() : null;
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>
        /// Makes linkPath a shortcut to targetPath. Returns false when it already pointed there,
        /// true when it was created or rewritten.
        /// </summary>
        public static bool CreateOrUpdateShellLink(string targetPath, string linkPath)
        {
            return CreateOrUpdateShellLink(targetPath, IntPtr.Zero, linkPath);
        }

        /// <summary>
        /// The same, with the target set by its shell item id list when pidl is not zero (the shell
        /// extension's items; 013 NsRoot, NsFolderItem). The caller frees the pidl.
        /// </summary>
        public static bool CreateOrUpdateShellLink(string targetPath, IntPtr pidl, string linkPath)
        {
            if (File.Exists(linkPath) &&
                string.Equals(GetShellLinkTarget(linkPath), targetPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var link = new ShellLink();
            try
            {
                var shellLink = (IShellLinkW)link;
                if (pidl != IntPtr.Zero)
                {
                    shellLink.SetIDList(pidl);
                }
                else
                {
                    shellLink.SetPath(targetPath);
                }
                shellLink.SetWorkingDirectory(Path.GetDirectoryName(targetPath));
                ((IPersistFile)link).Save(linkPath, true);
                return true;
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }
    }
}
