/*
 * Stores and reads per-file sync failures in the SQLite table sync_errors, one reason code per
 * file path. Each private factory builds SQL text and wraps it in a SqlOperation delegate that
 * receives a SQLiteCommand, so nothing runs until the public method hands that delegate to
 * RenleniaDb.Instance. Debug logging happens when the operation is built, not when it executes.
 * Reads return a dictionary keyed by file path, and the table's schema version is recorded
 * separately through PropertyDAO.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using static Renlenia.Common.DAO.SQLOperator;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace SolsaTec.DAO
{
    /// <summary>
    /// Records files that failed to sync, with a reason code per file path; the public methods run
    /// each operation through RenleniaDb.Instance.
    /// </summary>
    public class SyncErrorsDAO
    {
        private const string TABLE_NAME = "sync_errors";
        private const string COLUMN_ID = "id";
        private const string COLUMN_FILE_PATH = "file_path";
        private const string COLUMN_REASON = "reason";

        /// <summary>
        /// SaveLatestSchemaVersion writes this number as the text "1".
        /// </summary>
        private const int CURRENT_SCHEME_VERSION = 1;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(LockedFileDAO));

        /// <summary>
        /// The shared column order keeps QUERY and SAVE aligned, so the reader can take ordinal 0
        /// as the file path and ordinal 1 as the reason.
        /// </summary>
        private const string COLUMN = COLUMN_FILE_PATH + ", " + COLUMN_REASON;

        private static string QUERY()
        {
            return "SELECT " + COLUMN + " FROM "
                + TABLE_NAME;
        }

        private const string PARAMETER_FILE_PATH = "@" + COLUMN_FILE_PATH;
        private const string PARAMETER_REASON = "@" + COLUMN_REASON;

        /// <summary>
        /// With SQLite's INSERT OR REPLACE, a row that breaks a unique constraint replaces the
        /// conflicting row instead of making the statement fail.
        /// </summary>
        private static string SAVE()
        {
            return "INSERT OR REPLACE INTO " + TABLE_NAME + " (" + COLUMN + ") VALUES ("
                + PARAMETER_FILE_PATH + ", "
                + PARAMETER_REASON + ")";
        }

        /// <summary>
        /// When isRoot is true, the statement has no WHERE clause and deletes every row. Otherwise
        /// it deletes only rows whose file_path equals the bound parameter.
        /// </summary>
        private static string REMOVE(bool isRoot)
        {
            return "DELETE FROM " + TABLE_NAME + (isRoot ? "" :
              " WHERE " + COLUMN_FILE_PATH + " = " + PARAMETER_FILE_PATH);
        }

        private static SqlOperation<object> CreateTableOperation()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(StringTable.DecodeString(168107));
            }
            return new SqlOperation<object>(
                delegate (SQLiteCommand command)
                {
                    command.CommandText = StringTable.DecodeString(200978);
                    command.ExecuteNonQuery();

                    return null;
                }
            );
        }

        /// <summary>
        /// The operation yields true when ExecuteNonQuery reports exactly one affected row. Add
        /// discards this result.
        /// </summary>
        private static SqlOperation<bool> CreateAddOperation(string filePath, int reason)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(string.Format(StringTable.DecodeString(168182), filePath, reason));
            }
            return new SqlOperation<bool>(
                delegate (SQLiteCommand command)
                {
                    command.CommandText = SAVE();

                    command.Parameters.AddWithValue(PARAMETER_FILE_PATH, filePath);
                    command.Parameters.AddWithValue(PARAMETER_REASON, reason);

                    return command.ExecuteNonQuery() == 1;
                }
            );
        }

        /// <summary>
        /// Each row becomes a SyncErrorInfo marked Upstream. The stored integer is cast to the enum
        /// without a range check, so unknown codes pass through unchanged. Dictionary.Add throws
        /// ArgumentException if two rows share a file path.
        /// </summary>
        internal static SqlOperation<Dictionary<string, SyncErrorInfo>> GetAllErrorsOperation()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(StringTable.DecodeString(168247));
            }
            return new SqlOperation<Dictionary<string, SyncErrorInfo>>(
            delegate (SQLiteCommand command)
            {
                command.CommandText = QUERY();
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    Dictionary<string, SyncErrorInfo> ret = new Dictionary<string, SyncErrorInfo>();
                    while (reader.Read())
                    {
                        string filePath = reader.GetString(0);
                        SyncErrorsReason reason = (SyncErrorsReason)reader.GetInt32(1);
                        SyncErrorInfo syncError = new SyncErrorInfo(filePath, (SyncErrorReason)reason, SyncErrorType.Upstream);
                        ret.Add(filePath,syncError);
                    }
                    return ret;
                }
            }
        );
        }

        private static SqlOperation<object> CreateRemoveOperation(string path)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(StringTable.DecodeString(168310) + path);
            }
            return new SqlOperation<object>(
                 delegate (SQLiteCommand command)
                 {

                     // A null path is the signal to clear the table. For example, Remove(null)
                     // deletes all rows, while Remove("a.txt") binds that path and deletes only
                     // its row.
                     bool isRoot = path == null;
                     command.CommandText = REMOVE(isRoot);
                     if (!isRoot)
                     {
                         command.Parameters.AddWithValue(PARAMETER_FILE_PATH, path);
                     }
                     command.ExecuteNonQuery();
                     return null;
                 }
                );
        }

        public static void CreateTable()
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery<object>(CreateTableOperation(), false);
        }

        /// <summary>
        /// Only FilePath and IntReason are stored. Type and other fields of the SyncErrorInfo are
        /// not persisted, and reads rebuild them as Upstream.
        /// </summary>
        public static void Add(SyncErrorInfo syncError)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery<bool>(CreateAddOperation(syncError.FilePath, syncError.IntReason), false);
        }

        public static void Remove(string path)
        {
            RenleniaDb.Instance.ExecuteSQLNonQuery<object>(CreateRemoveOperation(path), false);
        }

        /// <summary>
        /// Only SQLiteException is caught. It is logged and an empty dictionary is returned, so a
        /// failed read looks the same to callers as a table with no errors. Other exceptions
        /// propagate.
        /// </summary>
        public static Dictionary<string, SyncErrorInfo> GetAllErrors()
        {
            try
            {
                return RenleniaDb.Instance.ExecuteSQLReader<Dictionary<string, SyncErrorInfo>>(GetAllErrorsOperation(), false);
            }
            catch (SQLiteException e)
            {
                Logger.Error(StringTable.DecodeString(168359), e);
                return new Dictionary<string, SyncErrorInfo>();
            }
        }


        /// <summary>
        /// The current version is stored through PropertyDAO under a key pair taken from the string
        /// table, so later schema checks can compare against it.
        /// </summary>
        public static void SaveLatestSchemaVersion()
        {
            PropertyDAO.Save<string>(
                RenleniaDb.Instance,
                StringTable.DecodeString(41862),
                StringTable.DecodeString(168434),
                CURRENT_SCHEME_VERSION.ToString());
        }
    }
}
