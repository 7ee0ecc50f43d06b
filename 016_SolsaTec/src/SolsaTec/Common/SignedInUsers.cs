/*
 * Tracks which accounts are signed in, which one is active, and where each account's data
 * directories live. The single instance is built lazily on first use. It comes from one of two
 * JSON config files; failing that, from scanning legacy per-account database folders; failing
 * that, it is a new instance with a default root. Each account maps to a path suffix that
 * UserDataPath appends to its directory names. Resolved paths are cached per account, and
 * SetUserRootPath drops the cache. Switching accounts, deleting an account and SetUserRootPath
 * each write both config files under the instance lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;

namespace SolsaTec.Common
{
    /// <summary>
    /// Only activeUser, cachePath and users are serialized; the path cache and the lock exist only
    /// at runtime.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SignedInUsers
    {
        /// <summary>
        /// Legacy database folders are named with this prefix followed by the account's suffix, so
        /// suffix "abc" gives "db_abc"; the folder without a suffix is "db_" itself.
        /// </summary>
        private const string LEGACY_DB_DIR_PREFIX = "db_";

        [JsonProperty("activeUser")]
        private string activeUser;

        /// <summary>
        /// Root for the directories that are not database folders; it is serialized through
        /// UserRootPath as "cachePath".
        /// </summary>
        private string userRootPath;

        /// <summary>
        /// Filled by GetUserPath; DeleteUser removes single entries and SetUserRootPath clears the
        /// whole cache.
        /// </summary>
        private readonly Dictionary<string, UserDataPath> _accountToUserDataPathCache;

        /// <summary>
        /// Guards activeUser, userRootPath, the suffix map and the path cache.
        /// </summary>
        private readonly object syncRoot = new object();

        public class UserDataPath
        {
            private static readonly ILog Log = LogManager.GetLogger(typeof(UserDataPath));
            private readonly List<string> _allPathsUnderUserRoot = new List<string>();

            /// <summary>
            /// A null or empty root falls back to the app-data directory, and a null suffix becomes
            /// empty.
            /// </summary>
            internal UserDataPath(string account, string root, string suffix)
            {
                if (string.IsNullOrEmpty(root))
                {
                    root = DirectoryUtils.APPDATA_RENLENIA_DIR;
                }
                if (string.IsNullOrEmpty(suffix))
                {
                    suffix = "";
                }
                AccountName = account;
                // The database and Outlook add-in folders always sit in the app-data directory
                // whatever the root; the other four sit under root. For example, root "D:\c" with
                // suffix "x" gives DbDir "<app-data>\db_x" and MirrorDir "D:\c\mirrorx", because
                // the suffix is appended to the folder name rather than added as a subfolder.
                DbDir = Path.Combine(DirectoryUtils.APPDATA_RENLENIA_DIR, LEGACY_DB_DIR_PREFIX);
                OutlookAddinDir = Path.Combine(DirectoryUtils.APPDATA_RENLENIA_DIR, "_outlookaddin");
                RdiffSigDir = Path.Combine(root, "nss");
                MirrorDir = Path.Combine(root, "mirror");
                AppTempDir = Path.Combine(root, "tmp");
                DlCacheDir = Path.Combine(root, "dlcache");
                // With an empty suffix the folder names stay unsuffixed, as in the legacy
                // single-account layout and in DefaultUserDataPath.
                if (!string.IsNullOrEmpty(suffix))
                {
                    DbDir += suffix;
                    RdiffSigDir += suffix;
                    MirrorDir += suffix;
                    AppTempDir += suffix;
                    DlCacheDir += suffix;
                    OutlookAddinDir += suffix;
                }
                // Only the four root-based directories are listed here; the database and add-in
                // folders are left out.
                _allPathsUnderUserRoot.Add(RdiffSigDir);
                _allPathsUnderUserRoot.Add(MirrorDir);
                _allPathsUnderUserRoot.Add(AppTempDir);
                _allPathsUnderUserRoot.Add(DlCacheDir);
            }

            public string AccountName { get; }

            public string RdiffSigDir { get; }

            public string DbDir { get; }

            public string MirrorDir { get; }

            public string AppTempDir { get; }

            public string DlCacheDir { get; }

            public string OutlookAddinDir { get; }

            /// <summary>
            /// An account counts as enterprise when a file named EMAIL exists in its database
            /// folder.
            /// </summary>
            public bool IsEnterprise => File.Exists(Path.Combine(DbDir, "EMAIL"));

            public ReadOnlyCollection<string> AllPathsUnderUserRoot => _allPathsUnderUserRoot.AsReadOnly();

            /// <summary>
            /// An account's data counts as present only if its database file exists;
            /// GetAllUserPaths drops accounts for which this is false.
            /// </summary>
            public bool IsAvailable()
            {
                return File.Exists(Path.Combine(DbDir, "renlenia.db"));
            }

            /// <summary>
            /// Compares account names only, ignoring case under the current culture; directories
            /// are not compared.
            /// </summary>
            public bool IsEquals(UserDataPath userDataPath)
            {
                return AccountName.Equals(userDataPath.AccountName, StringComparison.CurrentCultureIgnoreCase);
            }

            /// <summary>
            /// An exception in any of the first four recursive deletions ends the method before the
            /// remaining deletions run; the add-in and mirror folders go last, through
            /// IOUtils.DeleteDirectoryQuietly.
            /// </summary>
            internal void DeleteAllData()
            {
                Directory.Delete(DbDir, true);
                Directory.Delete(RdiffSigDir, true);
                Directory.Delete(AppTempDir, true);
                Directory.Delete(DlCacheDir, true);
                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(OutlookAddinDir));
                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(MirrorDir));
            }
        }

        /// <summary>
        /// Defaults are no accounts, an empty active user and a root at the app-data directory.
        /// ReadFromFile depends on this root being non-empty so that the setter in its fallback
        /// takes effect.
        /// </summary>
        private SignedInUsers()
        {
            UserNameToPathSuffixMap = new Dictionary<string, string>();
            _accountToUserDataPathCache = new Dictionary<string, UserDataPath>();
            this.userRootPath = DirectoryUtils.APPDATA_RENLENIA_DIR;
            this.activeUser = "";
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SignedInUsers));

        /// <summary>
        /// Both config files receive the same bytes on every save; reading prefers this file and
        /// falls back to users.shared.
        /// </summary>
        private static readonly string configFileWritableOnlyBySolsaTec =
            Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, "users");

        private static readonly string configFileWritableByLegacyExtProc =
            Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, "users.shared");

        private static readonly Atomic atomic = new Atomic();

        /// <summary>
        /// Returned by GetUserPath for an empty account: an empty name, the app-data root and no
        /// suffix.
        /// </summary>
        private static readonly UserDataPath DefaultUserDataPath =
            new UserDataPath("", null, null);

        public string ActiveUser
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.activeUser;
                }
            }
        }

        /// <summary>
        /// Goes through ActiveUser, so the lock is taken.
        /// </summary>
        public bool HasActiveUser => ! string.IsNullOrEmpty(ActiveUser);

        [JsonProperty("cachePath")]
        public string UserRootPath
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.userRootPath;
                }
            }
            set
            {
                lock (this.syncRoot)
                {
                    // The new value is stored only when the current root is non-empty; unlike
                    // SetUserRootPath, this setter neither saves nor clears the path cache.
                    if (!string.IsNullOrEmpty(this.userRootPath))
                    {
                        userRootPath = value;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each account name to the suffix appended to its directory names, serialized as
        /// "users"; the legacy unsuffixed account maps to "".
        /// </summary>
        [JsonProperty("users")]
        private Dictionary<string, string> UserNameToPathSuffixMap { get; set; }

        /// <summary>
        /// Makes the account active, assigns a suffix the first time the account is seen, and saves
        /// both files; an existing suffix is kept, so the account's folders do not move.
        /// </summary>
        public void SwitchActiveAcount(string activeAccount)
        {
            lock (this.syncRoot)
            {
                this.activeUser = activeAccount;
                if (!this.UserNameToPathSuffixMap.ContainsKey(activeAccount))
                {
                    var pathSuffix = "${0:X}" +
                            StringUtils.EncodeToBase64String(activeAccount);
                    this.UserNameToPathSuffixMap[activeAccount] = pathSuffix;
                }
                SaveToFile();
            }
        }

        /// <summary>
        /// Throws through Preconditions when there is no active user or when the active user has no
        /// suffix.
        /// </summary>
        public string GetActiveUserPathSuffix()
        {
            Preconditions.CheckArgument(!String.IsNullOrEmpty(this.ActiveUser),
                "ActiveUser is null or empty");
            Preconditions.CheckArgument(UserNameToPathSuffixMap.ContainsKey(this.ActiveUser),
                this.ActiveUser + " is not signed in!");
            return this.UserNameToPathSuffixMap[this.ActiveUser];
        }

        private string GetUserPathSuffix(string account)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(account), "account is null or empty");
            Preconditions.CheckArgument(UserNameToPathSuffixMap.ContainsKey(account), account + " is not signed in!");
            return this.UserNameToPathSuffixMap[account];
        }

        /// <summary>
        /// An empty account yields the shared default paths. Any other account has its paths built
        /// once from the current root and suffix, and they are reused until DeleteUser or
        /// SetUserRootPath drops them. An unknown account makes GetUserPathSuffix throw.
        /// </summary>
        public UserDataPath GetUserPath(string account)
        {
            lock (this.syncRoot)
            {
                if (string.IsNullOrEmpty(account))
                {
                    return DefaultUserDataPath;
                }
                if (!_accountToUserDataPathCache.TryGetValue(account, out var userDataPath))
                {
                    var suffix = GetUserPathSuffix(account);
                    userDataPath = new UserDataPath(account, UserRootPath, suffix);
                    _accountToUserDataPathCache.Add(account, userDataPath);
                }
                return userDataPath;
            }
        }

        /// <summary>
        /// Builds fresh paths for every known account instead of using the cache, removes accounts
        /// whose database file is missing, and returns the rest sorted by account name.
        /// </summary>
        public List<UserDataPath> GetAllUserPaths()
        {
            lock (this.syncRoot)
            {
                var res = new List<UserDataPath>();
                var invalidAccounts = new List<string>();

                foreach (var entry in this.UserNameToPathSuffixMap)
                {
                    var account = entry.Key;
                    var suffix = entry.Value;
                    var up = new UserDataPath(account, this.UserRootPath, suffix);
                    if (up.IsAvailable())
                    {
                        res.Add(up);
                    }
                    else
                    {
                        invalidAccounts.Add(account);
                    }
                }

                // Deletion waits until after the loop because removing entries from the map while
                // enumerating it would throw. The nested lock in DeleteUser succeeds because this
                // thread already holds it. DeleteUser only forgets the account and saves; its
                // folders stay on disk.
                foreach (var account in invalidAccounts)
                {
                    log.Info("deleting user: " + account);
                    this.DeleteUser(account);
                }

                // The comparison is ordinal, so "Bob" sorts before "alice".
                res.Sort((o1, o2) =>
                         string.Compare(o1.AccountName, o2.AccountName, StringComparison.Ordinal));
                return res;
            }
        }

        /// <summary>
        /// Clears the active user if it is this account, removes the account's suffix and cached
        /// paths, and saves even when the account was unknown.
        /// </summary>
        public void DeleteUser(string account)
        {
            lock (this.syncRoot)
            {
                Preconditions.CheckArgument(!string.IsNullOrEmpty(account), "account is null or empty");
                if (account == this.activeUser)
                {
                    this.activeUser = "";
                }
                string suffix;
                if (UserNameToPathSuffixMap.TryGetValue(account, out suffix))
                {
                    var removed = UserNameToPathSuffixMap.Remove(account);

                    if (_accountToUserDataPathCache.ContainsKey(account))
                    {
                        _accountToUserDataPathCache.Remove(account);
                    }
                }
                SaveToFile();
            }
        }

        /// <summary>
        /// Requires a non-empty rooted path; after saving, the cache is cleared so the next
        /// GetUserPath call rebuilds paths under the new root.
        /// </summary>
        public void SetUserRootPath(string path)
        {
            lock (this.syncRoot)
            {
                Preconditions.CheckArgument(!string.IsNullOrEmpty(path), "path is null or empty");
                Preconditions.CheckArgument(Path.IsPathRooted(path), path + " is not a rooted path");
                this.userRootPath = path;
                SaveToFile();
                _accountToUserDataPathCache.Clear();
            }
        }

        /// <summary>
        /// Writes the config only when there is an active user and the first config file is
        /// missing; users.shared is not checked.
        /// </summary>
        public void CreateConfIfNotExisted()
        {
            if (this.HasActiveUser)
            {
                if (!File.Exists(configFileWritableOnlyBySolsaTec))
                {
                    this.SaveToFile();
                }
            }
        }

        /// <summary>
        /// There is no try/catch here, so write failures reach the caller. The first file is
        /// written first, and a failure there means users.shared is not written.
        /// </summary>
        private void SaveToFile()
        {
            var json = JsonUtils.SerializeObject(this);
            var bytes = StringUtils.StringToUTF8Bytes(json);
            atomic.Write(configFileWritableOnlyBySolsaTec, (stream) =>
                         stream.Write(bytes, 0, bytes.Length));
            atomic.Write(configFileWritableByLegacyExtProc, (stream) =>
                         stream.Write(bytes, 0, bytes.Length));
        }

        public bool IsUserExisting(string account)
        {
            lock (this.syncRoot)
            {
                string pathSuffix;
                return this.UserNameToPathSuffixMap.TryGetValue(account, out pathSuffix);
            }
        }

        /// <summary>
        /// Every Active* property resolves through GetUserPath, so with no active user they return
        /// the default unsuffixed paths.
        /// </summary>
        public string ActiveDbDir => this.GetUserPath(this.ActiveUser).DbDir;

        public string ActiveMirrorDir => this.GetUserPath(this.ActiveUser).MirrorDir;

        public string ActiveDlCacheDir => this.GetUserPath(this.ActiveUser).DlCacheDir;

        public string ActiveAppTempDir => this.GetUserPath(this.ActiveUser).AppTempDir;

        public string ActiveOutlookDir => this.GetUserPath(this.ActiveUser).OutlookAddinDir;

        public string ActiveRdiffSigDir => this.GetUserPath(this.ActiveUser).RdiffSigDir;

        /// <summary>
        /// Volatile so that a thread reading Instance after Reload sees the new Lazy.
        /// </summary>
        private static volatile System.Lazy<SignedInUsers> _lazyInstance = new Lazy<SignedInUsers>(ReadFromFile);
        
        public static SignedInUsers Instance => _lazyInstance.Value;

        /// <summary>
        /// Replacing the Lazy makes the next Instance access re-read the config; references to the
        /// old instance that were taken earlier keep their state and can still save over the files.
        /// </summary>
        public static void Reload()
        {
            _lazyInstance = new Lazy<SignedInUsers>(ReadFromFile);
        }

        /// <summary>
        /// Sources are tried in order: the first config file, then users.shared, then the legacy
        /// database folders, then a new instance rooted at NEW_DEFAULT_USER_ROOT. Any exception is
        /// logged and leads to that default.
        /// </summary>
        private static SignedInUsers ReadFromFile()
        {
            SignedInUsers res = null;
            try
            {
                if (File.Exists(configFileWritableOnlyBySolsaTec) ||
                    File.Exists(configFileWritableByLegacyExtProc))
                {
                    // A file that is empty, deserializes to null or fails to parse yields null,
                    // and the next source is tried.
                    res = GetSignedInUsersFromConfigFile(configFileWritableOnlyBySolsaTec) ??
                        GetSignedInUsersFromConfigFile(configFileWritableByLegacyExtProc);
                }
                if (res == null)
                {
                    res = LoadFromLegacyAccountPaths();
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to deserialize SignedInUsers", e);
            }
            // At this point the constructor has already set a non-empty root, so the UserRootPath
            // setter accepts the new default root.
            if (res == null)
            {
                res = new SignedInUsers
                {
                    UserRootPath = UserDataPathHelper.NEW_DEFAULT_USER_ROOT
                };
            }
            return res;
        }

        /// <summary>
        /// Returns null when the file is missing, empty or fails to parse; read failures are
        /// logged, not thrown.
        /// </summary>
        private static SignedInUsers GetSignedInUsersFromConfigFile(string configFile)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(configFile), "configFile is null or empty");
            SignedInUsers res = null;
            try
            {
                if (File.Exists(configFile))
                {
                    atomic.Read(configFile, (stream) =>
                               {
                                   using (var sr = new StreamReader(stream, Encoding.UTF8))
                                   {
                                       var json = sr.ReadToEnd();
                                       if (!string.IsNullOrEmpty(json))
                                       {
                                          res = JsonUtils.DeserializeObject<SignedInUsers>(json);
                                       }
                                   }
                               });
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to deserialize SignedInUsers from config file", e);
            }
            return res;
        }

        /// <summary>
        /// Rebuilds the account map from the older layout. The unsuffixed database folder supplies
        /// the active user, with suffix "". Each "db_*" folder supplies an account whose suffix is
        /// the folder name after the prefix, so "db_abc" gives "abc".
        /// </summary>
        private static SignedInUsers LoadFromLegacyAccountPaths()
        {
            string activeUser = "";
            var userNameToPathSuffixMap = new Dictionary<string, string>();
            string dbFile = Path.Combine(DirectoryUtils.APPDATA_RENLENIA_DIR, LEGACY_DB_DIR_PREFIX, "renlenia.db");
            var hasAccounts = false;
            if (File.Exists(dbFile))
            {
                // A schema version above 11 in any database abandons the whole legacy import by
                // returning null, so ReadFromFile falls back to the default instance.
                if (GetDbSchemaVersion(dbFile) > 11)
                {
                    return null;
                }
                var account = GetAccountNameFromDb(dbFile);
                if (!String.IsNullOrEmpty(account))
                {
                    log.Info("Adding account: " + account);
                    activeUser = account;
                    userNameToPathSuffixMap[account] = "";
                    hasAccounts = true;
                }
            }
            // The pattern "db_*" also matches the unsuffixed "db_" folder, whose account then maps
            // to the empty suffix again.
            foreach (var dbDir in Directory.GetDirectories(DirectoryUtils.APPDATA_RENLENIA_DIR,
                                                           LEGACY_DB_DIR_PREFIX + "*"))
            {
                dbFile = Path.Combine(dbDir, "renlenia.db");
                if (File.Exists(dbFile))
                {
                    if (GetDbSchemaVersion(dbFile) > 11)
                    {
                        return null;
                    }
                    var account = GetAccountNameFromDb(dbFile);
                    if (!String.IsNullOrEmpty(account))
                    {
                        var pathSuffix = Path.GetFileName(dbDir).Substring(LEGACY_DB_DIR_PREFIX.Length);
                        log.Info(String.Format("Adding account: '{0}' with suffix: '{1}'", account, pathSuffix));
                        userNameToPathSuffixMap[account] = pathSuffix;
                        hasAccounts = true;
                    }
                }
            }
            // Only the unsuffixed database sets an active user, so without it the result has
            // accounts but no active user.
            if (hasAccounts)
            {
                return new SignedInUsers()
                {
                    userRootPath = DirectoryUtils.APPDATA_RENLENIA_DIR,
                    activeUser = activeUser,
                    UserNameToPathSuffixMap = userNameToPathSuffixMap
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when the file is missing, when the key is absent, when the value is not an
        /// integer or when the database cannot be read; 0 passes the version check at both callers.
        /// </summary>
        private static int GetDbSchemaVersion(string dbPath)
        {
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                return 0;
            }

            int version = 0;
            // Opened read-only with FailIfMissing, so this lookup never creates or changes a
            // database.
            using (var conn = new SQLiteConnection("Data Source=" + dbPath + ";Read Only=1;FailIfMissing=True"))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT `value` FROM `KVStore` WHERE `key` = 'schema_version'", conn))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var success = Int32.TryParse(reader.GetString(0), out version);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Fail to get db schema version", e);
                }
            }
            return version;
        }

        /// <summary>
        /// Uses the same read-only query pattern as GetDbSchemaVersion and returns the account_name
        /// value from KVStore, or null when the value is missing or reading fails.
        /// </summary>
        private static string GetAccountNameFromDb(string dbPath)
        {
            if (String.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                return null;
            }
            using (var conn = new SQLiteConnection("Data Source=" + dbPath + ";Read Only=1;FailIfMissing=True"))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT `value` FROM `KVStore` WHERE `key` = 'account_name'", conn))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return reader.GetString(0);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Failed to get account name from renlenia.db", e);
                }
            }
            return null;
        }
    }
}
