/*
 * Defines the string keys under which settings are stored in the key column of the config table,
 * and the immutable key/value pair that PropertyDAO writes and reads. Save builds a Property from
 * a key and the value's ToString, and GetOp builds one from the two text columns of the row it
 * finds. Values are always held as text, and typed reads are left to the DAO's GetBool, GetInt and
 * GetLong.
 */
using System;

namespace SolsaTec.DAO
{
    /// <summary>
    /// The keys are public const fields, so each string is copied into the code that references it.
    /// Renaming a constant is harmless, but changing its string leaves rows saved under the old
    /// string unread.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Entries marked Obsolete keep their strings on record; code can still reference them, but
        /// every use is flagged.
        /// </summary>
        [Obsolete("This property is obsolete; use sandbox_name instead")]
        public const string PROPERTY_KEY_ROOT_PATH = "root_ns";
        public const string PROPERTY_KEY_USER_NAME = "user_name";
        public const string PROPERTY_KEY_ETP_CUSTOM_AUTH_ID = "user_id";
        [Obsolete("This property is obsolete; use encrypted_token instead")]
        public const string PROPERTY_KEY_TOKEN = "token";
        public const string PROPERTY_KEY_ENCRYPTED_TOKEN = "encrypted_token";
        public const string PROPERTY_KEY_MACHINE_NAME = "machine_name";
        public const string PROPERTY_KEY_PROXY_ENABLED = "proxy_enabled";
        public const string PROPERTY_KEY_PROXY_ADDRESS = "proxy_address";
        public const string PROPERTY_KEY_PROXY_PORT = "proxy_port";
        public const string PROPERTY_KEY_PROXY_USER_NAME = "proxy_user_name";
        public const string PROPERTY_KEY_PROXY_PASSWORD = "proxy_password";
        public const string PROPERTY_KEY_LANGUAGE = "language";
        [Obsolete("This is only kept for compatible purpose")]
        public const string PROPERTY_KEY_IGNORE_LIST = "ignore_list";
        /// <summary>
        /// Keys named after a DAO's schema version. Like every value here, the version is stored as
        /// a string, so it is read back through GetInt or GetLong, which return the caller's
        /// default for missing or unparsable text.
        /// </summary>
        public const string PROPERTY_KEY_RENLENIADAO_SCHEMA_VERSION = "renleniaDAO_schema_version";
        public const string PROPERTY_KEY_LOCKED_FILE_DAO_SCHAME_VERSION = "lockedFileDAO_schema_version";
        public const string PROPERTY_KEY_SYNC_ERROR_DAO_SCHAME_VERSION = "syncErrorDAO_schema_version";
        public const string PROPERTY_KEY_EVENTDAO_SCHAME_VERSION = "eventDAO_schema_version";
        public const string PROPERTY_KEY_EVENTID_CHECKPOINT = "eventid_checkpoint";
        public const string PROPERTY_KEY_ENABLE_LAN_SYNC = "enable_lansync";
        public const string PROPERTY_KEY_SHOW_SHORTCUTS = "show_shortcuts";
        public const string PROPERTY_KEY_UPLOAD_FILES = "upload_files";
        public const string PROPERTY_KEY_OUTLOOK_MAIL_ITEMS = "outlook_mail_items";
        public const string PROPERTY_KEY_TRAFFIC_HISTORY = "traffic_history";
        public const string PROPERTY_KEY_BCRYPT_PWD_HASH = "bcrypt_pwd_hash";
        public const string PROPERTY_KEY_ENABLE_ACCESS_PROTECTION = "enable_access_protection";
        public const string PROPERTY_KEY_LATEST_UPLOAD_FILE_DATE = "latest_upload_file_date";
        [Obsolete("It is not used, keep it here to avoid reusing in the future")]
        public const string PROPERTY_KEY_SANDBOXID_SNAPHOST = "sndid_snapshot";
        public const string PROPERTY_KEY_PICTURE_AUTOCOMPRESS = "picture_auto_compress";
        public const string PROPERTY_KEY_NOTIFY_ON_FILES_UPDATED = "notify_on_files_updated";
        public const string PROPERTY_KEY_AUTOSTART = "autostart";
        public const string PROPERTY_KEY_SHOULD_PROMPT_AUTOSTART = "should_prompt_autostart";
        public const string PROPERTY_KEY_APP_VERSION = "app_version";
        public const string PROPERTY_KEY_USER_NICK = "user_nick";
        public const string PROPERTY_KEY_ALL_SANDBOX_LIST = "all_sandbox_list";
        public const string PROPERTY_KEY_QUICK_OPEN_SIZE = "quick_open_size";
        public const string PROPERTY_KEY_PUB_BY_EMAIL_WINDOW_SIZE = "pub_by_email_size";
        public const string PROPERTY_KEY_MAIN_FORM_CLIENT_RECTANGLE = "main_form_client_rectangle";

