/*
 * Keeps each sandbox in the SQLite database as its own pair of tables, a config table and an
 * object table, named by a prefix plus a hash of the sandbox ID and local path. The internal
 * methods build SqlOperation lambdas that run on a supplied command, and the public wrappers
 * execute them on the RenleniaDb singleton. Operations can nest on one command: InitSandboxOp
 * first runs SelectAllSandboxesOp to reject conflicts. Listing finds config tables by name prefix
 * and rebuilds each sandbox from the JSON saved in it, so creation must save that JSON and
 * migration must rewrite it after renaming the tables. Path permissions live in the config table
 * as a serialized list.
 */
using log4net;

using Newtonsoft.Json;

using App.Resources;

using SolsaTec.Common;
using SolsaTec.Shared.DAO;
using SolsaTec.Shared.Exceptions;
using SolsaTec.Shared.SandboxACL;

using SyvoNor.Utils;

using Rdiff;

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Theraot.Core;

namespace SolsaTec.DAO
{
    public class NSSandboxDAO
    {
        /// <summary>
        /// Immutable holder for one sandbox's config and object table names, both built from the
        /// same suffix by GetTableName.
        /// </summary>
        public class TableNamePair
        {
            private string configTableName;
            private string objectTableName;

            public TableNamePair(string configTableName, string objectTableName)
            {
                this.configTableName = configTableName;
                this.objectTableName = objectTableName;
            }

            public string ConfigTableName
            {
                get
                {
                    return configTableName;
                }
            }

            public string ObjectTableName
            {
                get
                {
                    return objectTableName;
                }
            }
        }

        /// <summary>
        /// A table name is one of these prefixes followed by the hash suffix, so config tables can
        /// be found by prefix alone.
        /// </summary>
        private const string TABLE_NAME_PREFIX_OBJECT = "sndobject";
        private const string TABLE_NAME_PREFIX_CONFIG = "sndconfig";
        protected const string PARAM_TABLE_PREFIX = "@tableprefix";

        private static ILog log = LogManager.GetLogger(typeof(NSSandboxDAO));

        /// <summary>
        /// Feeds the big-endian bytes of the ID and then the UTF-8 bytes of the local path into one
        /// hash, so changing either value yields different table names. Each hash byte is appended
        /// as hex without zero padding: 0x0a gives "a" and 0xff gives "ff".
        /// </summary>
        static string GetSandboxTableSuffix(NSSandbox sandbox)
        {
            var md5 = new MD5Managed();
            var idBytes = BinaryNumberUtils.ToBigEndianBytes(sandbox.ID);
            md5.TransformBlock(idBytes, 0, idBytes.Length, null, 0);
            var pathBytes = StringUtils.StringToUTF8Bytes(sandbox.LocalAbsPath);
            md5.TransformFinalBlock(pathBytes, 0, pathBytes.Length);
            var hash = md5.Hash;
            var builder = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(Convert.ToString(hash[i], 16));
            }
            return builder.ToString();
        }

        public static string GetObjectTableName(string tableSuffix)
        {
            return TABLE_NAME_PREFIX_OBJECT + tableSuffix;
        }

        public static string GetConfigTableName(string tableSuffix)
        {
            return TABLE_NAME_PREFIX_CONFIG + tableSuffix;
        }

        public static string GetObjectTableName(NSSandbox sandbox)
        {
            return GetObjectTableName(GetSandboxTableSuffix(sandbox));
        }

        public static string GetConfigTableName(NSSandbox sandbox)
        {
            return GetConfigTableName(GetSandboxTableSuffix(sandbox));
        }

        public static TableNamePair GetTableName(NSSandbox sandbox)
        {
            string s = GetSandboxTableSuffix(sandbox);
            return new TableNamePair(GetConfigTableName(s), GetObjectTableName(s));
        }

