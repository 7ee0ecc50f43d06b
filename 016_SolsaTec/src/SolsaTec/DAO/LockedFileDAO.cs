/*
 * Stores file-lock records per sandbox in a SQLite table inside RenleniaDb, one row per sandbox ID
 * and path, with the lock details kept as a JSON-serialized LockInfo. The private builders return
 * SqlOperation delegates that set the SQL text and bind parameters on a supplied SQLiteCommand.
 * The public static methods pass those delegates to RenleniaDb.Instance to run. The table's schema
 * version is stored as a property in RenleniaDb, and ShouldUpgradeSchema and UpgradeSchema compare
 * it against CURRENT_SCHEMA_VERSION. LockInfo is immutable lock metadata with ordering checks on
 * an operation stamp.
 */
using System;
using System.Data.SQLite;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SyvoNor.Utils;
using System.Collections.Generic;
using System.Reflection;
using SolsaTec.Shared;
using SolsaTec.Shared.DAO;
using App.Resources;

namespace SolsaTec.DAO
{
    public class LockedFileDAO
    {
        static readonly ILog logger = LogManager.GetLogger(typeof(LockedFileDAO));

        /// <summary>
        /// Every SQL string below interpolates these table and column names, so renaming one here
        /// changes all statements together.
        /// </summary>
        const string TABLE = "locked_files";
        const string COL_ID = "id";
        const string COL_SANDBOX_ID = "sandbox_id";
        const string COL_FILE_PATH = "file_path";
        const string COL_DATA = "data";

        /// <summary>
        /// UpgradeSchemaFrom0 writes this value after creating the table, and ShouldUpgradeSchema
        /// reports true while the stored value is lower.
        /// </summary>
        const int CURRENT_SCHEMA_VERSION = 1;

        const string PARAM_SANDBOX_ID = "@sandbox_id";
        const string PARAM_FILE_PATH = "@file_path";
        const string PARAM_DATA = "@data";

        /// <summary>
        /// Makes the insert an INSERT OR REPLACE, so adding a lock for a sandbox and path that
        /// already have a row replaces that row under the UNIQUE(sandbox_id, file_path) constraint
        /// instead of failing.
        /// </summary>
        static readonly string INSERT_OR_REPLACE = "REPLACE";

        private static string GetInsertOrReplaceOrIgnore()
        {
            return
                "INSERT OR " + INSERT_OR_REPLACE + $@" INTO {TABLE} ({COL_SANDBOX_ID}, {COL_FILE_PATH}, {COL_DATA}) " +
                "VALUES (@sandbox_id, @file_path, @data);";
        }

        private static string GetQueryLockedFile()
        {
            return
                $@"SELECT {COL_DATA} " +
                $@"FROM {TABLE} " +
                $@"WHERE {COL_SANDBOX_ID} = @sandbox_id " +
                $@"AND {COL_FILE_PATH} = @file_path;";
        }

        private static string GetQueryAllLockedFileInSandbox()
        {
            return
                $@"SELECT {COL_FILE_PATH}, {COL_DATA} " +
                $@"FROM {TABLE} " +
                $@"WHERE {COL_SANDBOX_ID} = @sandbox_id;";
        }

        /// <summary>
        /// When fileIsNull is true, the statement has no path condition and deletes every row of
        /// the sandbox; RemoveSandbox relies on this by passing a null path.
        /// </summary>
        private static string GetDeleteLockedFile(bool fileIsNull)
        {
            string sql = $@"DELETE FROM {TABLE} WHERE {COL_SANDBOX_ID} = @sandbox_id";

            if (!fileIsNull)
            {
                sql = $@"{sql} AND {COL_FILE_PATH} = @file_path";
            }

            return sql;
        }

