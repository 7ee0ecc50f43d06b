using System;
using System.Runtime.InteropServices;

namespace SolsaTec.Badge.Common.Win32Interops
{
    /// <summary>OLE's container site of an embedded object (oleidl.h); only its identity is used.</summary>
    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
    }

    /// <summary>OLE's embedded object (oleidl.h), declared up to GetClientSite, the one member called.</summary>
    [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        void SetClientSite(IOleClientSite pClientSite);

        void GetClientSite(ref IOleClientSite ppClientSite);
    }
}
