/*
 * COM class factory that returns a new copy-hook object's interface pointer when the requested ID
 * matches any of three accepted IDs, and throws HRESULT exceptions for aggregation or other IDs.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Renlenia.COMLocalServer.ShellServices.CopyHook;
using SyvoNor.Utils;

namespace ShellIntegration
{
    internal class CopyHookClassFactory : ClassFactoryBase
    {
        private const int ClassENoAggregation = unchecked((int)0x80040110);
        private const int ENoInterface = unchecked((int)0x80004002);

        public CopyHookClassFactory()
        {
        }

        public override void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            // Starting at zero means a matching ID on a system without copy-hook support yields a
            // null pointer and no exception.
            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(ClassENoAggregation);
            }

            if (riid == typeof(StorageProviderCopyHook).GUID ||
                riid == new Guid(StringTable.GetString(4037)) ||
                riid == new Guid(StringTable.GetString(4110)))
            {
                if (CloudFileUtils.IsStorageProviderCopyHookSupported)
                {
                    // The pointer is always for IStorageProviderCopyHook, whichever of the three
                    // IDs matched.
                    ppvObject = Marshal.GetComInterfaceForObject(new StorageProviderCopyHook(), typeof(IStorageProviderCopyHook));
                }
            }
            else
            {
                Marshal.ThrowExceptionForHR(ENoInterface);
            }
        }
    }
}
