/*
 * COM class factory that creates StatusUISourceFactory objects for the shell. CreateInstance first
 * rejects aggregation, then checks the requested interface id. Only where CloudFileUtils reports
 * status UI support does it return a COM pointer for IStorageProviderStatusUISourceFactory.
 */
using System;
using System.Runtime.InteropServices;
using Renlenia.COMLocalServer.ShellServices.ProviderStatusUI;
using SyvoNor.Utils;
using Windows.Storage.Provider;

namespace ShellIntegration
{
    internal class StatusUISourceFactoryClassFactory : ClassFactoryBase
    {
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private const string AcceptedInterfaceId1 = "00000000-0000-0000-0000-000000000000";
        private const string AcceptedInterfaceId2 = "00000000-0000-0000-0000-000000000000";

        public StatusUISourceFactoryClassFactory()
        {
        }

        public override void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            // ppvObject is cleared first, so it stays zero whenever an exception is thrown or
            // support is absent.
            ppvObject = IntPtr.Zero;

            if (pUnkOuter != IntPtr.Zero)
            {
                // ThrowExceptionForHR raises a COMException carrying the HRESULT, so nothing after
                // this runs for an aggregated request.
                Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
            }

            // The factory's own GUID comes from its Guid attribute. Any riid other than that GUID
            // or the two constants fails with E_NOINTERFACE.
            if (riid == typeof(StatusUISourceFactory).GUID
                || riid == new Guid(AcceptedInterfaceId1)
                || riid == new Guid(AcceptedInterfaceId2))
            {
                // When status UI is unsupported, the call returns normally with a zero pointer
                // instead of throwing an error HRESULT.
                if (CloudFileUtils.IsStorageProviderStatusUISupported)
                {
                    // The pointer is always for IStorageProviderStatusUISourceFactory, whichever
                    // accepted riid was requested.
                    ppvObject = Marshal.GetComInterfaceForObject(
                        new StatusUISourceFactory(),
                        typeof(IStorageProviderStatusUISourceFactory));
                }
            }
            else
            {
                Marshal.ThrowExceptionForHR(E_NOINTERFACE);
            }
        }
    }
}
