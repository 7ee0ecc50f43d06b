using System;
using System.Runtime.InteropServices;

namespace SyvoNor.Interop.PropertySystem
{
    /// <summary>
    /// PROPERTYKEY: a property set id and the property's id within it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PropertyKey
    {
        public Guid FormatId;
        public int PropertyId;

        public PropertyKey(Guid formatId, int propertyId)
        {
            FormatId = formatId;
            PropertyId = propertyId;
        }

        public override string ToString()
        {
            return FormatId.ToString("B") + ", " + PropertyId;
        }
    }

    /// <summary>
    /// IPropertyStore of the Windows property system.
    /// </summary>
    [ComImport]
    [Guid("886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyStore
    {
        [PreserveSig]
        int GetCount(out uint propertyCount);

        [PreserveSig]
        int GetAt(uint propertyIndex, out PropertyKey key);

        [PreserveSig]
        int GetValue([In] ref PropertyKey key, [Out] PropVariant pv);

        [PreserveSig]
        int SetValue([In] ref PropertyKey key, [In] PropVariant pv);

        [PreserveSig]
        int Commit();
    }

    /// <summary>
    /// The System.* property keys of the cloud-files and sync state (propkey.h).
    /// </summary>
    public static class System
    {
        private static readonly Guid StorageProviderFmtId = new Guid("E77E90DF-6271-4F5B-834F-0DD1F611E1BF");
        private static readonly Guid SyncFmtId = new Guid("FCEFF153-E839-4CF3-A9E7-EA22832094B8");

        public static readonly PropertyKey StorageProviderState = new PropertyKey(StorageProviderFmtId, 3);
        public static readonly PropertyKey StorageProviderTransferProgress = new PropertyKey(StorageProviderFmtId, 4);
        public static readonly PropertyKey SyncTransferStatus = new PropertyKey(SyncFmtId, 26);
        public static readonly PropertyKey LastSyncError = new PropertyKey(SyncFmtId, 107);
        public static readonly PropertyKey LastSyncWarning = new PropertyKey(SyncFmtId, 128);
        public static readonly PropertyKey FileOfflineAvailabilityStatus = new PropertyKey(new Guid("A94688B6-7D9F-4570-A648-E3DFC0AB2B3F"), 100);
        public static readonly PropertyKey FilePlaceholderStatus = new PropertyKey(new Guid("B2F9B9D6-FEC4-4DD5-94D7-8957488C807B"), 2);
    }
}
