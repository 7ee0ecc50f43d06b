namespace Downstream {
    using System;
    
    
    /// <summary>
    ///   用于查找本地化字符串等的强类型资源类。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SyvoNor.SharedResource.Strings", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ABORTING {
            get {
                return ResourceManager.GetString("ABORTING", resourceCulture);
            }
        }
        
        internal static string ACCESS_DENY {
            get {
                return ResourceManager.GetString("ACCESS_DENY", resourceCulture);
            }
        }
        
        internal static string ACCESS_PASSWORD {
            get {
                return ResourceManager.GetString("ACCESS_PASSWORD", resourceCulture);
            }
        }
        
        internal static string ACCOUNT_EXIST_IN_LOCAL {
            get {
                return ResourceManager.GetString("ACCOUNT_EXIST_IN_LOCAL", resourceCulture);
            }
        }
        
        internal static string ACCOUNT_EXPIRED_MSG {
            get {
                return ResourceManager.GetString("ACCOUNT_EXPIRED_MSG", resourceCulture);
            }
        }
        
        internal static string ACCOUNT_IS_ALREADY_IN_PERMISSION_LIST {
            get {
                return ResourceManager.GetString("ACCOUNT_IS_ALREADY_IN_PERMISSION_LIST", resourceCulture);
            }
        }
        
        internal static string ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS {
            get {
                return ResourceManager.GetString("ADMIN_DISABLE_SHAREING_TO_NON_TEAM_NUMBERS", resourceCulture);
            }
        }
        
        internal static string ALL {
            get {
                return ResourceManager.GetString("ALL", resourceCulture);
            }
        }
        
        internal static string ALL_SYNC_FOLDERS_TEXT {
            get {
                return ResourceManager.GetString("ALL_SYNC_FOLDERS_TEXT", resourceCulture);
            }
        }
        
        internal static string ALREADY_EXPIRED {
            get {
                return ResourceManager.GetString("ALREADY_EXPIRED", resourceCulture);
            }
        }
        
        internal static string ANALYZING {
            get {
                return ResourceManager.GetString("ANALYZING", resourceCulture);
            }
        }
        
        internal static string AUTH_FAILED {
            get {
                return ResourceManager.GetString("AUTH_FAILED", resourceCulture);
            }
        }
        
        internal static string AUTH_FAILED_RESIGNIN {
            get {
                return ResourceManager.GetString("AUTH_FAILED_RESIGNIN", resourceCulture);
            }
        }
        
        internal static string AUTHENTICATE {
            get {
                return ResourceManager.GetString("AUTHENTICATE", resourceCulture);
            }
        }
        
        internal static string AUTHENTICATING {
            get {
                return ResourceManager.GetString("AUTHENTICATING", resourceCulture);
            }
        }
        
        internal static string AUTO_RETRY_IN_SECONDS {
            get {
                return ResourceManager.GetString("AUTO_RETRY_IN_SECONDS", resourceCulture);
            }
        }
        
        internal static string AVERAGE_SPEED_LABEL {
            get {
                return ResourceManager.GetString("AVERAGE_SPEED_LABEL", resourceCulture);
            }
        }
        
        internal static string BACK {
            get {
                return ResourceManager.GetString("BACK", resourceCulture);
            }
        }
        
        internal static string BadgeFileNotInRenleniaSandboxesNotification_Message {
            get {
                return ResourceManager.GetString("BadgeFileNotInRenleniaSandboxesNotification_Message", resourceCulture);
            }
        }
        
        internal static string BadgeFileNotInRenleniaSandboxesNotification_PrimaryButton {
            get {
                return ResourceManager.GetString("BadgeFileNotInRenleniaSandboxesNotification_PrimaryButton", resourceCulture);
            }
        }
        
        internal static string BadgeFileNotInRenleniaSandboxesNotification_Title {
            get {
                return ResourceManager.GetString("BadgeFileNotInRenleniaSandboxesNotification_Title", resourceCulture);
            }
        }
        
        internal static string BALLOON_CONFLICT_DIR_MSG {
            get {
                return ResourceManager.GetString("BALLOON_CONFLICT_DIR_MSG", resourceCulture);
            }
        }
        
        internal static string BALLOON_CONFLICT_MSG {
            get {
                return ResourceManager.GetString("BALLOON_CONFLICT_MSG", resourceCulture);
            }
        }
        
        internal static string BATCH_PROCESS {
            get {
                return ResourceManager.GetString("BATCH_PROCESS", resourceCulture);
            }
        }
        
        internal static string BIND_WECHAT {
            get {
                return ResourceManager.GetString("BIND_WECHAT", resourceCulture);
            }
        }
        
        internal static string BOOKMARK_ADDED {
            get {
                return ResourceManager.GetString("BOOKMARK_ADDED", resourceCulture);
            }
        }
        
        internal static string BookmarkErrorTip_FileNotUploded {
            get {
                return ResourceManager.GetString("BookmarkErrorTip_FileNotUploded", resourceCulture);
            }
        }
        
        internal static string BookmarkErrorTip_General {
            get {
                return ResourceManager.GetString("BookmarkErrorTip_General", resourceCulture);
            }
        }
        
        internal static string BookmarkErrorTip_SandboxAccessDenied {
            get {
                return ResourceManager.GetString("BookmarkErrorTip_SandboxAccessDenied", resourceCulture);
            }
        }
        
        internal static string CACHE_MIGRATED {
            get {
                return ResourceManager.GetString("CACHE_MIGRATED", resourceCulture);
            }
        }
        
        internal static string CACHE_MIGRATING {
            get {
                return ResourceManager.GetString("CACHE_MIGRATING", resourceCulture);
            }
        }
        
        internal static string CACHE_MIGRATION_COMPLETED {
            get {
                return ResourceManager.GetString("CACHE_MIGRATION_COMPLETED", resourceCulture);
            }
        }
        
        internal static string CACHE_MIGRATION_FAILED {
            get {
                return ResourceManager.GetString("CACHE_MIGRATION_FAILED", resourceCulture);
            }
        }
        
        internal static string CALCULATING {
            get {
                return ResourceManager.GetString("CALCULATING", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_CREATE_DIRECTORY_PLEASE_TRY_ANOTHER_LOCATION {
            get {
                return ResourceManager.GetString("CAN_NOT_CREATE_DIRECTORY_PLEASE_TRY_ANOTHER_LOCATION", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_CREATE_SYNC_FOLDER_IN_THE_SPECIFIED_PATH_PLEASE_CHECK_IT {
            get {
                return ResourceManager.GetString("CAN_NOT_CREATE_SYNC_FOLDER_IN_THE_SPECIFIED_PATH_PLEASE_CHECK_IT", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_DELETE_DEFAULT_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("CAN_NOT_DELETE_DEFAULT_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_FIND_DIR {
            get {
                return ResourceManager.GetString("CAN_NOT_FIND_DIR", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_FOUND_THE_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("CAN_NOT_FOUND_THE_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_OPEN_FILE_WITH_APPLICATION {
            get {
                return ResourceManager.GetString("CAN_NOT_OPEN_FILE_WITH_APPLICATION", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_OPEN_NSANDBOX_NOT_FOUND {
            get {
                return ResourceManager.GetString("CAN_NOT_OPEN_NSANDBOX_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_SET_CACHE_ROOT_TO_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("CAN_NOT_SET_CACHE_ROOT_TO_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_SINGUP {
            get {
                return ResourceManager.GetString("CAN_NOT_SINGUP", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_SYNC_HIDDEN_FOLDER {
            get {
                return ResourceManager.GetString("CAN_NOT_SYNC_HIDDEN_FOLDER", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_SYNC_PARTITION {
            get {
                return ResourceManager.GetString("CAN_NOT_SYNC_PARTITION", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_SYNC_SYSTEM_FOLDER {
            get {
                return ResourceManager.GetString("CAN_NOT_SYNC_SYSTEM_FOLDER", resourceCulture);
            }
        }
        
        internal static string CAN_NOT_USE_IN_PUBLIC_RELEASE {
            get {
                return ResourceManager.GetString("CAN_NOT_USE_IN_PUBLIC_RELEASE", resourceCulture);
            }
        }
        
        internal static string CANCEL {
            get {
                return ResourceManager.GetString("CANCEL", resourceCulture);
            }
        }
        
        internal static string CANCEL_JOIN_CONFIRM_MSG {
            get {
                return ResourceManager.GetString("CANCEL_JOIN_CONFIRM_MSG", resourceCulture);
            }
        }
        
        internal static string CANCEL_PASSWORD {
            get {
                return ResourceManager.GetString("CANCEL_PASSWORD", resourceCulture);
            }
        }
        
        internal static string CANCEL_SYNC {
            get {
                return ResourceManager.GetString("CANCEL_SYNC", resourceCulture);
            }
        }
        
        internal static string CANNOT_DELETE_FILE {
            get {
                return ResourceManager.GetString("CANNOT_DELETE_FILE", resourceCulture);
            }
        }
        
        internal static string CANNOT_DELETE_FILE_TOTAL {
            get {
                return ResourceManager.GetString("CANNOT_DELETE_FILE_TOTAL", resourceCulture);
            }
        }
        
        internal static string CANNOT_DELETE_UNPOPULATED_DIR {
            get {
                return ResourceManager.GetString("CANNOT_DELETE_UNPOPULATED_DIR", resourceCulture);
            }
        }
        
        internal static string CANNOT_DISABLE_FILE_PROTECTION_LOCK_PLEASE_CONTACT_ADMIN {
            get {
                return ResourceManager.GetString("CANNOT_DISABLE_FILE_PROTECTION_LOCK_PLEASE_CONTACT_ADMIN", resourceCulture);
            }
        }
        
        internal static string CANNOT_MOVE_UNPOPULATED_DIR {
            get {
                return ResourceManager.GetString("CANNOT_MOVE_UNPOPULATED_DIR", resourceCulture);
            }
        }
        
        internal static string CANNOT_MOVE_UNPOPULATED_DIR_ACROSS_SANDBOX_BOUNDARY {
            get {
                return ResourceManager.GetString("CANNOT_MOVE_UNPOPULATED_DIR_ACROSS_SANDBOX_BOUNDARY", resourceCulture);
            }
        }
        
        internal static string CANNOT_RENAME_UNPOPULATED_DIR {
            get {
                return ResourceManager.GetString("CANNOT_RENAME_UNPOPULATED_DIR", resourceCulture);
            }
        }
        
        internal static string CANNOT_SELECT_CURRENT_VERSION {
            get {
                return ResourceManager.GetString("CANNOT_SELECT_CURRENT_VERSION", resourceCulture);
            }
        }
        
        internal static string CANT_FIND_LOG_PATH {
            get {
                return ResourceManager.GetString("CANT_FIND_LOG_PATH", resourceCulture);
            }
        }
        
        internal static string CHANGE {
            get {
                return ResourceManager.GetString("CHANGE", resourceCulture);
            }
        }
        
        internal static string CLEANING_UP_CACHE_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("CLEANING_UP_CACHE_PLEASE_WAIT", resourceCulture);
            }
        }
        
        internal static string CLICK_HERE_TO_DIFF {
            get {
                return ResourceManager.GetString("CLICK_HERE_TO_DIFF", resourceCulture);
            }
        }
        
        internal static string CLOSE {
            get {
                return ResourceManager.GetString("CLOSE", resourceCulture);
            }
        }
        
        internal static string CLOUD_NEW_SYNC_FOLDER_MSG {
            get {
                return ResourceManager.GetString("CLOUD_NEW_SYNC_FOLDER_MSG", resourceCulture);
            }
        }
        
        internal static string CLOUD_NEW_SYNC_FOLDER_TITLE {
            get {
                return ResourceManager.GetString("CLOUD_NEW_SYNC_FOLDER_TITLE", resourceCulture);
            }
        }
        
        internal static string COLON {
            get {
                return ResourceManager.GetString("COLON", resourceCulture);
            }
        }
        
        internal static string COMMA {
            get {
                return ResourceManager.GetString("COMMA", resourceCulture);
            }
        }
        
        internal static string COMPRESS_FAIL {
            get {
                return ResourceManager.GetString("COMPRESS_FAIL", resourceCulture);
            }
        }
        
        internal static string COMPRESS_FILE_NO_ACCESS {
            get {
                return ResourceManager.GetString("COMPRESS_FILE_NO_ACCESS", resourceCulture);
            }
        }
        
        internal static string CONFIG_ERROR {
            get {
                return ResourceManager.GetString("CONFIG_ERROR", resourceCulture);
            }
        }
        
        internal static string CONFIGURING_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("CONFIGURING_PLEASE_WAIT", resourceCulture);
            }
        }
        
        internal static string CONFIRM_ABORT_EXPORT {
            get {
                return ResourceManager.GetString("CONFIRM_ABORT_EXPORT", resourceCulture);
            }
        }
        
        internal static string CONFIRM_CANCEL_DOWNLOAD {
            get {
                return ResourceManager.GetString("CONFIRM_CANCEL_DOWNLOAD", resourceCulture);
            }
        }
        
        internal static string CONFIRM_CANCEL_ONLINE_EDIT {
            get {
                return ResourceManager.GetString("CONFIRM_CANCEL_ONLINE_EDIT", resourceCulture);
            }
        }
        
        internal static string CONFIRM_CANCEL_UPLOAD {
            get {
                return ResourceManager.GetString("CONFIRM_CANCEL_UPLOAD", resourceCulture);
            }
        }
        
        internal static string CONFIRM_ENABLE_AUTO_SHUTDOWN {
            get {
                return ResourceManager.GetString("CONFIRM_ENABLE_AUTO_SHUTDOWN", resourceCulture);
            }
        }
        
        internal static string CONFIRM_STOP_SHARE {
            get {
                return ResourceManager.GetString("CONFIRM_STOP_SHARE", resourceCulture);
            }
        }
        
        internal static string CONFIRM_USER_MSG {
            get {
                return ResourceManager.GetString("CONFIRM_USER_MSG", resourceCulture);
            }
        }
        
        internal static string CONFIRM_USER_TITLE {
            get {
                return ResourceManager.GetString("CONFIRM_USER_TITLE", resourceCulture);
            }
        }
        
        internal static string CONFLICT_FOUND_AND_PROCESSED_AUTOMATICALLY {
            get {
                return ResourceManager.GetString("CONFLICT_FOUND_AND_PROCESSED_AUTOMATICALLY", resourceCulture);
            }
        }
        
        internal static string CONFLICTS_MSG_CANT_DELETE {
            get {
                return ResourceManager.GetString("CONFLICTS_MSG_CANT_DELETE", resourceCulture);
            }
        }
        
        internal static string CONFLICTS_MSG_FILE_CHANGED {
            get {
                return ResourceManager.GetString("CONFLICTS_MSG_FILE_CHANGED", resourceCulture);
            }
        }
        
        internal static string CONFLICTS_MSG_LONG_PATH {
            get {
                return ResourceManager.GetString("CONFLICTS_MSG_LONG_PATH", resourceCulture);
            }
        }
        
        internal static string CONFLICTS_MSG_NO_WRITE_ACCESS {
            get {
                return ResourceManager.GetString("CONFLICTS_MSG_NO_WRITE_ACCESS", resourceCulture);
            }
        }
        
        internal static string CONNECTING {
            get {
                return ResourceManager.GetString("CONNECTING", resourceCulture);
            }
        }
        
        internal static string CONTACT_INTEAM {
            get {
                return ResourceManager.GetString("CONTACT_INTEAM", resourceCulture);
            }
        }
        
        internal static string CONTACT_INVITED {
            get {
                return ResourceManager.GetString("CONTACT_INVITED", resourceCulture);
            }
        }
        
        internal static string CONTACT_OTHERS {
            get {
                return ResourceManager.GetString("CONTACT_OTHERS", resourceCulture);
            }
        }
        
        internal static string COPY {
            get {
                return ResourceManager.GetString("COPY", resourceCulture);
            }
        }
        
        internal static string COPY_RIGHT_TEMPLATE {
            get {
                return ResourceManager.GetString("COPY_RIGHT_TEMPLATE", resourceCulture);
            }
        }
        
        internal static string CREATE {
            get {
                return ResourceManager.GetString("CREATE", resourceCulture);
            }
        }
        
        internal static string CREATE_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("CREATE_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string CURRENT {
            get {
                return ResourceManager.GetString("CURRENT", resourceCulture);
            }
        }
        
        internal static byte[] customExtRules {
            get {
                object obj = ResourceManager.GetObject("customExtRules", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string DAY {
            get {
                return ResourceManager.GetString("DAY", resourceCulture);
            }
        }
        
        internal static string DEFAULT_BOOK_MARK_DIR {
            get {
                return ResourceManager.GetString("DEFAULT_BOOK_MARK_DIR", resourceCulture);
            }
        }
        
        internal static string DEFAULT_SYNC_FOLDER_NAME {
            get {
                return ResourceManager.GetString("DEFAULT_SYNC_FOLDER_NAME", resourceCulture);
            }
        }
        
        internal static string DELETE {
            get {
                return ResourceManager.GetString("DELETE", resourceCulture);
            }
        }
        
        internal static string DELETE_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY {
            get {
                return ResourceManager.GetString("DELETE_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY", resourceCulture);
            }
        }
        
        internal static string DELETE_FAILED_REASON_FILE_BEING_LOCKED {
            get {
                return ResourceManager.GetString("DELETE_FAILED_REASON_FILE_BEING_LOCKED", resourceCulture);
            }
        }
        
        internal static string DELETE_OPERATION_FAILED {
            get {
                return ResourceManager.GetString("DELETE_OPERATION_FAILED", resourceCulture);
            }
        }
        
        internal static string DELETE_SANDBOX_FAILED {
            get {
                return ResourceManager.GetString("DELETE_SANDBOX_FAILED", resourceCulture);
            }
        }
        
        internal static string DELETING {
            get {
                return ResourceManager.GetString("DELETING", resourceCulture);
            }
        }
        
        internal static string DEPEND_SERVICE_ABNORMAL {
            get {
                return ResourceManager.GetString("DEPEND_SERVICE_ABNORMAL", resourceCulture);
            }
        }
        
        internal static string DESTINATION_FOLDER_IS_NOT_EMPTY {
            get {
                return ResourceManager.GetString("DESTINATION_FOLDER_IS_NOT_EMPTY", resourceCulture);
            }
        }
        
        internal static string DID_NOT_SPECIFIE_RECIPIENT {
            get {
                return ResourceManager.GetString("DID_NOT_SPECIFIE_RECIPIENT", resourceCulture);
            }
        }
        
        internal static string DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION {
            get {
                return ResourceManager.GetString("DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION", resourceCulture);
            }
        }
        
        internal static string DIR_CANNOT_ACCESS_MSG {
            get {
                return ResourceManager.GetString("DIR_CANNOT_ACCESS_MSG", resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_AUTH_FAILED {
            get {
                return ResourceManager.GetString("DIR_SELECTOR_AUTH_FAILED", resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_CONNECT_SERVER {
            get {
                return ResourceManager.GetString("DIR_SELECTOR_CONNECT_SERVER", resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_EMPTY_PATH_TEXT {
            get {
                return ResourceManager.GetString("DIR_SELECTOR_EMPTY_PATH_TEXT", resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_EMPTY_PATH_TITLE {
            get {
                return ResourceManager.GetString("DIR_SELECTOR_EMPTY_PATH_TITLE", resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_WRONG_PATH_TEXT {
            get {
                return ResourceManager.GetString("DIR_SELECTOR_WRONG_PATH_TEXT", resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_WRONG_PATH_TITLE {
            get {
                return ResourceManager.GetString("DIR_SELECTOR_WRONG_PATH_TITLE", resourceCulture);
            }
        }
        
        internal static string DISABLED {
            get {
                return ResourceManager.GetString("DISABLED", resourceCulture);
            }
        }
        
        internal static string DISABLED_FOR_FREE_USER {
            get {
                return ResourceManager.GetString("DISABLED_FOR_FREE_USER", resourceCulture);
            }
        }
        
        internal static string DISABLING_APP_AUTOSTART {
            get {
                return ResourceManager.GetString("DISABLING_APP_AUTOSTART", resourceCulture);
            }
        }
        
        internal static string DISCUSS_ONLY_FOR_TEAM_USERS {
            get {
                return ResourceManager.GetString("DISCUSS_ONLY_FOR_TEAM_USERS", resourceCulture);
            }
        }
        
        internal static string DISK_SPACE_NOT_ENOUGH {
            get {
                return ResourceManager.GetString("DISK_SPACE_NOT_ENOUGH", resourceCulture);
            }
        }
        
        internal static string DISK_SPACE_NOT_ENOUGH_ClEAN_MSG {
            get {
                return ResourceManager.GetString("DISK_SPACE_NOT_ENOUGH_ClEAN_MSG", resourceCulture);
            }
        }
        
        internal static string DISK_SPACE_NOT_ENOUGH_MSG {
            get {
                return ResourceManager.GetString("DISK_SPACE_NOT_ENOUGH_MSG", resourceCulture);
            }
        }
        
        internal static string DO_NOT_HAVE_EMAIL_CLIENT {
            get {
                return ResourceManager.GetString("DO_NOT_HAVE_EMAIL_CLIENT", resourceCulture);
            }
        }
        
        internal static string DO_YOU_WANT_TO_DELETE_BOOKMARK {
            get {
                return ResourceManager.GetString("DO_YOU_WANT_TO_DELETE_BOOKMARK", resourceCulture);
            }
        }
        
        internal static string DOCUMENTS_URL {
            get {
                return ResourceManager.GetString("DOCUMENTS_URL", resourceCulture);
            }
        }
        
        internal static string DONOT_SYNC_CODE_FILES {
            get {
                return ResourceManager.GetString("DONOT_SYNC_CODE_FILES", resourceCulture);
            }
        }
        
        internal static string DONT_HAVE_PERMISSION_TO_UPLOAD {
            get {
                return ResourceManager.GetString("DONT_HAVE_PERMISSION_TO_UPLOAD", resourceCulture);
            }
        }
        
        internal static string DOWNLOAD_FAILURED {
            get {
                return ResourceManager.GetString("DOWNLOAD_FAILURED", resourceCulture);
            }
        }
        
        internal static string DOWNLOAD_FINISH {
            get {
                return ResourceManager.GetString("DOWNLOAD_FINISH", resourceCulture);
            }
        }
        
        internal static string DOWNLOADED_N_FILES {
            get {
                return ResourceManager.GetString("DOWNLOADED_N_FILES", resourceCulture);
            }
        }
        
        internal static string DOWNLOADED_SINGLE_FILE {
            get {
                return ResourceManager.GetString("DOWNLOADED_SINGLE_FILE", resourceCulture);
            }
        }
        
        internal static string DOWNLOADING {
            get {
                return ResourceManager.GetString("DOWNLOADING", resourceCulture);
            }
        }
        
        internal static string DOWNLOADING_NUMBER_OF_TOTAL_FILES {
            get {
                return ResourceManager.GetString("DOWNLOADING_NUMBER_OF_TOTAL_FILES", resourceCulture);
            }
        }
        
        internal static string DRAG_FILES_TO_HERE {
            get {
                return ResourceManager.GetString("DRAG_FILES_TO_HERE", resourceCulture);
            }
        }
        
        internal static string DRAG_NOTICE {
            get {
                return ResourceManager.GetString("DRAG_NOTICE", resourceCulture);
            }
        }
        
        internal static string DUPLICATED_INPUT {
            get {
                return ResourceManager.GetString("DUPLICATED_INPUT", resourceCulture);
            }
        }
        
        internal static string EDIT {
            get {
                return ResourceManager.GetString("EDIT", resourceCulture);
            }
        }
        
        internal static string EDITING_FILE {
            get {
                return ResourceManager.GetString("EDITING_FILE", resourceCulture);
            }
        }
        
        internal static string EDITTING {
            get {
                return ResourceManager.GetString("EDITTING", resourceCulture);
            }
        }
        
        internal static string EMAIL {
            get {
                return ResourceManager.GetString("EMAIL", resourceCulture);
            }
        }
        
        internal static string EMAIL_BODY_TOO_LONG {
            get {
                return ResourceManager.GetString("EMAIL_BODY_TOO_LONG", resourceCulture);
            }
        }
        
        internal static string EMAIL_CLIENT_BODY {
            get {
                return ResourceManager.GetString("EMAIL_CLIENT_BODY", resourceCulture);
            }
        }
        
        internal static string EMAIL_TOO_SHORT {
            get {
                return ResourceManager.GetString("EMAIL_TOO_SHORT", resourceCulture);
            }
        }
        
        internal static string EMPTY_FILE_CAN_NOT_BE_UPLOADED {
            get {
                return ResourceManager.GetString("EMPTY_FILE_CAN_NOT_BE_UPLOADED", resourceCulture);
            }
        }
        
        internal static string EN_RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME {
            get {
                return ResourceManager.GetString("EN_RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string ENABLED {
            get {
                return ResourceManager.GetString("ENABLED", resourceCulture);
            }
        }
        
        internal static string ERROR_OCCURS {
            get {
                return ResourceManager.GetString("ERROR_OCCURS", resourceCulture);
            }
        }
        
        internal static string ESTIMAT_TIME_REMAIN {
            get {
                return ResourceManager.GetString("ESTIMAT_TIME_REMAIN", resourceCulture);
            }
        }
        
        internal static string EXCEED_COLLABORATORS_LIMITS {
            get {
                return ResourceManager.GetString("EXCEED_COLLABORATORS_LIMITS", resourceCulture);
            }
        }
        
        internal static string EXECUTING_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("EXECUTING_PLEASE_WAIT", resourceCulture);
            }
        }
        
        internal static string EXIT {
            get {
                return ResourceManager.GetString("EXIT", resourceCulture);
            }
        }
        
        internal static string EXPLORER_NEW_FILE_PREFIX {
            get {
                return ResourceManager.GetString("EXPLORER_NEW_FILE_PREFIX", resourceCulture);
            }
        }
        
        internal static string EXPLORER_NEW_FOLDER {
            get {
                return ResourceManager.GetString("EXPLORER_NEW_FOLDER", resourceCulture);
            }
        }
        
        internal static string FAILED_TEXT {
            get {
                return ResourceManager.GetString("FAILED_TEXT", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_ADD_BOOKMARK {
            get {
                return ResourceManager.GetString("FAILED_TO_ADD_BOOKMARK", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_AUTHENTICATE {
            get {
                return ResourceManager.GetString("FAILED_TO_AUTHENTICATE", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TEXT {
            get {
                return ResourceManager.GetString("FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TEXT", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TITLE {
            get {
                return ResourceManager.GetString("FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TITLE", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_CONNECT_TO_SERVER {
            get {
                return ResourceManager.GetString("FAILED_TO_CONNECT_TO_SERVER", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_COPY_THE_LINK {
            get {
                return ResourceManager.GetString("FAILED_TO_COPY_THE_LINK", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_ENABLE_FILTER_DRIVER {
            get {
                return ResourceManager.GetString("FAILED_TO_ENABLE_FILTER_DRIVER", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_GET_RECENT_EVENTS {
            get {
                return ResourceManager.GetString("FAILED_TO_GET_RECENT_EVENTS", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_OPEN_DISCUSS {
            get {
                return ResourceManager.GetString("FAILED_TO_OPEN_DISCUSS", resourceCulture);
            }
        }
        
        internal static string FAILED_TO_SHARE {
            get {
                return ResourceManager.GetString("FAILED_TO_SHARE", resourceCulture);
            }
        }
        
        internal static string FETCHING_ACCOUNT_INFO {
            get {
                return ResourceManager.GetString("FETCHING_ACCOUNT_INFO", resourceCulture);
            }
        }
        
        internal static string FILE {
            get {
                return ResourceManager.GetString("FILE", resourceCulture);
            }
        }
        
        internal static string FILE_BEING_LOCKED {
            get {
                return ResourceManager.GetString("FILE_BEING_LOCKED", resourceCulture);
            }
        }
        
        internal static string FILE_CANNOT_ACCESS_MSG {
            get {
                return ResourceManager.GetString("FILE_CANNOT_ACCESS_MSG", resourceCulture);
            }
        }
        
        internal static string FILE_HAS_CONFLICT {
            get {
                return ResourceManager.GetString("FILE_HAS_CONFLICT", resourceCulture);
            }
        }
        
        internal static string FILE_IS_DELETED_AVAILABLE_ON_WEB {
            get {
                return ResourceManager.GetString("FILE_IS_DELETED_AVAILABLE_ON_WEB", resourceCulture);
            }
        }
        
        internal static string FILE_IS_NOT_SYNCED {
            get {
                return ResourceManager.GetString("FILE_IS_NOT_SYNCED", resourceCulture);
            }
        }
        
        internal static string FILE_LOCKED_BY {
            get {
                return ResourceManager.GetString("FILE_LOCKED_BY", resourceCulture);
            }
        }
        
        internal static string FILE_LOCKED_BY_OTHERS_OR_ON_OTHRE_MACHINE {
            get {
                return ResourceManager.GetString("FILE_LOCKED_BY_OTHERS_OR_ON_OTHRE_MACHINE", resourceCulture);
            }
        }
        
        internal static string FILE_NOT_MODITED_WILL_NOT_UPLOAD {
            get {
                return ResourceManager.GetString("FILE_NOT_MODITED_WILL_NOT_UPLOAD", resourceCulture);
            }
        }
        
        internal static string FILE_OVERWRITE_FAILURED {
            get {
                return ResourceManager.GetString("FILE_OVERWRITE_FAILURED", resourceCulture);
            }
        }
        
        internal static string FILE_REVISION_CREATED_NOTIFICATION_MSG {
            get {
                return ResourceManager.GetString("FILE_REVISION_CREATED_NOTIFICATION_MSG", resourceCulture);
            }
        }
        
        internal static string FILE_REVISION_CREATED_NOTIFICATION_PRIMARYACTION_TEXT {
            get {
                return ResourceManager.GetString("FILE_REVISION_CREATED_NOTIFICATION_PRIMARYACTION_TEXT", resourceCulture);
            }
        }
        
        internal static string FILE_REVISION_CREATED_NOTIFICATION_TITLE {
            get {
                return ResourceManager.GetString("FILE_REVISION_CREATED_NOTIFICATION_TITLE", resourceCulture);
            }
        }
        
        internal static string FILE_SAVE_NAME {
            get {
                return ResourceManager.GetString("FILE_SAVE_NAME", resourceCulture);
            }
        }
        
        internal static string FILE_STATISTIC {
            get {
                return ResourceManager.GetString("FILE_STATISTIC", resourceCulture);
            }
        }
        
        internal static string FILE_UPLOADED {
            get {
                return ResourceManager.GetString("FILE_UPLOADED", resourceCulture);
            }
        }
        
        internal static string FILE_WAS_DOWNLOADING_FOR_WEB_EDIT {
            get {
                return ResourceManager.GetString("FILE_WAS_DOWNLOADING_FOR_WEB_EDIT", resourceCulture);
            }
        }
        
        internal static string FILE_WAS_UPLOADING_FOR_WEB_EDIT {
            get {
                return ResourceManager.GetString("FILE_WAS_UPLOADING_FOR_WEB_EDIT", resourceCulture);
            }
        }
        
        internal static string FILE_WAS_WEB_EDITING {
            get {
                return ResourceManager.GetString("FILE_WAS_WEB_EDITING", resourceCulture);
            }
        }
        
        internal static string FILES_WAITING_FOR_PROCESS {
            get {
                return ResourceManager.GetString("FILES_WAITING_FOR_PROCESS", resourceCulture);
            }
        }
        
        internal static string FILTER_EVENTS_BY_DRAG_DROP_HINT {
            get {
                return ResourceManager.GetString("FILTER_EVENTS_BY_DRAG_DROP_HINT", resourceCulture);
            }
        }
        
        internal static string FILTER_EVENTS_ITEM_NOT_IN_SANDBOX {
            get {
                return ResourceManager.GetString("FILTER_EVENTS_ITEM_NOT_IN_SANDBOX", resourceCulture);
            }
        }
        
        internal static string FILTER_EVENTS_RELEASE_MOUSE_TO_START {
            get {
                return ResourceManager.GetString("FILTER_EVENTS_RELEASE_MOUSE_TO_START", resourceCulture);
            }
        }
        
        internal static string FINDING_DIFFS {
            get {
                return ResourceManager.GetString("FINDING_DIFFS", resourceCulture);
            }
        }
        
        internal static string FINISH {
            get {
                return ResourceManager.GetString("FINISH", resourceCulture);
            }
        }
        
        internal static string FOLDER {
            get {
                return ResourceManager.GetString("FOLDER", resourceCulture);
            }
        }
        
        internal static string FOLDER_STATISTIC {
            get {
                return ResourceManager.GetString("FOLDER_STATISTIC", resourceCulture);
            }
        }
        
        internal static string FOLDER_SYNCED {
            get {
                return ResourceManager.GetString("FOLDER_SYNCED", resourceCulture);
            }
        }
        
        internal static string FORGET_PASSWORD {
            get {
                return ResourceManager.GetString("FORGET_PASSWORD", resourceCulture);
            }
        }
        
        internal static string FORM_MINIMIZE {
            get {
                return ResourceManager.GetString("FORM_MINIMIZE", resourceCulture);
            }
        }
        
        internal static string FOUND_CONFLICT {
            get {
                return ResourceManager.GetString("FOUND_CONFLICT", resourceCulture);
            }
        }
        
        internal static string FOUND_CONFLICT_DIR {
            get {
                return ResourceManager.GetString("FOUND_CONFLICT_DIR", resourceCulture);
            }
        }
        
        internal static string FROM_TO {
            get {
                return ResourceManager.GetString("FROM_TO", resourceCulture);
            }
        }
        
        internal static string GENERATE_PASSWORD {
            get {
                return ResourceManager.GetString("GENERATE_PASSWORD", resourceCulture);
            }
        }
        
        internal static string GETTING_WEB_EDIT_INFO {
            get {
                return ResourceManager.GetString("GETTING_WEB_EDIT_INFO", resourceCulture);
            }
        }
        
        internal static string GROUP {
            get {
                return ResourceManager.GetString("GROUP", resourceCulture);
            }
        }
        
        internal static string GROUP_SHARING_DENIED {
            get {
                return ResourceManager.GetString("GROUP_SHARING_DENIED", resourceCulture);
            }
        }
        
        internal static byte[] GROWTHBOOK_FEATURES_JSON {
            get {
                object obj = ResourceManager.GetObject("GROWTHBOOK_FEATURES_JSON", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string HANDLE_CONFLICTS {
            get {
                return ResourceManager.GetString("HANDLE_CONFLICTS", resourceCulture);
            }
        }
        
        internal static string HAS_BEEN_DOWNLOADED {
            get {
                return ResourceManager.GetString("HAS_BEEN_DOWNLOADED", resourceCulture);
            }
        }
        
        internal static string HAS_CONTENT {
            get {
                return ResourceManager.GetString("HAS_CONTENT", resourceCulture);
            }
        }
        
        internal static string HAS_INPUT_EMAIL {
            get {
                return ResourceManager.GetString("HAS_INPUT_EMAIL", resourceCulture);
            }
        }
        
        internal static string HAS_NOT_LOCAL_RESULT {
            get {
                return ResourceManager.GetString("HAS_NOT_LOCAL_RESULT", resourceCulture);
            }
        }
        
        internal static string HAS_ONLINE_EDITING {
            get {
                return ResourceManager.GetString("HAS_ONLINE_EDITING", resourceCulture);
            }
        }
        
        internal static string HOT_KEY_ALREADY_REGISTERED {
            get {
                return ResourceManager.GetString("HOT_KEY_ALREADY_REGISTERED", resourceCulture);
            }
        }
        
        internal static string HOUR {
            get {
                return ResourceManager.GetString("HOUR", resourceCulture);
            }
        }
        
        internal static string HOW_TO_HANDLE_CONFLICTS_SELECTED {
            get {
                return ResourceManager.GetString("HOW_TO_HANDLE_CONFLICTS_SELECTED", resourceCulture);
            }
        }
        
        internal static string IF_DRAG_NO_EFFECT_PLEASE_DOWNLOAD_IT_FIRST {
            get {
                return ResourceManager.GetString("IF_DRAG_NO_EFFECT_PLEASE_DOWNLOAD_IT_FIRST", resourceCulture);
            }
        }
        
        internal static string IGNORE_PATH_SETTING {
            get {
                return ResourceManager.GetString("IGNORE_PATH_SETTING", resourceCulture);
            }
        }
        
        internal static string ILLEGAL_CHARACTOR_IN_NICK_NAME {
            get {
                return ResourceManager.GetString("ILLEGAL_CHARACTOR_IN_NICK_NAME", resourceCulture);
            }
        }
        
        internal static string IMMIDIATE_BINDNG {
            get {
                return ResourceManager.GetString("IMMIDIATE_BINDNG", resourceCulture);
            }
        }
        
        internal static string INITIALIZING {
            get {
                return ResourceManager.GetString("INITIALIZING", resourceCulture);
            }
        }
        
        internal static string INPUT_EMAIL_TO_INVITE_MORE {
            get {
                return ResourceManager.GetString("INPUT_EMAIL_TO_INVITE_MORE", resourceCulture);
            }
        }
        
        internal static string INPUT_IS_MAILFORMED {
            get {
                return ResourceManager.GetString("INPUT_IS_MAILFORMED", resourceCulture);
            }
        }
        
        internal static string INPUT_IS_MAILFORMED_PLEASE_SELECT_FROM_CONTACTS {
            get {
                return ResourceManager.GetString("INPUT_IS_MAILFORMED_PLEASE_SELECT_FROM_CONTACTS", resourceCulture);
            }
        }
        
        internal static string INPUT_NEW_PASSWORD {
            get {
                return ResourceManager.GetString("INPUT_NEW_PASSWORD", resourceCulture);
            }
        }
        
        internal static string INSTALLING_FILTER_DRIVER {
            get {
                return ResourceManager.GetString("INSTALLING_FILTER_DRIVER", resourceCulture);
            }
        }
        
        internal static string INTERNATIONAL_SMS_ONLY_FOR_PAID_USER {
            get {
                return ResourceManager.GetString("INTERNATIONAL_SMS_ONLY_FOR_PAID_USER", resourceCulture);
            }
        }
        
        internal static string INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE {
            get {
                return ResourceManager.GetString("INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE", resourceCulture);
            }
        }
        
        internal static string INVALID_EMAIL_PLEASE_MODIFY_AND_RETRY {
            get {
                return ResourceManager.GetString("INVALID_EMAIL_PLEASE_MODIFY_AND_RETRY", resourceCulture);
            }
        }
        
        internal static string INVALID_EMAIL_SUFFIX {
            get {
                return ResourceManager.GetString("INVALID_EMAIL_SUFFIX", resourceCulture);
            }
        }
        
        internal static string INVALID_GROUP_NAME_PLEASE_SELECT_FROM_CONTACTS {
            get {
                return ResourceManager.GetString("INVALID_GROUP_NAME_PLEASE_SELECT_FROM_CONTACTS", resourceCulture);
            }
        }
        
        internal static string INVALID_INPUT_DATA {
            get {
                return ResourceManager.GetString("INVALID_INPUT_DATA", resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_CHARS {
            get {
                return ResourceManager.GetString("INVALID_PATH_CHARS", resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_CHARS_MSG {
            get {
                return ResourceManager.GetString("INVALID_PATH_CHARS_MSG", resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_CHARS_NOTIFY_MSG {
            get {
                return ResourceManager.GetString("INVALID_PATH_CHARS_NOTIFY_MSG", resourceCulture);
            }
        }
        
        internal static string INVALID_SERVER_ADDRESS {
            get {
                return ResourceManager.GetString("INVALID_SERVER_ADDRESS", resourceCulture);
            }
        }
        
        internal static string INVALID_SIGNUP_INFO {
            get {
                return ResourceManager.GetString("INVALID_SIGNUP_INFO", resourceCulture);
            }
        }
        
        internal static string INVALID_SYNC_SHORTCUT_CONTENT {
            get {
                return ResourceManager.GetString("INVALID_SYNC_SHORTCUT_CONTENT", resourceCulture);
            }
        }
        
        internal static string INVALID_USER_ACCOUNT {
            get {
                return ResourceManager.GetString("INVALID_USER_ACCOUNT", resourceCulture);
            }
        }
        
        internal static string INVITE_FRIEND_TO_SYNC {
            get {
                return ResourceManager.GetString("INVITE_FRIEND_TO_SYNC", resourceCulture);
            }
        }
        
        internal static string INVITE_FRIEND_TO_SYNC_SUB_TITLE {
            get {
                return ResourceManager.GetString("INVITE_FRIEND_TO_SYNC_SUB_TITLE", resourceCulture);
            }
        }
        
        internal static string IO_FAILED {
            get {
                return ResourceManager.GetString("IO_FAILED", resourceCulture);
            }
        }
        
        internal static string IS_NOT_FIXED_DRIVE {
            get {
                return ResourceManager.GetString("IS_NOT_FIXED_DRIVE", resourceCulture);
            }
        }
        
        internal static string KEEP_LATEST_DELETE_OTHERS {
            get {
                return ResourceManager.GetString("KEEP_LATEST_DELETE_OTHERS", resourceCulture);
            }
        }
        
        internal static string KEEP_LATEST_VERSION {
            get {
                return ResourceManager.GetString("KEEP_LATEST_VERSION", resourceCulture);
            }
        }
        
        internal static string KEEP_SPECIFIED_VERSION {
            get {
                return ResourceManager.GetString("KEEP_SPECIFIED_VERSION", resourceCulture);
            }
        }
        
        internal static string KEEP_SPECIFIED_VERSION_DELETE_OTHERS {
            get {
                return ResourceManager.GetString("KEEP_SPECIFIED_VERSION_DELETE_OTHERS", resourceCulture);
            }
        }
        
        internal static string KNOWLEDGE_MAP {
            get {
                return ResourceManager.GetString("KNOWLEDGE_MAP", resourceCulture);
            }
        }
        
        internal static string LIMITED_FREE_SPACE_CLEAN_THEN_RESTART {
            get {
                return ResourceManager.GetString("LIMITED_FREE_SPACE_CLEAN_THEN_RESTART", resourceCulture);
            }
        }
        
        internal static string LISTING_FOLDER_FAILED {
            get {
                return ResourceManager.GetString("LISTING_FOLDER_FAILED", resourceCulture);
            }
        }
        
        internal static string LOADING {
            get {
                return ResourceManager.GetString("LOADING", resourceCulture);
            }
        }
        
        internal static string LOCK {
            get {
                return ResourceManager.GetString("LOCK", resourceCulture);
            }
        }
        
        internal static string LOGIN_SUCCESS_RENLENIA_WILL_RESTART_AND_IT_MAY_COSTS_SOME_SECONDS {
            get {
                return ResourceManager.GetString("LOGIN_SUCCESS_RENLENIA_WILL_RESTART_AND_IT_MAY_COSTS_SOME_SECONDS", resourceCulture);
            }
        }
        
        internal static string MAIL_NOTIFY {
            get {
                return ResourceManager.GetString("MAIL_NOTIFY", resourceCulture);
            }
        }
        
        internal static string MANAGE {
            get {
                return ResourceManager.GetString("MANAGE", resourceCulture);
            }
        }
        
        internal static string MANAGER {
            get {
                return ResourceManager.GetString("MANAGER", resourceCulture);
            }
        }
        
        internal static string MEET_CONFIGURATIONS_ERROR {
            get {
                return ResourceManager.GetString("MEET_CONFIGURATIONS_ERROR", resourceCulture);
            }
        }
        
        internal static string MEET_X_SYNC_ERRORS {
            get {
                return ResourceManager.GetString("MEET_X_SYNC_ERRORS", resourceCulture);
            }
        }
        
        internal static string MEETS_PROBLEM {
            get {
                return ResourceManager.GetString("MEETS_PROBLEM", resourceCulture);
            }
        }
        
        internal static string MESSAGE_BOX_CAPTION_MOVING_FILE_OR_FOLDER {
            get {
                return ResourceManager.GetString("MESSAGE_BOX_CAPTION_MOVING_FILE_OR_FOLDER", resourceCulture);
            }
        }
        
        internal static string MESSAGE_BOX_TEXT_DETECT_MOVING_OUT_OF_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("MESSAGE_BOX_TEXT_DETECT_MOVING_OUT_OF_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string MINUTE {
            get {
                return ResourceManager.GetString("MINUTE", resourceCulture);
            }
        }
        
        internal static string MOVE {
            get {
                return ResourceManager.GetString("MOVE", resourceCulture);
            }
        }
        
        internal static string MOVE_OPERATION_FAILED {
            get {
                return ResourceManager.GetString("MOVE_OPERATION_FAILED", resourceCulture);
            }
        }
        
        internal static string MOVING_CACHE_DATA {
            get {
                return ResourceManager.GetString("MOVING_CACHE_DATA", resourceCulture);
            }
        }
        
        internal static string MULTIPLE_TIMES {
            get {
                return ResourceManager.GetString("MULTIPLE_TIMES", resourceCulture);
            }
        }
        
        internal static string MY_SUBSCRIPTION {
            get {
                return ResourceManager.GetString("MY_SUBSCRIPTION", resourceCulture);
            }
        }
        
        internal static string MY_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("MY_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string MYSELF {
            get {
                return ResourceManager.GetString("MYSELF", resourceCulture);
            }
        }
        
        internal static string NEAR_COMPLETED {
            get {
                return ResourceManager.GetString("NEAR_COMPLETED", resourceCulture);
            }
        }
        
        internal static string NEED_PHONE_AUTH {
            get {
                return ResourceManager.GetString("NEED_PHONE_AUTH", resourceCulture);
            }
        }
        
        internal static string NEED_PHONE_AUTH_MSG {
            get {
                return ResourceManager.GetString("NEED_PHONE_AUTH_MSG", resourceCulture);
            }
        }
        
        internal static string NEED_TF_AUTH {
            get {
                return ResourceManager.GetString("NEED_TF_AUTH", resourceCulture);
            }
        }
        
        internal static string NEED_TF_AUTH_MSG {
            get {
                return ResourceManager.GetString("NEED_TF_AUTH_MSG", resourceCulture);
            }
        }
        
        internal static string NESTED_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("NESTED_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string NEW_PATH_IS {
            get {
                return ResourceManager.GetString("NEW_PATH_IS", resourceCulture);
            }
        }
        
        internal static string NEW_SYNC_FOLDER_CREATE {
            get {
                return ResourceManager.GetString("NEW_SYNC_FOLDER_CREATE", resourceCulture);
            }
        }
        
        internal static string NEW_SYNC_FOLDER_MSG {
            get {
                return ResourceManager.GetString("NEW_SYNC_FOLDER_MSG", resourceCulture);
            }
        }
        
        internal static string NEW_SYNC_FOLDER_TITLE {
            get {
                return ResourceManager.GetString("NEW_SYNC_FOLDER_TITLE", resourceCulture);
            }
        }
        
        internal static string NEXT_STEP {
            get {
                return ResourceManager.GetString("NEXT_STEP", resourceCulture);
            }
        }
        
        internal static string NO_CONFLICTS_AFTER_SEARCH {
            get {
                return ResourceManager.GetString("NO_CONFLICTS_AFTER_SEARCH", resourceCulture);
            }
        }
        
        internal static string NO_LOCKED_FILES_AFTER_SEARCH {
            get {
                return ResourceManager.GetString("NO_LOCKED_FILES_AFTER_SEARCH", resourceCulture);
            }
        }
        
        internal static string NO_LONGER_HAVE_READ_ACCESS {
            get {
                return ResourceManager.GetString("NO_LONGER_HAVE_READ_ACCESS", resourceCulture);
            }
        }
        
        internal static string NO_PERMISSION_TO_WRITE {
            get {
                return ResourceManager.GetString("NO_PERMISSION_TO_WRITE", resourceCulture);
            }
        }
        
        internal static string NO_RECENT_EVENTS {
            get {
                return ResourceManager.GetString("NO_RECENT_EVENTS", resourceCulture);
            }
        }
        
        internal static string NO_RIGHT {
            get {
                return ResourceManager.GetString("NO_RIGHT", resourceCulture);
            }
        }
        
        internal static string NO_RIGHT_TO_SYNC_ON_DISK_YOU_CAN_ACCESS_VIA_LINK_BELOWE {
            get {
                return ResourceManager.GetString("NO_RIGHT_TO_SYNC_ON_DISK_YOU_CAN_ACCESS_VIA_LINK_BELOWE", resourceCulture);
            }
        }
        
        internal static string NO_SYNC_ABNORMAL_DETECTED {
            get {
                return ResourceManager.GetString("NO_SYNC_ABNORMAL_DETECTED", resourceCulture);
            }
        }
        
        internal static string NO_SYNC_FOLDER_SYNCING {
            get {
                return ResourceManager.GetString("NO_SYNC_FOLDER_SYNCING", resourceCulture);
            }
        }
        
        internal static string NO_SYNC_PATH_SPECIFIED {
            get {
                return ResourceManager.GetString("NO_SYNC_PATH_SPECIFIED", resourceCulture);
            }
        }
        
        internal static string NOT_SYNC_TO_LOCAL_HOVER_TEXT {
            get {
                return ResourceManager.GetString("NOT_SYNC_TO_LOCAL_HOVER_TEXT", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_BYTES_PER_SECOND {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_BYTES_PER_SECOND", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_DOWNLOADING {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_DOWNLOADING", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_KILOBYTES_PER_SECOND {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_KILOBYTES_PER_SECOND", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_LISTING_FOLDER {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_LISTING_FOLDER", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_MEGABYTES_PER_SECONDS {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_MEGABYTES_PER_SECONDS", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_REMAINING_HOURS {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_REMAINING_HOURS", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_REMAINING_MINUTES {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_REMAINING_MINUTES", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_REMAINING_SECONDS {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_REMAINING_SECONDS", resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_UPLOADING {
            get {
                return ResourceManager.GetString("NOTIFY_ICON_MSG_UPLOADING", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_NORMAL {
            get {
                object obj = ResourceManager.GetObject("NOTIFY_ICON_NORMAL", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_NOT_AVAILABLE {
            get {
                object obj = ResourceManager.GetObject("NOTIFY_ICON_NOT_AVAILABLE", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_OFFLINE {
            get {
                object obj = ResourceManager.GetObject("NOTIFY_ICON_OFFLINE", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_PAUSED {
            get {
                object obj = ResourceManager.GetObject("NOTIFY_ICON_PAUSED", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_SYNCHRONIZED {
            get {
                object obj = ResourceManager.GetObject("NOTIFY_ICON_SYNCHRONIZED", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_SYNCHRONIZING {
            get {
                object obj = ResourceManager.GetObject("NOTIFY_ICON_SYNCHRONIZING", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string NOTIFY_SYNC_ROOT_CONNECTION_EXCEPTION {
            get {
                return ResourceManager.GetString("NOTIFY_SYNC_ROOT_CONNECTION_EXCEPTION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_ABOUT_TO_RESTART_TO_UPGRADE {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_ABOUT_TO_RESTART_TO_UPGRADE", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_AUTH_FAILED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_AUTH_FAILED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_BROKEN {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_BROKEN", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_COMPLETE_DIR_MIGRATION {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_COMPLETE_DIR_MIGRATION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_FAILED_DIR_MIGRATION {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_FAILED_DIR_MIGRATION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_FOLDER_MOVED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_FOLDER_MOVED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_MISSING_LOCAL_FOLDER {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_MISSING_LOCAL_FOLDER", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_PAUSED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_PAUSED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_PROACCOUNT_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_PROACCOUNT_RATE_EXHAUSTED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_PROXY_AUTHENTICATION_REQUIRED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_PROXY_AUTHENTICATION_REQUIRED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_RESUMED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_RESUMED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_START_DIR_MIGRATION {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_START_DIR_MIGRATION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_TO_BE_FIX_SERVICES {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_TO_BE_FIX_SERVICES", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_TO_BE_UPGRADED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TEXT_TO_BE_UPGRADED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_ABOUT_TO_RESTART {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_ABOUT_TO_RESTART", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_AUTH_FAILED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_AUTH_FAILED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_BROKEN {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_BROKEN", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_COMPLETE_DIR_MIGRATION {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_COMPLETE_DIR_MIGRATION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_ERROR {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_ERROR", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_FAILED_DIR_MIGRATION {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_FAILED_DIR_MIGRATION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_FIX_SERVICES {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_FIX_SERVICES", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_FOLDER_MOVED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_FOLDER_MOVED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_PAUSED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_PAUSED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_PROACCOUNT_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_PROACCOUNT_RATE_EXHAUSTED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_PROXY_AUTHENTICATION_REQUIRED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_PROXY_AUTHENTICATION_REQUIRED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_RESUMED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_RESUMED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_START_DIR_MIGRATION {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_START_DIR_MIGRATION", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_TO_BE_UPGRADED {
            get {
                return ResourceManager.GetString("NOTIFYICON_BALLONTIP_TITLE_TO_BE_UPGRADED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_ERROR {
            get {
                return ResourceManager.GetString("NOTIFYICON_ERROR", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_AUTH_FAILED {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_AUTH_FAILED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_BROKEN {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_BROKEN", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_MIGRATING {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_MIGRATING", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_MIGRATING_FINISHED {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_MIGRATING_FINISHED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_OFFLINE {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_OFFLINE", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_OFFLINE_CLICK_TO_FIX {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_OFFLINE_CLICK_TO_FIX", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_PROACCOUNT_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_PROACCOUNT_RATE_EXHAUSTED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_SETUP {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_SETUP", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_STARTING {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_STARTING", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_SYNCHRONIZED {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_SYNCHRONIZED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_TRAFFIC_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_TRAFFIC_RATE_EXHAUSTED", resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_UPGRADING {
            get {
                return ResourceManager.GetString("NOTIFYICON_TEXT_UPGRADING", resourceCulture);
            }
        }
        
        internal static string NTFS_ACCESS_DENIED {
            get {
                return ResourceManager.GetString("NTFS_ACCESS_DENIED", resourceCulture);
            }
        }
        
        internal static string RENLENIA {
            get {
                return ResourceManager.GetString("RENLENIA", resourceCulture);
            }
        }
        
        internal static string RENLENIA_CONFLICTS_DIR_NAME {
            get {
                return ResourceManager.GetString("RENLENIA_CONFLICTS_DIR_NAME", resourceCulture);
            }
        }
        
        internal static string RENLENIA_CONFLICTS_README_FILE_NAME {
            get {
                return ResourceManager.GetString("RENLENIA_CONFLICTS_README_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string RENLENIA_CONFLICTS_README_FILE_TEMPLATE {
            get {
                return ResourceManager.GetString("RENLENIA_CONFLICTS_README_FILE_TEMPLATE", resourceCulture);
            }
        }
        
        internal static string RENLENIA_ERROR_TITLE {
            get {
                return ResourceManager.GetString("RENLENIA_ERROR_TITLE", resourceCulture);
            }
        }
        
        internal static string RENLENIA_FILE_NOT_COMPLETE {
            get {
                return ResourceManager.GetString("RENLENIA_FILE_NOT_COMPLETE", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_ACCESS_WEB {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_ACCESS_WEB", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_INVITE_FRIEND_TO_SYNC {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_INVITE_FRIEND_TO_SYNC", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_NEW_FOLDER {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_NEW_FOLDER", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_SETUP {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_SETUP", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_VIEW_CONFLICTS {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_VIEW_CONFLICTS", resourceCulture);
            }
        }
        
        internal static string RENLENIA_GUI_VIEW_HELP {
            get {
                return ResourceManager.GetString("RENLENIA_GUI_VIEW_HELP", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_CASECONFLICT_SUFFIX {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_CASECONFLICT_SUFFIX", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_CONFLICT_SUFFIX {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_CONFLICT_SUFFIX", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_CONFLICT_SUFFIX_DATE_FORMAT {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_CONFLICT_SUFFIX_DATE_FORMAT", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_BAND {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_SELECTOR_BAND", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_SELECTOR_WARNING_CAN_NOT_CREATE_FOLDER_PLEASE_SELECTE_ANOTHER_ONE", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_WARNING_NETWORK_DRIVE_PLEASE_SELECTE_FROM_FIXED_DRIVES {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_SELECTOR_WARNING_NETWORK_DRIVE_PLEASE_SELECTE_FROM_FIXED_DRIVES", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_WARNING_NON_NTFS_DRIVE_PLEASE_SELECTE_ANOTHER_ONE {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_SELECTOR_WARNING_NON_NTFS_DRIVE_PLEASE_SELECTE_ANOTHER_ONE", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PATH_SELECTOR_WARNING_SYNC_ROOT_OVERLAP_PLEASE_SELECTE_ANOTHER_ONE {
            get {
                return ResourceManager.GetString("RENLENIA_PATH_SELECTOR_WARNING_SYNC_ROOT_OVERLAP_PLEASE_SELECTE_ANOTHER_ONE", resourceCulture);
            }
        }
        
        internal static string RENLENIA_PAUSED {
            get {
                return ResourceManager.GetString("RENLENIA_PAUSED", resourceCulture);
            }
        }
        
        internal static string RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME {
            get {
                return ResourceManager.GetString("RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string RENLENIA_ZIP_LOG_FILE_NAME {
            get {
                return ResourceManager.GetString("RENLENIA_ZIP_LOG_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string ONLINE_EDIT {
            get {
                return ResourceManager.GetString("ONLINE_EDIT", resourceCulture);
            }
        }
        
        internal static string ONLY_OWNER_CAN_CHANGE_ACL {
            get {
                return ResourceManager.GetString("ONLY_OWNER_CAN_CHANGE_ACL", resourceCulture);
            }
        }
        
        internal static string ONLY_PAID_USER_CAN_ACCESS_THE_FEATURE {
            get {
                return ResourceManager.GetString("ONLY_PAID_USER_CAN_ACCESS_THE_FEATURE", resourceCulture);
            }
        }
        
        internal static string OPEN {
            get {
                return ResourceManager.GetString("OPEN", resourceCulture);
            }
        }
        
        internal static string OPEN_FILE_FAILED {
            get {
                return ResourceManager.GetString("OPEN_FILE_FAILED", resourceCulture);
            }
        }
        
        internal static string OPEN_FOLDER_FAILURED {
            get {
                return ResourceManager.GetString("OPEN_FOLDER_FAILURED", resourceCulture);
            }
        }
        
        internal static string OPENING_FILE {
            get {
                return ResourceManager.GetString("OPENING_FILE", resourceCulture);
            }
        }
        
        internal static string OUTLOOK_SANDBOX_DESC {
            get {
                return ResourceManager.GetString("OUTLOOK_SANDBOX_DESC", resourceCulture);
            }
        }
        
        internal static string OWNER {
            get {
                return ResourceManager.GetString("OWNER", resourceCulture);
            }
        }
        
        internal static string PACKAGE_RENLENIA_LOG {
            get {
                return ResourceManager.GetString("PACKAGE_RENLENIA_LOG", resourceCulture);
            }
        }
        
        internal static string PASSCODE_INVALID {
            get {
                return ResourceManager.GetString("PASSCODE_INVALID", resourceCulture);
            }
        }
        
        internal static string PASSCODE_SHOULD_BE_SIX_NUMBER {
            get {
                return ResourceManager.GetString("PASSCODE_SHOULD_BE_SIX_NUMBER", resourceCulture);
            }
        }
        
        internal static string PASSCODE_WRONG_TEXT {
            get {
                return ResourceManager.GetString("PASSCODE_WRONG_TEXT", resourceCulture);
            }
        }
        
        internal static string PASSWORD_TOO_SHORT {
            get {
                return ResourceManager.GetString("PASSWORD_TOO_SHORT", resourceCulture);
            }
        }
        
        internal static string PATH_CONFLICT_TIP {
            get {
                return ResourceManager.GetString("PATH_CONFLICT_TIP", resourceCulture);
            }
        }
        
        internal static string PATH_INVALID_TIP {
            get {
                return ResourceManager.GetString("PATH_INVALID_TIP", resourceCulture);
            }
        }
        
        internal static string PAUSE {
            get {
                return ResourceManager.GetString("PAUSE", resourceCulture);
            }
        }
        
        internal static string PAUSE_SYNC {
            get {
                return ResourceManager.GetString("PAUSE_SYNC", resourceCulture);
            }
        }
        
        internal static string PAUSED {
            get {
                return ResourceManager.GetString("PAUSED", resourceCulture);
            }
        }
        
        internal static string PERSONAL_SANDBOX {
            get {
                return ResourceManager.GetString("PERSONAL_SANDBOX", resourceCulture);
            }
        }
        
        internal static string PERSONAL_SYNC {
            get {
                return ResourceManager.GetString("PERSONAL_SYNC", resourceCulture);
            }
        }
        
        internal static string PHONE_NUMBER_INVALID {
            get {
                return ResourceManager.GetString("PHONE_NUMBER_INVALID", resourceCulture);
            }
        }
        
        internal static string PLEASE_ENTER_EMAIL {
            get {
                return ResourceManager.GetString("PLEASE_ENTER_EMAIL", resourceCulture);
            }
        }
        
        internal static string PLEASE_ENTER_EMAIL_AND_CLICK_INVITE {
            get {
                return ResourceManager.GetString("PLEASE_ENTER_EMAIL_AND_CLICK_INVITE", resourceCulture);
            }
        }
        
        internal static string PLEASE_ENTER_NEW_PASSWROD {
            get {
                return ResourceManager.GetString("PLEASE_ENTER_NEW_PASSWROD", resourceCulture);
            }
        }
        
        internal static string PLEASE_RESET_SYNC_FOLDER_PERM_FOR_NTFS {
            get {
                return ResourceManager.GetString("PLEASE_RESET_SYNC_FOLDER_PERM_FOR_NTFS", resourceCulture);
            }
        }
        
        internal static string PLEASE_TRY_AGAIN_LATER {
            get {
                return ResourceManager.GetString("PLEASE_TRY_AGAIN_LATER", resourceCulture);
            }
        }
        
        internal static string PLEASE_UPGRDE_NET_FRAMEWORK {
            get {
                return ResourceManager.GetString("PLEASE_UPGRDE_NET_FRAMEWORK", resourceCulture);
            }
        }
        
        internal static string PLEASE_WAIT_PACKAGING_LOG {
            get {
                return ResourceManager.GetString("PLEASE_WAIT_PACKAGING_LOG", resourceCulture);
            }
        }
        
        internal static string PRESS_ENTER_TO_SHOW_ALL {
            get {
                return ResourceManager.GetString("PRESS_ENTER_TO_SHOW_ALL", resourceCulture);
            }
        }
        
        internal static string PREVIEW_ONLY {
            get {
                return ResourceManager.GetString("PREVIEW_ONLY", resourceCulture);
            }
        }
        
        internal static string PREVIOUS_STEP {
            get {
                return ResourceManager.GetString("PREVIOUS_STEP", resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_EXPIRED_DETAIL {
            get {
                return ResourceManager.GetString("PROACCOUNT_EXPIRED_DETAIL", resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_EXPIRED_TITLE {
            get {
                return ResourceManager.GetString("PROACCOUNT_EXPIRED_TITLE", resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_NEARLY_EXPIRED_DETAIL {
            get {
                return ResourceManager.GetString("PROACCOUNT_NEARLY_EXPIRED_DETAIL", resourceCulture);
            }
        }
        
        internal static string PROACCOUNT_NEARLY_EXPIRED_TITLE {
            get {
                return ResourceManager.GetString("PROACCOUNT_NEARLY_EXPIRED_TITLE", resourceCulture);
            }
        }
        
        internal static string PROBLEM_WITH_BOOKMARK {
            get {
                return ResourceManager.GetString("PROBLEM_WITH_BOOKMARK", resourceCulture);
            }
        }
        
        internal static string PROPERTY {
            get {
                return ResourceManager.GetString("PROPERTY", resourceCulture);
            }
        }
        
        internal static string PROXY_CONFIGUATION_WARNING_WRONG_URI_TEXT {
            get {
                return ResourceManager.GetString("PROXY_CONFIGUATION_WARNING_WRONG_URI_TEXT", resourceCulture);
            }
        }
        
        internal static string PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE {
            get {
                return ResourceManager.GetString("PROXY_CONFIGUATION_WARNING_WRONG_URI_TITLE", resourceCulture);
            }
        }
        
        internal static string PROXY_PORT_IS_EMPTY {
            get {
                return ResourceManager.GetString("PROXY_PORT_IS_EMPTY", resourceCulture);
            }
        }
        
        internal static string PUBLISH_CONFIG_EMPTY_URL {
            get {
                return ResourceManager.GetString("PUBLISH_CONFIG_EMPTY_URL", resourceCulture);
            }
        }
        
        internal static string PUBLISH_CONFIG_FAILED_TO_GET_URL {
            get {
                return ResourceManager.GetString("PUBLISH_CONFIG_FAILED_TO_GET_URL", resourceCulture);
            }
        }
        
        internal static string PUBLISH_CONFIG_INITIALIZING_URL {
            get {
                return ResourceManager.GetString("PUBLISH_CONFIG_INITIALIZING_URL", resourceCulture);
            }
        }
        
        internal static string PURGE {
            get {
                return ResourceManager.GetString("PURGE", resourceCulture);
            }
        }
        
        internal static string RATE_EXHAUSTED_DETAIL {
            get {
                return ResourceManager.GetString("RATE_EXHAUSTED_DETAIL", resourceCulture);
            }
        }
        
        internal static string RATE_EXHAUSTED_TITLE {
            get {
                return ResourceManager.GetString("RATE_EXHAUSTED_TITLE", resourceCulture);
            }
        }
        
        internal static string RATE_NEARLY_EXHAUSTED_DETAIL {
            get {
                return ResourceManager.GetString("RATE_NEARLY_EXHAUSTED_DETAIL", resourceCulture);
            }
        }
        
        internal static string RATE_NEARLY_EXHAUSTED_TITLE {
            get {
                return ResourceManager.GetString("RATE_NEARLY_EXHAUSTED_TITLE", resourceCulture);
            }
        }
        
        internal static string REACHED_THE_LIMIT_OF_SEARCH_RESULT {
            get {
                return ResourceManager.GetString("REACHED_THE_LIMIT_OF_SEARCH_RESULT", resourceCulture);
            }
        }
        
        internal static string READ_ONLY_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("READ_ONLY_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string READ_ONLY_SYNC_FOLDER_POFIX {
            get {
                return ResourceManager.GetString("READ_ONLY_SYNC_FOLDER_POFIX", resourceCulture);
            }
        }
        
        internal static string READ_ONLY_SYNC_FOLDER_TIP {
            get {
                return ResourceManager.GetString("READ_ONLY_SYNC_FOLDER_TIP", resourceCulture);
            }
        }
        
        internal static string READ_PERM_FAILED {
            get {
                return ResourceManager.GetString("READ_PERM_FAILED", resourceCulture);
            }
        }
        
        internal static string READ_WRITE {
            get {
                return ResourceManager.GetString("READ_WRITE", resourceCulture);
            }
        }
        
        internal static string READONLY {
            get {
                return ResourceManager.GetString("READONLY", resourceCulture);
            }
        }
        
        internal static string READONLY_FILE {
            get {
                return ResourceManager.GetString("READONLY_FILE", resourceCulture);
            }
        }
        
        internal static string REAUTH {
            get {
                return ResourceManager.GetString("REAUTH", resourceCulture);
            }
        }
        
        internal static string RECENTLY_FILES {
            get {
                return ResourceManager.GetString("RECENTLY_FILES", resourceCulture);
            }
        }
        
        internal static string RECENTLY_SEARCHED_KEYWORD {
            get {
                return ResourceManager.GetString("RECENTLY_SEARCHED_KEYWORD", resourceCulture);
            }
        }
        
        internal static string RECHARGE_BUTTON_TEXT {
            get {
                return ResourceManager.GetString("RECHARGE_BUTTON_TEXT", resourceCulture);
            }
        }
        
        internal static string REMAIN_N_FILES_TO_SYNC {
            get {
                return ResourceManager.GetString("REMAIN_N_FILES_TO_SYNC", resourceCulture);
            }
        }
        
        internal static string REMAINING {
            get {
                return ResourceManager.GetString("REMAINING", resourceCulture);
            }
        }
        
        internal static string REMOVE_PASSWORD {
            get {
                return ResourceManager.GetString("REMOVE_PASSWORD", resourceCulture);
            }
        }
        
        internal static string RENAME {
            get {
                return ResourceManager.GetString("RENAME", resourceCulture);
            }
        }
        
        internal static string RENAME_OPERATION_FAILED {
            get {
                return ResourceManager.GetString("RENAME_OPERATION_FAILED", resourceCulture);
            }
        }
        
        internal static string REQUEST_WIFI_DATA_ACCESS_MESSAGE {
            get {
                return ResourceManager.GetString("REQUEST_WIFI_DATA_ACCESS_MESSAGE", resourceCulture);
            }
        }
        
        internal static string REQUEST_WIFI_DATA_ACCESS_TITLE {
            get {
                return ResourceManager.GetString("REQUEST_WIFI_DATA_ACCESS_TITLE", resourceCulture);
            }
        }
        
        internal static string RESIGNIN {
            get {
                return ResourceManager.GetString("RESIGNIN", resourceCulture);
            }
        }
        
        internal static string RESTORE {
            get {
                return ResourceManager.GetString("RESTORE", resourceCulture);
            }
        }
        
        internal static string RESUME {
            get {
                return ResourceManager.GetString("RESUME", resourceCulture);
            }
        }
        
        internal static string RESUME_SYNC {
            get {
                return ResourceManager.GetString("RESUME_SYNC", resourceCulture);
            }
        }
        
        internal static string RETRY {
            get {
                return ResourceManager.GetString("RETRY", resourceCulture);
            }
        }
        
        internal static string SAFETY_VERIFICATION {
            get {
                return ResourceManager.GetString("SAFETY_VERIFICATION", resourceCulture);
            }
        }
        
        internal static string SAME_FILE_ALREADY_EXIST {
            get {
                return ResourceManager.GetString("SAME_FILE_ALREADY_EXIST", resourceCulture);
            }
        }
        
        internal static string SCANNING {
            get {
                return ResourceManager.GetString("SCANNING", resourceCulture);
            }
        }
        
        internal static string SEARCH_BAR_TIPS {
            get {
                return ResourceManager.GetString("SEARCH_BAR_TIPS", resourceCulture);
            }
        }
        
        internal static string SEARCHING {
            get {
                return ResourceManager.GetString("SEARCHING", resourceCulture);
            }
        }
        
        internal static string SEARCHING_CONFLICTS {
            get {
                return ResourceManager.GetString("SEARCHING_CONFLICTS", resourceCulture);
            }
        }
        
        internal static string SECOND {
            get {
                return ResourceManager.GetString("SECOND", resourceCulture);
            }
        }
        
        internal static string SENDING_EMAIL_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("SENDING_EMAIL_PLEASE_WAIT", resourceCulture);
            }
        }
        
        internal static string SENDING_REQUEST {
            get {
                return ResourceManager.GetString("SENDING_REQUEST", resourceCulture);
            }
        }
        
        internal static string SET_AS_FINAL_VERSION {
            get {
                return ResourceManager.GetString("SET_AS_FINAL_VERSION", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_ALL_RENLENIA_USER {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_ALL_RENLENIA_USER", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_ALL_TEAM_MEMBERS {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_ALL_TEAM_MEMBERS", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_ANYONE {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_ANYONE", resourceCulture);
            }
        }
        
        internal static string SHARE_SCOPE_AUTHORIZED_USER {
            get {
                return ResourceManager.GetString("SHARE_SCOPE_AUTHORIZED_USER", resourceCulture);
            }
        }
        
        internal static string SHARED_SANDBOX {
            get {
                return ResourceManager.GetString("SHARED_SANDBOX", resourceCulture);
            }
        }
        
        internal static string SHARED_SYNC {
            get {
                return ResourceManager.GetString("SHARED_SYNC", resourceCulture);
            }
        }
        
        internal static string SHORTCUT {
            get {
                return ResourceManager.GetString("SHORTCUT", resourceCulture);
            }
        }
        
        internal static string SHORTCUT_WILL_SHOW_AFTER_RESTART {
            get {
                return ResourceManager.GetString("SHORTCUT_WILL_SHOW_AFTER_RESTART", resourceCulture);
            }
        }
        
        internal static string SIGNUP_RENLENIA {
            get {
                return ResourceManager.GetString("SIGNUP_RENLENIA", resourceCulture);
            }
        }
        
        internal static string SMS_BLOCK_TEMPORARILY {
            get {
                return ResourceManager.GetString("SMS_BLOCK_TEMPORARILY", resourceCulture);
            }
        }
        
        internal static string SOME_DISK_SPACE_NOT_ENOUGH {
            get {
                return ResourceManager.GetString("SOME_DISK_SPACE_NOT_ENOUGH", resourceCulture);
            }
        }
        
        internal static string SOME_DISK_SPACE_NOT_ENOUGH_MSG {
            get {
                return ResourceManager.GetString("SOME_DISK_SPACE_NOT_ENOUGH_MSG", resourceCulture);
            }
        }
        
        internal static string SSL_ERROR_MSG {
            get {
                return ResourceManager.GetString("SSL_ERROR_MSG", resourceCulture);
            }
        }
        
        internal static string START {
            get {
                return ResourceManager.GetString("START", resourceCulture);
            }
        }
        
        internal static string STORAGE_EXHAUSTED_AND_CLICK {
            get {
                return ResourceManager.GetString("STORAGE_EXHAUSTED_AND_CLICK", resourceCulture);
            }
        }
        
        internal static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }
        
        internal static string SUCCESS_TEXT {
            get {
                return ResourceManager.GetString("SUCCESS_TEXT", resourceCulture);
            }
        }
        
        internal static string SURE_CANCEL_COMPRESS {
            get {
                return ResourceManager.GetString("SURE_CANCEL_COMPRESS", resourceCulture);
            }
        }
        
        internal static string SWITCH_ACCOUNT {
            get {
                return ResourceManager.GetString("SWITCH_ACCOUNT", resourceCulture);
            }
        }
        
        internal static string SWITCH_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY {
            get {
                return ResourceManager.GetString("SWITCH_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY", resourceCulture);
            }
        }
        
        internal static string SWITCH_ACCOUNT_MSG {
            get {
                return ResourceManager.GetString("SWITCH_ACCOUNT_MSG", resourceCulture);
            }
        }
        
        internal static string SYNC_COMPLETED_LOCK_FILES_BE_SYNCED_LATER {
            get {
                return ResourceManager.GetString("SYNC_COMPLETED_LOCK_FILES_BE_SYNCED_LATER", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_HIDDEN_FILE {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_HIDDEN_FILE", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_IGNORED_BY_USER_RULES {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_IGNORED_BY_USER_RULES", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_LIMIT_UPLOAD_SIZE {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_LIMIT_UPLOAD_SIZE", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_LOCKED_SUBFILE_PREVENT_DIR_MOVE {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_LOCKED_SUBFILE_PREVENT_DIR_MOVE", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_MAYBE_VIRUS {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_MAYBE_VIRUS", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_NAME_ENDS_WITH_SPACE_OR_PERIOD {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_NAME_ENDS_WITH_SPACE_OR_PERIOD", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_NOT_ACCEPTABLE_BY_SERVER {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_NOT_ACCEPTABLE_BY_SERVER", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_OUTSIDE_OF_SANDBOXES {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_OUTSIDE_OF_SANDBOXES", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_PATH_EXTREMELY_LONG {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_PATH_EXTREMELY_LONG", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_PERMISSION_DENIED {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_PERMISSION_DENIED", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_REMOTE_WIPED_FILE {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_REMOTE_WIPED_FILE", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_RESERVED_NAME {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_RESERVED_NAME", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_SPECIAL_CHARACTER {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_SPECIAL_CHARACTER", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_TEMP_FILE {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_TEMP_FILE", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_UNKNOWN {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string SYNC_ERROR_REASON_UNPOPULATED_DIR_CANNOT_BE_MOVED {
            get {
                return ResourceManager.GetString("SYNC_ERROR_REASON_UNPOPULATED_DIR_CANNOT_BE_MOVED", resourceCulture);
            }
        }
        
        internal static string SYNC_FAILED {
            get {
                return ResourceManager.GetString("SYNC_FAILED", resourceCulture);
            }
        }
        
        internal static string SYNC_FAILED_AND_CLICK {
            get {
                return ResourceManager.GetString("SYNC_FAILED_AND_CLICK", resourceCulture);
            }
        }
        
        internal static string SYNC_FINISHED {
            get {
                return ResourceManager.GetString("SYNC_FINISHED", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER {
            get {
                return ResourceManager.GetString("SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_COLON {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_COLON", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_ICON_TIP_PRIVATE {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_ICON_TIP_PRIVATE", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_ICON_TIP_READONLY {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_ICON_TIP_READONLY", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_ICON_TIP_SHARED {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_ICON_TIP_SHARED", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_IS_READ_ONLY_YOU_CAN_ONLY_READ_FILES_IN_THE_FOLDER {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_IS_READ_ONLY_YOU_CAN_ONLY_READ_FILES_IN_THE_FOLDER", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_NAME_CONFLICT {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_NAME_CONFLICT", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_NAME_CONFLICT_MESSAGE {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_NAME_CONFLICT_MESSAGE", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_NAME_TOO_LONG {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_NAME_TOO_LONG", resourceCulture);
            }
        }
        
        internal static string SYNC_FOLDER_NOT_SYNCED_TO_YOUR_DISK {
            get {
                return ResourceManager.GetString("SYNC_FOLDER_NOT_SYNCED_TO_YOUR_DISK", resourceCulture);
            }
        }
        
        internal static string SYNC_IS_ABOUT_TO_CONTINUE {
            get {
                return ResourceManager.GetString("SYNC_IS_ABOUT_TO_CONTINUE", resourceCulture);
            }
        }
        
        internal static string SYNC_IS_PAUSED {
            get {
                return ResourceManager.GetString("SYNC_IS_PAUSED", resourceCulture);
            }
        }
        
        internal static string SYNC_PATH_COLON {
            get {
                return ResourceManager.GetString("SYNC_PATH_COLON", resourceCulture);
            }
        }
        
        internal static string SYNC_STATUS_MSG_PAUSED_ON_BATTERTY_SAVER {
            get {
                return ResourceManager.GetString("SYNC_STATUS_MSG_PAUSED_ON_BATTERTY_SAVER", resourceCulture);
            }
        }
        
        internal static string SYNC_STATUS_MSG_PAUSED_ON_METERED_NETWORK {
            get {
                return ResourceManager.GetString("SYNC_STATUS_MSG_PAUSED_ON_METERED_NETWORK", resourceCulture);
            }
        }
        
        internal static string SYNC_TO_DISK {
            get {
                return ResourceManager.GetString("SYNC_TO_DISK", resourceCulture);
            }
        }
        
        internal static string SYNC_WILL_RESUME_MSG {
            get {
                return ResourceManager.GetString("SYNC_WILL_RESUME_MSG", resourceCulture);
            }
        }
        
        internal static string SYNC_WITH_MOBILE {
            get {
                return ResourceManager.GetString("SYNC_WITH_MOBILE", resourceCulture);
            }
        }
        
        internal static string SYNC_WITH_PC {
            get {
                return ResourceManager.GetString("SYNC_WITH_PC", resourceCulture);
            }
        }
        
        internal static string SYNCED {
            get {
                return ResourceManager.GetString("SYNCED", resourceCulture);
            }
        }
        
        internal static string SYNCING {
            get {
                return ResourceManager.GetString("SYNCING", resourceCulture);
            }
        }
        
        internal static string TEAM_ACCOUNT_EXPIREED {
            get {
                return ResourceManager.GetString("TEAM_ACCOUNT_EXPIREED", resourceCulture);
            }
        }
        
        internal static string TEAM_ACCOUNT_NEAR_EXPIRE {
            get {
                return ResourceManager.GetString("TEAM_ACCOUNT_NEAR_EXPIRE", resourceCulture);
            }
        }
        
        internal static string TEAM_ACCOUNT_NEARLY_EXPIRED_DETAIL {
            get {
                return ResourceManager.GetString("TEAM_ACCOUNT_NEARLY_EXPIRED_DETAIL", resourceCulture);
            }
        }
        
        internal static string TEAM_EDITION_INIT_FILE_NAME {
            get {
                return ResourceManager.GetString("TEAM_EDITION_INIT_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string TEAM_EDITION_USER_GUIDANCE_FILE_NAME {
            get {
                return ResourceManager.GetString("TEAM_EDITION_USER_GUIDANCE_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string TEMP_DIR {
            get {
                return ResourceManager.GetString("TEMP_DIR", resourceCulture);
            }
        }
        
        internal static string THE_FILE_IS_DOWLOADNING {
            get {
                return ResourceManager.GetString("THE_FILE_IS_DOWLOADNING", resourceCulture);
            }
        }
        
        internal static string THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED {
            get {
                return ResourceManager.GetString("THE_PATH_YOU_SELECTED_IS_ANCESTOR_OF_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED", resourceCulture);
            }
        }
        
        internal static string THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED {
            get {
                return ResourceManager.GetString("THE_PATH_YOU_SELECTED_IS_UNDER_A_SYNC_FOLDER_SYNC_FOLDER_CAN_NOT_NESTED", resourceCulture);
            }
        }
        
        internal static string TIME_ELAPSED_LABEL {
            get {
                return ResourceManager.GetString("TIME_ELAPSED_LABEL", resourceCulture);
            }
        }
        
        internal static string TIPS_TITLE {
            get {
                return ResourceManager.GetString("TIPS_TITLE", resourceCulture);
            }
        }
        
        internal static string TO_BE_RESTARTED_TEXT {
            get {
                return ResourceManager.GetString("TO_BE_RESTARTED_TEXT", resourceCulture);
            }
        }
        
        internal static string TO_BE_RESTARTED_TITLE {
            get {
                return ResourceManager.GetString("TO_BE_RESTARTED_TITLE", resourceCulture);
            }
        }
        
        internal static string TOAST_NOTIF_BUTTON_OK {
            get {
                return ResourceManager.GetString("TOAST_NOTIF_BUTTON_OK", resourceCulture);
            }
        }
        
        internal static string TOAST_NOTIF_BUTTON_SYNC_ANYWAY {
            get {
                return ResourceManager.GetString("TOAST_NOTIF_BUTTON_SYNC_ANYWAY", resourceCulture);
            }
        }
        
        internal static string TOAST_NOTIF_MSG_SYNC_PAUSED_ON_BATTERY_SAVER {
            get {
                return ResourceManager.GetString("TOAST_NOTIF_MSG_SYNC_PAUSED_ON_BATTERY_SAVER", resourceCulture);
            }
        }
        
        internal static string TOAST_NOTIF_MSG_SYNC_PAUSED_ON_METERED_NETWORK {
            get {
                return ResourceManager.GetString("TOAST_NOTIF_MSG_SYNC_PAUSED_ON_METERED_NETWORK", resourceCulture);
            }
        }
        
        internal static string TOAST_NOTIF_TITLE_SYNC_PAUSED {
            get {
                return ResourceManager.GetString("TOAST_NOTIF_TITLE_SYNC_PAUSED", resourceCulture);
            }
        }
        
        internal static string TOO_LARGE_ENTITY_IN_REQUEST {
            get {
                return ResourceManager.GetString("TOO_LARGE_ENTITY_IN_REQUEST", resourceCulture);
            }
        }
        
        internal static string TOO_MANY_ACCOUNT {
            get {
                return ResourceManager.GetString("TOO_MANY_ACCOUNT", resourceCulture);
            }
        }
        
        internal static string TOO_MANY_RECIPIENTS {
            get {
                return ResourceManager.GetString("TOO_MANY_RECIPIENTS", resourceCulture);
            }
        }
        
        internal static string TOO_MANY_RULES_IN_ACL_LIST {
            get {
                return ResourceManager.GetString("TOO_MANY_RULES_IN_ACL_LIST", resourceCulture);
            }
        }
        
        internal static string TOO_MANY_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("TOO_MANY_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string TOO_MANY_SYNC_FOLDERS {
            get {
                return ResourceManager.GetString("TOO_MANY_SYNC_FOLDERS", resourceCulture);
            }
        }
        
        internal static string TOTAL_FILES_NEED_DOWNLOAD {
            get {
                return ResourceManager.GetString("TOTAL_FILES_NEED_DOWNLOAD", resourceCulture);
            }
        }
        
        internal static string TOTAL_HAS_N_RESULT {
            get {
                return ResourceManager.GetString("TOTAL_HAS_N_RESULT", resourceCulture);
            }
        }
        
        internal static string TRAFFIC_RATE_RESET_REMAIN_DAYS {
            get {
                return ResourceManager.GetString("TRAFFIC_RATE_RESET_REMAIN_DAYS", resourceCulture);
            }
        }
        
        internal static string TWO_PASSWORD_NOT_MATCH {
            get {
                return ResourceManager.GetString("TWO_PASSWORD_NOT_MATCH", resourceCulture);
            }
        }
        
        internal static string UNABLE_TO_OBTAIN_PATH_INFO_ON_DRIVE {
            get {
                return ResourceManager.GetString("UNABLE_TO_OBTAIN_PATH_INFO_ON_DRIVE", resourceCulture);
            }
        }
        
        internal static string UNABLE_TO_SETA_NEW_CACHE_PATH_DESTINATION_FOLDER_IS_NOT_EMPTY {
            get {
                return ResourceManager.GetString("UNABLE_TO_SETA_NEW_CACHE_PATH_DESTINATION_FOLDER_IS_NOT_EMPTY", resourceCulture);
            }
        }
        
        internal static string UNDATED {
            get {
                return ResourceManager.GetString("UNDATED", resourceCulture);
            }
        }
        
        internal static string UNINSTALLING_FILTER_DRIVER {
            get {
                return ResourceManager.GetString("UNINSTALLING_FILTER_DRIVER", resourceCulture);
            }
        }
        
        internal static string UNKNOWN {
            get {
                return ResourceManager.GetString("UNKNOWN", resourceCulture);
            }
        }
        
        internal static string UNLOCK {
            get {
                return ResourceManager.GetString("UNLOCK", resourceCulture);
            }
        }
        
        internal static string UPDATE_ACL_ERROR_REASON_NO_SUCH_GROUP {
            get {
                return ResourceManager.GetString("UPDATE_ACL_ERROR_REASON_NO_SUCH_GROUP", resourceCulture);
            }
        }
        
        internal static string UPDATE_FINISH {
            get {
                return ResourceManager.GetString("UPDATE_FINISH", resourceCulture);
            }
        }
        
        internal static string UPDATE_MESSAGE {
            get {
                return ResourceManager.GetString("UPDATE_MESSAGE", resourceCulture);
            }
        }
        
        internal static string UPGRADE_APP_REQUIRED_MSG_BOX_CAPTION {
            get {
                return ResourceManager.GetString("UPGRADE_APP_REQUIRED_MSG_BOX_CAPTION", resourceCulture);
            }
        }
        
        internal static string UPGRADE_APP_REQUIRED_MSG_BOX_TEXT {
            get {
                return ResourceManager.GetString("UPGRADE_APP_REQUIRED_MSG_BOX_TEXT", resourceCulture);
            }
        }
        
        internal static string UPGRADE_BUTTON_TEXT {
            get {
                return ResourceManager.GetString("UPGRADE_BUTTON_TEXT", resourceCulture);
            }
        }
        
        internal static string UPGRADE_COMPLETE_TEXT {
            get {
                return ResourceManager.GetString("UPGRADE_COMPLETE_TEXT", resourceCulture);
            }
        }
        
        internal static string UPGRADE_COMPLETE_TITLE {
            get {
                return ResourceManager.GetString("UPGRADE_COMPLETE_TITLE", resourceCulture);
            }
        }
        
        internal static string UPGRADE_MEETS_PROBLEM_DESC {
            get {
                return ResourceManager.GetString("UPGRADE_MEETS_PROBLEM_DESC", resourceCulture);
            }
        }
        
        internal static string UPLOAD_COMPLETED_ITEMS {
            get {
                return ResourceManager.GetString("UPLOAD_COMPLETED_ITEMS", resourceCulture);
            }
        }
        
        internal static string UPLOAD_FAILED {
            get {
                return ResourceManager.GetString("UPLOAD_FAILED", resourceCulture);
            }
        }
        
        internal static string UPLOAD_FILE_FAILURED {
            get {
                return ResourceManager.GetString("UPLOAD_FILE_FAILURED", resourceCulture);
            }
        }
        
        internal static string UPLOAD_ITEMS_STATISTICS {
            get {
                return ResourceManager.GetString("UPLOAD_ITEMS_STATISTICS", resourceCulture);
            }
        }
        
        internal static string UPLOAD_STATISTICS_LABEL {
            get {
                return ResourceManager.GetString("UPLOAD_STATISTICS_LABEL", resourceCulture);
            }
        }
        
        internal static string UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_ACCOUNT_EXPIRED {
            get {
                return ResourceManager.GetString("UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_ACCOUNT_EXPIRED", resourceCulture);
            }
        }
        
        internal static string UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_SPACE_EXHAUSTED {
            get {
                return ResourceManager.GetString("UPLOAD_THE_FILE_FAILURED_NOTIFY_MSG_FOR_SPACE_EXHAUSTED", resourceCulture);
            }
        }
        
        internal static string UPLOADING {
            get {
                return ResourceManager.GetString("UPLOADING", resourceCulture);
            }
        }
        
        internal static string UPLOADING_FILE {
            get {
                return ResourceManager.GetString("UPLOADING_FILE", resourceCulture);
            }
        }
        
        internal static string UPLOADING_ITEMS {
            get {
                return ResourceManager.GetString("UPLOADING_ITEMS", resourceCulture);
            }
        }
        
        internal static string USER {
            get {
                return ResourceManager.GetString("USER", resourceCulture);
            }
        }
        
        internal static string USER_SWITCH_SUCCESS_MSG {
            get {
                return ResourceManager.GetString("USER_SWITCH_SUCCESS_MSG", resourceCulture);
            }
        }
        
        internal static string USER_SWITCH_SUCCESS_TITLE {
            get {
                return ResourceManager.GetString("USER_SWITCH_SUCCESS_TITLE", resourceCulture);
            }
        }
        
        internal static string VIEW {
            get {
                return ResourceManager.GetString("VIEW", resourceCulture);
            }
        }
        
        internal static string VIEW_DETAILS {
            get {
                return ResourceManager.GetString("VIEW_DETAILS", resourceCulture);
            }
        }
        
        internal static string VIRUS {
            get {
                return ResourceManager.GetString("VIRUS", resourceCulture);
            }
        }
        
        internal static string WAIT_TO_RETRY {
            get {
                return ResourceManager.GetString("WAIT_TO_RETRY", resourceCulture);
            }
        }
        
        internal static string WARNING {
            get {
                return ResourceManager.GetString("WARNING", resourceCulture);
            }
        }
        
        internal static string WE_WILL_SEND_EMAIL_TO_INVITEE {
            get {
                return ResourceManager.GetString("WE_WILL_SEND_EMAIL_TO_INVITEE", resourceCulture);
            }
        }
        
        internal static string WE_WILL_SEND_EMAIL_TO_INVITEE_FOR_TEAM {
            get {
                return ResourceManager.GetString("WE_WILL_SEND_EMAIL_TO_INVITEE_FOR_TEAM", resourceCulture);
            }
        }
        
        internal static string WEB_EDIT_EXPIRED {
            get {
                return ResourceManager.GetString("WEB_EDIT_EXPIRED", resourceCulture);
            }
        }
        
        internal static string WEB_EDIT_EXPORT_COMPLETED {
            get {
                return ResourceManager.GetString("WEB_EDIT_EXPORT_COMPLETED", resourceCulture);
            }
        }
        
        internal static string WEB_EDIT_EXPORT_FAILED {
            get {
                return ResourceManager.GetString("WEB_EDIT_EXPORT_FAILED", resourceCulture);
            }
        }
        
        internal static string WEB_EDIT_FILE_WAS_TOO_LARGE {
            get {
                return ResourceManager.GetString("WEB_EDIT_FILE_WAS_TOO_LARGE", resourceCulture);
            }
        }
        
        internal static string WEB_EDIT_LOCKED_ON_SERVER {
            get {
                return ResourceManager.GetString("WEB_EDIT_LOCKED_ON_SERVER", resourceCulture);
            }
        }
        
        internal static string WEB_EDIT_RETRY_UPLOAD {
            get {
                return ResourceManager.GetString("WEB_EDIT_RETRY_UPLOAD", resourceCulture);
            }
        }
        
        internal static string WEBACL_TOO_MANY_USERS_MSG {
            get {
                return ResourceManager.GetString("WEBACL_TOO_MANY_USERS_MSG", resourceCulture);
            }
        }
        
        internal static string WECHAT_AUTH_NOTIFY {
            get {
                return ResourceManager.GetString("WECHAT_AUTH_NOTIFY", resourceCulture);
            }
        }
        
        internal static string WECHAT_AUTO_NO_NOTIFY {
            get {
                return ResourceManager.GetString("WECHAT_AUTO_NO_NOTIFY", resourceCulture);
            }
        }
        
        internal static string WELCOME_TO_RENLENIA {
            get {
                return ResourceManager.GetString("WELCOME_TO_RENLENIA", resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE1_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_GUIDE1_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE2_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_GUIDE2_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE3_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_GUIDE3_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE4_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_GUIDE4_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_GUIDE5_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_GUIDE5_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_LOGIN_ENTERPRISE_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_LOGIN_ENTERPRISE_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_LOGIN_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_LOGIN_TITLE", resourceCulture);
            }
        }
        
        internal static string WIZARD_PREVIEW_BANNER {
            get {
                return ResourceManager.GetString("WIZARD_PREVIEW_BANNER", resourceCulture);
            }
        }
        
        internal static string WIZARD_SETTING_BANNER {
            get {
                return ResourceManager.GetString("WIZARD_SETTING_BANNER", resourceCulture);
            }
        }
        
        internal static string WORKING {
            get {
                return ResourceManager.GetString("WORKING", resourceCulture);
            }
        }
        
        internal static string WOULD_YOU_LIKE_TO_DISABLE_APP_AUTOSTART {
            get {
                return ResourceManager.GetString("WOULD_YOU_LIKE_TO_DISABLE_APP_AUTOSTART", resourceCulture);
            }
        }
        
        internal static string WRITEONLY {
            get {
                return ResourceManager.GetString("WRITEONLY", resourceCulture);
            }
        }
        
        internal static string WRONG_PASSWORD {
            get {
                return ResourceManager.GetString("WRONG_PASSWORD", resourceCulture);
            }
        }
        
        internal static string YESTERDAY {
            get {
                return ResourceManager.GetString("YESTERDAY", resourceCulture);
            }
        }
        
        internal static string YOU {
            get {
                return ResourceManager.GetString("YOU", resourceCulture);
            }
        }
        
        internal static string YOU_ALREADY_HAVE_A_SYNC_FOLDER_WITH_THE_SAME_NAME {
            get {
                return ResourceManager.GetString("YOU_ALREADY_HAVE_A_SYNC_FOLDER_WITH_THE_SAME_NAME", resourceCulture);
            }
        }
        
        internal static string YOU_ARE_NOT_THE_OWNER {
            get {
                return ResourceManager.GetString("YOU_ARE_NOT_THE_OWNER", resourceCulture);
            }
        }
        
        internal static string YOU_CANNOT_DELETE_ROOT_SANDBOX_FOLDER {
            get {
                return ResourceManager.GetString("YOU_CANNOT_DELETE_ROOT_SANDBOX_FOLDER", resourceCulture);
            }
        }
        
        internal static string YOU_CANNOT_DELETE_SHORTCUT_OF_SANDBOX_ROOT {
            get {
                return ResourceManager.GetString("YOU_CANNOT_DELETE_SHORTCUT_OF_SANDBOX_ROOT", resourceCulture);
            }
        }
        
        internal static string YOU_CANNOT_RENAME_OR_MOVE_ROOT_SANDBOX_FOLDER {
            get {
                return ResourceManager.GetString("YOU_CANNOT_RENAME_OR_MOVE_ROOT_SANDBOX_FOLDER", resourceCulture);
            }
        }
        
        internal static string YOU_CANNOT_RENAME_OR_MOVE_SHORTCUT_OF_SANDBOX_ROOT {
            get {
                return ResourceManager.GetString("YOU_CANNOT_RENAME_OR_MOVE_SHORTCUT_OF_SANDBOX_ROOT", resourceCulture);
            }
        }
        
        internal static string YOU_DONT_HAVE_READ_PERMISSION {
            get {
                return ResourceManager.GetString("YOU_DONT_HAVE_READ_PERMISSION", resourceCulture);
            }
        }
        
        internal static string YOU_DONT_HAVE_WRITE_ACCESS_TO_DEST_DIR {
            get {
                return ResourceManager.GetString("YOU_DONT_HAVE_WRITE_ACCESS_TO_DEST_DIR", resourceCulture);
            }
        }
        
        internal static string YOU_DONT_HAVE_WRITE_ACCESS_TO_DIR {
            get {
                return ResourceManager.GetString("YOU_DONT_HAVE_WRITE_ACCESS_TO_DIR", resourceCulture);
            }
        }
        
        internal static string YOU_DONT_HAVE_WRITE_ACCESS_TO_SRC_DIR {
            get {
                return ResourceManager.GetString("YOU_DONT_HAVE_WRITE_ACCESS_TO_SRC_DIR", resourceCulture);
            }
        }
        
        internal static string YOU_HAVE_INVITED_TOO_MANY_FRIENDS_UPGRADE_TO_TEAM_EDITION {
            get {
                return ResourceManager.GetString("YOU_HAVE_INVITED_TOO_MANY_FRIENDS_UPGRADE_TO_TEAM_EDITION", resourceCulture);
            }
        }
        
        internal static string YOU_HAVE_N_SYNC_FOLDERS_PUT_THEM_AT {
            get {
                return ResourceManager.GetString("YOU_HAVE_N_SYNC_FOLDERS_PUT_THEM_AT", resourceCulture);
            }
        }
        
        internal static string YOU_HAVE_TO_INVITE_ATLEAST_ONE_FRIEND_OR_GROUP_TO_YOUR_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("YOU_HAVE_TO_INVITE_ATLEAST_ONE_FRIEND_OR_GROUP_TO_YOUR_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string YOU_SHOULD_SPECIFY_ATLEAST_ONE_SYNC_FOLDER {
            get {
                return ResourceManager.GetString("YOU_SHOULD_SPECIFY_ATLEAST_ONE_SYNC_FOLDER", resourceCulture);
            }
        }
        
        internal static string YOUR_DISK_HAS_A_FOLDER_THAT_ACL_MISTAKE_SYSTEM {
            get {
                return ResourceManager.GetString("YOUR_DISK_HAS_A_FOLDER_THAT_ACL_MISTAKE_SYSTEM", resourceCulture);
            }
        }
        
        internal static string YOUR_PERMISSION {
            get {
                return ResourceManager.GetString("YOUR_PERMISSION", resourceCulture);
            }
        }
        
        internal static string ZH_RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME {
            get {
                return ResourceManager.GetString("ZH_RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME", resourceCulture);
            }
        }
        
        internal static string ZOTERO_SYNC_ROOT_NOT_FOUND_INFO {
            get {
                return ResourceManager.GetString("ZOTERO_SYNC_ROOT_NOT_FOUND_INFO", resourceCulture);
            }
        }
        
        internal static string ZOTERO_SYNC_ROOT_NOT_FOUND_TITLE {
            get {
                return ResourceManager.GetString("ZOTERO_SYNC_ROOT_NOT_FOUND_TITLE", resourceCulture);
            }
        }
    }
}
