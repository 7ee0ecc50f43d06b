using System;
using System.Runtime.InteropServices;
using Renlenia.COMLocalServer;
using Renlenia.COMLocalServer.ShellServices;
using Windows.Storage.Provider;

namespace ShellIntegration
{
    /// <summary>Class factory of the thumbnail provider.</summary>
    internal class ThumbnailProviderFactory : ClassFactoryBase
    {
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        public override void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
            }

            if (riid == typeof(ThumbnailProvider).GUID || riid == typeof(IThumbnailProvider).GUID)
            {
                ppvObject = Marshal.GetComInterfaceForObject(new ThumbnailProvider(), typeof(IThumbnailProvider));
                return;
            }

            if (riid == typeof(IInitializeWithFile).GUID)
            {
                ppvObject = Marshal.GetComInterfaceForObject(new ThumbnailProvider(), typeof(IInitializeWithFile));
                return;
            }

            Marshal.ThrowExceptionForHR(User32.E_NOINTERFACE);
        }
    }

    /// <summary>Class factory of the custom state provider.</summary>
    internal class CustomStateProviderFactory : ClassFactoryBase
    {
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        public override void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
            }

            if (riid == typeof(CustomStateProvider).GUID || riid == typeof(IStorageProviderItemPropertySource).GUID)
            {
                ppvObject = Marshal.GetComInterfaceForObject(new CustomStateProvider(), typeof(IStorageProviderItemPropertySource));
                return;
            }

            Marshal.ThrowExceptionForHR(User32.E_NOINTERFACE);
        }
    }
}
