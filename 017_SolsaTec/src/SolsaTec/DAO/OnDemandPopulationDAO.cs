using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Placeholder.PlaceholderProviders;
using static Renlenia.Common.DAO.SQLOperator;

namespace SolsaTec.DAO
{
    /// <summary>
    /// Server entries that wait to be filled into an on-demand folder, kept in RenleniaDb. The row id
    /// is the placeholder's file id, so a placeholder can be traced back to its entry (GetByRowId).
    /// A row leaves the table when its entry has been filled (DeleteByRenleniaPath), when its sync
    /// folder goes (BuildDeleteBySandboxIdSql) or when the table is truncated as a whole.
    /// </summary>
    public static class OnDemandPopulationDAO
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(OnDemandPopulationDAO));

        private const string TABLE_NAME = "on_demand_population";
        private const string COLUMN_ROW_ID = "id";
        private const string COLUMN_SANDBOX_ID = "sandbox_id";
        private const string COLUMN_SANDBOX_MAGIC = "sandbox_magic";
        private const string COLUMN_DIR_PATH = "dir_path";
        private const string COLUMN_PATH = "path";
        private const string COLUMN_DATA = "data";

        private const string SCHEMA_VERSION_KEY = Property.PROPERTY_KEY_ON_DEMAND_POPULATION_DAO_SCHAME_VERSION;
        private const int CURRENT_SCHEMA_VERSION = 1;

        public static void CreateTable()
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" +
                                  COLUMN_ROW_ID + " INTEGER PRIMARY KEY AUTOINCREMENT," +
                                  COLUMN_SANDBOX_ID + " INTEGER NOT NULL," +
                                  COLUMN_SANDBOX_MAGIC + " INTEGER NOT NULL," +
                                  COLUMN_DIR_PATH + " TEXT NOT NULL," +
                                  COLUMN_PATH + " TEXT NOT NULL," +
                                  COLUMN_DATA + " TEXT NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX IF NOT EXISTS idx_odp_path ON " + TABLE_NAME +
                                  " (" + COLUMN_SANDBOX_ID + "," + COLUMN_DIR_PATH + ");";
                cmd.ExecuteNonQuery();
                return null;
            }, false);
        }

        public static void SaveLatestSchemaVersion()
        {
            PropertyDAO.Save(RenleniaDb.Instance, PropertyDAO.PROPERTY_KEY_INTERNAL, SCHEMA_VERSION_KEY, CURRENT_SCHEMA_VERSION);
        }

        public static bool ShouldUpgradeSchema()
        {
            return PropertyDAO.GetInt(RenleniaDb.Instance, PropertyDAO.PROPERTY_KEY_INTERNAL, SCHEMA_VERSION_KEY, 0) < CURRENT_SCHEMA_VERSION;
        }

        /// <summary>
        /// Version 1 is the first schema: a data file from before it gets the table.
        /// </summary>
        public static void UpgradeSchema()
        {
            CreateTable();
            SaveLatestSchemaVersion();
        }

        /// <summary>
        /// The waiting entries of one sync folder, one command per folder to fill.
        /// </summary>
        public static List<DownstreamDirPopulatedCommand> GetBySandbox(NSSandbox sandbox)
        {
            var rows = RenleniaDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT " + COLUMN_ROW_ID + "," + COLUMN_DIR_PATH + "," + COLUMN_DATA + " FROM " + TABLE_NAME +
                                  " WHERE " + COLUMN_SANDBOX_ID + "=@sandbox_id ORDER BY " + COLUMN_ROW_ID;
                cmd.Parameters.AddWithValue("@sandbox_id", sandbox.ID);
                var result = new List<(long, string, string)>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add((reader.GetInt64(0), reader.GetString(1), reader.GetString(2)));
                    }
                }
                return result;
            }, true);
            return rows.GroupBy(row => row.Item2)
                .Select(group => new DownstreamDirPopulatedCommand(
                    RenleniaPath.FromRenleniaPath(sandbox, group.Key),
                    group.Select(row => new CloudFilePopulateEntry(row.Item1,
                            new ServerAppCommand(sandbox, JsonConvert.DeserializeObject<ServerAppCommand.EntityBean>(row.Item3))))
                        .ToList()))
                .ToList();
        }

        /// <summary>
        /// Records a server entry that waits to be filled into its folder; the new row id is the file
        /// id its placeholder is created with.
        /// </summary>
        public static long Insert(RenleniaPath dirPath, DownstreamObjectEntityBean bean)
        {
            return RenleniaDb.Instance.ExecuteSQLNonQuery(cmd =>
            {
                cmd.CommandText = "INSERT INTO " + TABLE_NAME + " (" + COLUMN_SANDBOX_ID + "," + COLUMN_SANDBOX_MAGIC + "," +
                                  COLUMN_DIR_PATH + "," + COLUMN_PATH + "," + COLUMN_DATA +
                                  ") VALUES (@sandbox_id,@sandbox_magic,@dir_path,@path,@data); SELECT last_insert_rowid();";
                cmd.Parameters.AddWithValue("@sandbox_id", dirPath.Sandbox.ID);
                cmd.Parameters.AddWithValue("@sandbox_magic", dirPath.Sandbox.Magic);
                cmd.Parameters.AddWithValue("@dir_path", dirPath.ToRenleniaPath());
                cmd.Parameters.AddWithValue("@path", bean.path);
                cmd.Parameters.AddWithValue("@data", JsonConvert.SerializeObject(bean));
                return (long)cmd.ExecuteScalar();
            }, false);
        }

        /// <summary>
        /// The sync folder and entry behind a placeholder's file id; both null if there is no such row.
        /// </summary>
        public static (SandboxIdentifier, DownstreamObjectEntityBean) GetByRowId(long rowId)
        {
            return RenleniaDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT " + COLUMN_SANDBOX_ID + "," + COLUMN_SANDBOX_MAGIC + "," + COLUMN_DATA + " FROM " +
                                  TABLE_NAME + " WHERE " + COLUMN_ROW_ID + "=@row_id";
                cmd.Parameters.AddWithValue("@row_id", rowId);
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return ((SandboxIdentifier)null, (DownstreamObjectEntityBean)null);
                    }
                    return (new SandboxIdentifier(reader.GetInt64(0), reader.GetInt64(1)),
                        (DownstreamObjectEntityBean)JsonConvert.DeserializeObject<ServerAppCommand.EntityBean>(reader.GetString(2)));
                }
            }, true);
        }

        /// <summary>
        /// True if an entry below the folder still waits to be filled.
        /// </summary>
        public static bool HasPopulatingSubObjects(RenleniaPath dirPath)
        {
            string prefix = dirPath.IsRoot ? RenleniaPath.RENLENIA_ROOT_PATH : dirPath.ToRenleniaPath() + RenleniaPath.RENLENIA_PATH_SEPERATOR;
            string pattern = prefix.Replace(ESCAPE_VALUE, ESCAPE_REPLACE_ESCAPE_VALUE)
                                 .Replace(WILDCARD_ZERO_OR_MORE, ESCAPE_REPLACE_WILDCARD_ZERO_OR_MORE)
                                 .Replace(WILDCARD_ONE, ESCAPE_REPLACE_WILDCARD_ONE) + WILDCARD_ZERO_OR_MORE;
            return RenleniaDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT EXISTS (SELECT 1 FROM " + TABLE_NAME + " WHERE " + COLUMN_SANDBOX_ID +
                                  "=@sandbox_id AND " + COLUMN_PATH + " LIKE @pattern ESCAPE " + PARAM_ESCAPE + ")";
                cmd.Parameters.AddWithValue("@sandbox_id", dirPath.Sandbox.ID);
                cmd.Parameters.AddWithValue("@pattern", pattern);
                cmd.Parameters.AddWithValue(PARAM_ESCAPE, ESCAPE_VALUE);
                return (long)cmd.ExecuteScalar() != 0;
            }, true);
        }

        public static void DeleteByRenleniaPath(List<RenleniaPath> paths)
        {
            if (paths.Count == 0)
            {
                return;
            }
            RenleniaDb.Instance.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "DELETE FROM " + TABLE_NAME + " WHERE " + COLUMN_SANDBOX_ID + "=@sandbox_id AND " +
                                  COLUMN_PATH + "=@path";
                foreach (var path in paths)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@sandbox_id", path.Sandbox.ID);
                    cmd.Parameters.AddWithValue("@path", path.ToRenleniaPath());
                    cmd.ExecuteNonQuery();
                }
                return null;
            }, false);
        }

        /// <summary>
        /// Statement run by NSSandboxDAO inside its own operation when a sync folder is removed. The
        /// id is a number, written into the text as such.
        /// </summary>
        public static string BuildDeleteBySandboxIdSql(long sandboxId)
        {
            return "DELETE FROM " + TABLE_NAME + " WHERE " + COLUMN_SANDBOX_ID + "=" + sandboxId;
        }

        public static long ReadMaxRowId()
        {
            return RenleniaDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT IFNULL(MAX(" + COLUMN_ROW_ID + "),0) FROM " + TABLE_NAME;
                return (long)cmd.ExecuteScalar();
            }, true);
        }

        /// <summary>
        /// Empties the table only if no row was added after the sentinel was read; true if it did.
        /// </summary>
        public static bool TruncateTableIfAllLessThanSentinel(long rowSentinel)
        {
            return RenleniaDb.Instance.ExecuteSQLNonQuery(cmd =>
            {
                cmd.CommandText = "SELECT IFNULL(MAX(" + COLUMN_ROW_ID + "),0) FROM " + TABLE_NAME;
                if ((long)cmd.ExecuteScalar() > rowSentinel)
                {
                    return false;
                }
                cmd.CommandText = "DELETE FROM " + TABLE_NAME;
                int deleted = cmd.ExecuteNonQuery();
                if (LOG.IsDebugEnabled) LOG.Debug("Truncated " + deleted + " on-demand population rows");
                return true;
            }, false);
        }
    }
}
