using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Renlenia.COMLocalServer.ShellServices.ContextMenu
{
    /// <summary>Reads the target of a shortcut (.lnk) with the shell's ShellLink object.</summary>
    internal static class ShellLinkHelper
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
        }

        /// <summary>Returns the target path, or the link itself when it cannot be read.</summary>
        public static string GetShellLinkTarget(string linkPath)
        {
            object link = null;
            try
            {
                link = new ShellLink();
                ((IPersistFile)link).Load(linkPath, 0);
                var target = new StringBuilder(32768);
                ((IShellLinkW)link).GetPath(target, target.Capacity, IntPtr.Zero, 0);
                return target.Length > 0 ? target.ToString() : linkPath;
            }
            catch (Exception)
            {
                return linkPath;
            }
            finally
            {
                if (link != null && Marshal.IsComObject(link))
                {
                    Marshal.ReleaseComObject(link);
                }
            }
        }
    }
}
