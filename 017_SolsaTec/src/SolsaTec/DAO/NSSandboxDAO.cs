/*
 * Maps each sandbox to a pair of SQLite tables, a config table and an object table, whose names
 * share one suffix computed by MD5 from the sandbox ID and local path. Each Create...Op method
 * returns a SqlOperation that takes a command, so callers can run several on one command. The
 * public methods hand those operations to the shared RenleniaDb instance. A sandbox is found again
 * only through the "sandbox" JSON property in its config table, and its path permissions sit in
 * the "caps" property. Because the suffix depends on the path, moving a sandbox means renaming
 * both tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolsaTec.Common;
using log4net;
using System.Security.Cryptography;
using Renlenia.Common.Exceptions;
using System.Data.SQLite;
using SyvoNor.Utils;
using log4net.Util;
using static Renlenia.Common.DAO.SQLOperator;
using Renlenia.Common.DAO;
using System.Data.Common;

namespace SolsaTec.DAO
{
    public class NSSandboxDAO
    {
        /// <summary>
        /// Object table names are this prefix plus the hash suffix, for example "sndobject"
        /// followed by hex digits.
        /// </summary>
        private const String SANDBOX_OBJECT_TABLE_PREFIX = "sndobject";
        /// <summary>
        /// Sandbox discovery lists every table whose name starts with this prefix, so no other
        /// table should use it.
        /// </summary>
        private const String SANDBOX_CONFIG_TABLE_PREFIX = "sndconfig";
        protected const String PARAM_TABLE_PREFIX = "@tableprefix";

        private static ILog logger = LogManager.GetLogger(typeof(NSSandboxDAO));

        /// <summary>
        /// Holds the two table names derived from one suffix, so callers compute the hash once and
        /// get both names.
        /// </summary>
        public class TableNamePair
        {
            private String configTableName;
            private String objectTableName;

            public TableNamePair(String configTableName, String objectTableName)
            {
                this.configTableName = configTableName;
                this.objectTableName = objectTableName;
            }

            public string ConfigTableName
            {
                get { return configTableName; }
            }

            public string ObjectTableName
            {
                get { return objectTableName; }
            }
        }

        /// <summary>
        /// Hashes the ID as big-endian bytes, then the UTF-8 path, in that order. The same ID with
        /// a different path gives a different suffix, and so a different pair of tables.
        /// </summary>
        private static String GetSandboxTableHash(NSSandbox sandbox)
        {
            HashAlgorithm md = new Rdiff.MD5Managed();
            var idBytes = BinaryNumberUtils.ToBigEndianBytes(sandbox.ID);
            md.TransformBlock(idBytes, 0, idBytes.Length, null, 0);
            var bytes = StringUtils.StringToUTF8Bytes(sandbox.LocalAbsPath);
            var result = md.TransformFinalBlock(bytes, 0, bytes.Length);
            var raw = md.Hash;
            StringBuilder hash = new StringBuilder(raw.Length * 2);
            foreach (var b in raw)
            {
                // Each byte is written in hex without zero padding, so 0x05 gives "5" and 0xab
                // gives "ab". The suffix can therefore be shorter than 32 characters.
                hash.Append(Convert.ToString(b, 16));
            }
            return hash.ToString();
        }

        /// <summary>
        /// 获取指定沙盒中的文件数
        /// </summary>
        public static long GetSandboxObjectsCount(NSSandbox sandbox)
        {
            return RenleniaDb.Instance.ExecuteSQLReader(CreateObjectCountOp(sandbox));
        }

        /// <summary>
        /// Counts every row in the sandbox's object table, whatever its status column holds.
        /// </summary>
        internal static SqlOperation<long> CreateObjectCountOp(NSSandbox sandbox)
        {
            return new SqlOperation<long>((cmd) =>
            {
                long count = 0;
                cmd.CommandText = $"SELECT COUNT(*) FROM {GetObjectTableName(sandbox)}";
                using (var dr = cmd.ExecuteReader())
                {
                    // COUNT(*) always yields one row; the 0 default is used only if no row is
                    // read.
                    if (dr.Read())
                    {
                        count = dr.GetInt64(0);
                    }
                }
                return count;
            });
        }

        /// <summary>
        /// 动态生成沙盒配置表名
        /// </summary>
        public static String GetConfigTableName(String tableSuffix)
        {
            return SANDBOX_CONFIG_TABLE_PREFIX + tableSuffix;
        }

        public static string GetObjectTableName(string tableSuffix)
        {
            return SANDBOX_OBJECT_TABLE_PREFIX + tableSuffix;
        }

        public static string GetObjectTableName(NSSandbox sandbox)
        {
            return GetObjectTableName(GetSandboxTableHash(sandbox));
        }

        public static string GetConfigTableName(Common.NSSandbox sandbox)
        {
            return GetConfigTableName(GetSandboxTableHash(sandbox));
        }

        /// <summary>
        /// 动态生成沙盒对象表名
        /// </summary>
        public static TableNamePair GetTableName(NSSandbox sandbox)
        {
            // Hashes once and builds both names from the same suffix, instead of hashing twice
            // through the two single-name overloads.
            var tableSuffix = GetSandboxTableHash(sandbox);
            var configTable = GetConfigTableName(tableSuffix);
            var objectTable = GetObjectTableName(tableSuffix);
            return new TableNamePair(configTable, objectTable);
        }

        internal static SqlOperation<List<NSSandbox>> CreateReadAllSandboxesOp()
        {
            return new Renlenia.Common.DAO.SQLOperator.SqlOperation<List<NSSandbox>>((cmd) =>
            {
                List<String> tableSuffixs = new List<String>();
                // The prefix is bound as a parameter and '%' is appended in SQL, so the query
                // matches every config table name starting with the prefix.
                cmd.CommandText = $@"SELECT name FROM sqlite_master WHERE type='table' AND name LIKE {PARAM_TABLE_PREFIX} || '%'";
                String orNameLike = SANDBOX_CONFIG_TABLE_PREFIX.Replace("%", "\\%").Replace("_", "\\_");
                orNameLike += "%";
                cmd.Parameters.AddWithValue("orname", orNameLike);
                SQLiteParameter tableprefix = cmd.Parameters.AddWithValue(PARAM_TABLE_PREFIX, SANDBOX_CONFIG_TABLE_PREFIX);
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        String name = dr.GetString(0);
                        // Stores the whole table name, not just the suffix, because PropertyDAO
                        // reads the "sandbox" property straight from that table.
                        tableSuffixs.Add(name);
                    }
                }
                List<NSSandbox> allSandboxConfigs = new List<NSSandbox>();
                foreach (var s in tableSuffixs)
                {
                    // Runs the property read on the same command, inside the same operation, after
                    // the reader above has been disposed.
                    var value = PropertyDAO.GetOp(s, "sandbox").Invoke(cmd);
                    if (value == null)
                    {
                        // A config table without a "sandbox" property stops the whole listing, so
                        // one incomplete sandbox makes every listing fail.
                        throw new PropertyNotSetException("ErrorMessage：" + ((s != null) ? "表后缀为 " + s : null));
                    }
                    // The returned list holds the stored JSON contents, not values recomputed from
                    // the table name.
                    var sandbox = NSSandbox.FromJson(value.Value);
                    var tableName = NSSandboxDAO.GetConfigTableName(sandbox);
                    allSandboxConfigs.Add(sandbox);
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("SandboxList =" + allSandboxConfigs?.ToString());
                }
                return allSandboxConfigs;
            });
        }

        /// <summary>
        /// 读取所有沙盒配置
        /// </summary>
        public static List<Common.NSSandbox> ReadAllSandboxes()
        {
            return RenleniaDb.Instance.ExecuteSQLReader(CreateReadAllSandboxesOp());
        }

        /// <summary>
        /// This opens its own connection to the given database file instead of using the shared
        /// RenleniaDb instance, and runs the same read-all operation on it.
        /// </summary>
        public static List<Common.NSSandbox> ReadAllSandboxesFromDb(String renleniaDbPath)
        {
            // Uses a throwaway connection that is disposed on return, so a database file other
            // than the shared one can be read.
            using (var conn = new SQLiteConnection("Data Source=" + renleniaDbPath + ";Foreign Keys=1;Pooling=True"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(conn))
                {
                    return CreateReadAllSandboxesOp()(cmd);
                }
            }
        }

        internal static SqlOperation<object> CreateInitSandboxOp(NSSandbox sandbox, List<CapsOnPathBean> perms)
        {
            // Checked when the operation is built, so an empty or null permission list throws
            // before any SQL runs.
            Preconditions.CheckArgument(perms != null && perms.Count > 0);
            return new SqlOperation<object>(cmd =>
            {
                foreach (var box in CreateReadAllSandboxesOp()(cmd))
                {
                    // Every existing sandbox is checked before any table is created, so a conflict
                    // leaves nothing new behind from this operation.
                    if (box.ID == sandbox.ID)
                    {
                        throw new FatalException("检测到存储空间重复, 现存存储空间：" + sandbox + "存储空间ID：" + (box != null ? box.ToString() : null));
                    }
                    // Nesting is checked in both directions, so the new path may be neither inside
                    // nor around an existing sandbox path.
                    if (DirectoryUtils.IsDescendant(box.LocalAbsPath, sandbox.LocalAbsPath, true) || DirectoryUtils.IsDescendant(sandbox.LocalAbsPath, box.LocalAbsPath, true))
                    {
                        throw new FatalException("检测到存储空间重叠, 现存存储空间位置：" + sandbox + "现存存储空间位置：" + (box != null ? box.ToString() : null));
                    }
                }
                // The "sandbox" property must be saved, because sandbox listing reads it; without
                // it, later listings throw PropertyNotSetException.
                var tableNames = GetTableName(sandbox);
                PropertyDAO.CreateTableOp(tableNames.ConfigTableName).Invoke(cmd);
                PropertyDAO.SaveOp(tableNames.ConfigTableName,
                        new Property("sandbox", sandbox.ToJson())).Invoke(cmd);
                PropertyDAO.SaveOp(tableNames.ConfigTableName,
                        new Property("caps", JsonUtils.SerializeObject(perms))).Invoke(cmd);
                // The object table is created after the config entries, and then the latest schema
                // version is recorded.
                RenleniaObjectDAO.CreateObjectTableOp(tableNames.ObjectTableName).Invoke(cmd);
                RenleniaObjectDAO.SaveLatestSchemaVersionOp().Invoke(cmd);
                return null;
            });
        }

        /// <summary>
        /// 依次检测各个沙盒是否重叠
        /// </summary>
        /// <param name="perms">具体权限信息</param>
        public static void InitSandbox(NSSandbox sandbox, List<CapsOnPathBean> perms)
        {
            RenleniaDb.Instance
                .ExecuteSQLNonQuery(CreateInitSandboxOp(sandbox, perms));
        }

        internal static SqlOperation<object> CreateRemoveSandboxOp(NSSandbox sandbox)
        {
            // Logged when the operation is built, not when it runs.
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Remove sandbox: " + sandbox?.ToString());
            }
            return new SqlOperation<object>((cmd) =>
            {
                TableNamePair nameofTable = GetTableName(sandbox);
                // IF EXISTS lets removal go ahead when one or both tables are already gone.
                cmd.CommandText = $"DROP TABLE IF EXISTS {nameofTable.ConfigTableName}";
                int count = cmd.ExecuteNonQuery();
                cmd.CommandText = $"DROP TABLE IF EXISTS {nameofTable.ObjectTableName}";
                count = cmd.ExecuteNonQuery();
                // Rows for this sandbox ID are also removed from the on-demand population data,
                // using SQL that OnDemandPopulationDAO builds.
                cmd.CommandText = OnDemandPopulationDAO.BuildDeleteBySandboxIdSql(sandbox.ID);
                count = cmd.ExecuteNonQuery();
                return null;
            });
        }

        /// <summary>
        /// 删除沙盒数据
        /// </summary>
        public static void RemoveSandbox(Common.NSSandbox sandbox)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(CreateRemoveSandboxOp(sandbox));
        }

        public static List<Common.CapsOnPathBean> GetPathPerms(Common.NSSandbox sandbox)
        {
            // A missing "caps" property gives an empty list instead of an error.
            var value = PropertyDAO.Get(RenleniaDb.Instance, GetConfigTableName(sandbox), "caps");
            if (value == null)
            {
                return new List<CapsOnPathBean>();
            }
            return JsonUtils.DeserializeObject<List<CapsOnPathBean>>(value.Value);
        }


        public static void PutPathPerms(Common.NSSandbox sandbox, List<Common.CapsOnPathBean> bean)
        {
            // Replaces the whole stored permission list with the serialized argument.
            PropertyDAO.Save(RenleniaDb.Instance, GetConfigTableName(sandbox), "caps",
                JsonUtils.SerializeObject(bean)
            );
        }

        /// <summary>The older home-migration dialog's name for <see cref="MigrateSandboxPath"/>.</summary>
        public static void MigrateHome(NSSandbox oldSandbox, String newHome)
        {
            MigrateSandboxPath(oldSandbox, newHome);
        }

        public static void MigrateSandboxPath(NSSandbox oldSandbox, String newHome)
        {
            var sql = new SqlOperation<object>((cmd) =>
            {
                // Keeps the ID and Magic and changes only the path. The table hash covers the ID
                // and path, so the new sandbox gets a new suffix.
                NSSandbox newSandbox = new NSSandbox(
                        oldSandbox.ID,
                        oldSandbox.Magic,
                        newHome,
                        false);
                TableNamePair oldNameofTable = GetTableName(oldSandbox);
                TableNamePair nameofTable = GetTableName(newSandbox);
                // Both tables are renamed, so the object rows keep their data under the new hashed
                // names.
                cmd.CommandText = $"ALTER TABLE {oldNameofTable.ConfigTableName} RENAME TO {nameofTable.ConfigTableName}";
                int count = cmd.ExecuteNonQuery();
                cmd.CommandText = $"ALTER TABLE {oldNameofTable.ObjectTableName} RENAME TO {nameofTable.ObjectTableName}";
                count = cmd.ExecuteNonQuery();
                // The stored JSON is rewritten after the rename, so listings report the new path
                // and hash to the same table names again.
                PropertyDAO.SaveOp(nameofTable.ConfigTableName,
                        new Property("sandbox", newSandbox.ToJson())).Invoke(cmd);
                return null;
            });
            RenleniaDb.Instance.ExecuteSQLNonQuery(sql);
        }

        private static SqlOperation<bool> CreateCollationStateOp(NSSandbox sandbox)
        {
            return new SqlOperation<bool>(cmd =>
            {
                var tableName = GetTableName(sandbox).ObjectTableName;
                cmd.CommandText = @"SELECT sql FROM sqlite_master WHERE tbl_name=@tableName AND type='table'";
                cmd.Parameters.AddWithValue("@tableName", tableName);
                // If the object table does not exist, no row is read and the empty string makes
                // the result false.
                var sqlStatement = string.Empty;
                using (var dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        sqlStatement = dr.GetString(0);
                    }
                }
                // Checks for the collation name anywhere in the stored CREATE TABLE text.
                return sqlStatement.Contains("UTF8UNICODENOCASE");
            });
        }

        public static bool IsUnicodeNoCaseCollationEnabled(NSSandbox sandbox)
        {
            return RenleniaDb.Instance.ExecuteSQLReader(CreateCollationStateOp(sandbox));
        }

        /// <summary>
        /// 使用UNICODENOCASE替代原collation的NAME_COLLATION_NO_CASE
        /// 为最终支持Unicde做出铺垫。。
        /// </summary>
        /// <param name="sandbox"></param>
        public static void MigrateSandboxObjectTableToUnicodeNoCaseCollation(NSSandbox sandbox)
        {
            // The flag is set and both databases are restarted before the migration runs, because
            // the migration operation demands the flag through CheckState.
            if (!NsConfig.Instance.SqliteUnicodeNoCaseCollation)
            {
                NsConfig.Instance.SqliteUnicodeNoCaseCollation = true;
                logger.Info($@"Plan to reset db because of case-sensitive issue.");
                RenleniaDb.Instance.Restart(true);
                EventDb.Instance.Restart(true);
            }
            var objectTableName = GetTableName(sandbox).ObjectTableName;
            RenleniaDb.Instance.ExecuteSQLNonQuery(CreateCollationMigrationOp(objectTableName));
        }

        private static SqlOperation<object> CreateCollationMigrationOp(string objectTableName)
        {
            return new SqlOperation<object>(cmd =>
            {
                // Throws if the flag is off, which stops the table copy from starting.
                Preconditions.CheckState(NsConfig.Instance.SqliteUnicodeNoCaseCollation);
                // The temp table is built by the same CreateObjectTableOp used for new sandboxes,
                // so the copy gets the current table definition.
                var tempTableName = objectTableName + "_temp";
                RenleniaObjectDAO.CreateObjectTableOp(tempTableName).Invoke(cmd);
                // Only rows whose status is not 'delete' are used as rows to keep.
                cmd.CommandText = "SELECT file_id, file_relative_path_on_device, file_name_on_device"
                                    + $" FROM {objectTableName} WHERE status <> 'delete';";
                var objs = new List<Tuple<long, String, string>>();
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        objs.Add(new Tuple<long, string, string>(dr.GetInt64(0), dr.GetString(1), dr.GetString(2)));
                    }
                }
                //删除错误数据
                foreach (var obj in objs)
                {
                    var fileId = obj.Item1;
                    var relPathOnDevice = obj.Item2;
                    var nameOnDevice = obj.Item3;
                    // Removes other rows with the same path and name as this row, using the
                    // table's own comparison, but only while this row still exists. For example,
                    // if rows 1 "a/B" and 2 "a/b" compare equal, the pass for row 1 deletes row 2.
                    // The pass for row 2 then finds no row 2, so row 1 survives. The delete itself
                    // does not filter on status.
                    cmd.CommandText = $@"DELETE FROM {objectTableName} WHERE
                                             file_relative_path_on_device == @relPathOnDevice
                                            AND file_name_on_device == @nameOnDevice
                                            AND file_id <> @fileId
                                            AND EXISTS (SELECT 1 FROM {objectTableName} WHERE file_id = @fileId);";
                    cmd.Parameters.AddWithValue("@relPathOnDevice", relPathOnDevice);
                    cmd.Parameters.AddWithValue("@nameOnDevice", nameOnDevice);
                    cmd.Parameters.AddWithValue("@fileId", fileId);
                    var count = cmd.ExecuteNonQuery();
                    if (count > 0)
                    {
                        logger.Warn($"Deleted {count} object(s) due to pre-existed with case-insensitive " +
                                  $"(now: case-sensitive) path: " +
                                  $"'{objectTableName}', file_id={fileId}, remains '{relPathOnDevice}', '{nameOnDevice}'");
                    }
                    // AddWithValue appends to the collection, so the parameters are cleared each
                    // pass to keep the same names from piling up.
                    cmd.Parameters.Clear();
                }
                // SELECT * copies by column position, so the temp table's columns must be in the
                // same order as the old table's.
                cmd.CommandText = $"INSERT INTO {tempTableName} SELECT * FROM {objectTableName};";
                cmd.ExecuteNonQuery();
                cmd.CommandText = $"DROP TABLE {objectTableName};";
                var count2 = cmd.ExecuteNonQuery();
                // The original name is restored, so the table names stored through the sandbox's
                // hash still resolve after the migration.
                cmd.CommandText = $"ALTER TABLE {tempTableName} RENAME TO {objectTableName}";
                var count3 = cmd.ExecuteNonQuery();
                return null;
            });
        }
    }
}
