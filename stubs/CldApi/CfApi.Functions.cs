// Stand-in for the functions of the Cloud Files API (cldapi.dll); see CfApi.cs. Each returns an
// HRESULT like the real one and works on the files and the records kept by CloudFilterStandIn.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Renlenia.StorageProvider
{
    public static partial class CfApi
    {
        private static CloudFilterStandIn Host => CloudFilterStandIn.Instance;

        public static int CfConnectSyncRoot(string syncRootPath, CF_CALLBACK_REGISTRATION[] callbackTable, IntPtr callbackContext, CF_CONNECT_FLAGS connectFlags, ref long connectionKey)
        {
            return Host.Connect(syncRootPath, callbackTable, ref connectionKey);
        }

        public static int CfDisconnectSyncRoot(long connectionKey)
        {
            return Host.Disconnect(connectionKey);
        }

        public static int CfUnregisterSyncRoot(string syncRootPath)
        {
            return Host.Unregister(syncRootPath);
        }

        public static int CfGetSyncRootInfoByPath(string filePath, CF_SYNC_ROOT_INFO_CLASS infoClass, IntPtr infoBuffer, uint infoBufferLength, out uint returnedLength)
        {
            returnedLength = 0;
            if (infoClass != CF_SYNC_ROOT_INFO_CLASS.Standard)
            {
                return E_INVALIDARG;
            }

            var size = Marshal.SizeOf(typeof(CF_SYNC_ROOT_STANDARD_INFO));
            if (infoBufferLength < size)
            {
                return E_INVALIDARG;
            }

            var hr = Host.GetSyncRootStandardInfo(filePath, out var info);
            if (hr == S_OK)
            {
                Marshal.StructureToPtr(info, infoBuffer, false);
                returnedLength = (uint)size;
            }

            return hr;
        }

        public static int CfCreatePlaceholders(string baseDirectoryPath, [In, Out] CF_PLACEHOLDER_CREATE_INFO[] placeholderArray, uint placeholderCount, CF_CREATE_FLAGS createFlags, ref uint entriesProcessed)
        {
            for (var i = 0; i < placeholderCount; i++)
            {
                var hr = Host.CreatePlaceholder(CloudFilterStandIn.Normalize(baseDirectoryPath), ref placeholderArray[i]);
                placeholderArray[i].Result = hr;
                if (hr != S_OK)
                {
                    return hr;
                }

                entriesProcessed++;
            }

            return S_OK;
        }

        public static int CfOpenFileWithOplock(string filePath, CF_OPEN_FILE_FLAGS flags, out IntPtr protectedHandle)
        {
            return Host.Open(filePath, out protectedHandle);
        }

        public static IntPtr CfGetWin32HandleFromProtectedHandle(IntPtr protectedHandle)
        {
            return protectedHandle;
        }

        public static void CfCloseHandle(IntPtr fileHandle)
        {
            Host.Close(fileHandle);
        }

        public static int CfConvertToPlaceholder(IntPtr fileHandle, IntPtr fileIdentity, uint fileIdentityLength, CF_CONVERT_FLAGS convertFlags, ref long convertUsn, nint overlapped)
        {
            return Host.Convert(fileHandle, Copy(fileIdentity, fileIdentityLength), convertFlags);
        }

        public static int CfUpdatePlaceholder(IntPtr fileHandle, ref CF_FS_METADATA fsMetadata, IntPtr fileIdentity, uint fileIdentityLength, CF_FILE_RANGE[] dehydrateRangeArray, uint dehydrateRangeCount, CF_UPDATE_FLAGS updateFlags, ref long updateUsn, nint overlapped)
        {
            return Host.Update(fileHandle, fsMetadata, Copy(fileIdentity, fileIdentityLength), updateFlags);
        }

        public static int CfRevertPlaceholder(IntPtr fileHandle, CF_REVERT_FLAGS revertFlags, nint overlapped)
        {
            return Host.Revert(fileHandle);
        }

        public static int CfHydratePlaceholder(IntPtr fileHandle, long startingOffset, long length, CF_HYDRATE_FLAGS hydrateFlags, nint overlapped)
        {
            return Host.Hydrate(fileHandle, startingOffset, length);
        }

        public static int CfDehydratePlaceholder(IntPtr fileHandle, long startingOffset, long length, CF_DEHYDRATE_FLAGS dehydrateFlags, nint overlapped)
        {
            return Host.Dehydrate(fileHandle);
        }

        public static int CfSetInSyncState(IntPtr fileHandle, CF_IN_SYNC_STATE inSyncState, CF_SET_IN_SYNC_FLAGS inSyncFlags, ref long inSyncUsn)
        {
            return Host.SetInSync(fileHandle, inSyncState);
        }

        public static int CfSetPinState(IntPtr fileHandle, CF_PIN_STATE pinState, CF_SET_PIN_FLAGS pinFlags, nint overlapped)
        {
            return Host.SetPin(fileHandle, pinState, pinFlags);
        }

        public static int CfGetPlaceholderInfo(IntPtr fileHandle, CF_PLACEHOLDER_INFO_CLASS infoClass, IntPtr infoBuffer, uint infoBufferLength, out uint returnedLength)
        {
            returnedLength = 0;
            var hr = Host.GetPlaceholderInfo(fileHandle, out var basic, out var standard);
            if (hr != S_OK)
            {
                return hr;
            }

            object info = infoClass == CF_PLACEHOLDER_INFO_CLASS.Basic ? (object)basic : standard;
            var size = Marshal.SizeOf(info);
            if (infoBufferLength < size)
            {
                return E_INVALIDARG;
            }

            Marshal.StructureToPtr(info, infoBuffer, false);
            returnedLength = (uint)size;
            return S_OK;
        }

        /// <summary>
        /// The real call reads the attributes and reparse tag of the find data; here the state comes
        /// from the record of the item the find data names.
        /// </summary>
        public static CF_PLACEHOLDER_STATE CfGetPlaceholderStateFromFindData(ref SyvoNor.Interop.WIN32_FIND_DATA findData)
        {
            return Host.GetStateByFileName(findData.cFileName);
        }

        public static int CfExecute(ref CF_OPERATION_INFO opInfo, ref CF_OPERATION_PARAMETERS opParams)
        {
            return Host.Execute(ref opInfo, ref opParams);
        }

        public static int CfReportProviderProgress(long connectionKey, long transferKey, long providerProgressTotal, long providerProgressCompleted)
        {
            return Host.ReportProgress(connectionKey, transferKey, providerProgressTotal, providerProgressCompleted);
        }

        private static byte[] Copy(IntPtr data, uint length)
        {
            if (data == IntPtr.Zero || length == 0)
            {
                return null;
            }

            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, (int)length);
            return bytes;
        }
    }
}
