/*
 * Stores and reads string key/value settings in SQLite tables whose names the caller chooses.
 * Property is an immutable pair with a non-null key and value. PropertyDAO builds SqlOperation
 * delegates that fill a command with SQL text and parameters, and its static wrappers hand those
 * delegates to a SQLOperator to run. The typed readers (GetString, GetBool, GetInt, GetLong) all
 * go through Get, so a missing row and an empty value both fall back to the caller's default.
 * Table names are joined into the SQL text after CheckTableName, while keys and values travel only
 * as command parameters.
 */
namespace SolsaTec.DAO {
    /// <summary>
    /// A single row of a property table: the key column and the value column, read back together by
    /// GetOp or written by SaveOp.
    /// </summary>
    public class Property {
        /// <summary>
        /// These strings are the values stored in the key column. Any table name can be paired with
        /// them, though most belong to the system config table.
        /// </summary>
        public const string PROPERTY_KEY_PINNED_SANDBOX_ID_SET = "pinned_sandbox_id_set";
        /// <summary>
        /// Obsolete keys stay declared, so every remaining use of them shows up as a compiler
        /// warning while the key string keeps its name.
        /// </summary>
        [System.ObsoleteAttribute("This property is obsolete; use sandbox_name instead")]
        public const string PROPERTY_KEY_ROOT_PATH = "root_ns";
        public const string PROPERTY_KEY_USER_NAME = "user_name";
        public const string PROPERTY_KEY_ETP_CUSTOM_AUTH_ID = "user_id";
        [System.ObsoleteAttribute("This property is obsolete; use encrypted_token instead")]
        public const string PROPERTY_KEY_TOKEN = "token";
        public const string PROPERTY_KEY_ENCRYPTED_TOKEN = "encrypted_token";
        public const string PROPERTY_KEY_MACHINE_NAME = "machine_name";
        public const string PROPERTY_KEY_DEVICE_TOKEN = "device_token";
        public const string PROPERTY_KEY_PROXY_ENABLED = "proxy_enabled";
        public const string PROPERTY_KEY_PROXY_ADDRESS = "proxy_address";
        public const string PROPERTY_KEY_PROXY_PORT = "proxy_port";
        public const string PROPERTY_KEY_PROXY_USER_NAME = "proxy_user_name";
        public const string PROPERTY_KEY_PROXY_PASSWORD = "proxy_password";
        public const string PROPERTY_KEY_LANGUAGE = "language";
        [System.ObsoleteAttribute("This is only kept for compatible purpose")]
        public const string PROPERTY_KEY_IGNORE_LIST = "ignore_list";
        /// <summary>
        /// The schema-version keys give each DAO its own row.
        /// PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION aliases the first one, and the "SCHAME"
        /// spelling is part of the constant names only, not of the stored strings.
        /// </summary>
        public const string PROPERTY_KEY_RENLENIADAO_SCHEMA_VERSION = "renleniaDAO_schema_version";
        public const string PROPERTY_KEY_LOCKED_FILE_DAO_SCHAME_VERSION = "lockedFileDAO_schema_version";
        public const string PROPERTY_KEY_ON_DEMAND_POPULATION_DAO_SCHAME_VERSION = "onDemandPopulationDAO_schema_version";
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
        [System.ObsoleteAttribute("It is not used, keep it here to avoid reusing in the future")]
        public const string PROPERTY_KEY_SANDBOXID_SNAPHOST = "sndid_snapshot";
        public const string PROPERTY_KEY_PICTURE_AUTOCOMPRESS = "picture_auto_compress";
        public const string PROPERTY_KEY_NOTIFY_ON_FILES_UPDATED = "notify_on_files_updated";
        public const string PROPERTY_KEY_AUTOSTART = "autostart";
        public const string PROPERTY_KEY_SHOULD_PROMPT_AUTOSTART = "should_prompt_autostart";
        public const string PROPERTY_KEY_APP_VERSION = "app_version";
        public const string PROPERTY_KEY_USER_NICK = "user_nick";
        public const string PROPERTY_KEY_ALL_SANDBOX_LIST = "all_sandbox_list";
        public const string PROPERTY_KEY_NOTIFIED_UNREADABLE_SANDBOX_ID_LIST = "notified_unreadable_sandbox_id_list";
        public const string PROPERTY_KEY_QUICK_OPEN_SIZE = "quick_open_size";
        public const string PROPERTY_KEY_PUB_BY_EMAIL_WINDOW_SIZE = "pub_by_email_size";
        public const string PROPERTY_KEY_MAIN_FORM_CLIENT_RECTANGLE = "main_form_client_rectangle";
        [System.ObsoleteAttribute("[NS-6658] Save remote wipe key instead of LAN sync cipher to keep data safe.")]
        public const string PROPERTY_KEY_LAN_SYNC_CIPHER = "lan_sync_cipher";
        public const string PROPERTY_KEY_SANDBOX_NAME = "sandbox_name";
        [System.ObsoleteAttribute("read all sandbox info from NSSandboxHelper#ReadAllSandboxInfoFromDBOrNull")]
        public const string PROPERTY_KEY_SANDBOX_MONOPERMS = "sandbox_permission";
        public const string PROPERTY_KEY_SANDBOX_PATHPERMS = "sandbox_pathperms";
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
        public const string PROPERTY_KEY_AUTO_UPLOAD_LOCKED_FILE = "auto_upload_locked_file";
        public const string PROPERTY_KEY_LOCKED_FILE_AUTO_UPLOAD_INTERVAL_MINUTES = "locked_file_auto_upload_interval_minutes";
        public const string PROPERTY_KEY_AUTO_PAUSE_SYNC = "auto_pause_sync";
        public const string PROPERTY_KEY_PROMPT_TIMES = "prompt_times";
        public const string PROPERTY_KEY_NEVER_PROMPT = "never_prompt";
        public const string PROPERTY_KEY_UNREAD_EVENTS_COUNT = "unread_events_count";
        public const string PROPERTY_KEY_UPSTREAM_CHECKPOINT = "upstream_queue_checkpoint";
        [System.ObsoleteAttribute("[NS-6658]")]
        public const string PROPERTY_KEY_WIPE_DATA_WHEN_LOST_ACCESS = "wipe_data_when_lost_access";
        public const string PROPERTY_KEY_REMOTE_WIPE_KEY = "remote_wipe_key";
        public const string PROPERTY_KEY_CLOUD_FILE_ENABLED = "cloud_file_enabled";
        public const string PROPERTY_KEY_UPGRADE_CLOUD_FILE_ATTEMPT_FAILED = "upgrade_cloud_file_attempt_failed";
        public const string PROPERTY_KEY_LATEST_DATE_OF_STORAGE_EXHAUSTED_POPUP = "latest_date_of_storage_exhausted_popup";
        public const string PROPERTY_KEY_HAS_NEW_APP_RECOMMEND = "has_new_app_recommend";
        public const string PROPERTY_KEY_IGNORE_TRAFFIC_USAGE_NEAR_QUOTA_POPUP = "ignore_traffic_usage_near_quota_popup";
        public const string PROPERTY_KEY_IGNORE_TRAFFIC_EXHAUSTED_POPUP = "ignore_traffic_exhausted_popup";
        public const string PROPERTY_KEY_SPACE_NOT_ENOUGH_POPUP_TIMESTAMP = "space_not_enough_popup_timestamp";
        public const string PROPERTY_KEY_IS_PLACEHOLDER_AUTO_CLEANUP = "is_placeholder_auto_cleanup";
        public const string PROPERTY_KEY_SUPPRESS_DIR_DELETE_CONFIRMATION_POPUP = "suppress_dir_delete_confirmation_popup";
        public const string PROPERTY_KEY_ENABLE_WPS_FILE_DIALOG_FOLDER_QUICK_SWITCH = "enable_wps_file_dialog_folder_quick_switch";
        public const string PROPERTY_KEY_ENABLE_WPS_FILE_DIALOG_FOLDER_QUICK_SWITCH_NOTIFY = "enable_wps_file_dialog_folder_quick_switch_notify";
        public const string PROPERTY_KEY_IS_BADGE_WELCOME_SHOWED = "is_badge_welcome_showed";
        public const string PROPERTY_KEY_BADGE_SHOW_MODE = "badge_show_mode";
        public const string PROPERTY_KEY_IGNORE_FIRST_UPLOAD_POPUP = "ignore_first_upload_popup";
        public const string PROPERTY_KEY_IS_SELECTED_ENDPOINT = "is_selected_endpoint";
        /// <summary>
        /// Both fields are set only in the constructor, so a Property never changes after it is
        /// built.
        /// </summary>
        private readonly string propertyKey;
        private readonly string propertyValue;
        /// <summary>
        /// Rejects a null key and a null value, so Key and Value are never null afterwards. An
        /// empty string is accepted for either.
        /// </summary>
        public Property(string key, string value) {
            string checkedKey = key;
            if (key == null) {
                throw new System.ArgumentNullException(Downstream.StringPool.GetString(186166));
            }
            propertyKey = checkedKey;
            string checkedValue = value;
            // The message for a null value includes the key, which tells you which setting had no
            // value.
            if (value == null) {
                throw new System.ArgumentNullException(Downstream.StringPool.GetString(186173), Downstream.StringPool.GetString(186184) + key);
            }
            propertyValue = checkedValue;
        }
        public string Key {
            get {
                return propertyKey;
            }
        }
        public string Value {
            get {
                return propertyValue;
            }
        }
        /// <summary>
        /// Puts Key and Value between fixed pooled text. It is meant for logs and is never parsed
        /// back.
        /// </summary>
        public override string ToString() {
            return Downstream.StringPool.GetString(186110) + Key + Downstream.StringPool.GetString(186143) + Value + Downstream.StringPool.GetString(51261);
        }
    }
    /// <summary>
    /// Every operational member is static, and the constructor does nothing. Callers pass the
    /// SQLOperator and table name on each call.
    /// </summary>
    public class PropertyDAO {
        public const string SYSTEM_CONFIG_TABLE = "config";
        internal const string IdColumn = "id";
        internal const string KeyColumn = "key";
        internal const string ValueColumn = "value";
        private const string KeyParameter = "@key";
        private const string ValueParameter = "@value";
        public PropertyDAO() {
        }
        /// <summary>
        /// Joined into the SQL text built by SaveSql and GetSql, but not into the text built by
        /// DeleteSql.
        /// </summary>
        internal static readonly string PrimaryKeyColumn = Downstream.StringPool.GetString(186306);

