namespace Downstream
{
    /// <summary>The log texts of the engine, by name (no text table ships with the code: each value is its key).</summary>
    internal static class Strings
    {
        public const string CMD_NOTIFYICON_MSG_NO_TRAFFIC = "CMD_NOTIFYICON_MSG_NO_TRAFFIC";
        public const string CMD_NOTIFYICON_MSGFORMAT = "CMD_NOTIFYICON_MSGFORMAT";
        public const string CONFIG_ENTRY_TOO_LARGE = "CONFIG_ENTRY_TOO_LARGE";
        public const string DB_OBJECT_MISSING_0_1 = "DB_OBJECT_MISSING_0_1";
        public const string DB_SANDBOX_OBJECT_MISSING = "DB_SANDBOX_OBJECT_MISSING";
        public const string DETECT_OUTLOOK_RELEASE_414587 = "DETECT_OUTLOOK_RELEASE_414587";
        public const string DOWNSYNC_FROM_0_TO_1 = "DOWNSYNC_FROM_0_TO_1";
        public const string ERROR_CANNOT_DETECT_OUTLOOK_3453601 = "ERROR_CANNOT_DETECT_OUTLOOK_3453601";
        public const string ERROR_CREATE_SANDBOX = "ERROR_CREATE_SANDBOX";
        public const string EXC_UNSUPPORTED_NOTIFYSTATE = "EXC_UNSUPPORTED_NOTIFYSTATE";
        public const string ERROR_DELETE_MAIL_ITEM_FOLDER_THROWS = "ERROR_DELETE_MAIL_ITEM_FOLDER_THROWS";
        public const string ERROR_DETECT_OUTLOOK_453213 = "ERROR_DETECT_OUTLOOK_453213";
        public const string ERROR_DETECT_OUTLOOK_RELEASEVERSION = "ERROR_DETECT_OUTLOOK_RELEASEVERSION";
        public const string ERROR_GET_INSTALLED_OUTLOOK_ADDIN_VERSION = "ERROR_GET_INSTALLED_OUTLOOK_ADDIN_VERSION";
        public const string FEATURE_INIT_FAILED = "FEATURE_INIT_FAILED";
        public const string GET_FEATURES_FAILED = "GET_FEATURES_FAILED";
        public const string INFO_DELETE_MAIL_ITEM_FOLDER_SUCCESS_4356103 = "INFO_DELETE_MAIL_ITEM_FOLDER_SUCCESS_4356103";
        public const string INFO_OUTLOOKADDIN_ALWAYS_ENABLED = "INFO_OUTLOOKADDIN_ALWAYS_ENABLED";
        public const string INFO_OUTLOOKADDIN_DISABLE_RULE_NOT_FOUND = "INFO_OUTLOOKADDIN_DISABLE_RULE_NOT_FOUND";
        public const string INFO_OUTLOOKADDIN_DISABLE_RULE_REJECTED = "INFO_OUTLOOKADDIN_DISABLE_RULE_REJECTED";
        public const string INFO_OUTLOOKADDIN_NOT_INSTALLED = "INFO_OUTLOOKADDIN_NOT_INSTALLED";
        public const string INFO_OUTLOOKADDIN_RESTORE_DEFAULT_RULE = "INFO_OUTLOOKADDIN_RESTORE_DEFAULT_RULE";
        public const string INFO_OUTLOOKADDIN_STOP_POLICY_RULE = "INFO_OUTLOOKADDIN_STOP_POLICY_RULE";
        public const string MIGRATE = "MIGRATE";
        public const string MIGRATION_RETRY = "MIGRATION_RETRY";
        public const string NTF_USER_WILL_UPLOAD_FORBIDED_TYPE_FILE = "NTF_USER_WILL_UPLOAD_FORBIDED_TYPE_FILE";
        public const string PRE_TRAFFIC_RATE_SMALLER_THAN_ZERO = "PRE_TRAFFIC_RATE_SMALLER_THAN_ZERO";
        public const string PRECONDITION_CHECK_RESULT_EMPTY_NULLABLE = "PRECONDITION_CHECK_RESULT_EMPTY_NULLABLE";
        public const string PROCESSING_COMMAND_WITH_FROM = "PROCESSING_COMMAND_WITH_FROM";
    }

    /// <summary>The log texts of the journal watcher, by name (no text table ships with the code: each value is its key).</summary>
    internal static class ClientStrings
    {
        public const string CannotStartRenleniaService = "CannotStartRenleniaService";
        public const string ExceptionAsyncException = "ExceptionAsyncException";
        public const string ExceptionCannotFindUsnInfo = "ExceptionCannotFindUsnInfo";
        public const string ExceptionIoErrorWhenScanningUsn = "ExceptionIoErrorWhenScanningUsn";
        public const string ExceptionVLMismatch = "ExceptionVLMismatch";
        public const string ExceptionVolumeTrackerWontWork = "ExceptionVolumeTrackerWontWork";
        public const string LogCompareUSN = "LogCompareUSN";
        public const string LogRootReadyToWatch = "LogRootReadyToWatch";
        public const string LogVolumeTrackerNeedReScanUsn = "LogVolumeTrackerNeedReScanUsn";
        public const string LogVolumeTrackerTrackCaseExist = "LogVolumeTrackerTrackCaseExist";
    }
}

namespace SolsaTec.NamedPipeServerImpl
{
    /// <summary>The pipe servers' reply texts, by name (no text table ships with the code: each value is its key).</summary>
    internal static class PipeServerStrings
    {
        public const string USER_REQUEST_INVALID = "USER_REQUEST_INVALID";
        public const string USER_REQUEST_UNSUPPORTED = "USER_REQUEST_UNSUPPORTED";
    }
}
