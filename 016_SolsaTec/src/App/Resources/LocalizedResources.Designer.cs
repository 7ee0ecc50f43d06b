namespace App.Resources {
    internal partial class LocalizedResources {

        internal static System.Drawing.Bitmap mainForm_settings {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21941), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mainForm_settings_hover {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21976), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MANAGE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22023), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap manage_16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22036), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap manage_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22055), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MANAGER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22074), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap mark_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22089), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MEET_CONFIGURATIONS_ERROR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22104), resourceCulture);
            }
        }
        
        internal static string MEET_X_SYNC_ERRORS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22155), resourceCulture);
            }
        }
        
        internal static string MEETS_PROBLEM {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22192), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap menu_triangle_hover_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22219), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_triangle_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22268), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MigrationDone {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22305), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MigrationInProgress {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22332), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mindmap_16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22371), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mindmap_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22392), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MINUTE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22413), resourceCulture);
            }
        }
        
        internal static string MOVE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22426), resourceCulture);
            }
        }
        
        internal static string MOVING_CACHE_DATA {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22435), resourceCulture);
            }
        }
        
        internal static string MULTIPLE_TIMES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22470), resourceCulture);
            }
        }
        
        internal static string MY_SUBSCRIPTION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22499), resourceCulture);
            }
        }
        
        internal static string MY_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22530), resourceCulture);
            }
        }
        
        internal static string MYSELF {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22559), resourceCulture);
            }
        }
        
        internal static string NEAR_COMPLETED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22572), resourceCulture);
            }
        }
        
        internal static string NEED_PHONE_AUTH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22601), resourceCulture);
            }
        }
        
        internal static string NEED_PHONE_AUTH_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22632), resourceCulture);
            }
        }
        
        internal static string NEED_TF_AUTH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22671), resourceCulture);
            }
        }
        
        internal static string NEED_TF_AUTH_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22696), resourceCulture);
            }
        }
        
        internal static string NESTED_SYNC_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22729), resourceCulture);
            }
        }
        
        internal static string NEVER_PROMPT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22766), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap new_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22791), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NEW_PATH_IS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22808), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap new_sync_folder {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22831), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NEW_SYNC_FOLDER_CREATE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22862), resourceCulture);
            }
        }
        
        internal static string NEW_SYNC_FOLDER_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22907), resourceCulture);
            }
        }
        
        internal static string NEW_SYNC_FOLDER_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(22946), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap newsync_16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(22989), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap newsync_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(23010), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap next_pic {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(23031), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NEXT_STEP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23048), resourceCulture);
            }
        }
        
        internal static string NO_CONFLICTS_AFTER_SEARCH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23067), resourceCulture);
            }
        }
        
        internal static string NO_LOCKED_FILES_AFTER_SEARCH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23118), resourceCulture);
            }
        }
        
        internal static string NO_LONGER_HAVE_READ_ACCESS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23175), resourceCulture);
            }
        }
        
        internal static string NO_PERMISSION_TO_WRITE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23228), resourceCulture);
            }
        }
        
        internal static string NO_RECENT_EVENTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23273), resourceCulture);
            }
        }
        
        internal static string NO_RIGHT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23306), resourceCulture);
            }
        }
        
        internal static string NO_RIGHT_TO_SYNC_ON_DISK_YOU_CAN_ACCESS_VIA_LINK_BELOWE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23323), resourceCulture);
            }
        }
        
        internal static string NO_SYNC_ABNORMAL_DETECTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23434), resourceCulture);
            }
        }
        
        internal static string NO_SYNC_FOLDER_SYNCING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23485), resourceCulture);
            }
        }
        
        internal static string NO_SYNC_PATH_SPECIFIED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23530), resourceCulture);
            }
        }
        
        internal static string NON_SOLSATEC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23575), resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap normal_user_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(23614), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NOT_IN_ACCESSIBLE_NETWORK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23647), resourceCulture);
            }
        }
        
        internal static string NOT_SYNC_TO_LOCAL_HOVER_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23698), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_BYTES_PER_SECOND {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23755), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_DOWNLOADING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23820), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_KILOBYTES_PER_SECOND {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23875), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_LISTING_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(23948), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_MEGABYTES_PER_SECONDS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24009), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_REMAINING_HOURS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24084), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_REMAINING_MINUTES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24147), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_REMAINING_SECONDS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24214), resourceCulture);
            }
        }
        
        internal static string NOTIFY_ICON_MSG_UPLOADING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24281), resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_NORMAL {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(24332), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_NOT_AVAILABLE {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(24369), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_OFFLINE {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(24420), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_PAUSED {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(24459), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_SYNCHRONIZED {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(24496), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NOTIFY_ICON_SYNCHRONIZING {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(24545), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_ABOUT_TO_RESTART_TO_UPGRADE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24596), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_AUTH_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24703), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_BROKEN {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24778), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_COMPLETE_DIR_MIGRATION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24843), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_FOLDER_MOVED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(24940), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_PAUSED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25017), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_PROACCOUNT_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25082), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_PROXY_AUTHENTICATION_REQUIRED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25185), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_RESUMED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25296), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_START_DIR_MIGRATION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25363), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_TO_BE_FIX_SERVICES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25454), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TEXT_TO_BE_UPGRADED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25543), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_ABOUT_TO_RESTART {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25624), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_AUTH_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25711), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_BROKEN {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25788), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_COMPLETE_DIR_MIGRATION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25855), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_ERROR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(25954), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_FIX_SERVICES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26019), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_FOLDER_MOVED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26098), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_PAUSED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26177), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_PROACCOUNT_RATE_EXHAUSTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26244), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_PROXY_AUTHENTICATION_REQUIRED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26349), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_RESUMED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26462), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_START_DIR_MIGRATION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26531), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_BALLONTIP_TITLE_TO_BE_UPGRADED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26624), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_ERROR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26707), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_AUTH_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26740), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_BROKEN {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26795), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_MIGRATING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26840), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_MIGRATING_FINISHED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26891), resourceCulture);
            }
        }
        
        internal static string NOTIFYICON_TEXT_OFFLINE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(26960), resourceCulture);
            }
        }
    }
}