        [Obsolete("[NS-6658] Save remote wipe key instead of LAN sync cipher to keep data safe.")]
        public const string PROPERTY_KEY_LAN_SYNC_CIPHER = "lan_sync_cipher";

        public const string PROPERTY_KEY_SANDBOX_NAME = "sandbox_name";

        [Obsolete("read all sandbox info from NSSandboxHelper#ReadAllSandboxInfoFromDBOrNull")]
        public const string PROPERTY_KEY_SANDBOX_MONOPERMS = "sandbox_permission";
        public const string PROPERTY_KEY_SANDBOX_PATHPERMS = "sandbox_pathperms";
        public const string PROPERTY_KEY_SHORTCUT_SETTINGS = "shortcut_settings";
        public const string PROPERTY_KEY_SHOW_BOOK_MARK_FORM = "show_book_mark_form";
        public const string PROPERTY_KEY_DO_NOT_SHOW_EMAIL_PUB_SUCCESS_DIALOG = "no_email_pub_success_dialog";
        public const string PROPERTY_KEY_CC_TO_MYSELF = "cc_to_me";
        public const string PROPERTY_KEY_SHARE_TO_EVERYONE = "share_to_everyone";
        public const string PROPERTY_KEY_SEARCH_HOT_KEY = "search_hot_key";
        public const string PROPERTY_KEY_DIRECT_OPEN_FOLDER = "direct_open_folder";
        public const string PROPERTY_KEY_ENABLE_SAFE_GUARD = "enable_safe_guard";
        public const string PROPERTY_KEY_LOGIN_DATE = "login_date";
        public const string PROPERTY_KEY_LAST_PROMPT_DATE = "last_prompt_date";
        public const string PROPERTY_KEY_LOCAL_CONTACT_LIST = "local_contact_list";
        public const string PROPERTY_KEY_SEARCH_HISTORY = "search_history";
        public const string PROPERTY_KEY_CUSTOM_RESOURCES_CONFIG = "custom_resources_config";
        public const string PROPERTY_KEY_CACHE_MAX_USAGE_PERCENT = "cache_max_usage_percent";
        public const string PROPERTY_KEY_CACHE_REMAIN_DAYS = "cache_remain_days";
        public const string PROPERTY_KEY_PROMPT_TIMES = "prompt_times";
        public const string PROPERTY_KEY_NEVER_PROMPT = "never_prompt";
        public const string PROPERTY_KEY_UNREAD_EVENTS_COUNT = "unread_events_count";
        public const string PROPERTY_KEY_UPSTREAM_CHECKPOINT = "upstream_queue_checkpoint";

        [Obsolete("[NS-6658]")]
        public const string PROPERTY_KEY_WIPE_DATA_WHEN_LOST_ACCESS = "wipe_data_when_lost_access";
        public const string PROPERTY_KEY_REMOTE_WIPE_KEY = "remote_wipe_key";

        /// <summary>
        /// Both fields are readonly and set only by the constructor, so a Property never changes
        /// after it is built.
        /// </summary>
        private readonly string propertyKey;
        private readonly string propertyValue;

        /// <summary>
        /// Throws ArgumentNullException for a null key or value before assigning anything, so Key
        /// and Value are never null. Empty strings are accepted, but PropertyDAO.GetString later
        /// treats an empty Value the same as a missing row.
        /// </summary>
        public Property(string key, string value)
        {
            if (key == null || value == null)
            {
                throw new ArgumentNullException("key or value");
            }
            propertyKey = key;
            propertyValue = value;
        }

        /// <summary>
        /// Key and Value have no setters, so changing a setting means building a new Property and
        /// saving it.
        /// </summary>
        public string Key => propertyKey;


        public string Value => propertyValue;


        /// <summary>
        /// For example, new Property("language", "en") gives Property[language = en].
        /// </summary>
        public override string ToString()
        {
            return "Property[" + Key + " = " + Value + "]";
        }
    }
}
