/*
 * Stores string settings as rows of a key/value SQLite table and reads them back with typed
 * fallbacks. Each operation is built as a SqlOperation delegate that takes a command, sets its SQL
 * text and parameters, and executes it. The public wrappers hand that delegate to an SQLOperator:
 * single calls pass true, while batch calls pass false and run every item's delegate against the
 * one command they receive. Table names are spliced into the SQL inside square brackets, and keys
 * and values go in as @key and @value parameters.
 */
using log4net;
using SolsaTec.DAO;
using SolsaTec.Shared.DAO;
using static SolsaTec.Shared.DAO.SQLOperator;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SolsaTec.DAO
{
    public class PropertyDAO
    {
        public const string SYSTEM_CONFIG_TABLE = "config";
        internal const string ColumnId = "id";
        internal const string ColumnKey = "key";
        internal const string ColumnValue = "value";

        internal static readonly string ConfigTableName = SYSTEM_CONFIG_TABLE;
        private const string PARAM_KEY = "@key";
        private const string PARAM_VALUE = "@value";

        static ILog logger = LogManager.GetLogger(typeof(PropertyDAO));

        /// <summary>
        /// INSERT OR REPLACE relies on the UNIQUE key column. Saving an existing key deletes the
        /// old row and inserts a new one, so the value is overwritten and the row gets a fresh id.
        /// </summary>
        private static string getSaveSqlQuery(string tableName)
        {
            return "INSERT OR REPLACE INTO [" + tableName + "]" +
                    "([" + ColumnKey + "], [" + ColumnValue + "]) VALUES " +
                    "(@key, @value)";
        }

        private static string getGetSqlQuery(string tableName)
        {
            return "SELECT [" + ColumnKey + "], [" + ColumnValue + "] FROM [" + tableName + "] WHERE [" + ColumnKey + "] = @key";
        }

        private static string getDeleteSqlQuery(string tableName)
        {
            return "DELETE FROM [" + tableName + "] WHERE [" + ColumnKey + "] = @key";
        }

        /// <summary>
        /// The debug message is written when the operation is built, not when it runs. IF NOT
        /// EXISTS makes repeat runs do nothing, and it also leaves an existing table unchanged even
        /// if its columns differ.
        /// </summary>
        internal static SqlOperation<object> CreateTableOp(string tableName)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Creating table " + tableName);
            }

            return (c) =>
            {
                c.CommandText = "CREATE TABLE IF NOT EXISTS [" + tableName + "] (" +
                    "[" + ColumnId + "] INTEGER PRIMARY KEY AUTOINCREMENT, " +
                    "[" + ColumnKey + "] TEXT NOT NULL UNIQUE, " +
                    "[" + ColumnValue + "] TEXT)";
                int ret = c.ExecuteNonQuery();
                return null;
            };
        }

        internal static void CreateTable(SQLOperator instance, string tableName)
        {
            object ret = instance.ExecuteSQLNonQuery(PropertyDAO.CreateTableOp(tableName), true);
        }

        public static SqlOperation<object> SaveOp(string tableName, Property property)
        {
            return SaveOp(tableName, property.Key, property.Value);
        }

        public static SqlOperation<object> SaveOp(string tableName, string key, object value)
        {
            return (c) =>
            {
                c.CommandText = getSaveSqlQuery(tableName);
                c.Parameters.AddWithValue(PARAM_KEY, key);
                var v = c.Parameters.AddWithValue(PARAM_VALUE, value);
                int ret = c.ExecuteNonQuery();
                return null;
            };
        }

        public static void Save(SQLOperator instance, string tableName, Property property)
        {
            object ret = instance.ExecuteSQLNonQuery(SaveOp(tableName, property), true);
        }

        /// <summary>
        /// Stores value.ToString(), so bool true is saved as "True" and int 42 as "42". GetBool
        /// reads "True" back as true.
        /// </summary>
        public static void Save<T>(SQLOperator instance, string tableName, string key, T value)
        {
            Property property = new Property(key, value.ToString());
            Save(instance, tableName, property);
        }

        /// <summary>
        /// All saves run inside one ExecuteSQLNonQuery call on the same command, and each SaveOp
        /// replaces CommandText before it executes. An empty list executes nothing.
        /// </summary>
        public static void BatchSave(SQLOperator instance, string tableName, List<Property> properties)
        {
            object ret = instance.ExecuteSQLNonQuery((c) =>
            {
                foreach (var p in properties)
                {
                    object ret2 = SaveOp(tableName, p)(c);
                }
                return null;
            }, false);
        }

        /// <summary>
        /// Reads only the first row; because keys are unique, there is at most one. Returns null
        /// when the key is absent.
        /// </summary>
        internal static SqlOperation<Property> GetOp(string tableName, string key)
        {
            return (c) =>
            {
                c.CommandText = getGetSqlQuery(tableName);
                c.Parameters.AddWithValue(PARAM_KEY, key);
                using (SQLiteDataReader reader = c.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new Property(reader.GetString(0), reader.GetString(1));
                    }
                    return null;
                }
            };
        }

        public static Property Get(SQLOperator instance, string tableName, string key)
        {
            return instance.ExecuteSQLReader(GetOp(tableName, key), true);
        }

        public static string GetString(SQLOperator instance, string tableName, string key, string defaultValue)
        {
            Property property = Get(instance, tableName, key);
            // An empty stored value counts as unset, so "" in the table yields defaultValue just
            // like a missing row.
            if (property == null || string.IsNullOrEmpty(property.Value))
            {
                return defaultValue;
            }

            return property.Value;
        }

        /// <summary>
        /// Passing null as the fallback lets a missing value be detected. Traced: a missing or
        /// empty value gives defaultValue, "false" or "FALSE" gives false, and any other text, such
        /// as "0" or "no", gives true.
        /// </summary>
        public static bool GetBool(SQLOperator instance, string tableName, string key, bool defaultValue)
        {
            string value = GetString(instance, tableName, key, null);
            if (value == null)
            {
                return defaultValue;
            }

            if (value.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return !value.Equals("false");
        }

        /// <summary>
        /// A missing value reaches TryParse as null and fails. Text like "abc" or the out-of-range
        /// "2147483648" also fails, and all of these return defaultValue, while "42" returns 42.
        /// </summary>
        public static int GetInt(SQLOperator instance, string tableName, string key, int defaultValue)
        {
            if (int.TryParse(GetString(instance, tableName, key, null), out int value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Same as GetInt but over the long range, so "2147483648" parses here.
        /// </summary>
        public static long GetLong(SQLOperator instance, string tableName, string key, long defaultValue)
        {
            if (long.TryParse(GetString(instance, tableName, key, null), out long value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Deleting a key that has no row affects nothing and raises no error.
        /// </summary>
        public static SqlOperation<object> DeleteOp(string tableName, string propertyKey)
        {
            return (c) =>
            {
                c.CommandText = getDeleteSqlQuery(tableName);
                var v = c.Parameters.AddWithValue(PARAM_KEY, propertyKey);
                c.ExecuteNonQuery();
                return null;
            };
        }

        public static void Delete(SQLOperator instance, string tableName, string propertyKey)
        {
            object ret = instance.ExecuteSQLNonQuery(DeleteOp(tableName, propertyKey), true);
        }

        /// <summary>
        /// Like BatchSave, runs each DeleteOp on the one command inside a single ExecuteSQLNonQuery
        /// call.
        /// </summary>
        public static void BatchDelete(SQLOperator instance, string tableName, List<string> propertyKeys)
        {
            object ret = instance.ExecuteSQLNonQuery((c) =>
            {
                foreach (var propertyKey in propertyKeys)
                {
                    object ret2 = DeleteOp(tableName, propertyKey)(c);
                }
                return null;
            }, false);
        }
    }
}