        /// <summary>
        /// The property table of RenleniaDb (RenleniaDb.CreateTable creates it under this name), which
        /// holds the DAO schema versions.
        /// </summary>
        public static readonly string PROPERTY_KEY_INTERNAL = Downstream.StringPool.GetString(38779);

        /// <summary>
        /// Same string as Property.PROPERTY_KEY_RENLENIADAO_SCHEMA_VERSION, so both names read and
        /// write the same row.
        /// </summary>
        public const string PROPERTY_NAME_SCHEMA_VERSION = Property.PROPERTY_KEY_RENLENIADAO_SCHEMA_VERSION;

        /// <summary>
        /// Property of a sync folder's config table that holds the folder as JSON (NSSandboxDAO
        /// writes and reads it as "sandbox").
        /// </summary>
        public const string PROPERTY_NAME_SANDBOX_CONFIG = "sandbox";

        /// <summary>
        /// Table of the sync thread's notice state (when a notice was last shown, and the flags it
        /// keeps through its notice-state calls). No separate table of that name survives, so these
        /// keys live in the system config table.
        /// </summary>
        public const string PnCategory = SYSTEM_CONFIG_TABLE;

        /// <summary>Key: the date the low-disk-space notice was last shown (ShortDateString).</summary>
        public const string LowStorageLastNofity = "low_storage_last_notify";

