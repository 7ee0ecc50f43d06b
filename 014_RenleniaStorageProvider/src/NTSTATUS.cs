namespace Renlenia.StorageProvider
{
    using System;

    /// <summary>
    /// These are NTSTATUS codes as 32-bit signed ints. Values with the top bit set need unchecked
    /// casts, for example 0xC0000022 becomes a negative int. The top two bits give severity: 0xC...
    /// is error, 0x8... is warning and 0x4... is informational. The codes in the Cloud Files region
    /// share the 0xCF00 code range, so 0xC000CF01 means provider not running.
    /// </summary>
    public static class NTSTATUS
    {
        #region NTSTATUS

        /// Values are 32 bit values laid out as follows:
        ///
        ///  3 3 2 2 2 2 2 2 2 2 2 2 1 1 1 1 1 1 1 1 1 1
        ///  1 0 9 8 7 6 5 4 3 2 1 0 9 8 7 6 5 4 3 2 1 0 9 8 7 6 5 4 3 2 1 0
        /// +---+-+-------------------------+-------------------------------+
        /// |Sev|C|       Facility          |               Code            |
        /// +---+-+-------------------------+-------------------------------+
        ///
        /// where
        ///
        /// Sev - is the severity code
        ///
        /// 00 - Success
        /// 01 - Informational
        /// 10 - Warning
        /// 11 - Error
        ///
        /// C - is the Customer code flag
        ///
        /// Facility - is the facility code
        ///
        /// Code - is the facility's status code
        ///
        ///
        /// Define the facility codes
        ///
        /// Define the severity codes
        ///
        /// MessageId: STATUS_SUCCESS
        ///
        /// MessageText:
        ///
        /// The operation completed successfully.
        ///
        public const int STATUS_SUCCESS = 0x00000000;

        ///
        /// MessageId: STATUS_PENDING
        ///
        /// MessageText:
        ///
        /// The operation that was requested is pending completion.
        ///
        public const int STATUS_PENDING = 0x00000103;

        ///
        /// MessageId: STATUS_NOTIFY_CLEANUP
        ///
        /// MessageText:
        ///
        /// Indicates a notify change directory completed without the buffer
        /// overflowing, but some data was truncated from the run.
        ///
        public const int STATUS_NOTIFY_CLEANUP = 0x0000010B;


        ///
        /// MessageId: STATUS_NOTIFY_ENUM_DIR
        ///
        /// MessageText:
        ///
        /// Indicates a notify change needs to be re-enumerated due to a tunneling operation.
        ///
        public const int STATUS_NOTIFY_ENUM_DIR = 0x0000010C;

        ///
        /// MessageId: SEC_I_CONTINUE_NEEDED
        ///
        /// MessageText:
        ///
        /// The enumeration should be continued.
        ///
        public const int SEC_I_CONTINUE_NEEDED = 0x00090312;

        ///
        /// MessageId: STATUS_OBJECT_NAME_EXISTS
        ///
        /// MessageText:
        ///
        /// An attempt was made to create an object but the object name already exists.
        ///
        public const int STATUS_OBJECT_NAME_EXISTS = 0x40000000;

        ///
        /// MessageId: STATUS_BUFFER_OVERFLOW
        ///
        /// MessageText:
        ///
        /// {Buffer Overflow}
        /// The data was too large to fit into the specified buffer.
        ///
        public const int STATUS_BUFFER_OVERFLOW = unchecked((int)0x80000005);

        ///
        /// MessageId: STATUS_NO_MORE_FILES
        ///
        /// MessageText:
        ///
        /// {No More Files}
        /// No more files were found which match the file specification.
        ///
        public const int STATUS_NO_MORE_FILES = unchecked((int)0x80000006);

        ///
        /// MessageId: SEC_E_SECPKG_NOT_FOUND
        ///
        /// MessageText:
        ///
        /// The requested security package does not exist.
        ///
        public const int SEC_E_SECPKG_NOT_FOUND = unchecked((int)0x80090305);

        ///
        /// MessageId: SEC_E_INVALID_TOKEN
        ///
        /// MessageText:
        ///
        /// The token supplied to the function is invalid.
        ///
        public const int SEC_E_INVALID_TOKEN = unchecked((int)0x80090308);

        ///
        /// MessageId: STATUS_NOT_IMPLEMENTED
        ///
        /// MessageText:
        ///
        /// {Not Implemented}
        /// The requested operation is not implemented.
        ///
        public const int STATUS_NOT_IMPLEMENTED = unchecked((int)0xC0000002);

        ///
        /// MessageId: STATUS_INVALID_INFO_CLASS
        ///
        /// MessageText:
        ///
        /// The specified information class is not a valid information class for the specified object.
        ///
        public const int STATUS_INVALID_INFO_CLASS = unchecked((int)0xC0000003);

        ///
        /// MessageId: STATUS_INVALID_HANDLE
        ///
        /// MessageText:
        ///
        /// An invalid HANDLE was specified.
        ///
        public const int STATUS_INVALID_HANDLE = unchecked((int)0xC0000008);

        ///
        /// MessageId: STATUS_INVALID_PARAMETER
        ///
        /// MessageText:
        ///
        /// An invalid parameter was passed to a service or function.
        ///
        public const int STATUS_INVALID_PARAMETER = unchecked((int)0xC000000D);

        ///
        /// MessageId: STATUS_NO_SUCH_DEVICE
        ///
        /// MessageText:
        ///
        /// A device which does not exist was specified.
        ///
        public const int STATUS_NO_SUCH_DEVICE = unchecked((int)0xC000000E);

        ///
        /// MessageId: STATUS_NO_SUCH_FILE
        ///
        /// MessageText:
        ///
        /// {File Not Found}
        /// The file %hs does not exist.
        ///
        public const int STATUS_NO_SUCH_FILE = unchecked((int)0xC000000F);


        ///
        /// MessageId: STATUS_END_OF_FILE
        ///
        /// MessageText:
        ///
        /// {End Of File}
        /// The end-of-file marker has been reached. There is no valid
        /// data in the file beyond this marker.
        ///
        public const int STATUS_END_OF_FILE = unchecked((int)0xC0000011);

        ///
        /// MessageId: STATUS_MORE_PROCESSING_REQUIRED
        ///
        /// MessageText:
        ///
        /// {Still Busy}
        /// The operation requires more information to be processed.
        ///
        public const int STATUS_MORE_PROCESSING_REQUIRED = unchecked((int)0xC0000016);

        ///
        /// MessageId: STATUS_ACCESS_DENIED
        ///
        /// MessageText:
        ///
        /// {Access Denied}
        /// A process has requested access to an object but has not been granted those access rights.
        ///
        public const int STATUS_ACCESS_DENIED = unchecked((int)0xC0000022);

        ///
        /// MessageId: STATUS_BUFFER_TOO_SMALL
        ///
        /// MessageText:
        ///
        /// {Buffer Too Small}
        /// The buffer is too small to contain the entry. No information has been written to the buffer.
        ///
        public const int STATUS_BUFFER_TOO_SMALL = unchecked((int)0xC0000023);

        ///
        /// MessageId: STATUS_OBJECT_NAME_INVALID
        ///
        /// MessageText:
        ///
        /// Object Name invalid
        ///
        public const int STATUS_OBJECT_NAME_INVALID = unchecked((int)0xC0000033);

        ///
        /// MessageId: STATUS_OBJECT_NAME_NOT_FOUND
        ///
        /// MessageText:
        ///
        /// Object Name not found
        ///
        public const int STATUS_OBJECT_NAME_NOT_FOUND = unchecked((int)0xC0000034);


        ///
        /// MessageId: STATUS_OBJECT_NAME_COLLISION
        ///
        /// MessageText:
        ///
        /// Object Name already exists
        ///
        public const int STATUS_OBJECT_NAME_COLLISION = unchecked((int)0xC0000035);

        ///
        /// MessageId: STATUS_OBJECT_PATH_INVALID
        ///
        /// MessageText:
        ///
        /// Object Path Component was not a directory object
        ///
        public const int STATUS_OBJECT_PATH_INVALID = unchecked((int)0xC0000039);

        ///
        /// MessageId: STATUS_OBJECT_PATH_NOT_FOUND
        ///
        /// MessageText:
        ///
        /// {Path Not Found}
        /// Part of a path could not be found.
        ///
        public const int STATUS_OBJECT_PATH_NOT_FOUND = unchecked((int)0xC000003A);

        ///
        /// MessageId: STATUS_OBJECT_PATH_SYNTAX_BAD
        ///
        /// MessageText:
        ///
        /// {Bad Path}
        /// The path %hs is not of a valid form.
        ///
        public const int STATUS_OBJECT_PATH_SYNTAX_BAD = unchecked((int)0xC000003B);

        ///
        /// MessageId: STATUS_DATA_ERROR
        ///
        /// MessageText:
        ///
        /// {Data Error (Cyclic Redundancy Check)}
        ///
        public const int STATUS_DATA_ERROR = unchecked((int)0xC000003E);

        ///
        /// MessageId: STATUS_SHARING_VIOLATION
        ///
        /// MessageText:
        ///
        /// {Sharing Violation}
        /// The process cannot access the file because it is being used by another process.
        ///
        public const int STATUS_SHARING_VIOLATION = unchecked((int)0xC0000043);

        ///
        /// MessageId: STATUS_FILE_LOCK_CONFLICT
        ///
        /// MessageText:
        ///
        /// A requested file lock conflicts with an existing lock.
        ///
        public const int STATUS_FILE_LOCK_CONFLICT = unchecked((int)0xC0000054);

        ///
        /// MessageId: STATUS_LOCK_NOT_GRANTED
        ///
        /// MessageText:
        ///
        /// A requested file lock cannot be granted due to other existing locks.
        ///
        public const int STATUS_LOCK_NOT_GRANTED = unchecked((int)0xC0000055);

        ///
        /// MessageId: STATUS_DELETE_PENDING
        ///
        /// MessageText:
        ///
        /// A non close operation has been requested of a file object with a delete pending.
        ///
        public const int STATUS_DELETE_PENDING = unchecked((int)0xC0000056);


        ///
        /// MessageId: STATUS_PRIVILEGE_NOT_HELD
        ///
        /// MessageText:
        ///
        /// {Privilege Not Held}
        /// A required privilege is not held by the client.
        ///
        public const int STATUS_PRIVILEGE_NOT_HELD = unchecked((int)0xC0000061);

        ///
        /// MessageId: STATUS_LOGON_FAILURE
        ///
        /// MessageText:
        ///
        /// {Logon Failure}
        /// The name or password is incorrect.
        ///
        public const int STATUS_LOGON_FAILURE = unchecked((int)0xC000006D);

        ///
        /// MessageId: STATUS_ACCOUNT_RESTRICTION
        ///
        /// MessageText:
        ///
        /// {Access Denied}
        /// Indicates a referenced user name and authentication information are valid,
        /// but some user account restriction has prevented successful authentication (such as time-of-day restrictions).
        ///
        public const int STATUS_ACCOUNT_RESTRICTION = unchecked((int)0xC000006E);

        ///
        /// MessageId: STATUS_INVALID_LOGON_HOURS
        ///
        /// MessageText:
        ///
        /// {Logon Failure}
        /// The user account has time restrictions and may not be logged onto at this time.
        ///
        public const int STATUS_INVALID_LOGON_HOURS = unchecked((int)0xC000006F);

        ///
        /// MessageId: STATUS_INVALID_WORKSTATION
        ///
        /// MessageText:
        ///
        /// {Logon Failure}
        /// The user account is restricted such that it may not be used to log on from the source workstation.
        ///
        public const int STATUS_INVALID_WORKSTATION = unchecked((int)0xC0000070);

        ///
        /// MessageId: STATUS_PASSWORD_EXPIRED
        ///
        /// MessageText:
        ///
        /// {Password Expired}
        /// The user's password has expired.
        ///
        public const int STATUS_PASSWORD_EXPIRED = unchecked((int)0xC0000071);

        ///
        /// MessageId: STATUS_ACCOUNT_DISABLED
        ///
        /// MessageText:
        ///
        /// {Account Disabled}
        /// The referenced account is currently disabled and may not be logged on to.
        ///
        public const int STATUS_ACCOUNT_DISABLED = unchecked((int)0xC0000072);


        ///
        /// MessageId: STATUS_RANGE_NOT_LOCKED
        ///
        /// MessageText:
        ///
        /// Indicates an unlock operation was requested on a byte range which was not locked.
        ///
        public const int STATUS_RANGE_NOT_LOCKED = unchecked((int)0xC000007E);

        ///
        /// MessageId: STATUS_DISK_FULL
        ///
        /// MessageText:
        ///
        /// {Out of Disk Space}
        /// There is not enough space on the disk.
        ///
        public const int STATUS_DISK_FULL = unchecked((int)0xC000007F);


        ///
        /// MessageId: STATUS_INSUFFICIENT_RESOURCES
        ///
        /// MessageText:
        ///
        /// {Insufficient Resources}
        /// There are not enough system resources to finish the requested operation.
        ///
        public const int STATUS_INSUFFICIENT_RESOURCES = unchecked((int)0xC000009A);

        ///
        /// MessageId: STATUS_MEDIA_WRITE_PROTECTED
        ///
        /// MessageText:
        ///
        /// {Write Protect Error}
        /// The requested operation could not be completed due to a file system limitation
        ///
        public const int STATUS_MEDIA_WRITE_PROTECTED = unchecked((int)0xC00000A2);

        ///
        /// MessageId: STATUS_FILE_IS_A_DIRECTORY
        ///
        /// MessageText:
        ///
        /// The file that was specified as a target is a directory and the caller did not specify
        /// that it could be treated as a file.
        ///
        public const int STATUS_FILE_IS_A_DIRECTORY = unchecked((int)0xC00000BA);

        ///
        /// MessageId: STATUS_NOT_SUPPORTED
        ///
        /// MessageText:
        ///
        /// {Unsupported}
        /// The request is not supported.
        ///
        public const int STATUS_NOT_SUPPORTED = unchecked((int)0xC00000BB);

        ///
        /// MessageId: STATUS_NETWORK_NAME_DELETED
        ///
        /// MessageText:
        ///
        /// {Network Name Deleted}
        /// The network name was deleted.
        ///
        public const int STATUS_NETWORK_NAME_DELETED = unchecked((int)0xC00000C9);

        ///
        /// MessageId: STATUS_BAD_DEVICE_TYPE
        ///
        /// MessageText:
        ///
        /// {Incorrect Network Resource Type}
        /// The specified share name cannot be used on this computer.
        ///
        public const int STATUS_BAD_DEVICE_TYPE = unchecked((int)0xC00000CB);

        ///
        /// MessageId: STATUS_BAD_NETWORK_NAME
        ///
        /// MessageText:
        ///
        /// {Network Name Not Found}
        /// The specified share name cannot be found on the computer.
        ///
        public const int STATUS_BAD_NETWORK_NAME = unchecked((int)0xC00000CC);

        ///
        /// MessageId: STATUS_TOO_MANY_SESSIONS
        ///
        /// MessageText:
        ///
        /// The session was terminated by the server for various system resources such as paged pool and nonpaged pool.
        ///
        public const int STATUS_TOO_MANY_SESSIONS = unchecked((int)0xC00000CE);


        ///
        /// MessageId: STATUS_DIRECTORY_NOT_EMPTY
        ///
        /// MessageText:
        ///
        /// The directory is not empty.
        ///
        public const int STATUS_DIRECTORY_NOT_EMPTY = unchecked((int)0xC0000101);

        ///
        /// MessageId: STATUS_TOO_MANY_OPENED_FILES
        ///
        /// MessageText:
        ///
        /// Too many files are opened.
        ///
        public const int STATUS_TOO_MANY_OPENED_FILES = unchecked((int)0xC000011F);

        ///
        /// MessageId: STATUS_CANCELLED
        ///
        /// MessageText:
        ///
        /// The I/O request was canceled.
        ///
        public const int STATUS_CANCELLED = unchecked((int)0xC0000120);

        ///
        /// MessageId: STATUS_CANNOT_DELETE
        ///
        /// MessageText:
        ///
        /// {Access Denied}
        /// An attempt has been made to remove a file or directory which cannot be deleted.
        ///
        public const int STATUS_CANNOT_DELETE = unchecked((int)0xC0000121);

        ///
        /// MessageId: STATUS_FILE_CLOSED
        ///
        /// MessageText:
        ///
        /// {File Closed}
        /// An I/O request other than close and several other special case operations was attempted using a file object that had already been closed.
        ///
        public const int STATUS_FILE_CLOSED = unchecked((int)0xC0000128);

        ///
        /// MessageId: STATUS_LOGON_TYPE_NOT_GRANTED
        ///
        /// MessageText:
        ///
        /// {Logon Failure}
        /// The user has not been granted the requested logon type at this computer.
        ///
        public const int STATUS_LOGON_TYPE_NOT_GRANTED = unchecked((int)0xC000015B);

        ///
        /// MessageId: STATUS_ACCOUNT_EXPIRED
        ///
        /// MessageText:
        ///
        /// {Account Expired}
        /// The referenced account has expired.
        ///
        public const int STATUS_ACCOUNT_EXPIRED = unchecked((int)0xC0000193);

        ///
        /// MessageId: STATUS_FS_DRIVER_REQUIRED
        ///
        /// MessageText:
        ///
        /// A volume has been accessed for which a file system driver is required that has not yet been loaded.
        ///
        public const int STATUS_FS_DRIVER_REQUIRED = unchecked((int)0xC000019C);

        ///
        /// MessageId: STATUS_USER_SESSION_DELETED
        ///
        /// MessageText:
        ///
        /// Remote user session has been deleted.
        ///
        public const int STATUS_USER_SESSION_DELETED = unchecked((int)0xC0000203);

        ///
        /// MessageId: STATUS_INSUFF_SERVER_RESOURCES
        ///
        /// MessageText:
        ///
        /// Indicates not enough server storage is available to process this command.
        ///
        public const int STATUS_INSUFF_SERVER_RESOURCES = unchecked((int)0xC0000205);

        ///
        /// MessageId: STATUS_ACCOUNT_LOCKED_OUT
        ///
        /// MessageText:
        ///
        /// {Account Locked Out}
        /// The referenced account is currently locked out and may not be logged on to.
        ///
        public const int STATUS_ACCOUNT_LOCKED_OUT = unchecked((int)0xC0000234);

        ///
        /// MessageId: STATUS_PASSWORD_MUST_CHANGE
        ///
        /// MessageText:
        ///
        /// {Password Must Change}
        /// The user password must be changed before logging on the first time.
        ///
        public const int STATUS_PASSWORD_MUST_CHANGE = unchecked((int)0xC0000224);

        ///
        /// MessageId: STATUS_UNSUCCESSFUL
        ///
        /// MessageText:
        ///
        /// The requested operation was unsuccessful.
        ///
        public const int STATUS_UNSUCCESSFUL = unchecked((int)0xC0000001);

        ///
        /// MessageId: STATUS_INVALID_SMB
        ///
        /// MessageText:
        ///
        /// Indicates an invalid SMB was passed on the request.
        ///
        public const int STATUS_INVALID_SMB = unchecked((int)0x00010002);

        ///
        /// MessageId: STATUS_SMB_BAD_COMMAND
        ///
        /// MessageText:
        ///
        /// Indicates an invalid command was passed in the SMB.
        ///
        public const int STATUS_SMB_BAD_COMMAND = unchecked((int)0x00160002);

        ///
        /// MessageId: STATUS_SMB_BAD_FID
        ///
        /// MessageText:
        ///
        /// {SMB Fid Invalid}
        /// The indicated SMB Fid (handle) is invalid.
        ///
        public const int STATUS_SMB_BAD_FID = unchecked((int)0x00060001);

        ///
        /// MessageId: STATUS_SMB_BAD_TID
        ///
        /// MessageText:
        ///
        /// {SMB Tid Invalid}
        /// The indicated SMB Tid (tree connection) is invalid.
        ///
        public const int STATUS_SMB_BAD_TID = unchecked((int)0x00050002);

        ///
        /// MessageId: STATUS_OS2_INVALID_ACCESS
        ///
        /// MessageText:
        ///
        /// OS/2 API return: Permission denied.
        ///
        public const int STATUS_OS2_INVALID_ACCESS = unchecked((int)0x000C0001);

        ///
        /// MessageId: STATUS_OS2_NO_MORE_SIDS
        ///
        /// MessageText:
        ///
        /// OS/2 API return: No more SIDs.
        ///
        public const int STATUS_OS2_NO_MORE_SIDS = unchecked((int)0x00710001);

        /**
        * ps info level or file info level is invalid.
        * OS/2 return code 124 (0x7C).
        */

        ///
        /// MessageId: STATUS_OS2_INVALID_LEVEL
        ///
        /// MessageText:
        ///
        /// OS/2 API return: Invalid level.
        ///
        public const int STATUS_OS2_INVALID_LEVEL = unchecked((int)0x007C0001);

        #endregion

        #region CloudFilter通知错误

        /// <summary>
        /// MessageText:
        ///  
        /// Cloud Files API returned an error that indicates the sync root metadata is corrupt. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT = unchecked((int)0xC000CF00);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled since the sync provider has disconnected from the operating system. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_PROVIDER_NOT_RUNNING = unchecked((int)0xC000CF01);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the metadata of the file has been corrupted.
        /// </summary>
        public const int STATUS_CLOUD_FILE_METADATA_CORRUPT = unchecked((int)0xC000CF02);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the file metadata is too large to fit within the volume’s metadata storage. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_METADATA_TOO_LARGE = unchecked((int)0xC000CF03);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the property blob of the file is too large.
        /// </summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_BLOB_TOO_LARGE = unchecked((int)0x8000CF04);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the property blob attach request could not be completed because there are too many property blobs for the file.
        /// </summary>
        public const int STATUS_CLOUD_FILE_TOO_MANY_PROPERTY_BLOBS = unchecked((int)0x8000CF05);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the property blob version is newer than the ones the lastest driver understands.
        /// </summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_VERSION_NOT_SUPPORTED = unchecked((int)0xC000CF06);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates an operation requiring a cloud file did not find the cloud file marker. 
        /// </summary>
        public const int STATUS_NOT_A_CLOUD_FILE = unchecked((int)0xC000CF07);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates a cloud file is not in sync with the cloud content. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_NOT_IN_SYNC = unchecked((int)0xC000CF08);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates an anchor already exists for a different path.
        /// </summary>
        public const int STATUS_CLOUD_FILE_ALREADY_CONNECTED = unchecked((int)0xC000CF09);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the expected behavior can’t be applied to the file. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_NOT_SUPPORTED = unchecked((int)0xC000CF0A);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the cloud file does not satisfy the request due to some invalid condition. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_INVALID_REQUEST = unchecked((int)0xC000CF0B);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the volume containing the file is read-only. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_READ_ONLY_VOLUME = unchecked((int)0xC000CF0C);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the reparse tag requested belongs to a sync provider and cannot be set by the caller.
        /// </summary>
        public const int STATUS_CLOUD_FILE_CONNECTED_PROVIDER_ONLY = unchecked((int)0xC000CF0D);

        /// <summary>
        ///  
        /// MessageText:
        /// Cloud Files API returned an error that indicates the disk state for a provider sync root has been modified since it was created by handing to a sync registrar. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_VALIDATION_FAILED = unchecked((int)0xC000CF0E);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the end to end authentication request failed. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_AUTHENTICATION_FAILED = unchecked((int)0xC000CF0F);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled because resources are temporarily unavailable. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_INSUFFICIENT_RESOURCES = unchecked((int)0xC000CF10);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled right now because the network is unavailable.
        /// </summary>
        public const int STATUS_CLOUD_FILE_NETWORK_UNAVAILABLE = unchecked((int)0xC000CF11);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_UNSUCCESSFUL = unchecked((int)0xC000CF12);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates that the 
        /// file is not under the sync root that was registered with the Cloud Files API. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_NOT_UNDER_SYNC_ROOT = unchecked((int)0xC000CF13);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the cloud file is in use by other applications. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_IN_USE = unchecked((int)0xC000CF14);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the file appears as pinned in cloud file cache. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_PINNED = unchecked((int)0xC000CF15);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled at the moment. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_REQUEST_ABORTED = unchecked((int)0xC000CF16);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the operating system detects the content of the file is corrupted.
        /// </summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_CORRUPT = unchecked((int)0xC000CF17);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled because your app doesn’t own the sync root.
        /// </summary>
        public const int STATUS_CLOUD_FILE_ACCESS_DENIED = unchecked((int)0xC000CF18);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled because the file is a hardlink and the file system does not support hardlinks on cloud files.
        /// </summary>
        public const int STATUS_CLOUD_FILE_INCOMPATIBLE_HARDLINKS = unchecked((int)0xC000CF19);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request could not be handled because another request is in progress and the two requests conflict.
        /// </summary>
        public const int STATUS_CLOUD_FILE_PROPERTY_LOCK_CONFLICT = unchecked((int)0xC000CF1A);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the request was canceled.
        /// </summary>
        public const int STATUS_CLOUD_FILE_REQUEST_CANCELED = unchecked((int)0xC000CF1B);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error and indicates that the sync provider process has terminated. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_PROVIDER_TERMINATED = unchecked((int)0xC000CF1D);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the directory entry doesn’t belong to a valid sync root. 
        /// </summary>
        public const int STATUS_NOT_A_CLOUD_SYNC_ROOT = unchecked((int)0xC000CF1E);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates timeout when waiting for callback to complete.
        /// </summary>
        public const int STATUS_CLOUD_FILE_REQUEST_TIMEOUT = unchecked((int)0xC000CF1F);

        /// <summary>
        /// MessageText:
        /// 
        /// Cloud Files API returned an error that indicates the caller tried to dehydrate a file that contains pinned data ranges or that has at least one open handle. 
        /// </summary>
        public const int STATUS_CLOUD_FILE_DEHYDRATION_DISALLOWED = unchecked((int)0xC000CF20);
        #endregion
    }
}
