/*
 * Keeps one lock record per sandbox ID and file path as rows of a SQLite table, with the LockInfo
 * stored as JSON text. Private helpers either build SQL text or return SqlOperation delegates that
 * fill a SQLiteCommand. The public static methods pass these delegates to RenleniaDb.Instance to
 * run. The schema version is kept as a property under the "instance" scope, and
 * ShouldUpgradeSchema and UpgradeSchema compare it with DB_SCHEMA_VERSION to create the table when
 * it is missing. LockInfo is the immutable, JSON-serialized lock value with checks for lock age
 * and operation order.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using SolsaTec.Common;
using Renlenia.Common;
using SyvoNor.Utils;
using Downstream;
using static Renlenia.Common.DAO.SQLOperator;

namespace SolsaTec.DAO
{
    public partial class LockedFileDAO
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(LockedFileDAO));

        private const string TABLE_NAME = "locked_files";

        private const string COLUMN_ID = "id";

        /// <summary>
        /// 锁定文件所属Sandbox的ID
        /// </summary>
        private const string COLUMN_SANDBOX_ID = "sandbox_id";

        /// <summary>
        /// 文件路径
        /// </summary>
        private const string COLUMN_FILE_PATH = "file_path";

        /// <summary>
        /// 锁定文件的信息
        /// </summary>
        private const string COLUMN_DATA = "data";

        /// <summary>
        /// This is the version this code writes and expects. A stored value of 0, or no stored
        /// value, means the table has not been created yet. A larger stored value makes the schema
        /// checks throw.
        /// </summary>
        private const int DB_SCHEMA_VERSION = 1;

        private const string PARAM_SANDBOX_ID = "@sandbox_id";

        private const string PARAM_FILE_PATH = "@file_path";

        private const string PARAM_DATA = "@data";

        /// <summary>
        /// Put before every table name this class uses: the tables are in the connection's main
        /// schema, so no prefix is needed.
        /// </summary>
        private const string SCHEMA_PREFIX = "";

        private static class Constants
        {
            /// <summary>
            /// Where the schema error below tells the user to report it.
            /// </summary>
            public const string BUG_REPORT_URL = "the client's support page";
        }

        /// <summary>
        /// Property under which the schema version of the lock table is kept.
        /// </summary>
        private const string SCHEMA_NAME = Property.PROPERTY_KEY_LOCKED_FILE_DAO_SCHAME_VERSION;

        /// <summary>
        /// Built once when the type loads; with the empty prefix it is just locked_files.
        /// </summary>
        private static readonly string TABLE_LOCKED_FILE = SCHEMA_PREFIX + TABLE_NAME;

        private static string GetInsertOperationString()
        {
            return "INSERT INTO " + TABLE_LOCKED_FILE +
                                " (" + COLUMN_SANDBOX_ID + "," + COLUMN_FILE_PATH + "," + COLUMN_DATA +
                                ") VALUES (@" + COLUMN_SANDBOX_ID + ",@" + COLUMN_FILE_PATH + ",@" + COLUMN_DATA + ")";
        }

        /// <summary>
        /// Selects only the data column of rows matching both sandbox and path; GetFileOp reads
        /// just the first row.
        /// </summary>
        private static string GetGetOperationString()
        {
            return "SELECT " + COLUMN_DATA + " FROM " + TABLE_LOCKED_FILE +
                                " WHERE " + COLUMN_SANDBOX_ID + "=@" + COLUMN_SANDBOX_ID + " AND " + COLUMN_FILE_PATH + "=@" + COLUMN_FILE_PATH;
        }

        private static string GetSelectAllOperationString()
        {
            return "SELECT " + COLUMN_FILE_PATH + "," + COLUMN_DATA + " FROM " + TABLE_LOCKED_FILE +
                                " WHERE " + COLUMN_SANDBOX_ID + "=@" + COLUMN_SANDBOX_ID;
        }

        private static string GetRemoveOperationString(bool forSandbox)
        {
            string query = "DELETE FROM " + TABLE_LOCKED_FILE +
                                " WHERE " + COLUMN_SANDBOX_ID + "=@" + COLUMN_SANDBOX_ID;
            if (!forSandbox)
            {
                query += " AND " + COLUMN_FILE_PATH + "=@" + COLUMN_FILE_PATH;
            }
            return query;
        }

        /// <summary>
        /// Returns a delegate instead of running the SQL, so the same statements can run alone from
        /// CreateSchema or inside the upgrade delegate on the caller's command. Both statements use
        /// one command in order, because the table must exist before its index.
        /// </summary>
        private static SqlOperation<object> CreateTableInternal()
        {
            if (LOG.IsDebugEnabled) LOG.Debug("createTableInternal()");
            return (SQLiteCommand command) =>
            {
                // INTEGER PRIMARY KEY makes id SQLite's row id; every other column rejects NULL.
                command.CommandText = "CREATE TABLE " + TABLE_LOCKED_FILE + " (" +
                                         COLUMN_ID + " INTEGER PRIMARY KEY," +
                                         COLUMN_SANDBOX_ID + " INTEGER NOT NULL," +
                                         COLUMN_FILE_PATH + " TEXT NOT NULL," +
                                         COLUMN_DATA + " TEXT NOT NULL" +
                                   ");";
                command.ExecuteNonQuery();
                // The index on (sandbox_id, file_path) serves the lookups and deletes by sandbox
                // and path. It is not unique, so one row per pair depends on AddFileOp.
                command.CommandText = "CREATE INDEX idx01 ON " + TABLE_LOCKED_FILE + " (" + COLUMN_SANDBOX_ID + "," + COLUMN_FILE_PATH + ");";
                int result = command.ExecuteNonQuery();
                return null;
            };
        }

        /// <summary>
        /// Deletes, then inserts on the same command, and returns true when the insert affects
        /// exactly one row.
        /// </summary>
        private static SqlOperation<bool> AddFileOp(long sandboxId, string nsPath, LockInfo lockInfo)
        {
            if (LOG.IsDebugEnabled) LOG.Debug($"addFileOp(): sandboxId={sandboxId}, nsPath={nsPath}");
            return (SQLiteCommand command) =>
            {
                // The sandbox and path parameters added for the delete stay on the command and are
                // bound again by the insert, which only adds the data parameter.
                command.CommandText = GetRemoveOperationString(false);
                command.Parameters.AddWithValue("@" + COLUMN_SANDBOX_ID, sandboxId);
                var filePathParam = command.Parameters.AddWithValue("@" + COLUMN_FILE_PATH, nsPath);
                command.ExecuteNonQuery();
                command.CommandText = GetInsertOperationString();
                // Only the members marked JsonProperty end up in the stored text.
                var data = JsonUtils.SerializeObject(lockInfo);
                var dataParam = command.Parameters.AddWithValue("@" + COLUMN_DATA, data);
                return command.ExecuteNonQuery() == 1;
            };
        }

        /// <summary>
        /// Returns null when no row matches; a row with empty data fails the state check instead of
        /// producing an object.
        /// </summary>
        private static SqlOperation<LockInfo> GetFileOp(long sandboxId, string nsPath)
        {
            if (LOG.IsDebugEnabled) LOG.Debug($"getOperation(): sandboxId={sandboxId}, nsPath={nsPath}");
            return (SQLiteCommand command) =>
            {
                command.CommandText = GetGetOperationString();
                command.Parameters.AddWithValue("@" + COLUMN_SANDBOX_ID, sandboxId);
                command.Parameters.AddWithValue("@" + COLUMN_FILE_PATH, nsPath);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    var data = reader.GetString(0);
                    Preconditions.CheckState(!string.IsNullOrEmpty(data));
                    return JsonUtils.DeserializeObject<LockInfo>(data);
                }
            };
        }

        /// <summary>
        /// Builds a map from path to LockInfo for one sandbox; a sandbox with no rows gives an
        /// empty dictionary.
        /// </summary>
        internal static SqlOperation<Dictionary<string, LockInfo>> GetAllFileOperation(NSSandbox sandbox)
        {
            if (LOG.IsDebugEnabled) LOG.Debug($"getAllFileOp(): sandbox={sandbox}");
            return (SQLiteCommand command) =>
            {
                command.CommandText = GetSelectAllOperationString();
                var p = command.Parameters.AddWithValue("@" + COLUMN_SANDBOX_ID, sandbox.ID);
                using (var reader = command.ExecuteReader())
                {
                    var dict = new Dictionary<string, LockInfo>();
                    while (reader.Read())
                    {
                        var path = reader.GetString(0);
                        var data = reader.GetString(1);
                        Preconditions.CheckState(!string.IsNullOrEmpty(data));
                        // Dictionary.Add throws if two rows share a path, so this depends on there
                        // being one row per sandbox and path.
                        dict.Add(path, JsonUtils.DeserializeObject<LockInfo>(data));
                    }
                    return dict;
                }
            };
        }

        /// <summary>
        /// A null nsPath selects the whole-sandbox delete used by RemoveSandbox, and only in that
        /// case is the path parameter left off.
        /// </summary>
        private static SqlOperation<object> RemoveOp(long sandboxId, string nsPath)
        {
            if (LOG.IsDebugEnabled) LOG.Debug($"removeOp(): sadnboxId={sandboxId}, nsPath={nsPath}");
            return (SQLiteCommand command) =>
            {
                bool forSandbox = (nsPath == null);
                command.CommandText = GetRemoveOperationString(forSandbox);
                var sandboxIdParam = command.Parameters.AddWithValue("@" + COLUMN_SANDBOX_ID, sandboxId);
                if (!forSandbox)
                {
                    var filePathParam = command.Parameters.AddWithValue("@" + COLUMN_FILE_PATH, nsPath);
                }
                int result = command.ExecuteNonQuery();
                return null;
            };
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        internal static void CreateSchema()
        {
            // Runs only the table creation; unlike UpgradeSchemaFromVersion0 it does not record
            // the schema version.
            RenleniaDb.Instance.ExecuteSQLNonQuery(CreateTableInternal());
        }

        /// <summary>
        /// 将文件信息保存到数据库
        /// </summary>
        /// <param name="nsPath">RenleniaPath for the file to save</param>
        /// <param name="result">LockInfo object containing the reference info</param>
        public static void AddFile(RenleniaPath nsPath, LockInfo result)
        {
            // Any existing record for the same path is removed before the insert, so adding the
            // same path twice leaves one row.
            bool ret = RenleniaDb.Instance.ExecuteSQLNonQuery(AddFileOp(nsPath.Sandbox.ID,
                                                                        nsPath.ToRenleniaPath(),
                                                                        result));
        }

        /// <summary>
        /// 通过RenleniaPath来查询锁定信息
        /// </summary>
        /// <param name="nsPath">RenleniaPath to query</param>
        /// <returns>LockInfo of the nsPath, if no file has this RenleniaPath, return null</returns>
        public static LockInfo GetFile(RenleniaPath nsPath)
        {
            // The lookup key is the sandbox ID plus the path text from ToRenleniaPath, the same
            // pair AddFile writes.
            return RenleniaDb.Instance.ExecuteSQLReader(GetFileOp(nsPath.Sandbox.ID, nsPath.ToRenleniaPath()));
        }

        /// <summary>
        /// 根据RenleniaPath删除一个File
        /// </summary>
        /// <param name="nsPath">RenleniaPath for the file</param>
        public static void RemoveFile(RenleniaPath nsPath)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(RemoveOp(nsPath.Sandbox.ID,
                                                            nsPath.ToRenleniaPath()));
        }

        /// <summary>
        /// 删除指定Sandbox的所有锁定文件记录
        /// </summary>
        /// <param name="sandboxId">ID of the sandbox to be removed</param>
        public static void RemoveSandbox(long sandboxId)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(RemoveOp(sandboxId, null));
        }

        /// <summary>
        /// Return all locked files of the given sandbox as a dictionary from file path to its LockInfo.
        /// </summary>
        /// <param name="sandbox">Sandbox</param>
        public static Dictionary<string, LockInfo> GetAllFile(NSSandbox sandbox)
        {
            return RenleniaDb.Instance.ExecuteSQLReader(GetAllFileOperation(sandbox));
        }

        internal static void SetSchemaVersion()
        {
            // Stores the version as text under the "instance" scope; ShouldUpgradeSchema and
            // UpgradeSchema read it back as an int.
            PropertyDAO.Save(RenleniaDb.Instance, "instance", SCHEMA_NAME, DB_SCHEMA_VERSION.ToString());
        }

        /// <summary>
        /// A missing property reads as 0, so a database without the table reports that an upgrade
        /// is needed. A stored version above DB_SCHEMA_VERSION throws instead of returning.
        /// </summary>
        public static bool ShouldUpgradeSchema()
        {
            int version = PropertyDAO.GetInt(RenleniaDb.Instance, "instance", SCHEMA_NAME, 0);
            Preconditions.CheckState(version <= DB_SCHEMA_VERSION, $"Db schema version {version} from db is larger than current version {DB_SCHEMA_VERSION}! Please report this bug to {Constants.BUG_REPORT_URL}.");
            return version < DB_SCHEMA_VERSION;
        }

        public static void UpgradeSchema()
        {
            // Runs each step upward from the stored version. Only the step from 0 to 1 exists, and
            // a database already at 1 returns early.
            int version = PropertyDAO.GetInt(RenleniaDb.Instance, "instance", SCHEMA_NAME, 0);
            Preconditions.CheckState(version <= DB_SCHEMA_VERSION, $"Db schema version {version} from db is larger than current version {DB_SCHEMA_VERSION}! Please report this bug to {Constants.BUG_REPORT_URL}.");
            if (version == DB_SCHEMA_VERSION)
            {
                return;
            }
            if (version == 0)
            {
                UpgradeSchemaFromVersion0();
                version = 1;
            }
        }

        private static void UpgradeSchemaFromVersion0()
        {
            LOG.Info("Upgrade db schema from version 0 to 1");
            // 1. 增加表格
            RenleniaDb.Instance.ExecuteSQLNonQuery<object>((SQLiteCommand c) =>
            {
                // 录入表格
                CreateTableInternal()(c);
                // Saving the version on the same command as the table creation puts both in one
                // ExecuteSQLNonQuery call, so the version is written only after the table and
                // index statements succeed.
                PropertyDAO.SaveOp("instance", new Property(SCHEMA_NAME, DB_SCHEMA_VERSION.ToString()))(c);
                return null;
            }, false);
        }

    } // end of class LockedFileDAO

    #region 外部调用的数据结构
    /// <summary>
    /// 文件的锁定信息
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class LockInfo
    {
        /// <summary>
        /// 执行锁定操作的用户ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userName")]
        public readonly string UserName;

        /// <summary>
        /// 执行锁定操作的用户昵称
        /// </summary>
        [Newtonsoft.Json.JsonProperty("nickName")]
        public readonly string NickName;

        /// <summary>
        /// 该文件的锁定时间
        /// </summary>
        [Newtonsoft.Json.JsonProperty("lockedTime")]
        public readonly long LockedTime;

        /// <summary>
        /// 执行锁定操作的用户机器名
        /// </summary>
        [Newtonsoft.Json.JsonProperty("machineName")]
        public readonly string MachineName;

        /// <summary>
        /// The order stamp of the lock operation, compared by IsBefore and IsAfter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("opOrderStamp")]
        public readonly long OpOrderStamp;

        /// <summary>
        /// Because the fields are readonly and serialization is opt-in, Json.NET builds instances
        /// through this constructor by matching the JSON property names to its parameters.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public LockInfo(string userName, string nickName, long lockedTime, string machineName, long opOrderStamp)
        {
            UserName = userName;
            NickName = nickName;
            LockedTime = lockedTime;
            MachineName = machineName;
            OpOrderStamp = opOrderStamp;
        }

        /// <summary>
        /// Create a LockInfo with information from an AuxInfoBean,
        /// NOTE: The passed AuxInfoBean must be a locked one
        /// </summary>
        /// <param name="bean">AuxInfoBean holding the lock information</param>
        public static LockInfo FromAuxInfo(Renlenia.Common.AuxInfoBean bean)
        {
            // Throws for an unlocked bean, so every LockInfo built here describes a held lock.
            Preconditions.CheckArgument(bean.isLocked);
            return new LockInfo(bean.userName, bean.nickName, bean.lockedTime, bean.machineName, bean.opOrderStamp);
        }

        public bool IsLockedMoreThanSevenDays(DateTime now)
        {
            // TimeSpan.Days counts whole days: a lock taken 6 days 23 hours ago gives 6 and false,
            // while exactly 7 days gives true. Both sides are local time, since GetLockedTime
            // converts the stored value.
            return (now.ToLocalTime() - GetLockedTime()).Days >= 7;
        }

        /// <returns>a DateTime instance presenting the Locked time in local timezone</returns>
        private DateTime GetLockedTime()
        {
            // LockedTime holds Unix epoch seconds.
            return DateTimeUtils.UnixEpochSecondsToLocalTime(LockedTime);
        }

        public bool IsBefore(long opOrderStamp)
        {
            // The comparison is strict, so a stamp equal to OpOrderStamp is neither before nor
            // after.
            return OpOrderStamp < opOrderStamp;
        }

        public bool IsAfter(long opOrderStamp)
        {
            return OpOrderStamp > opOrderStamp;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(obj, this)) return true;
            var other = obj as LockInfo;
            if (other == null) return false;
            // NickName is compared null-safely, while UserName and MachineName are called on
            // directly and so are expected to be non-null.
            return other.LockedTime == LockedTime
                && other.MachineName.Equals(MachineName)
                && string.Equals(other.NickName, NickName)
                && other.UserName.Equals(UserName)
                && other.OpOrderStamp.Equals(OpOrderStamp);
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, combined with the factor 31; a null NickName adds 0.
            int result = UserName.GetHashCode();
            result = 31 * result + (NickName == null ? 0 : NickName.GetHashCode());
            // Folds the 64-bit time into 32 bits: 0x100000002 XOR (0x100000002 >> 32 = 0x1) gives
            // 0x100000003, and the int cast keeps 3.
            result = 31 * result + (int)(LockedTime ^ (LockedTime >> 32));
            result = 31 * result + MachineName.GetHashCode();
            result = 31 * result + OpOrderStamp.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            // lockedTime shows only the local time of day, without the date.
            return "LockInfo{userName=\"" + UserName + "\"" +
                            ",nickName=\"" + NickName + "\"" +
                            ",lockedTime=" + DateTimeUtils.UnixEpochSecondsToLocalTime(LockedTime).ToLongTimeString() +
                            ",machineName=\"" + MachineName + "\"" +
                            $",opOrderStamp={OpOrderStamp}" +
                            "}";
        }

        public bool IsLockedByThisMachine()
        {
            // Both the user name and the machine name of the current session must match, so the
            // same user on another machine gives false.
            var identity = UserSession.GetCurrent();
            return UserName.Equals(identity.UserName)
                && MachineName.Equals(identity.MachineName);
        }
    }
    #endregion
}