        /// <summary>Tables by the names the older sign-in dialog uses.</summary>
        public static class Dirs
        {
            /// <summary>The internal property table (<see cref="PROPERTY_KEY_INTERNAL"/>).</summary>
            public static readonly string Internal = PROPERTY_KEY_INTERNAL;
        }

        /// <summary>
        /// Keys by the names the older sign-in dialog uses: the account's e-mail is the stored user
        /// name, the login token is stored encrypted; need_reauth and predefined_email have no
        /// constant elsewhere and keep their own names.
        /// </summary>
        public static class Key
        {
            /// <summary>
            /// Each of these aliases a Property constant. For example, Key.user_email and
            /// Property.PROPERTY_KEY_USER_NAME both reach the "user_name" row.
            /// </summary>
            public const string user_email = Property.PROPERTY_KEY_USER_NAME;
            public const string login_token = Property.PROPERTY_KEY_ENCRYPTED_TOKEN;
            public const string need_reauth = "need_reauth";
            public const string predefined_email = "predefined_email";
        }
        /// <summary>
        /// One static logger shared by all calls. CreateTableOp checks IsDebugEnabled first, so the
        /// message string is only built when debug logging is on.
        /// </summary>
        private static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(PropertyDAO));
        /// <summary>
        /// Returns a delegate instead of running SQL. The command text is built when the delegate
        /// runs, so an invalid table name throws ArgumentException from inside the operator's
        /// execution, not from this call.
        /// </summary>
        internal static Renlenia.Common.DAO.SQLOperator.SqlOperation<object> CreateTableOp(string tableName) {
            if (Logger.IsDebugEnabled) {
                Logger.Debug(Downstream.StringPool.GetString(186252) + tableName);
            }
            return new Renlenia.Common.DAO.SQLOperator.SqlOperation<object>(command => {
                command.CommandText = Downstream.StringPool.GetString(186325) + CheckTableName(tableName) + Downstream.StringPool.GetString(186352);
                command.ExecuteNonQuery();
                return null;
            });
        }
        /// <summary>
        /// Convenience wrapper that runs CreateTableOp immediately, with the same true flag the
        /// other single-statement wrappers pass.
        /// </summary>
        internal static void CreateTable(Renlenia.Common.DAO.SQLOperator sqlOperator, string tableName) {
            sqlOperator.ExecuteSQLNonQuery<object>(CreateTableOp(tableName), true);
        }
        /// <summary>
        /// Forwards the Property's string value, so this overload always binds a string.
        /// </summary>
        public static Renlenia.Common.DAO.SQLOperator.SqlOperation<object> SaveOp(string tableName, Property property) {
            return SaveOp(tableName, property.Key, property.Value);
        }
        /// <summary>
        /// Binds value as an object, exactly as given, so its runtime type decides what the
        /// parameter carries. Save&lt;T&gt; converts to a string first instead. CommandText is
        /// replaced on each invocation, which lets BatchSave reuse one command for every item.
        /// </summary>
        public static Renlenia.Common.DAO.SQLOperator.SqlOperation<object> SaveOp(string tableName, string key, object value) {
            return new Renlenia.Common.DAO.SQLOperator.SqlOperation<object>(command => {
                command.CommandText = SaveSql(tableName);
                command.Parameters.AddWithValue(Downstream.StringPool.GetString(74299), key);
                command.Parameters.AddWithValue(Downstream.StringPool.GetString(74564), value);
                command.ExecuteNonQuery();
                return null;
            });
        }
        /// <summary>
        /// Runs a single SaveOp through the operator with the flag set to true.
        /// </summary>
        public static void Save(Renlenia.Common.DAO.SQLOperator instance, string tableName, Property property) {
            instance.ExecuteSQLNonQuery<object>(SaveOp(tableName, property), true);
        }
        /// <summary>
        /// Stores value.ToString(). For example, Save(op, "config", "proxy_port", 8080) stores
        /// "8080", and GetInt later reads it back as 8080. A ToString that returns null makes the
        /// Property constructor throw ArgumentNullException.
        /// </summary>
        public static void Save<T>(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key, T value) {
            Property property = new Property(key, value.ToString());
            Save(instance, tableName, property);
        }
        /// <summary>
        /// Runs every save inside one SqlOperation on one command, and passes false where the
        /// single-row wrappers pass true. The items run in list order. If one save throws, the loop
        /// stops, so the properties after it are not attempted. An empty list runs the delegate
        /// with no statements.
        /// </summary>
        public static void BatchSave(Renlenia.Common.DAO.SQLOperator instance, string tableName, System.Collections.Generic.List<Property> properties) {
            instance.ExecuteSQLNonQuery<object>(new Renlenia.Common.DAO.SQLOperator.SqlOperation<object>(command => {
                foreach (Property property in properties) {
                    SaveOp(tableName, property).Invoke(command);
                }
                return null;
            }), false);
        }
        /// <summary>
        /// Reads only the first row the query returns, taking column 0 as the key and column 1 as
        /// the value. It returns null when no row matches. The using block closes the reader before
        /// the delegate returns its result.
        /// </summary>
        internal static Renlenia.Common.DAO.SQLOperator.SqlOperation<Property> GetOp(string tableName, string key) {
            return new Renlenia.Common.DAO.SQLOperator.SqlOperation<Property>(command => {
                command.CommandText = GetSql(tableName);
                command.Parameters.AddWithValue(Downstream.StringPool.GetString(74299), key);
                using (System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader()) {
                    if (reader.Read()) {
                        return new Property(reader.GetString(0), reader.GetString(1));
                    }
                    return null;
                }
            });
        }
        /// <summary>
        /// Returns null for a missing key, so callers must check before using Key or Value. The
        /// typed getters below handle that check themselves.
        /// </summary>
        public static Property Get(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key) {
            return instance.ExecuteSQLReader<Property>(GetOp(tableName, key), true);
        }
        /// <summary>The stored string, or null when the key is missing or empty.</summary>
        public static string GetString(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key) {
            return GetString(instance, tableName, key, null);
        }

