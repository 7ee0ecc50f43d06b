/*
 * Maps the signed-in account's data folders to paths and keeps them in shape on disk: it creates
 * them at startup and on account switch, purges old temp and download-cache entries, and hands out
 * scratch file names. Most path properties are read through to SignedInUsers.Instance on every
 * access, so they follow whichever account is active; only the profile folder and the default root
 * are computed once. Removing an account runs RemoveUserAndCleanupUserData, which drops it from
 * the config and then calls CleanupUserData. CleanupUserData reads the account's sync folders from
 * its database before deleting that database, strips their stream markers, then wipes or sets
 * aside each folder and its mirror tree. Folders holding data are moved under the conflicts root
 * rather than deleted.
 */
using Downstream;
using Humanizer;
using Renlenia.Common.Helpers;
using Renlenia.StorageProvider;
using SolsaTec;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Exceptions;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using FileAttributes = System.IO.FileAttributes;
using IOException = System.IO.IOException;
using SearchOption = System.IO.SearchOption;
using UserDataPath = SolsaTec.Common.SignedInUsers.UserDataPath;

namespace SolsaTec.Helpers
{
    public static class UserDataPathHelper
    {
        private const string RENLENIA_DB_FILE_NAME = "renlenia.db";
        private const string RENLENIA_SANDBOX_CONFIG_DIR_NAME = "sndconfig";

        /// <summary>
        /// Names of the files and folders kept in a user's data folder.
        /// </summary>
        private static class Constants
        {
            /// <summary>
            /// Same value as the outer constant, so code inside this class and code using the outer
            /// field build the same database path.
            /// </summary>
            public const string RENLENIA_DB_FILE_NAME = UserDataPathHelper.RENLENIA_DB_FILE_NAME;
            public const string RENLENIA_SYNC_EVENT_DB_FILE_NAME = "renlenia_event.db";
            public const string RENLENIA_DB_BACKUP_DIR_NAME = "backup";
            public const string ETP_SERVER_DATA_FILE_NAME = "etp_server.dat";
            public const string IGNORED_EXT_CUSTOM_RULES_FILE_NAME = "ignored_ext_custom_rules.json";
            public const string IGNORED_EXT_FILTER_FILE_NAME = "ignored_ext_filter.json";
            /// <summary>
            /// Temp files whose names start with this prefix are deleted by PurgeTempDir whatever
            /// their age.
            /// </summary>
            public const string USER_DATA_DIR_VERIFY_FILE_PREFIX = "verify_";
        }

        /// <summary>
        /// Table and column of the sync folder list in a data folder's database. No table of that
        /// name is created by this client, so the read below finds none.
        /// </summary>
        private static class Tables
        {
            public const string SANDBOX_INFO = "sandbox_info";
        }

        private static class Fields
        {
            public const string TABLE_CODE = "table_code";
        }

        /// <summary>
        /// Alternate data stream that marks a sync folder's root.
        /// </summary>
        private static class SandboxOp
        {
            /// <summary>
            /// Removed from every listed sync folder root during CleanupUserData, whether or not
            /// the folder is inside the mirror tree.
            /// </summary>
            public const string ADS_NAME = "renlenia.sandbox";
        }

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(UserDataPathHelper));

        private static readonly object @__lock = new object();