        /// <summary>
        /// Returns a delegate rather than running SQL, so CreateTable can run it alone and
        /// UpgradeSchemaFrom0 can run it inside one combined operation.
        /// </summary>
        private static SQLOperator.SqlOperation<object> CreateTableOp()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("CreateTable()");
            }
            return delegate (SQLiteCommand cmd)
            {
                // Creating the table only when it is missing leaves existing rows as they were; a
                // database error surfaces to the caller.
                cmd.CommandText = $@"CREATE TABLE IF NOT EXISTS {TABLE} (" +
                    $@"{COL_ID} INTEGER PRIMARY KEY AUTOINCREMENT, " +
                    $@"{COL_SANDBOX_ID} INTEGER NOT NULL, " +
                    $@"{COL_FILE_PATH} TEXT NOT NULL, " +
                    $@"{COL_DATA} TEXT NOT NULL, " +
                    $@"UNIQUE ({COL_SANDBOX_ID}, {COL_FILE_PATH}));";
                cmd.ExecuteNonQuery();
                return null;   
            };
        }

        /// <summary>
        /// The delegate reports whether ExecuteNonQuery counted exactly one changed row.
        /// </summary>
        private static SQLOperator.SqlOperation<bool> InsertLockedFile(long sandboxId, string renleniaFilePath, LockInfo lockInfo)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"InsertLockedFile( sandboxId = {sandboxId}, renleniaFilePath = {renleniaFilePath}");
            }

            return delegate (SQLiteCommand cmd)
            {
                cmd.CommandText = GetInsertOrReplaceOrIgnore();

                cmd.Parameters.AddWithValue(@"@sandbox_id", sandboxId);
                cmd.Parameters.AddWithValue(@"@file_path", renleniaFilePath);

                // Only the members marked with JsonProperty reach the stored text, because
                // LockInfo opts in to serialization.
                string lockInfoJson = JsonUtils.SerializeObject(lockInfo);
                cmd.Parameters.AddWithValue(@"@data", lockInfoJson);

                return cmd.ExecuteNonQuery() == 1;
            };
        }

        /// <summary>
        /// The operation yields null when no row matches; a matching row whose data is empty fails
        /// the CheckState precondition instead of deserializing.
        /// </summary>
        private static SQLOperator.SqlOperation<LockInfo> GetLockedFile(long sandboxId, string path)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"GetLockedFile( sandboxId = {sandboxId}, path = {path}");
            }

            return delegate (SQLiteCommand cmd)
            {
                cmd.CommandText = GetQueryLockedFile();

                cmd.Parameters.AddWithValue(@"@sandbox_id", sandboxId);
                cmd.Parameters.AddWithValue(@"@file_path", path);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // At most one row can match, because the table is unique on sandbox and path,
                    // so only the first read matters.
                    if (!reader.Read())
                    {
                        return null;
                    }

                    var lockInfoJson = reader.GetString(0);
                    Preconditions.CheckState(!string.IsNullOrEmpty(lockInfoJson));
                    return JsonUtils.DeserializeObject<LockInfo>(lockInfoJson);
                }
            };
        }

        /// <summary>
        /// Builds a map from each stored path to its LockInfo for the given sandbox; a sandbox with
        /// no rows yields an empty dictionary, not null.
        /// </summary>
        internal static SQLOperator.SqlOperation<Dictionary<string, LockInfo>> CreateGetAllFilesOperation(
            NSSandbox sandbox
            )
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"GetLockedFile( sandboxId = {sandbox}");
            }

            return delegate (SQLiteCommand cmd)
            {
                cmd.CommandText = GetQueryAllLockedFileInSandbox();

                cmd.Parameters.AddWithValue(@"@sandbox_id", sandbox.ID);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    var result = new Dictionary<string, LockInfo>();

                    while (reader.Read())
                    {
                        var path = reader.GetString(0);
                        var lockInfoJson = reader.GetString(1);
                        Preconditions.CheckState(!string.IsNullOrEmpty(lockInfoJson));
                        // Dictionary.Add throws on a duplicate key, but the UNIQUE constraint
                        // allows each path only once per sandbox.
                        result.Add(path, JsonUtils.DeserializeObject<LockInfo>(lockInfoJson));
                    }

                    return result;
                }
            };
        }

        private static SQLOperator.SqlOperation<object> DeleteLockedFile(long sandboxId, string renleniaFilePath)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"RemoveFile( sandbox_id = {sandboxId}, path = {renleniaFilePath} )");
            }

            return delegate (SQLiteCommand cmd)
            {
                cmd.CommandText = GetDeleteLockedFile(renleniaFilePath == null);
                cmd.Parameters.AddWithValue(@"@sandbox_id", sandboxId);

                // The path parameter is bound only when the SQL text contains it, matching
                // GetDeleteLockedFile(renleniaFilePath == null).
                if (renleniaFilePath != null)
                {
                    cmd.Parameters.AddWithValue(@"@file_path", renleniaFilePath);
                }

                cmd.ExecuteNonQuery();
                return null;
            };
        }

        /// <summary>
        /// Running this again is harmless because of IF NOT EXISTS, but it does not record a schema
        /// version; SetSchemaVersion does that separately.
        /// </summary>
        internal static void CreateTable()
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(CreateTableOp(), false);
        }

        /// <summary>
        /// The row key is the sandbox ID plus the string from ToRenleniaPath; GetFile and
        /// RemoveFile derive the same key, so a lock added here is found only through the same
        /// conversion.
        /// </summary>
        public static void AddFile(RenleniaPath nsPath, LockInfo result)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(
                InsertLockedFile(nsPath.Sandbox.ID, nsPath.ToRenleniaPath(), result),
                false
                );
        }

        public static LockInfo GetFile(RenleniaPath nsPath)
        {
            return RenleniaDb.Instance.ExecuteSQLReader(GetLockedFile(nsPath.Sandbox.ID, nsPath.ToRenleniaPath()), false);
        }

        public static void RemoveFile(RenleniaPath nsPath)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(DeleteLockedFile(nsPath.Sandbox.ID, nsPath.ToRenleniaPath()), false);
        }

        /// <summary>
        /// A null path makes GetDeleteLockedFile drop the path condition and makes DeleteLockedFile
        /// skip binding the path, so every lock of the sandbox is removed.
        /// </summary>
        public static void RemoveSandbox(long sandboxId)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(DeleteLockedFile(sandboxId, null), false);
        }

        public static Dictionary<string, LockInfo> GetAllFile(NSSandbox sandbox)
        {
            return RenleniaDb.Instance.ExecuteSQLReader(CreateGetAllFilesOperation(sandbox), false);
        }

        /// <summary>
        /// Writes the current version number without touching the table itself.
        /// </summary>
        internal static void SetSchemaVersion()
        {
            PropertyDAO.Save<string>(RenleniaDb.Instance, PropertyDAO.RENLENIA_DB_PROPERTY_KEY, StringTable.DecodeString(161075), CURRENT_SCHEMA_VERSION.ToString());
        }

        public static bool ShouldUpgradeSchema()
        {
            // A missing property reads as the default 0, so a fresh database counts as needing an
            // upgrade; a stored "1" gives 1 < 1, which is false.
            return PropertyDAO.GetInt(RenleniaDb.Instance, PropertyDAO.RENLENIA_DB_PROPERTY_KEY, StringTable.DecodeString(161075), 0) < CURRENT_SCHEMA_VERSION;
        }

        public static void UpgradeSchema()
        {
            int currentVersion = PropertyDAO.GetInt(RenleniaDb.Instance, PropertyDAO.RENLENIA_DB_PROPERTY_KEY, StringTable.DecodeString(161075), 0);
            if (currentVersion == CURRENT_SCHEMA_VERSION)
            {
                return;
            }

            // Only version 0 has an upgrade path; any other value that differs from the current
            // one leaves the schema as it is.
            if (currentVersion == 0)
            {
                UpgradeSchemaFrom0();
            }
        }

        private static void UpgradeSchemaFrom0()
        {
            logger.Info("UpgradeSchemaFrom0 invoked");
            // Table creation and saving the version run on the same command in one
            // ExecuteSQLNonQuery call, so the version is written only after CREATE TABLE has run
            // in that same operation.
            RenleniaDb.Instance.ExecuteSQLNonQuery<object>(delegate (SQLiteCommand cmd)
            {
                CreateTableOp().Invoke(cmd);
                PropertyDAO.SaveOp(PropertyDAO.RENLENIA_DB_PROPERTY_KEY, new Property(StringTable.DecodeString(161075), CURRENT_SCHEMA_VERSION.ToString())).Invoke(cmd);
                return null;
            }, false);
        }
    }

    /// <summary>
    /// With opt-in serialization, only the JsonProperty members are written. Their JSON names match
    /// the constructor parameters, which the JsonConstructor uses to fill the readonly fields on
    /// read.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LockInfo
    {
        [JsonProperty("userName")]
        public readonly string UserName;
        [JsonProperty("nickName")]
        public readonly string NickName;
        /// <summary>
        /// Seconds since the Unix epoch, converted to local time when compared or printed.
        /// </summary>
        [JsonProperty("lockedTime")]
        public readonly long LockedTime;
        [JsonProperty("machineName")]
        public readonly string MachineName;
        /// <summary>
        /// Used to order lock operations; IsBefore and IsAfter compare strictly, so an equal stamp
        /// is neither before nor after.
        /// </summary>
        [JsonProperty("opOrderStamp")]
        public readonly long OpOrderStamp;

        [JsonConstructor]
        public LockInfo(
            [param:Obfuscation(Exclude = true)]
            string userName,
            [param:Obfuscation(Exclude = true)]
            string nickName,
            [param:Obfuscation(Exclude = true)]
            long lockedTime,
            [param:Obfuscation(Exclude = true)]
            string machineName,
            [param: Obfuscation(Exclude = true)]
            long opOrderStamp)
        {
            UserName = userName;
            NickName = nickName;
            LockedTime = lockedTime;
            MachineName = machineName;
            OpOrderStamp = opOrderStamp;
        }

        /// <summary>
        /// Accepts only a bean whose isLocked flag is set; CheckArgument rejects the rest.
        /// </summary>
        public static LockInfo FromAuxInfo(AuxInfoBean bean)
        {
            Preconditions.CheckArgument(bean.isLocked);
            return new LockInfo(
                bean.userName,
                bean.nickName,
                bean.lockedTime,
                bean.machineName,
                bean.opOrderStamp
                );
        }

        /// <summary>
        /// TimeSpan.Days truncates, so a lock 6 days 23 hours old gives 6 and false, while exactly
        /// 7 days gives true. A locked time later than now gives a negative count and false.
        /// </summary>
        public bool IsLockedMoreThanSevenDays(DateTime now)
        {
            var days = (now - GetLockedTimeAsDateTime()).Days;
            return days >= 7;
        }

        private DateTime GetLockedTimeAsDateTime()
        {
            return DateTimeUtils.UnixEpochSecondsToLocalTime(LockedTime);
        }

        public bool IsBefore(long opOrderStamp)
        {
            return OpOrderStamp < opOrderStamp;
        }

        public bool IsAfter(long opOrderStamp)
        {
            return OpOrderStamp > opOrderStamp;
        }

        /// <summary>
        /// Equal only when all five fields match; NickName goes through the static string.Equals,
        /// so two null nicknames count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            var other = obj as LockInfo;
            if (other != null)
            {
                return other.LockedTime == this.LockedTime
                    && other.MachineName.Equals(this.MachineName)
                    && string.Equals(other.NickName, this.NickName)
                    && other.UserName.Equals(this.UserName)
                    && other.OpOrderStamp.Equals(this.OpOrderStamp);
            }

            return false;
        }

        /// <summary>
        /// Mixes the same five fields Equals compares, multiplying by 31 at each step, so equal
        /// locks hash alike. The long LockedTime is folded by XOR-ing its high and low halves; for
        /// example, 0x100000002 ^ 0x1 = 0x100000003, which casts to 3.
        /// </summary>
        public override int GetHashCode()
        {
            int result = UserName.GetHashCode();
            result = 31 * result + (NickName == null ? 0 : NickName.GetHashCode());
            result = 31 * result + (int)(LockedTime ^ (LockedTime >> 32));
            result = 31 * result + MachineName.GetHashCode();
            result = 31 * result + OpOrderStamp.GetHashCode();

            return result;
        }

        /// <summary>
        /// The lock time is shown as local time of day only, through ToLongTimeString, so the date
        /// is not included.
        /// </summary>
        public override string ToString()
        {
            return "LockInfo {" +
                    "userName=" + UserName + ", " +
                    "nickName=" + NickName + ", " +
                    "lockedTime=" + DateTimeUtils.UnixEpochSecondsToLocalTime(LockedTime).ToLongTimeString() + ", " +
                    string.Format("machineName={0}, opOrderStamp={1}", MachineName, OpOrderStamp);
        }
    }
}
