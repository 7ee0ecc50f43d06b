/*
 * Keeps the list of signed-in accounts, which one is active, and the data directories that belong
 * to each account. The state is persisted as JSON and loaded once through a lazy singleton.
 * Loading tries two config files in turn, then migrates from legacy per-account database folders,
 * and otherwise falls back to defaults. Each account maps to a path suffix, and UserDataPath turns
 * the root, the suffix and the mirror-naming flag into absolute directories, which are cached per
 * account. Every mutation runs under syncRoot and rewrites both config files.
 */
using Downstream;
using Newtonsoft.Json;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Common
{
  /// <summary>
  /// Opt-in serialization writes only the members marked JsonProperty (active user,
  /// account-to-suffix map, root path and mirror flag), so the path cache and the lock object are
  /// never persisted.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class SignedInUsers
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SignedInUsers));
    private const string LEGACY_DB_DIR_PREFIX = "db_";
    /// <summary>
    /// SaveToFile writes identical bytes to this file and the next one, and ReadFromFile reads this
    /// one first and uses the other only when this one yields nothing.
    /// </summary>
    private static readonly string configFileWritableOnlyBySolsaTec =
            Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, StringPool.GetString(219900));
    private static readonly string configFileWritableByLegacyExtProc =
            Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, StringPool.GetString(219933));
    /// <summary>
    /// A single shared instance is used for every read and write of both config files.
    /// </summary>
    private static readonly Atomic atomic = new Atomic();
    /// <summary>
    /// A null root and a null suffix make the constructor fall back to the app data directory with
    /// no suffix, and GetUserPath returns this object whenever there is no active account.
    /// </summary>
    private static readonly UserDataPath DefaultUserDataPath = new UserDataPath(string.Empty, null, null, true);
    /// <summary>
    /// Immutable set of absolute directories for one account, computed once in the constructor.
    /// </summary>
    public class UserDataPath
    {
      private static readonly log4net.ILog Log =
          log4net.LogManager.GetLogger(typeof(UserDataPath));
      private readonly List<string> _allPathsUnderUserRoot = new List<string>();
      /// <summary>
      /// DbDir and OutlookAddinDir are always built under the app data directory, whatever the root
      /// is, while the other directories are built under root. A suffix is appended to the leaf
      /// name, except for the mirror under new naming, where it becomes a subfolder. For example,
      /// with root R and suffix S, new naming gives Combine(R, "") = R and then R\S, while legacy
      /// naming gives R\&lt;mirror name&gt;S.
      /// </summary>
      internal UserDataPath(string account, string root, string suffix, bool useNewMirrorName)
      {
        if (string.IsNullOrEmpty(root))
        {
          root = DirectoryUtils.APPDATA_RENLENIA_DIR;
        }
        if (string.IsNullOrEmpty(suffix))
        {
          suffix = string.Empty;
        }
        AccountName = account;
        DbDir = Path.Combine(
            DirectoryUtils.APPDATA_RENLENIA_DIR,
            StringPool.GetString(219315));
        OutlookAddinDir = Path.Combine(
            DirectoryUtils.APPDATA_RENLENIA_DIR,
            StringPool.GetString(219960));
        RdiffSigDir = Path.Combine(
            root,
            StringPool.GetString(219989));
        MirrorDir = Path.Combine(
            root,
            useNewMirrorName ? string.Empty // new user: mirror is under userRootPath
            : StringPool.GetString(219998));
        AppTempDir = Path.Combine(
            root,
            StringPool.GetString(220017));
        DlCacheDir = Path.Combine(
            root,
            StringPool.GetString(220024));
        if (!string.IsNullOrEmpty(suffix))
        {
          DbDir += suffix;
          RdiffSigDir += suffix;
          if (useNewMirrorName)
          {
            MirrorDir = Path.Combine(MirrorDir, suffix);
          }
          else
          {
            MirrorDir += suffix;
          }
          AppTempDir += suffix;
          DlCacheDir += suffix;
          OutlookAddinDir += suffix;
        }
        // Only the four root-based directories are listed here; DbDir and OutlookAddinDir live
        // under the app data directory instead.
        _allPathsUnderUserRoot.Add(RdiffSigDir);
        _allPathsUnderUserRoot.Add(AppTempDir);
        _allPathsUnderUserRoot.Add(DlCacheDir);
        _allPathsUnderUserRoot.Add(MirrorDir);
      }
      public string AccountName { get; }

      /// <summary>
      /// Same account (the account dialog's comparison): account names compared exactly, as the
      /// signed-in list compares them.
      /// </summary>
      public bool IsEquals(UserDataPath other)
      {
        return other != null && string.Equals(AccountName, other.AccountName, StringComparison.Ordinal);
      }
      public string RdiffSigDir { get; } // absolute
      public string DbDir { get; } // absolute
      public string MirrorDir { get; } // absolute
      public string AppTempDir { get; } // absolute
      public string DlCacheDir { get; } // absolute
      public string OutlookAddinDir { get; } // absolute
      /// <summary>
      /// An account counts as enterprise when a marker file named EMAIL exists in its database
      /// directory.
      /// </summary>
      public bool IsEnterprise => File.Exists(Path.Combine(DbDir, "EMAIL"));
      public ReadOnlyCollection<string> AllPathsUnderUserRoot =>
          _allPathsUnderUserRoot.AsReadOnly();
      /// <summary>
      /// An account counts as usable only when its database file exists, and GetAllUserPaths drops
      /// any account that fails this check.
      /// </summary>
      public bool IsAvailable()
      {
        return File.Exists(Path.Combine(
            DbDir,
            StringPool.GetString(73803)));
      }
    }
    [JsonProperty("activeUser")]
    private string activeUser;
    private string userRootPath;
    private bool useNewMirrorName;
    /// <summary>
    /// Holds one UserDataPath per account. SetUserRootPath clears it because every entry is derived
    /// from the root, and RemoveUserFromConfig evicts the removed account's entry.
    /// </summary>
    private readonly Dictionary<string/*account*/, UserDataPath> _accountToUserDataPathCache;
    /// <summary>
    /// Keys are account names compared ordinally, and values are the suffixes fed to UserDataPath.
    /// </summary>
    [JsonProperty("users")]
    private Dictionary<string/*account*/, string/*userPathSuffix*/> UserNameToPathSuffixMap { get; set; }
    private readonly object syncRoot = new object();
    public string ActiveUser
    {
      get
      {
        lock (syncRoot)
        {
          return activeUser;
        }
      }
    }

    public bool HasActiveUser
    {
      get { return !string.IsNullOrEmpty(ActiveUser); }
    }

    [JsonProperty("cachePath")]
    public string UserRootPath
    {
      get
      {
        lock (syncRoot)
        {
          return userRootPath;
        }
      }
      set
      {
        lock (syncRoot)
        {
          if (!string.IsNullOrEmpty(userRootPath))
          {
            userRootPath = value;
          }
        }
      }
    }

    [JsonProperty("useNewMirrorName")]
    public bool UseNewMirrorName
    {
      get
      {
        lock (syncRoot)
        {
          return useNewMirrorName;
        }
      }
      set
      {
        lock (syncRoot)
        {
          useNewMirrorName = value;
        }
      }
    }

    private SignedInUsers()
    {
      UserNameToPathSuffixMap = new Dictionary<string, string>();
      _accountToUserDataPathCache = new Dictionary<string, UserDataPath>();
      userRootPath = DirectoryUtils.APPDATA_RENLENIA_DIR;
      activeUser = string.Empty;
    }

    /// <summary>
    /// Allows at most two accounts. A new account is accepted only when zero or one exist, so a
    /// third one makes CheckState fail. The first account turns on new mirror naming and gets the
    /// default suffix. Under new naming, the second account takes whichever of the two fixed
    /// suffixes the first does not hold. Under legacy naming, it gets a prefix plus the Base64 form
    /// of the account name. An already known account is simply made active, and the file is saved
    /// in both cases.
    /// </summary>
    public void SwitchActiveAccount(string activeAccount)
    {
      lock (syncRoot)
      {
        Preconditions.CheckState(
            UserNameToPathSuffixMap.Count <= 2); // Avoid too many suffix
        if (!UserNameToPathSuffixMap.ContainsKey(activeAccount))
        {
          Preconditions.CheckState(UserNameToPathSuffixMap.Count <= 1);
          string suffix;
          if (UserNameToPathSuffixMap.Count <= 0)
          {
            // The property setter locks syncRoot again, which Monitor allows on the same thread.
            UseNewMirrorName = true; // Default to new mirror name.
            suffix = StringPool.GetString(73465);
          }
          else if (UseNewMirrorName)
          {
            // Make it old if account is old one. Or encode name to suffix.
            suffix = UserNameToPathSuffixMap.First().Value.Equals(StringPool.GetString(73465)) ?
                StringPool.GetString(218794) :
                StringPool.GetString(73465);
          }
          else
          {
            suffix = StringPool.GetString(74183) +
                     StringUtils.EncodeToBase64String(activeAccount);
          }
          UserNameToPathSuffixMap[activeAccount] = suffix;
        }
        activeUser = activeAccount;
        SaveToFile();
      }
    }

    /// <summary>
    /// Throws through CheckArgument when no account is active or the active account has no suffix
    /// entry.
    /// </summary>
    public string GetActiveUserPathSuffix()
    {
      Preconditions.CheckArgument(!string.IsNullOrEmpty(ActiveUser), StringPool.GetString(218797));
      Preconditions.CheckArgument(
          UserNameToPathSuffixMap.ContainsKey(ActiveUser),
          ActiveUser + StringPool.GetString(218844));
      return UserNameToPathSuffixMap[ActiveUser];
    }

    private string GetUserPathSuffix(string account)
    {
      Preconditions.CheckArgument(
          !string.IsNullOrEmpty(account), StringPool.GetString(218873));
      Preconditions.CheckArgument(
          UserNameToPathSuffixMap.ContainsKey(account),
          account + StringPool.GetString(218844));
      return UserNameToPathSuffixMap[account];
    }

    /// <summary>
    /// Each Active* property resolves through GetUserPath, so with no active account they return
    /// the default, unsuffixed directories under the app data directory.
    /// </summary>
    public string ActiveDbDir
    {
      get
      {
        return GetUserPath(this.ActiveUser).DbDir;
      }
    }

    public string ActiveMirrorDir
    {
      get
      {
        return GetUserPath(this.ActiveUser).MirrorDir;
      }
    }

    public string ActiveDlCacheDir
    {
      get
      {
        return GetUserPath(this.ActiveUser).DlCacheDir;
      }
    }

    public string ActiveAppTempDir
    {
      get
      {
        return GetUserPath(this.ActiveUser).AppTempDir;
      }
    }

    public string ActiveOutlookDir
    {
      get
      {
        return GetUserPath(this.ActiveUser).OutlookAddinDir;
      }
    }

    public string ActiveRdiffSigDir
    {
      get
      {
        return GetUserPath(this.ActiveUser).RdiffSigDir;
      }
    }

    /// <summary>
    /// On a cache miss, the paths are built from the current root, suffix and mirror flag. An
    /// account missing from the map throws in GetUserPathSuffix before anything is cached.
    /// </summary>
    private UserDataPath GetUserPath(string account)
    {
      lock (syncRoot)
      {
        if (string.IsNullOrEmpty(account))
        {
          return DefaultUserDataPath;
        }

        if (!_accountToUserDataPathCache.TryGetValue(account, out UserDataPath userPath))
        {
          string userPathSuffix = GetUserPathSuffix(account);
          userPath = new UserDataPath(account, UserRootPath, userPathSuffix, UseNewMirrorName);
          _accountToUserDataPathCache.Add(account, userPath);
        }
        return userPath;
      }
    }

    // Note: no cache for this method.
    public List<UserDataPath> GetAllUserPaths()
    {
      // Builds fresh UserDataPath objects without using or filling the cache. Unusable accounts
      // are collected first and removed only after the loop, because removing them while
      // enumerating the map would break the enumerator. Each removal saves the file, and the
      // result is sorted ordinally by account name.
      lock (syncRoot)
      {
        List<UserDataPath> availablePaths = new List<UserDataPath>();
        List<string> unavailableAccounts = new List<string>();
        foreach (var pair in UserNameToPathSuffixMap)
        {
          string account = pair.Key;
          string userPathSuffix = pair.Value;
          UserDataPath userDataPath = new UserDataPath(account, UserRootPath, userPathSuffix, UseNewMirrorName);
          if (userDataPath.IsAvailable())
          {
            availablePaths.Add(userDataPath);
          }
          else
          {
            unavailableAccounts.Add(account);
          }
        }

        foreach (string account in unavailableAccounts)
        {
          log.Info(StringPool.GetString(218940) + account);
          RemoveUserFromConfig(account);
        }

        availablePaths.Sort((o1, o2) => string.Compare(
            o1.AccountName, o2.AccountName,
            StringComparison.Ordinal));
        return availablePaths;
      }
    }

    /// <summary>
    /// Clears the active user when the removed account is the active one. The file is saved even
    /// when the account was not in the map.
    /// </summary>
    public void RemoveUserFromConfig(string account)
    {
      lock (syncRoot)
      {
        Preconditions.CheckArgument(
                !string.IsNullOrEmpty(account), StringPool.GetString(219001));
        if (account == activeUser)
        {
          activeUser = string.Empty;
        }
        if (this.UserNameToPathSuffixMap.TryGetValue(account, out string userPathSuffix))
        {
          UserNameToPathSuffixMap.Remove(account);
          if (_accountToUserDataPathCache.ContainsKey(account))
          {
            _ = _accountToUserDataPathCache.Remove(account);
          }
        }
        SaveToFile();
      }
    }

    /// <summary>
    /// The path must be non-empty and rooted. Clearing the cache makes later GetUserPath calls
    /// rebuild each account's directories under the new root.
    /// </summary>
    public void SetUserRootPath(string path)
    {
      lock (syncRoot)
      {
        Preconditions.CheckArgument(!string.IsNullOrEmpty(path), StringPool.GetString(219056));
        Preconditions.CheckArgument(
                Path.IsPathRooted(path), path + StringPool.GetString(219077));
        userRootPath = path;
        SaveToFile();

        // Clear cache.
        _accountToUserDataPathCache.Clear();
      }
    }

    /// <summary>
    /// Writes the config only when an account is active and the primary file is missing; this
    /// method does not take syncRoot.
    /// </summary>
    public void CreateConfIfNotExisted()
    {
      if (this.HasActiveUser && !File.Exists(configFileWritableOnlyBySolsaTec))
      {
        SaveToFile();
      }
    }

    /// <summary>
    /// Serializes the opt-in members to UTF-8 and writes the same bytes to both files. Callers
    /// other than CreateConfIfNotExisted hold syncRoot during the write.
    /// </summary>
    private void SaveToFile()
    {
      string content = JsonUtils.SerializeObject(this);
      byte[] bytes = StringUtils.StringToUTF8Bytes(content);
      atomic.Write(configFileWritableOnlyBySolsaTec, stream =>
      {
        stream.Write(bytes, 0, bytes.Length);
      }, true);
      atomic.Write(configFileWritableByLegacyExtProc, stream =>
      {
        stream.Write(bytes, 0, bytes.Length);
      }, true);
    }

    public bool IsUserExisting(string account)
    {
      lock (syncRoot)
      {
        return UserNameToPathSuffixMap.TryGetValue(account, out _);
      }
    }

    /// <summary>
    /// Reload swaps in a new Lazy so that the next Instance read loads from disk again. The field
    /// is volatile so other threads see the swap, while references already handed out keep pointing
    /// at the old object.
    /// </summary>
    private static volatile Lazy<SignedInUsers> _lazyInstance = new Lazy<SignedInUsers>(ReadFromFile);

    public static SignedInUsers Instance
    {
      get
      {
        return _lazyInstance.Value;
      }
    }

    public static void Reload()
    {
      _lazyInstance = new Lazy<SignedInUsers>(ReadFromFile);
    }

    /// <summary>
    /// Tries the primary file, then the secondary file, then legacy migration. Any exception along
    /// the way is logged and treated as finding nothing, which leads to a fresh instance with new
    /// mirror naming and the new default root.
    /// </summary>
    private static SignedInUsers ReadFromFile()
    {
      SignedInUsers instance = null;
      try
      {
        if (
          File.Exists(configFileWritableOnlyBySolsaTec)
          || File.Exists(configFileWritableByLegacyExtProc))
        {
          instance = GetSignedInUsersFromConfigFile(configFileWritableOnlyBySolsaTec)
            ?? GetSignedInUsersFromConfigFile(configFileWritableByLegacyExtProc);
        }
        if (instance == null)  // found legacy multi-account paths, do migration
        {
          instance = LoadFromLegacyAccountPaths();
        }
      }
      catch (Exception e)
      {
        log.Warn(StringPool.GetString(219112), e); // Soft failure. Use default if config file is broken.
      }

      if (instance == null)
      {
        instance = new SignedInUsers
        {
          UseNewMirrorName = true, // Enable new mirror for new user.
          UserRootPath = UserDataPathHelper.NEW_DEFAULT_USER_ROOT,
        };
      }
      return instance;
    }

    /// <summary>
    /// Returns null when the file is missing or empty, or when reading or parsing fails.
    /// </summary>
    private static SignedInUsers GetSignedInUsersFromConfigFile(string configFile)
    {
      Preconditions.CheckArgument(!string.IsNullOrEmpty(configFile), StringPool.GetString(219171));
      SignedInUsers users = null;
      try
      {
        // file may not exist when renlenia cannot write
        if (File.Exists(configFile))
        {
          atomic.Read(configFile, stream =>
          {
            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
            {
              string content = sr.ReadToEnd();
              if (!string.IsNullOrEmpty(content))
              { // no profile yet
                users = JsonUtils.DeserializeObject<SignedInUsers>(content);
              }
            }
          });
        }
      }
      catch (System.Exception ex)
      {
        // May file is not correct.
        log.Warn(StringPool.GetString(219246), ex); // Soft failure.
      }
      return users;
    }

    /// <summary>
    /// The unsuffixed database under the app data directory supplies the active account with an
    /// empty suffix. Each matching sibling folder supplies an account whose suffix is the folder
    /// name minus the database-folder name, so DbDir plus that suffix rebuilds the same folder. For
    /// example, a folder named N + "x" gives suffix "x". A later duplicate email overwrites an
    /// earlier one. Any database with schema version above 11 aborts the whole migration with null.
    /// The result keeps legacy mirror naming because the flag is left false.
    /// </summary>
    private static SignedInUsers LoadFromLegacyAccountPaths()
    {
      string activeUser = string.Empty;
      Dictionary<string, string> users = new Dictionary<string, string>();
      string userDbFile = Path.Combine(
        DirectoryUtils.APPDATA_RENLENIA_DIR,
        StringPool.GetString(219315),
        StringPool.GetString(73803));
      // An empty suffix keeps this account's directories at their unsuffixed names.
      const string NEW_ROOT = "";
      bool legacyUserAvailable = false;
      if (File.Exists(userDbFile))
      {
        if (GetDbSchemaVersion(userDbFile) > 11)
        {
          // We do not support migration for db schema greater than 11
          return null;
        }
        string userEmail = GetAccountNameFromDb(userDbFile);
        if (!string.IsNullOrEmpty(userEmail))
        {
          log.Info(
            StringPool.GetString(219320)
            + userEmail);
          activeUser = userEmail;
          users[userEmail] = NEW_ROOT;
          legacyUserAvailable = true;
        }
      }
      var userDirs = Directory.EnumerateDirectories(
        DirectoryUtils.APPDATA_RENLENIA_DIR,
        StringPool.GetString(219389), System.IO.SearchOption.TopDirectoryOnly);
      foreach (string userDir in userDirs)
      {
        userDbFile = Path.Combine(
          userDir,
          StringPool.GetString(73803));
        if (File.Exists(userDbFile))
        {
          if (GetDbSchemaVersion(userDbFile) > 11)
          {
            // We do not support migration for db schema greater than 11
            return null;
          }
          string userEmail = GetAccountNameFromDb(userDbFile);
          if (!string.IsNullOrEmpty(userEmail))
          {
            string suffix = Path.GetFileName(userDir)
                .Substring(StringPool.GetString(219315).Length);
            log.Info(
              StringPool.GetString(219398)
              + userEmail
              + StringPool.GetString(219475)
              + suffix);
            users[userEmail] = suffix;
            legacyUserAvailable = true;
            // do not set activeUser yet.
          }
        }
      }
      // Null is returned when no legacy database yields an account name, so ReadFromFile falls
      // back to defaults.
      if (legacyUserAvailable)
      {
        return new SignedInUsers
        {
          userRootPath = DirectoryUtils.APPDATA_RENLENIA_DIR,
          activeUser = activeUser,
          UserNameToPathSuffixMap = users,
        };
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Returns 0 for a missing file, a failed query, no row, or a non-integer value, so all of
    /// those pass the version check in migration.
    /// </summary>
    private static int GetDbSchemaVersion(string dbPath)
    {
      if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
      {
        return 0;
      }
      int version = 0;
      using (SQLiteConnection cursor = new SQLiteConnection(
          StringPool.GetString(73916)
          + dbPath
          + StringPool.GetString(100808)))
      {
        try
        {
          cursor.Open();
          using (SQLiteCommand command = new SQLiteCommand(
          StringPool.GetString(219494),
              cursor))
          {
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
              if (reader.Read())
              {
                _ = int.TryParse(reader.GetString(0), out version);
              }
            }
          }
        }
        catch (Exception e)
        {
          log.Warn(StringPool.GetString(219621), e);
        }
      }
      return version;
    }

    /// <summary>
    /// Returns the first column of the first row, or null when the file is missing, the query
    /// fails, or no row comes back.
    /// </summary>
    private static string GetAccountNameFromDb(string dbPath)
    {
      if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
      {
        return null;
      }
      using (SQLiteConnection cursor = new SQLiteConnection(
          StringPool.GetString(73916)
          + dbPath
          + StringPool.GetString(100808)))
      {
        try
        {
          cursor.Open();
          using (SQLiteCommand command = new SQLiteCommand(
          StringPool.GetString(219730),
              cursor))
          {
            using (SQLiteDataReader reader = command.ExecuteReader())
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
          log.Error(StringPool.GetString(219823), e);
        }
      }
      return null;
    }
  }
}
