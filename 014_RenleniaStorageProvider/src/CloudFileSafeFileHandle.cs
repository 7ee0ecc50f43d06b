using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Renlenia.StorageProvider
{
    /// <summary>
    /// A handle on a placeholder opened through the Cloud Files API (CfOpenFileWithOplock), closed with
    /// CfCloseHandle. The FileShare form asks for exclusive use when no sharing is allowed.
    /// </summary>
    public class CloudFileSafeFileHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public CloudFileSafeFileHandle(string fullPath, FileShare share)
            : this(fullPath, share == FileShare.None
                ? CfApi.CF_OPEN_FILE_FLAGS.Exclusive | CfApi.CF_OPEN_FILE_FLAGS.WriteAccess
                : CfApi.CF_OPEN_FILE_FLAGS.None)
        {
        }

        public CloudFileSafeFileHandle(string fullPath, CfApi.CF_OPEN_FILE_FLAGS flags)
            : base(true)
        {
            if (CfApi.CfOpenFileWithOplock(fullPath, flags, out var protectedHandle) == 0)
            {
                SetHandle(protectedHandle);
            }
            else
            {
                SetHandle(new IntPtr(-1));
            }
        }

        public IntPtr GetWin32Handle()
        {
            return CfApi.CfGetWin32HandleFromProtectedHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            CfApi.CfCloseHandle(handle);
            return true;
        }
    }
}