        /// <summary>
        /// An empty stored value counts as missing. If "language" holds "", GetString(op, t,
        /// "language", "en") returns "en", the same as when no row exists.
        /// </summary>
        public static string GetString(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key, string defaultValue) {
            Property property = Get(instance, tableName, key);
            if (property == null || string.IsNullOrEmpty(property.Value)) {
                return defaultValue;
            }
            return property.Value;
        }
        /// <summary>
        /// Reads through GetString, so a missing or empty value returns defaultValue.
        /// </summary>
        public static bool GetBool(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key, bool defaultValue) {
            string value = GetString(instance, tableName, key, null);
            if (value == null) {
                return defaultValue;
            }
            // Only two stored strings map to false: the first pooled literal, compared ignoring
            // case, and the second pooled literal, compared by exact ordinal match. Every other
            // non-empty value returns true, so an unrecognized string reads as true rather than as
            // the default.
            if (!value.Equals(Downstream.StringPool.GetString(186295), System.StringComparison.OrdinalIgnoreCase)) {
                return !value.Equals(Downstream.StringPool.GetString(115860));
            }
            return false;
        }
        /// <summary>
        /// A missing value makes TryParse fail on null, which returns defaultValue. So does text
        /// that is not a number, such as "abc". A number outside the int range, such as
        /// "3000000000", also falls back to the default, while GetLong would parse it.
        /// </summary>
        public static int GetInt(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key, int defaultValue) {
            int result;
            if (int.TryParse(GetString(instance, tableName, key, null), out result)) {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// Same fallback rules as GetInt, but with the long range. A value such as "1.5" still
        /// fails to parse and returns defaultValue.
        /// </summary>
        public static long GetLong(Renlenia.Common.DAO.SQLOperator instance, string tableName, string key, long defaultValue) {
            long result;
            if (long.TryParse(GetString(instance, tableName, key, null), out result)) {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// Binds the key under the same pooled parameter name that SaveOp and GetOp use. Deleting a
        /// key that has no row runs without error, because ExecuteNonQuery simply affects zero
        /// rows.
        /// </summary>
        public static Renlenia.Common.DAO.SQLOperator.SqlOperation<object> DeleteOp(string tableName, string propertyKey) {
            return new Renlenia.Common.DAO.SQLOperator.SqlOperation<object>(command => {
                command.CommandText = DeleteSql(tableName);
                command.Parameters.AddWithValue(Downstream.StringPool.GetString(74299), propertyKey);
                command.ExecuteNonQuery();
                return null;
            });
        }
        /// <summary>
        /// Runs a single DeleteOp through the operator with the flag set to true.
        /// </summary>
        public static void Delete(Renlenia.Common.DAO.SQLOperator instance, string tableName, string propertyKey) {
            instance.ExecuteSQLNonQuery<object>(DeleteOp(tableName, propertyKey), true);
        }
        /// <summary>
        /// Mirrors BatchSave: all deletes share one command and one operation with the flag set to
        /// false, and they run in list order. An exception stops the remaining deletes.
        /// </summary>
        public static void BatchDelete(Renlenia.Common.DAO.SQLOperator instance, string tableName, System.Collections.Generic.List<string> propertyKeys) {
            instance.ExecuteSQLNonQuery<object>(new Renlenia.Common.DAO.SQLOperator.SqlOperation<object>(command => {
                foreach (string propertyKey in propertyKeys) {
                    DeleteOp(tableName, propertyKey).Invoke(command);
                }
                return null;
            }), false);
        }
        /// <summary>
        /// Accepts only letters, digits and '_'. For example, "config" passes and "my-table" throws
        /// ArgumentException. char.IsLetterOrDigit also accepts non-ASCII letters. A null or empty
        /// name is returned unchanged without any check.
        /// </summary>
        private static string CheckTableName(string tableName) {
            if (!string.IsNullOrEmpty(tableName)) {
                foreach (char c in tableName) {
                    if (!char.IsLetterOrDigit(c) && c != '_') {
                        throw new System.ArgumentException("Invalid table name: " + tableName, "tableName");
                    }
                }
            }
            return tableName;
        }
        /// <summary>
        /// Each SQL builder calls CheckTableName on every build, because the table name becomes
        /// part of the statement text rather than a parameter.
        /// </summary>
        private static string SaveSql(string tableName) {
            return Downstream.StringPool.GetString(74470) + CheckTableName(tableName) + Downstream.StringPool.GetString(62104) + PrimaryKeyColumn + Downstream.StringPool.GetString(186207);
        }
        /// <summary>
        /// GetSql places PrimaryKeyColumn before the table name and ends with the same pooled
        /// fragment as DeleteSql. GetOp and DeleteOp bind the same key parameter to match that
        /// fragment.
        /// </summary>
        private static string GetSql(string tableName) {
            return Downstream.StringPool.GetString(172617) + PrimaryKeyColumn + Downstream.StringPool.GetString(172632) + CheckTableName(tableName) + Downstream.StringPool.GetString(74268);
        }
        private static string DeleteSql(string tableName) {
            return Downstream.StringPool.GetString(174023) + CheckTableName(tableName) + Downstream.StringPool.GetString(74268);
        }
    }
    /// <summary>
    /// Carries the key a caller expected but did not find. The message joins the key between two
    /// pooled fragments, and the MissedProertyKey property returns the key alone.
    /// </summary>
    public class PropertyNotSetException : System.Exception {
        private readonly string missedPropertyKey;
        public PropertyNotSetException(string missedPropertyKey) : base(string.Concat(Downstream.StringPool.GetString(186475), missedPropertyKey, Downstream.StringPool.GetString(186494))) {
            this.missedPropertyKey = missedPropertyKey;
        }
        public string MissedProertyKey {
            get {
                return missedPropertyKey;
            }
        }
    }
}
