// Stand-in for the Cloud Files API (cldapi.dll and the cloud files filter driver), compiled into
// Renlenia.StorageProvider as the CfApi class its callers use. Windows keeps placeholders in the
// file system; here a placeholder is an ordinary file or folder plus an in-process record (identity,
// in-sync and pin state, hydrated or not), connections are in-process callback tables, and
// CfExecute writes, reads and acknowledges for real on those files. CloudFilterStandIn plays the
// filter's side (it raises the callbacks). Enum members carry both the C names and the short names
// the callers use.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Renlenia.StorageProvider
{
    public static partial class CfApi
    {
        internal const int S_OK = 0;
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        internal const int E_HANDLE = unchecked((int)0x80070006);
        internal const int HR_FILE_NOT_FOUND = unchecked((int)0x80070002);
        internal const int HR_ALREADY_EXISTS = unchecked((int)0x800700B7);
        internal const int HR_NOT_A_CLOUD_FILE = unchecked((int)0x80070178);
        internal const int HR_NOT_UNDER_SYNC_ROOT = unchecked((int)0x80070186);
        internal const int HR_CLOUD_FILE_IN_USE = unchecked((int)0x80070187);
        internal const int HR_CANCELED = unchecked((int)0x8007018E);

        #region enums

        [Flags]
        public enum CF_CONNECT_FLAGS : uint
        {
            None = 0,
            RequireProcessInfo = 2,
            RequireFullFilePath = 4,
            BlockSelfImplicitHydration = 8
        }

        [Flags]
        public enum CF_CREATE_FLAGS : uint
        {
            None = 0,
            StopOnError = 1,
            DISABLE_ON_DEMAND_POPULATION = 2
        }

        [Flags]
        public enum CF_PLACEHOLDER_CREATE_FLAGS : uint
        {
            None = 0,
            DisableOnDemandPopulation = 1,
            MarkInSync = 2,
            Supersede = 4,
            AlwaysFull = 8
        }

        [Flags]
        public enum CF_CONVERT_FLAGS : uint
        {
            None = 0,
            MarkInSync = 1,
            Dehydrate = 2,
            EnableOnDemandPopulation = 4,
            AlwaysFull = 8,
            ForceConvertToCloudFile = 16,
            CF_CONVERT_FLAG_MARK_IN_SYNC = MarkInSync
        }

        [Flags]
        public enum CF_UPDATE_FLAGS : uint
        {
            None = 0,
            VerifyInSync = 1,
            MarkInSync = 2,
            Dehydrate = 4,
            EnableOnDemandPopulation = 8,
            DisableOnDemandPopulation = 16,
            RemoveFileIdentity = 32,
            ClearInSync = 64,
            CF_UPDATE_FLAG_MARK_IN_SYNC = MarkInSync
        }

        public enum CF_PIN_STATE : uint
        {
            Unspecified = 0,
            Pinned = 1,
            Unpinned = 2,
            Excluded = 3,
            Inherit = 4,
            CF_PIN_STATE_UNSPECIFIED = Unspecified,
            CF_PIN_STATE_PINNED = Pinned,
            CF_PIN_STATE_UNPINNED = Unpinned,
            CF_PIN_STATE_EXCLUDED = Excluded,
            UNSPECIFIED = Unspecified,
            PINNED = Pinned,
            UNPINNED = Unpinned
        }

        [Flags]
        public enum CF_SET_PIN_FLAGS : uint
        {
            None = 0,
            Recurse = 1,
            RecurseOnlyChildren = 2,
            RecurseStopOnError = 4,
            NONE = None,
            RECURSE = Recurse,
            CF_SET_PIN_FLAG_RECURSE = Recurse
        }

        public enum CF_IN_SYNC_STATE : uint
        {
            NotInSync = 0,
            InSync = 1
        }

        [Flags]
        public enum CF_SET_IN_SYNC_FLAGS : uint
        {
            None = 0
        }

        [Flags]
        public enum CF_PLACEHOLDER_STATE : uint
        {
            NoStates = 0,
            Placeholder = 1,
            SyncRoot = 2,
            EssentialPropPresent = 4,
            InSync = 8,
            Partial = 16,
            PartiallyOnDisk = 32,
            Invalid = 0xffffffff,
            CF_PLACEHOLDER_STATE_PARTIALLY_ON_DISK = PartiallyOnDisk
        }

        public enum CF_PLACEHOLDER_INFO_CLASS
        {
            Basic = 0,
            Standard = 1
        }

        public enum CF_SYNC_ROOT_INFO_CLASS
        {
            Basic = 0,
            Standard = 1,
            Provider = 2
        }

        public enum CF_SYNC_PROVIDER_STATUS : uint
        {
            Disconnected = 0,
            Idle = 1,
            PopulateNamespace = 2,
            PopulateMetadata = 4,
            PopulateContent = 8,
            SyncIncremental = 16,
            SyncFull = 32,
            ConnectivityLost = 64,
            Terminated = 0xFFFFFFFE,
            Error = 0xFFFFFFFF
        }

        [Flags]
        public enum CF_HYDRATE_FLAGS : uint
        {
            None = 0
        }

        [Flags]
        public enum CF_DEHYDRATE_FLAGS : uint
        {
            None = 0,
            Background = 1
        }

        [Flags]
        public enum CF_REVERT_FLAGS : uint
        {
            None = 0
        }

        [Flags]
        public enum CF_OPEN_FILE_FLAGS : uint
        {
            None = 0,
            Exclusive = 1,
            WriteAccess = 2,
            DeleteAccess = 4
        }

        public enum CF_CALLBACK_TYPE : uint
        {
            CF_CALLBACK_TYPE_FETCH_DATA = 0,
            CF_CALLBACK_TYPE_VALIDATE_DATA = 1,
            CF_CALLBACK_TYPE_CANCEL_FETCH_DATA = 2,
            CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS = 3,
            CF_CALLBACK_TYPE_CANCEL_FETCH_PLACEHOLDERS = 4,
            CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION = 5,
            CF_CALLBACK_TYPE_NOTIFY_FILE_CLOSE_COMPLETION = 6,
            CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE = 7,
            CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE_COMPLETION = 8,
            CF_CALLBACK_TYPE_NOTIFY_DELETE = 9,
            CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION = 10,
            CF_CALLBACK_TYPE_NOTIFY_RENAME = 11,
            CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION = 12,
            CF_CALLBACK_TYPE_NONE = 0xffffffff
        }

        [Flags]
        public enum CF_CALLBACK_RENAME_FLAGS : uint
        {
            CF_CALLBACK_RENAME_FLAG_NONE = 0,
            CF_CALLBACK_RENAME_FLAG_IS_DIRECTORY = 1,
            CF_CALLBACK_RENAME_FLAG_SOURCE_IN_SCOPE = 2,
            CF_CALLBACK_RENAME_FLAG_TARGET_IN_SCOPE = 4
        }

        [Flags]
        public enum CF_CALLBACK_DELETE_FLAGS : uint
        {
            CF_CALLBACK_DELETE_FLAG_NONE = 0,
            CF_CALLBACK_DELETE_FLAG_IS_DIRECTORY = 1,
            CF_CALLBACK_DELETE_FLAG_IS_UNDELETE = 2
        }

        public enum CF_OPERATION_TYPE : uint
        {
            TransferData = 0,
            RetrieveData = 1,
            AckData = 2,
            RestartHydration = 3,
            TransferPlaceholders = 4,
            AckDehydrate = 5,
            AckDelete = 6,
            AckRename = 7,
            CF_OPERATION_TYPE_TRANSFER_DATA = TransferData,
            CF_OPERATION_TYPE_RETRIEVE_DATA = RetrieveData,
            CF_OPERATION_TYPE_ACK_DATA = AckData,
            CF_OPERATION_TYPE_RESTART_HYDRATION = RestartHydration,
            CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS = TransferPlaceholders,
            CF_OPERATION_TYPE_ACK_DEHYDRATE = AckDehydrate,
            CF_OPERATION_TYPE_ACK_DELETE = AckDelete,
            CF_OPERATION_TYPE_ACK_RENAME = AckRename
        }

        [Flags]
        public enum CF_OPERATION_TRANSFER_DATA_FLAGS : uint { None = 0 }

        [Flags]
        public enum CF_OPERATION_RETRIEVE_DATA_FLAGS : uint { None = 0 }

        [Flags]
        public enum CF_OPERATION_RESTART_HYDRATION_FLAGS : uint { None = 0, MarkInSync = 1 }

        [Flags]
        public enum CF_OPERATION_ACK_DATA_FLAGS : uint { CF_OPERATION_ACK_DATA_FLAG_NONE = 0 }

        [Flags]
        public enum CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS : uint { None = 0, DisableOnDemandPopulation = 1 }

        [Flags]
        public enum CF_OPERATION_ACK_DEHYDRATE_FLAGS : uint { CF_OPERATION_ACK_DEHYDRATE_FLAG_NONE = 0 }

        [Flags]
        public enum CF_OPERATION_ACK_DELETE_FLAGS : uint { CF_OPERATION_ACK_DELETE_FLAG_NONE = 0 }

        [Flags]
        public enum CF_OPERATION_ACK_RENAME_FLAGS : uint { CF_OPERATION_ACK_RENAME_FLAG_NONE = 0 }

        #endregion

        #region structures

        [StructLayout(LayoutKind.Sequential)]
        public struct FILE_BASIC_INFO
        {
            public long CreationTime;
            public long LastAccessTime;
            public long LastWriteTime;
            public long ChangeTime;
            public uint FileAttributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_FS_METADATA
        {
            public FILE_BASIC_INFO BasicInfo;
            public long FileSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CF_PLACEHOLDER_CREATE_INFO
        {
            public string RelativeFileName;
            public CF_FS_METADATA FsMetadata;
            public IntPtr FileIdentity;
            public int FileIdentityLength;
            public CF_PLACEHOLDER_CREATE_FLAGS Flags;
            public int Result;
            public long CreateUsn;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_FILE_RANGE
        {
            public long StartingOffset;
            public long Length;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_PLACEHOLDER_BASIC_INFO
        {
            public CF_PIN_STATE PinState;
            public CF_IN_SYNC_STATE InSyncState;
            public long FileId;
            public long SyncRootFileId;
            public uint FileIdentityLength;

            /// <summary>Inline identity; 520 bytes is the largest identity the API accepts.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520)]
            public byte[] FileIdentity;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_PLACEHOLDER_STANDARD_INFO
        {
            public long OnDiskDataSize;
            public long ValidatedDataSize;
            public long ModifiedDataSize;
            public long PropertiesSize;
            public CF_PIN_STATE PinState;
            public CF_IN_SYNC_STATE InSyncState;
            public long FileId;
            public long SyncRootFileId;
            public uint FileIdentityLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 520)]
            public byte[] FileIdentity;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CF_SYNC_ROOT_STANDARD_INFO
        {
            public long SyncRootFileId;
            public uint HydrationPolicy;
            public uint PopulationPolicy;
            public uint InSyncPolicy;
            public uint HardLinkPolicy;
            public CF_SYNC_PROVIDER_STATUS ProviderStatus;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ProviderName;

            public Guid ProviderId;
            public uint SyncRootIdentityLength;
        }

        public struct CF_PROCESS_INFO
        {
            public uint StructSize;
            public uint ProcessId;
            public string ImagePath;
            public string PackageName;
            public string ApplicationId;
            public string CommandLine;
            public uint SessionId;
        }

        /// <summary>What the filter tells a callback about the item (the stand-in fills the managed fields).</summary>
        public struct CF_CALLBACK_INFO
        {
            public uint StructSize;
            public long ConnectionKey;
            public IntPtr CallbackContext;
            public string VolumeGuidName;
            public string VolumeDosName;
            public uint VolumeSerialNumber;
            public long SyncRootFileId;
            public byte[] SyncRootIdentity;
            public long FileId;
            public long FileSize;
            public byte[] FileIdentity;
            public string NormalizedPath;
            public long TransferKey;
            public byte PriorityHint;
            public CF_PROCESS_INFO ProcessInfo;
            public long RequestKey;
        }

        public struct CallbackFlags
        {
            public uint Flags;
        }

        public struct CancelParameters
        {
            public uint Flags;
            public long FileOffset;
            public long Length;
        }

        public struct FetchDataParameters
        {
            public uint Flags;
            public long RequiredFileOffset;
            public long RequiredLength;
            public long OptionalFileOffset;
            public long OptionalLength;
        }

        public struct ValidateDataParameters
        {
            public uint Flags;
            public long RequiredFileOffset;
            public long RequiredLength;
        }

        public struct FetchPlaceholdersParameters
        {
            public uint Flags;
            public string Pattern;
        }

        public struct DehydrateParameters
        {
            public uint Flags;
            public uint Reason;
        }

        public struct DeleteParameters
        {
            public CF_CALLBACK_DELETE_FLAGS Flags;
        }

        public struct RenameParameters
        {
            public CF_CALLBACK_RENAME_FLAGS Flags;
            public string TargetPath;
        }

        public struct RenameCompletionParameters
        {
            public uint Flags;
            public string SourcePath;
        }

        /// <summary>The parameters of each callback type; only the member of the raised type is filled.</summary>
        public struct CALLBACK_PARAMETERS_UNION
        {
            public CancelParameters Cancel;
            public FetchDataParameters FetchData;
            public ValidateDataParameters ValidateData;
            public FetchPlaceholdersParameters FetchPlaceholders;
            public CallbackFlags OpenCompletion;
            public CallbackFlags CloseCompletion;
            public DehydrateParameters Dehydrate;
            public DehydrateParameters DehydrateCompletion;
            public DeleteParameters Delete;
            public CallbackFlags DeleteCompletion;
            public RenameParameters Rename;
            public RenameCompletionParameters RenameCompletion;
        }

        public struct CF_CALLBACK_PARAMETERS
        {
            public uint ParamSize;
            public CALLBACK_PARAMETERS_UNION Union;
        }

        public delegate void CF_CALLBACK([In] ref CF_CALLBACK_INFO callbackInfo, [In] ref CF_CALLBACK_PARAMETERS callbackParameters);

        public struct CF_CALLBACK_REGISTRATION
        {
            public CF_CALLBACK_TYPE Type;
            public CF_CALLBACK Callback;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_OPERATION_INFO
        {
            public uint StructSize;
            public CF_OPERATION_TYPE Type;
            public long ConnectionKey;
            public long TransferKey;
            public IntPtr CorrelationVector;
            public IntPtr SyncStatus;
            public long RequestKey;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TransferData
        {
            public CF_OPERATION_TRANSFER_DATA_FLAGS Flags;
            public int CompletionStatus;
            public IntPtr Buffer;
            public long Offset;
            public long Length;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RetrieveData
        {
            public CF_OPERATION_RETRIEVE_DATA_FLAGS Flags;
            public IntPtr Buffer;
            public long Offset;
            public long Length;
            public long ReturnedLength;
        }

        /// <summary>
        /// The answer to a fetch-placeholders request: the folder's children (PlaceholderCount
        /// CF_PLACEHOLDER_CREATE_INFO structures at PlaceholderArray), or a failure status.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TransferPlaceholders
        {
            public CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS Flags;
            public int CompletionStatus;
            public long PlaceholderTotalCount;
            public IntPtr PlaceholderArray;
            public uint PlaceholderCount;
            public uint EntriesProcessed;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AckData
        {
            public CF_OPERATION_ACK_DATA_FLAGS Flags;
            public int CompletionStatus;
            public long Offset;
            public long Length;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RestartHydration
        {
            public CF_OPERATION_RESTART_HYDRATION_FLAGS Flags;
            public IntPtr FsMetadata;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AckDehydrate
        {
            public CF_OPERATION_ACK_DEHYDRATE_FLAGS Flags;
            public int CompletionStatus;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AckRename
        {
            public CF_OPERATION_ACK_RENAME_FLAGS Flags;
            public int CompletionStatus;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AckDelete
        {
            public CF_OPERATION_ACK_DELETE_FLAGS Flags;
            public int CompletionStatus;
        }

        /// <summary>The operation's parameters; only the member of CF_OPERATION_INFO.Type is read.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OPERATION_PARAMETERS_UNION
        {
            public TransferData TransferData;
            public RetrieveData RetrieveData;
            public AckData AckData;
            public TransferPlaceholders TransferPlaceholders;
            public RestartHydration RestartHydration;
            public AckDehydrate AckDehydrate;
            public AckRename AckRename;
            public AckDelete AckDelete;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_OPERATION_PARAMETERS
        {
            public uint ParamSize;
            public OPERATION_PARAMETERS_UNION Union;
        }

        #endregion
    }
}