        /// <summary>
        /// Lazy, so the profile folder is looked up once per process on first use and then reused.
        /// </summary>
        private static readonly Lazy<string> _USER_PROFILE_DIR = new Lazy<string>(() =>
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

        /// <summary>
        /// The user profile folder joined with "Renlenia"; Init creates it and marks it hidden.
        /// </summary>
        private static readonly Lazy<string> _NEW_USER_ROOT_DEFAULT = new Lazy<string>(() =>
                Path.Combine(CURRENT_USER_PROFILE_DIR, "Renlenia"));

        public static string CURRENT_USER_PROFILE_DIR => _USER_PROFILE_DIR.Value;

        public static string NEW_DEFAULT_USER_ROOT => _NEW_USER_ROOT_DEFAULT.Value;

        /// <summary>
        /// Built from RENLENIA_DB_DIR on each read, so it moves with the active account like the
        /// other per-account paths below.
        /// </summary>
        public static string RENLENIA_BACKUP_DB_DIR => Path.Combine(RENLENIA_DB_DIR, Constants.RENLENIA_DB_BACKUP_DIR_NAME);

        // Server data file path
        public static string ETP_SERVER_DATA_FILE => Path.Combine(RENLENIA_DB_DIR, Constants.ETP_SERVER_DATA_FILE_NAME);

        // path to renlenia db file
        public static string RENLENIA_DB_FILE => Path.Combine(RENLENIA_DB_DIR, RENLENIA_DB_FILE_NAME);

        // path to renlenia event db file
        public static string RENLENIA_EVENT_DB_FILE => Path.Combine(RENLENIA_DB_DIR, Constants.RENLENIA_SYNC_EVENT_DB_FILE_NAME);

        // path to custom ignore rules file
        public static string OLD_CUSTOM_IGNORE_EXT_RULES_FILE =>
            Path.Combine(RENLENIA_DB_DIR, Constants.IGNORED_EXT_CUSTOM_RULES_FILE_NAME);

        /// <summary>
        /// Sits in the same per-account folder as OLD_CUSTOM_IGNORE_EXT_RULES_FILE, under a
        /// different file name.
        /// </summary>
        public static string CUSTOM_IGNORE_EXT_RULES_FILE =>
            Path.Combine(RENLENIA_DB_DIR, Constants.IGNORED_EXT_FILTER_FILE_NAME);

        // path to metadata(configs, sqlite db, and so on) folder
        public static string RENLENIA_DB_DIR => SignedInUsers.Instance.ActiveDbDir;

        // path to folder of caches files
        public static string PATH_APP_TEMP => SignedInUsers.Instance.ActiveAppTempDir;

        // path to local file tree
        public static string RENLENIA_MIRROR_DIR => SignedInUsers.Instance.ActiveMirrorDir;

        // path to sig files of rdiff
        public static string PATH_RDIFF_SIG_DIR => SignedInUsers.Instance.ActiveRdiffSigDir;

        // path to download caches
        public static string PATH_DLCACHE_DIR => SignedInUsers.Instance.ActiveDlCacheDir;

        // path to outlook(addin) path
        public static string PATH_OUTLOOK_DIR => SignedInUsers.Instance.ActiveOutlookDir;

        //// path to mail items folder
        public static string PATH_MAIL_ITEMS_DIR => Path.Combine(PATH_OUTLOOK_DIR, "mail-items");

        /// <summary>
        /// Built from the user's home folder, not from the active account, so the folders set aside
        /// for every account end up under this one root.
        /// </summary>
        public static string PATH_CONFLICTS_ROOT_DIR
            => Path.Combine(DirectoryUtils.PATH_USER_HOME_DIR, StringResources.RENLENIA_CONFLICTS_DIR_NAME);

        /// <summary>
        /// Has to run before any per-account path is used: it checks that AppData resolves, creates
        /// the shared application folders and the default root, then hides that root. The
        /// per-account folders are created only when an account is already active; otherwise
        /// SwitchToUser creates them later. EnsureFolders throws ApplicationException at the first
        /// folder it cannot create. The result of MarkJitDirAsHidden is ignored, so a root that
        /// cannot be hidden does not stop startup.
        /// </summary>
        public static void Init()
        {
            Preconditions.CheckState(!string.IsNullOrEmpty(DirectoryUtils.USER_APP_DATA_DIR),
                "AppData of current user is invalid.");
            EnsureFolders(new List<string>()
            {
                DirectoryUtils.APPDATA_RENLENIA_DIR, DirectoryUtils.PATH_LOGS_DIR,
                DirectoryUtils.RENLENIA_CUSTOMIZATIOM_DIR, DirectoryUtils.RENLENIA_COMM_APP_DIR,
                DirectoryUtils.CONFIG_FILE_DIR, DirectoryUtils.PATH_WEB_EDIT_DIR,
                NEW_DEFAULT_USER_ROOT
            });
            MarkJitDirAsHidden(NEW_DEFAULT_USER_ROOT);
            if (!string.IsNullOrEmpty(SignedInUsers.Instance.ActiveUser))
            {
                EnsureUserFolders();
            }
        }

        /// <summary>
        /// Removes top-level entries of the active account's download cache whose last write is
        /// earlier than before; each entry's attributes are reset to Normal first so read-only
        /// entries can be removed. The listing is outside the try, so a listing failure goes to the
        /// caller. A failure on one entry is only logged and the loop moves on to the next.
        /// </summary>
        public static void PurgeDlCacheDir(DateTime before)
        {
            var files = new DirectoryInfo(PATH_DLCACHE_DIR).GetFileSystemInfos();
            foreach (FileSystemInfo file in files)
            {
                if (file.LastWriteTimeUtc.CompareTo(before) < 0)
                {
                    try
                    {
                        file.Attributes = FileAttributes.Normal;
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        LOG.Info("Failed to delete " + file.FullName, e);
                    }
                }
            }
        }

        ///
        /// Purge temp dir. This is important since a new folder is like a temp file creation and should
        /// be cleaned together.
        ///
        public static void PurgeTempDir(DateTime before)
        {
            // Lists only the top level of the active account's temp folder; folders found there
            // are deleted together with their contents.
            var lpFiles = new DirectoryInfo(PATH_APP_TEMP).GetFileSystemInfos();
            foreach (var lpFile in lpFiles)
            {
                try
                {
                    // Verify files are removed on every purge regardless of their age, and the
                    // continue skips the age check for them.
                    if (lpFile is FileInfo f &&
                        f.Name.StartsWith(Constants.USER_DATA_DIR_VERIFY_FILE_PREFIX))
                    {
                        // 删除验证文件
                        lpFile.Delete();
                        continue;
                    }

                    // DateTime.CompareTo compares ticks and ignores Kind, so before has to be a
                    // UTC value to match LastWriteTimeUtc. EnsureUserFolders passes UtcNow minus
                    // one day: with a cutoff of 12:00 the previous day, an entry last written at
                    // 11:00 that day is deleted and one written at 13:00 is kept.
                    if (lpFile.LastWriteTimeUtc.CompareTo(before) < 0)
                    {
                        // Reset to normal so we can delete file.
                        lpFile.Attributes = FileAttributes.Normal;
                        if (lpFile is DirectoryInfo d)
                        {
                            d.Delete(true);
                        }
                        else
                        {
                            lpFile.Delete();
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.Info("Failed to delete " + lpFile.FullName, e);
                    // An entry that cannot be removed now is queued for deletion at the next
                    // reboot instead of failing the purge.
                    IOUtils.DeleteOnReboot(lpFile.FullName);
                }
            }
        }

        /// <summary>
        /// Checks that fileSize bytes fit before the caller writes anything. A scratch file is
        /// created at the returned path and extended to fileSize; for example, 104857600 bytes for
        /// a 100 MB download. An IOException while creating or sizing it becomes
        /// SpaceNotEnoughException, which carries the path and size. The finally block deletes the
        /// probe in every case, so a successful return gives a path with no file behind it. The
        /// check only holds at that moment, and exceptions other than IOException reach the caller
        /// unchanged.
        /// </summary>
        public static string GetNewTempFileName(long fileSize)
        {
            var tempFileName = GetNewTempFileName();
            try
            {
                using (var fs = File.OpenWrite(tempFileName))
                {
                    // Implicitly preserve the space before final copying.
                    fs.SetLength(fileSize);
                }
            }
            catch (IOException e)
            {
                throw new SpaceNotEnoughException(tempFileName, fileSize, e);
            }
            finally
            {
                IOUtils.DeleteFileQuietly(tempFileName);
            }

            return tempFileName;
        }

        ///
        /// a new temp file name to save physical file, this is used for internal ops like thumbnail caches
        ///
        public static string GetNewTempFileName()
        {
            // Creates the active account's temp folder if it is missing, then returns a random
            // name with .tmp appended inside it. Nothing is created at that path, so the caller
            // owns creating and removing the file.
            if (!Directory.Exists(PATH_APP_TEMP))
            {
                Directory.CreateDirectory(PATH_APP_TEMP);
            }

            return Path.Combine(PATH_APP_TEMP, Path.GetRandomFileName() + ".tmp");
        }

        /// <summary>
        /// The older account dialog's name for <see cref="RemoveUserAndCleanupUserData"/>: signs
        /// the account out of the list and deletes its data.
        /// </summary>
        public static void DeleteUserData(UserDataPath dataPath)
        {
            // Makes no call of its own before or after RemoveUserAndCleanupUserData.
            RemoveUserAndCleanupUserData(dataPath);
        }

        // Clean up the space of a user
        public static void RemoveUserAndCleanupUserData(UserDataPath dataPath)
        {
            LOG.Warn("Removing user: " + dataPath.AccountName);
            // The account leaves the signed-in list before any data is touched, so a cleanup
            // failure below still leaves it removed from the config.
            SignedInUsers.Instance.RemoveUserFromConfig(dataPath.AccountName);
            try
            {
                CleanupUserData(dataPath);
            }
            catch (Exception exception)
            {
                LOG.Error("Failed to cleanup user data: " + dataPath.AccountName, exception);
                // Rethrown after logging so the caller sees the failure; data already deleted
                // before the error stays deleted.
                throw;
            }
        }

        public static void SwitchToUser(UserDataPath dataPath)
        {
            // Rejects an account whose data path reports itself unavailable, before the active
            // account changes.
            Preconditions.CheckState(dataPath.IsAvailable(), "Wrong state for user: " + dataPath);
            SwitchToUser(dataPath.AccountName);
        }

        // only switch to accounts that are available
        public static void SwitchToUser(string activeAccount)
        {
            LOG.WarnFormat("Switch to account: {0}", activeAccount);
            // The active account has to change first: every path EnsureUserFolders uses is read
            // from the newly active account.
            SignedInUsers.Instance.SwitchActiveAccount(activeAccount);
            EnsureUserFolders();
        }

        /// <summary>
        /// Requires an active account. The temp purge runs before the folders are ensured and only
        /// when the temp folder exists, and a purge failure is logged rather than thrown so it
        /// cannot block an account switch. The folder list is then created for the account that is
        /// active at this moment.
        /// </summary>
        private static void EnsureUserFolders()
        {
            Preconditions.CheckState(!string.IsNullOrEmpty(SignedInUsers.Instance.ActiveUser),
                "Cannot ensure user's folders without a user logged in.");
            try
            {
                if (Directory.Exists(PATH_APP_TEMP))
                {
                    PurgeTempDir(DateTime.UtcNow.AddDays(-1));
                }
            }
            catch (Exception e)
            {
                LOG.Info("Failed to purge temp dir", e);
            }

            EnsureFolders(new List<string>()
            {
                RENLENIA_DB_DIR, RENLENIA_BACKUP_DB_DIR, RENLENIA_MIRROR_DIR,
                PATH_RDIFF_SIG_DIR, PATH_OUTLOOK_DIR, PATH_MAIL_ITEMS_DIR,
                PATH_DLCACHE_DIR, PATH_APP_TEMP
            });
        }

        /// <summary>
        /// Creates each listed folder that does not exist yet, in list order. The first IOException
        /// or UnauthorizedAccessException becomes an ApplicationException that names the path, and
        /// any folders after it in the list are left uncreated.
        /// </summary>
        private static void EnsureFolders(List<string> foldersToEnsure)
        {
            foreach (var path in foldersToEnsure)
            {
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }

                    // System may throw unauthorized exceptions during boot auto start
                    catch (IOException e)
                    {
                        throw new ApplicationException("Unable to create directory: " + path, e);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        throw new ApplicationException("Unable to create directory: " + path, e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the folder exists and the Hidden attribute was added to its
        /// existing attributes. A null or empty path, a missing folder, or an I/O or access error
        /// all return false; errors are also logged.
        /// </summary>
        private static bool MarkJitDirAsHidden(string jitRoot)
        {
            if (string.IsNullOrEmpty(jitRoot))
            {
                return false;
            }

            try
            {
                DirectoryInfo info = new DirectoryInfo(jitRoot);
                if (info.Exists)
                {
                    info.Attributes |= FileAttributes.Hidden;
                    return true;
                }
            }
            catch (IOException e)
            {
                LOG.Warn("Unable to hide RENLENIA_MIRROR_DIR " + RENLENIA_MIRROR_DIR, e);
            }
            catch (UnauthorizedAccessException e)
            {
                LOG.Warn("Unable to hide RENLENIA_MIRROR_DIR " + RENLENIA_MIRROR_DIR, e);
            }

            return false;
        }

        /// <summary>
        /// Makes a sync folder root appear already carrying its stream marker. The folder is built
        /// under a random name and marked, then renamed into place in one move. For the move to
        /// stay on one volume, the temp parent is the active account's temp folder only when it
        /// shares root's drive. Otherwise the parent is root's own parent folder; for example, a
        /// temp folder on C:\ and a root of D:\Work\Box gives D:\Work as the parent.
        /// </summary>
        public static void CreatePlaceholderSandboxRoot(string root)
        {
            var tmpParent = string.Equals(Path.GetPathRoot(Path.GetFullPath(PATH_APP_TEMP)),
                Path.GetPathRoot(Path.GetFullPath(root)), StringComparison.OrdinalIgnoreCase)
                ? PATH_APP_TEMP
                : Path.GetDirectoryName(Path.GetFullPath(root));
            var tmp = Path.Combine(tmpParent, Path.GetRandomFileName());
            DirectoryInfo tmpDir = Directory.CreateDirectory(tmp);
            NTFSUtils.WriteAdsString(tmp, MirrorHelper.MARK_ADS_NAME, MirrorHelper.MARK_ADS_CONTENT_DEH, false);
            try
            {
                Directory.Move(tmp, root);
            }
            catch
            {
                IOUtils.DeleteDirectoryQuietly(tmpDir);
                // Any move failure removes the marked temp folder so it does not linger, then
                // passes the error on.
                throw;
            }
        }

        /// <summary>
        /// 获取用户的所有沙盒信息
        /// </summary>
        private static IEnumerable<SandboxEntry> GetSandboxesOfUser(UserDataPath user)
        {
            // A ConcurrentBag, because the per-table queries below add to it from several threads;
            // its order is unspecified.
            var ret = new ConcurrentBag<SandboxEntry>();
            LOG.Info("Querying sandboxes of " + user.AccountName);
            var dbFile = Path.Combine(user.DbDir, Constants.RENLENIA_DB_FILE_NAME);
            // Without a database file the account has no listed sync folders, and an empty
            // collection is returned.
            if (string.IsNullOrEmpty(dbFile) || !File.Exists(dbFile))
            {
                return ret;
            }

            try
            {
                // This connection is used only to read the list of table codes, and it stays open
                // until every per-table query has finished. The per-table connections copy its
                // connection string.
                using (var connection = new SQLiteConnection(
                           "Data Source=" + dbFile + ";Version=3;UseUTF16Encoding=True;"))
                {
                    connection.Open();
                    var tableCodes = new List<string>();

                    using (SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        command.CommandText = $"SELECT {Fields.TABLE_CODE} FROM {Tables.SANDBOX_INFO}";
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // All table codes are read into a list before the parallel step
                            // starts, so the reader is closed before other connections open.
                            while (reader.Read())
                            {
                                string code = reader.GetString(0);
                                tableCodes.Add(code);
                            }
                        }
                    }

                    // Each table query opens its own connection, as one connection is not safe across threads;
                    // results go into a ConcurrentBag because List is not safe for concurrent Add.
                    // A failure on one table is logged and skips only that table.
                    Parallel.ForEach(tableCodes, new ParallelOptions()
                        { MaxDegreeOfParallelism = Environment.ProcessorCount }, (tableCode) =>
                    {
                        try
                        {
                            SandboxEntry sndInfo = new SandboxEntry();
                            using (var tableConnection = new SQLiteConnection(connection.ConnectionString))
                            using (SQLiteCommand command = new SQLiteCommand(tableConnection))
                            {
                                tableConnection.Open();
                                command.CommandText =
                                    StringPool.GetString(74231) + tableCode + StringPool.GetString(102069);
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    // When this query finds no row, Sandbox stays unset but the
                                    // entry is still added below.
                                    if (reader.Read())
                                    {
                                        string sandboxJson = reader.GetString(0);
                                        if (string.IsNullOrWhiteSpace(sandboxJson))
                                        {
                                            // An entry with blank JSON is skipped: returning here
                                            // leaves the lambda before ret.Add.
                                            return;
                                        }

                                        NSSandbox sandbox = JsonUtils.DeserializeObject<NSSandbox>(sandboxJson);
                                        sndInfo.Sandbox = sandbox;
                                        sndInfo.TableNamePair = NSSandboxDAO.GetTableName(sandbox);
                                    }
                                }

                                command.CommandText =
                                    StringPool.GetString(74231) + tableCode + StringPool.GetString(102120);
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    // No row leaves RemoteWipeKey null, so HasRemoteWipeKey is
                                    // false and cleanup treats the folder as not wiped. A key that
                                    // is not valid Base64 makes FromBase64String throw; the catch
                                    // below logs it and drops the whole entry.
                                    if (reader.Read())
                                    {
                                        string base64Key = reader.GetString(0);
                                        sndInfo.RemoteWipeKey = Convert.FromBase64String(base64Key);
                                    }
                                }
                            }

                            ret.Add(sndInfo);
                        }
                        catch (Exception ex)
                        {
                            LOG.Error("Failed to query sandbox of " + tableCode + StringPool.GetString(102242), ex);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Open, list and any other failure outside the per-table lambda is only logged,
                // and whatever was collected so far is returned, possibly nothing.
                LOG.Error("Failed to query sandboxes from db" + dbFile, e);
            }

            return ret;
        }

        /// <summary>
        /// Works from the given data path's own folders, not the active account's, except for the
        /// conflicts root, which is shared. The sync folder list must be read before the database
        /// folder is deleted, because it lives there. Sync roots are unregistered and the mirror
        /// watcher stopped before any sync folder is touched. Marker removal runs as a separate
        /// pass over all folders before any folder is wiped or moved. Most steps log failures and
        /// carry on, so one bad folder does not stop the rest.
        /// </summary>
        public static void CleanupUserData(UserDataPath user, bool forceUnregisterSyncRoots = false)
        {
            LOG.Info("Cleanup user: " + user.AccountName);
            IEnumerable<SandboxEntry> userSandboxes = null;

            userSandboxes = GetSandboxesOfUser(user);

            var dbDir = user.DbDir;
            LOG.Info("Deleting db files and Ads at " + dbDir);
            IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(dbDir));
            // forceUnregisterSyncRoots lets a caller unregister sync roots even when cloud files
            // are not reported as supported.
            if (CloudFileUtils.IsCloudFileSupported || forceUnregisterSyncRoots)
            {
                LOG.Info("CFAPI in use, unregistering sync roots of " + user.AccountName + StringPool.GetString(101440));

                MirrorWatcher.Instance.Stop();
                CloudSyncRootService.UnregisterSyncRootsOfAccount(user.AccountName);
            }

            // Clean every single sandbox
            Parallel.ForEach(userSandboxes, new ParallelOptions()
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            }, (info) =>
            {
                NSSandbox sandbox = info.Sandbox;
                try
                {
                    if (MirrorHelper.IsMirrorSandbox(user.MirrorDir, sandbox))
                    {
                        NTFSUtils.DeleteAds(sandbox.LocalAbsPath, MirrorHelper.MARK_ADS_NAME);
                    }

                    NTFSUtils.DeleteAds(sandbox.LocalAbsPath, SandboxOp.ADS_NAME);
                }
                catch (Exception e)
                {
                    LOG.Warn($"Unable to cleanup Ads of {sandbox}", e);
                }
            });

            Parallel.ForEach(userSandboxes, new ParallelOptions()
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            }, (info) =>
            {
                NSSandbox sandbox = info.Sandbox;
                try
                {
                    bool isMirrorSandbox = MirrorHelper.IsMirrorSandbox(user.MirrorDir, sandbox);
                    LOG.Info($"Cleaning {sandbox}");
                    // A folder with a wipe key is handed to RemoteWipeHelper with that key; the
                    // mirror check result is passed along but does not pick the branch. Without a
                    // key, only folders inside the mirror tree are touched here.
                    if (info.HasRemoteWipeKey)
                    {
                        RemoteWipeHelper.WipeSandboxByEncryption(sandbox, info.RemoteWipeKey, isMirrorSandbox);
                    }
                    else if (isMirrorSandbox)
                    {
                        // A folder that still holds data is renamed for deletion and then moved
                        // under the conflicts root; an empty one is sent to the recycle bin, with
                        // a rename as fallback.
                        if (DirectoryUtils.CalculateDirSize(sandbox.LocalAbsPath) > 0)
                        {
                            if (IOUtils.TryRenameDirToDel(sandbox.LocalAbsPath, out var delDirPath))
                            {
                                TryMoveDelDirToConflictsRoot(delDirPath);
                            }
                        }
                        else
                        {
                            IOUtils.TryRecycleDirAndFallbackToRename(sandbox.LocalAbsPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.Error($"Unable to cleanup {sandbox}", e);
                }
            });

            var mirrorDir = user.MirrorDir;
            // Only top-level files of the mirror folder matching the pattern are deleted, and only
            // when the folder exists.
            foreach (var mirrorFile in Directory.Exists(mirrorDir)
                         ? Directory.EnumerateFiles(mirrorDir, StringPool.GetString(38685), SearchOption.TopDirectoryOnly)
                         : new string[0])
            {
                IOUtils.DeleteFileQuietly(mirrorFile);
            }

            // If anything remains in the mirror tree it is kept: renamed, then moved under the
            // conflicts root if that works. If the rename fails the out value is empty and the
            // link falls back to mirrorDir. If the rename works but the move fails, the link
            // points at the renamed folder. A desktop shortcut is then pointed at wherever the
            // data ended up.
            if (DirectoryUtils.CalculateDirSize(mirrorDir) > 0)
            {
                if (IOUtils.TryRenameDirToDel(mirrorDir, out var movedMirrorDir))
                {
                    if (TryMoveDelDirToConflictsRoot(movedMirrorDir))
                    {
                        LOG.Info(StringPool.GetString(101469) + mirrorDir);
                        // After a successful move the shortcut points at the conflicts root itself
                        // rather than at the moved subfolder.
                        movedMirrorDir = PATH_CONFLICTS_ROOT_DIR;
                    }
                }

                ShellLinkHelper.CreateOrUpdateShellLink(
                    string.IsNullOrEmpty(movedMirrorDir) ? mirrorDir : movedMirrorDir,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        StringResources.RENLENIA + StringPool.GetString(101631)));
            }
            else
            {
                LOG.Info(StringPool.GetString(101648) + mirrorDir);
                IOUtils.TryRecycleDirAndFallbackToRename(mirrorDir);
            }

            var dlCacheDir = user.DlCacheDir;
            LOG.Info("Deleting download caches at " + dlCacheDir);
            // The remaining per-account folders are removed quietly, without reporting failures to
            // the caller.
            IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(dlCacheDir));

            var rdiffSigDir = user.RdiffSigDir;
            LOG.Info("Deleting rdiff sigs at " + rdiffSigDir);
            IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(rdiffSigDir));

            var tempDir = user.AppTempDir;
            LOG.Info("Deleting temp dir at " + tempDir);
            IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(tempDir));

            var outlookDir = user.OutlookAddinDir;
            LOG.Info("Deleting outlook hook config dir at " + outlookDir);
            IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(outlookDir));
        }

        ///
        /// 尝试将被删除的沙盒目录移动到冲突文件夹下，以避免误删；移动失败返回 false。
        ///
        public static bool TryMoveDelDirToConflictsRoot(string delDirPath)
        {
            // Returns false without any change when delDirPath does not exist. The target keeps
            // the folder's own name under the conflicts root, and GetUniqueNewFolderPath picks a
            // different name when one is taken, so earlier moved folders are not overwritten. Any
            // exception, including one from creating the conflicts root, is logged as a warning
            // and turned into false, and the folder stays where it was.
            try
            {
                if (!Directory.Exists(delDirPath))
                {
                    return false;
                }

                if (!Directory.Exists(PATH_CONFLICTS_ROOT_DIR))
                {
                    Directory.CreateDirectory(PATH_CONFLICTS_ROOT_DIR);
                }

                var delDirName = Path.GetFileName(delDirPath);
                var safeNewPath = Path.Combine(PATH_CONFLICTS_ROOT_DIR, delDirName);
                safeNewPath = DirectoryUtils.GetUniqueNewFolderPath(safeNewPath);

                LOG.Info(StringPool.GetString(101873) + delDirPath + StringPool.GetString(101964) + safeNewPath);
                Directory.Move(delDirPath, safeNewPath);
                return true;
            }
            catch (Exception ex)
            {
                LOG.Warn(StringPool.GetString(101975) + delDirPath + StringPool.GetString(102024), ex);
                return false;
            }
        }

        /// <summary>
        /// One sync folder from an account's database: GetSandboxesOfUser fills it, and
        /// CleanupUserData reads Sandbox and RemoteWipeKey from it. TableNamePair is set from the
        /// folder's JSON but is not read in this class.
        /// </summary>
        private class SandboxEntry
        {
            public NSSandbox Sandbox { get; set; }

            // The name of related tables in RenleniaDB.
            public NSSandboxDAO.TableNamePair TableNamePair { get; set; }

            // The key used for remote wipe, null means this sandbox is not wiped
            public byte[] RemoteWipeKey { get; set; }

            // Indicate this sandbox is a remote wiped sandbox
            public bool HasRemoteWipeKey => RemoteWipeKey != null;
        }
    }
}