        /// <summary>
        /// Returns a deferred operation; nothing touches the database until it is invoked with a
        /// command.
        /// </summary>
        internal static SQLOperator.SqlOperation<List<NSSandbox>> SelectAllSandboxesOp()
        {
            SQLOperator.SqlOperation<List<NSSandbox>> method = (conn) =>
            {
                var tableSt = new List<string>();
                conn.CommandText = PropertyDAO.SQL_SELECT_TABLE_NAME_BY_PREFIX;
                // The config prefix goes through three replacements and one appended string before
                // being bound as PropertyDAO.PARAM_ESCAPED_PREFIX for the name-by-prefix query.
                var prefix = TABLE_NAME_PREFIX_CONFIG.Replace(StringTable.DecodeString(62873), StringTable.DecodeString(62876))
                                                     .Replace(StringTable.DecodeString(62881), StringTable.DecodeString(62884))
                                                     .Replace(StringTable.DecodeString(62889), StringTable.DecodeString(62892));
                prefix += StringTable.DecodeString(62881);
                conn.Parameters.AddWithValue(PropertyDAO.PARAM_ESCAPED_PREFIX, prefix);
                conn.Parameters.AddWithValue(StringTable.DecodeString(62922), StringTable.DecodeString(62873));
                // All table names are collected and the reader disposed before the loop below
                // reuses the same command for property reads.
                using (var reader = conn.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(0);
                        tableSt.Add(tableName);
                    }
                }
                var sandboxes = new List<NSSandbox>();
                foreach (var c in tableSt)
                {
                    var table = c;
                    Property jsonProperty = PropertyDAO.GetOp(table, NSSandbox.EXTRA_KEY_JSON)(conn);
                    // A config table without the sandbox JSON aborts the whole listing rather than
                    // being skipped.
                    if (jsonProperty == null)
                    {
                        throw new PropertyNotSetException(NSSandbox.EXTRA_KEY_JSON + " of table " + table);
                    }
                    var sandbox = NSSandbox.FromJson(jsonProperty.Value);
                    string tableSuffix = GetConfigTableName(sandbox);
                    sandboxes.Add(sandbox);
                }
                if (log.IsDebugEnabled)
                {
                    log.Debug("All sandboxex: " + sandboxes);
                }
                return sandboxes;
            };
            return method;
        }

        public static List<NSSandbox> ReadAllSandboxes()
        {
            return RenleniaDb.Instance.ExecuteSQLReader(SelectAllSandboxesOp(), false);
        }

        /// <summary>
        /// The precondition runs when the operation is built, so a null or empty permission list
        /// fails before any SQL is executed.
        /// </summary>
        internal static SQLOperator.SqlOperation<object> InitSandboxOp(NSSandbox sandbox, List<CapsOnPathBean> perms)
        {
            Preconditions.CheckArgument(perms != null && perms.Count > 0);
            SQLOperator.SqlOperation<object> method = (conn) =>
            {
                // Rejects a sandbox whose ID is already used, or whose path is checked with
                // IsDescendant in both directions against each existing one, so an existing /a
                // blocks a new /a/b and the reverse.
                foreach (NSSandbox others in SelectAllSandboxesOp()(conn))
                {
                    if (others.ID == sandbox.ID)
                    {
                        throw new FatalException("sandbox already exists: " + sandbox?.ToString() + " " + others?.ToString());
                    }

                    if (DirectoryUtils.IsDescendant(others.LocalAbsPath, sandbox.LocalAbsPath, true) ||
                        DirectoryUtils.IsDescendant(sandbox.LocalAbsPath, others.LocalAbsPath, true))
                    {
                        throw new FatalException("nested sandbox is not allowed: " + sandbox?.ToString() + " " + others?.ToString());
                    }
                }
                var tableNames = GetTableName(sandbox);
                var configTableName = tableNames.ConfigTableName;
                var objectTableName = tableNames.ObjectTableName;
                // The config table is created and filled before the object table; the saved JSON
                // is what SelectAllSandboxesOp reads back to list this sandbox.
                var read = PropertyDAO.CreateTableOp(configTableName)(conn);

                var p1 = PropertyDAO.SaveOp(configTableName, new Property(NSSandbox.EXTRA_KEY_JSON, sandbox.ToJson()))(conn);

                var p2 = PropertyDAO.SaveOp(configTableName, new Property(PropertyDAO.EXTRA_KEY_SANDBOX_PERMS,
                                                          JsonUtils.SerializeObject(perms)))(conn);
                var create = RenleniaObjectDAO.CreateObjectTableOp(objectTableName)(conn);
                // Records the object table schema version after the table is created, matching
                // what RenleniaDb.CreateTable does for the shared tables.
                var p3 = RenleniaObjectDAO.SaveLatestSchemaVersionOp()(conn);

                return null;
            };
            return method;
        }

        public static void InitSandbox(NSSandbox sandbox, List<CapsOnPathBean> perms)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery(InitSandboxOp(sandbox, perms), false);
        }

        /// <summary>
        /// The debug log is written when the operation is built, not when it runs.
        /// </summary>
        internal static SQLOperator.SqlOperation<object> RemoveSandboxOp(NSSandbox sandbox)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Removing sandbox: " + sandbox?.ToString());
            }

            SQLOperator.SqlOperation<object> method = (cmd) =>
            {
                var tableNames = GetTableName(sandbox);

                // Drops the config table first, then the object table, both named from the
                // sandbox's ID and current path.
                cmd.CommandText = PropertyDAO.SQL_DROP_TABLE + tableNames.ConfigTableName;

                var result1 = cmd.ExecuteNonQuery();

                cmd.CommandText = PropertyDAO.SQL_DROP_TABLE + tableNames.ObjectTableName;
                cmd.ExecuteNonQuery();

                return null;
            };
            return method;
        }

        public static void RemoveSandbox(NSSandbox sandbox)
        {
            var result = RenleniaDb.Instance.ExecuteSQLNonQuery(RemoveSandboxOp(sandbox), false);
        }

        /// <summary>
        /// Kept only for callers; does nothing.
        /// </summary>
        [Obsolete]
        public static void PutMonoPerm(NSSandbox sandbox, SandboxPermission permission) { }

        /// <summary>
        /// Always answers ALLOW_BOTH regardless of the sandbox.
        /// </summary>
        [Obsolete]
        public static SandboxPermission GetMonoPerm(NSSandbox sandbox) { return SandboxPermission.ALLOW_BOTH; }

        public static List<CapsOnPathBean> GetPathPerms(NSSandbox sandbox)
        {
            // Reads the serialized permission list from this sandbox's config table.
            Property p = PropertyDAO.Get(RenleniaDb.Instance, GetConfigTableName(sandbox), PropertyDAO.EXTRA_KEY_SANDBOX_PERMS);

            // A missing entry yields an empty list, distinct from what InitSandbox stores, since
            // that requires at least one entry.
            if (p == null)
            {
                // Default sandbox permission
                return new List<CapsOnPathBean>();
            }

            return JsonUtils.DeserializeObject<List<CapsOnPathBean>>(p.Value);
        }

        /// <summary>
        /// Overwrites the stored permission list with the given one, serialized as JSON.
        /// </summary>
        public static void PutPathPerms(NSSandbox sandbox, List<CapsOnPathBean> bean)
        {
            PropertyDAO.Save(RenleniaDb.Instance, GetConfigTableName(sandbox), PropertyDAO.EXTRA_KEY_SANDBOX_PERMS, JsonUtils.SerializeObject(bean));
        }

        public static void MigrateSandboxPath(NSSandbox oldSandbox, string newHome)
        {
            SQLOperator.SqlOperation<object> method = (conn) =>
            {
                // The new sandbox keeps the ID and Magic but takes the new path; since the path is
                // hashed, its table suffix differs from the old one.
                var newSandbox = new NSSandbox(oldSandbox.ID, oldSandbox.Magic, newHome);

                var oldNames = GetTableName(oldSandbox);
                var newNames = GetTableName(newSandbox);

                // Both tables are renamed to the names derived from the new path so existing rows
                // stay with the sandbox.
                conn.CommandText = PropertyDAO.SQL_ALTER_TABLE + oldNames.ConfigTableName +
                    PropertyDAO.SQL_RENAME_TO + newNames.ConfigTableName;
                var r = conn.ExecuteNonQuery();

                conn.CommandText = PropertyDAO.SQL_ALTER_TABLE + oldNames.ObjectTableName +
                    PropertyDAO.SQL_RENAME_TO + newNames.ObjectTableName;
                var r2 = conn.ExecuteNonQuery();

                // The JSON is rewritten after the rename; otherwise listing would rebuild the
                // sandbox with its old path and derive table names that no longer exist.
                var result1 = PropertyDAO.SaveOp(newNames.ConfigTableName, new Property(NSSandbox.EXTRA_KEY_JSON, newSandbox.ToJson()))(conn);
                return null;
            };
            var result = RenleniaDb.Instance.ExecuteSQLNonQuery(method, false);
        }
    }
}
