/*
 * Keeps one SQLite table of file and directory records per sandbox, keyed by parent path plus
 * name, and migrates those tables from one schema version to the next. Private Get...Sql methods
 * build statement text. The ...Op methods wrap a statement and its parameters in a SqlOperation
 * that runs on whatever SQLiteCommand it is handed, and the public methods pass those ops to
 * RenleniaDb.Instance. Composite ops invoke several inner ops on the same command one after
 * another, so their order matters. Rows become RenleniaObject values through
 * CollectRenleniaObjects, which turns NULL columns back into -1 or null, the reverse of what
 * InsertObjectOp writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Downstream;
using Renlenia.Common;
using static Renlenia.Common.DAO.SQLOperator;
using Renlenia.Common.Exceptions;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using SearchResult = SolsaTec.DAO.RenleniaObjectDAO.SearchResult;

using JetBrains.Annotations;
namespace SolsaTec.DAO {
  /// <summary>
  /// All members are static. The only shared values are the constants, the NULL parameter objects
  /// and the logger, and the methods that run SQL themselves do so through RenleniaDb.Instance.
  /// </summary>
  public class RenleniaObjectDAO {
    /// <summary>
    /// Predicate that DeleteRecursively asks about each descendant and then about the directory
    /// itself. isDir comes from the stored dir flag of that row, not from the file system.
    /// </summary>
    public delegate bool CanDelete(RenleniaPath path, bool isDir);

    public enum GetAllObjectsOption { All, FileOnly, DirOnly };

    /// <summary>
    /// One hit from FindObject. Time holds the stored mtime for files, 0 for every directory, and
    /// -1 for a file whose mtime column is NULL.
    /// </summary>
    public struct SearchResult {
      public RenleniaPath NsPath;
      public bool IsDir;
      public long Time;

      #region Overrides of ValueType

      /// <summary>
      /// Two results are equal only when path, directory flag and time all match. Any object that
      /// is not a SearchResult, including null, compares unequal.
      /// </summary>
      public override bool Equals(object obj) {
        if (!(obj is SearchResult other)) return false;
        if (!NsPath.Equals(other.NsPath)) return false;
        if (IsDir != other.IsDir) return false;
        if (Time != other.Time) return false;
        return true;
      }

      public override int GetHashCode() {
        // Mixes the three field hashes with the multiplier 31, so equal results hash alike. For
        // example, path hash 1, IsDir false (hash 0) and Time 0 give (1*31+0)*31+0 = 961. Large
        // products wrap around in C#'s default unchecked arithmetic.
        return (NsPath.GetHashCode() * 31 + IsDir.GetHashCode()) * 31 + Time.GetHashCode();
      }

      #endregion
    }


    /// <summary>
    /// Column names are shared by CREATE TABLE, the SQL builders and the readers, which look
    /// columns up by name through GetOrdinal. Changing one of them changes the schema of new tables
    /// only, so existing tables keep the old column until an upgrade step alters them.
    /// </summary>
    public const string COLUMN_DIR_PATH = "dir_path";
    public const string COLUMN_FILE_NAME = "file_name";
    private const string COLUMN_VERSION = "version";
    private const string COLUMN_DIR = "dir";
    private const string COLUMN_HASH = "hash";
    private const string COLUMN_MTIME = "mtime";
    private const string COLUMN_CTIME = "ctime";
    private const string COLUMN_SIZE = "size";
    private const string COLUMN_SIG = "sig";
    private const string COLUMN_SIGCRC32 = "sigcrc32";
    private const string COLUMN_LOCALEXATTR = "localexattr";
    private const string COLUMN_USE_CACHE_SPACE = "use_cache_space";
    private const string COLUMN_IMAGE = "image";
    private const string COLUMN_TBLID = "tblId";
    public const string COLUMN_FRN = "frn";
    public const string COLUMN_UNPOPULATED = "unpopulated";
    private const string COLUMN_CASE_VARIANTS = "case_variants";
    /// <summary>
    /// Named parameters bound by the ops below. PARM_PATH_PATTERN carries an escaped LIKE pattern,
    /// and PARAM_ESCAPE_CHARACTER carries the escape character used with it, which is always "^"
    /// here.
    /// </summary>
    private const string PARM_PATH_PATTERN = "@path_pattern";
    public const string PARAM_DIR_PATH = "@dir_path";
    private const string PARAM_DIR_PATH_LIKE = "@dir_path_like";
    public const string PARAM_FILE_NAME = "@file_name";
    private const string PARAM_VERSION = "@version";
    private const string PARAM_DIR = "@dir";
    private const string PARAM_SHA256 = "@sha256";
    private const string PARAM_MTIME = "@mtime";
    private const string PARAM_CTIME = "@ctime";
    private const string PARAM_SIZE = "@size";
    private const string PARAM_SIG = "@sig";
    private const string PARAM_CRC32 = "@crc32";
    private const string PARM_LOCAL_EX_ATTR = "@localexattr";
    private const string PARAM_USE_CACHE_SPACE = "@use_cache_space";
    private const string PARAM_IMAGE = "@image";
    private const string PARAM_TBL_ID = "@tblId";
    public const string PARAM_FRN = "@frn";
    public const string PARAM_UNPOPULATED = "@unpopulated";
    private const string PARAM_CASE_VARIANTS = "@case_variants";
    /// <summary>
    /// Source and destination prefixes used by the move and signature-rename statements, which
    /// splice the destination in front of the remainder of each matched value.
    /// </summary>
    private const string PARAM_SRC_PATH = "@src_dir_path";
    private const string PARAM_DEST_PATH = "@dest_dir_path";
    private const string PARAM_SRC_SIG = "@src_sig";
    private const string PARAM_DEST_SIG = "@dest_sig";
    private const string PARAM_SIG_LIKE = "@sig_like";
    private const string PARAM_TABLENAME = "@tablename";
    private const string PARAM_ESCAPE_CHARACTER = "@escape_char";
    /// <summary>
    /// Compared with the version stored through PropertyDAO by ShouldUpgradeSchema and
    /// UpgradeSchema. SaveSchemaVersion, SaveLatestSchemaVersionOp and UpdateToV18 write this
    /// constant itself rather than a literal, so raising it changes what those three record.
    /// </summary>
    public const int LATEST_SCHEMA_VERSION = 18;
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RenleniaObjectDAO));

    /// <summary>
    /// The order here must match the VALUES list in GetInsertSql position by position. Readers that
    /// use it fetch columns by name, so their order does not matter there, but the multi-sandbox
    /// query puts sandbox_id in front of these columns at position 0.
    /// </summary>
    private static readonly string ALL_COLUMNS =
      COLUMN_DIR_PATH + ", " +
      COLUMN_FILE_NAME + ", " +
      COLUMN_VERSION + ", " +
      COLUMN_DIR + ", " +
      COLUMN_HASH + ", " +
      COLUMN_MTIME + ", " +
      COLUMN_CTIME + ", " +
      COLUMN_SIZE + ", " +
      COLUMN_SIG + ", " +
      COLUMN_SIGCRC32 + ", " +
      COLUMN_LOCALEXATTR + ", " +
      COLUMN_USE_CACHE_SPACE + ", " +
      COLUMN_IMAGE + ", " +
      COLUMN_TBLID + ", " +
      COLUMN_FRN + ", " +
      COLUMN_UNPOPULATED + ", " +
      COLUMN_CASE_VARIANTS;

    /// <summary>
    /// CollectCompressedRenleniaObjects reads these by position 0 to 5.
    /// </summary>
    private static readonly string MINI_COLUMNS =
      COLUMN_DIR_PATH + ", " +
      COLUMN_FILE_NAME + ", " +
      COLUMN_DIR + ", " +
      COLUMN_MTIME + ", " +
      COLUMN_SIZE + ", " +
      COLUMN_LOCALEXATTR;

    /// <summary>
    /// Static parameters already bound to DBNull. InsertObjectOp adds one of these in place of a
    /// new parameter whenever a field holds its "missing" sentinel, such as a negative number or a
    /// null reference.
    /// </summary>
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_SHA256 = new System.Data.SQLite.SQLiteParameter(PARAM_SHA256, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_MTIME = new System.Data.SQLite.SQLiteParameter(PARAM_MTIME, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_CTIME = new System.Data.SQLite.SQLiteParameter(PARAM_CTIME, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_SIZE = new System.Data.SQLite.SQLiteParameter(PARAM_SIZE, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_SIG = new System.Data.SQLite.SQLiteParameter(PARAM_SIG, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_CRC32 = new System.Data.SQLite.SQLiteParameter(PARAM_CRC32, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_LOCALEXATTR = new System.Data.SQLite.SQLiteParameter(PARM_LOCAL_EX_ATTR, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_THUMBNAIL_ID = new System.Data.SQLite.SQLiteParameter(PARAM_TBL_ID, DBNull.Value);
    public static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_FRN = new System.Data.SQLite.SQLiteParameter(PARAM_FRN, DBNull.Value);
    public static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_UNPOPULATED = new System.Data.SQLite.SQLiteParameter(PARAM_UNPOPULATED, DBNull.Value);
    private static readonly System.Data.SQLite.SQLiteParameter NULL_PARAM_CASE_VARIANTS = new System.Data.SQLite.SQLiteParameter(PARAM_CASE_VARIANTS, DBNull.Value);

    /// <summary>
    /// INSERT OR REPLACE uses the primary key (dir_path, file_name), so a row with the same parent
    /// and name is replaced as a whole. Both key columns use the collation chosen when the table
    /// was created. With "nocase", for example, inserting parent "/a" with name "Foo" replaces an
    /// existing "/a" + "foo" row.
    /// </summary>
    private static string GetInsertSql(string sandboxTable) {
      return "INSERT OR REPLACE INTO " + sandboxTable + "(" +
             ALL_COLUMNS + ")" +
             " VALUES(" +
             PARAM_DIR_PATH + ", " +
             PARAM_FILE_NAME + ", " +
             PARAM_VERSION + ", " +
             PARAM_DIR + ", " +
             PARAM_SHA256 + ", " +
             PARAM_MTIME + ", " +
             PARAM_CTIME + ", " +
             PARAM_SIZE + ", " +
             PARAM_SIG + ", " +
             PARAM_CRC32 + ", " +
             PARM_LOCAL_EX_ATTR + ", " +
             PARAM_USE_CACHE_SPACE + ", " +
             PARAM_IMAGE + ", " +
             PARAM_TBL_ID + "," +
             PARAM_FRN + ", " +
             PARAM_UNPOPULATED + ", " +
             PARAM_CASE_VARIANTS + ")";
    }

    /// <summary>
    /// InsertObjectOp runs this before it inserts, so that the file reference number it is about to
    /// write is taken away from any other row that holds it.
    /// </summary>
    private static string GetClearFileRefNumSql(string sandboxTable) {
      return "UPDATE " + sandboxTable + " SET " + COLUMN_FRN + " = NULL" +
             " WHERE " + COLUMN_FRN + " = " + PARAM_FRN;
    }

    /// <summary>
    /// Selects file rows (dir = 0) that have a known size, count against cache space and are not
    /// marked unpopulated, smallest first.
    /// </summary>
    private static string GetCachedObjectsSql(string sandboxTable) {
      return "SELECT " + ALL_COLUMNS + " FROM " + sandboxTable +
             " WHERE " + COLUMN_DIR + " = 0 AND " + COLUMN_SIZE + " IS NOT NULL AND " + COLUMN_USE_CACHE_SPACE +
             " != 0 AND " + COLUMN_UNPOPULATED + " IS NULL" +
             " ORDER BY " + COLUMN_SIZE;
    }

    /// <summary>
    /// Builds one SELECT per sandbox and joins them with UNION ALL, tagging every row with its
    /// sandbox ID as column sandbox_id. The last sandbox is handled outside the loop so that no
    /// trailing UNION ALL is left. For two sandboxes with IDs 3 and 5 it produces "SELECT * FROM
    /// (SELECT 3 AS sandbox_id, ... UNION ALL SELECT 5 AS sandbox_id, ...) ORDER BY size LIMIT n
    /// OFFSET m". An empty list would fail on the index of the last element.
    /// </summary>
    private static string GetCachedObjectsSql(List<NSSandbox> sandboxList, int limit, long offset) {
      var selectFormat = "SELECT {0} AS sandbox_id, {1} FROM {2}" +
                         " WHERE {3} = 0 AND {4} IS NOT NULL AND " + COLUMN_USE_CACHE_SPACE +
                         " != 0 AND " + COLUMN_UNPOPULATED + " IS NULL";
      var sb = new StringBuilder();
      sb.Append("SELECT * FROM (");
      for (int i = 0; i < sandboxList.Count - 1; i++) {
        var sandbox = sandboxList[i];
        var sandboxTable = NSSandboxDAO.GetObjectTableName(sandbox);
        sb.Append(string.Format(selectFormat, sandbox.ID, ALL_COLUMNS, sandboxTable, COLUMN_DIR, COLUMN_SIZE));
        sb.Append(" UNION ALL ");
      }
      var lastSandbox = sandboxList[sandboxList.Count - 1];
      var lastSandboxTable = NSSandboxDAO.GetObjectTableName(lastSandbox);
      sb.Append(string.Format(selectFormat, lastSandbox.ID, ALL_COLUMNS, lastSandboxTable, COLUMN_DIR, COLUMN_SIZE));
      sb.Append(string.Format(") ORDER BY {0} LIMIT {1} OFFSET {2}", COLUMN_SIZE, limit, offset));
      return sb.ToString();
    }

    /// <summary>
    /// Exact key lookup. The object's path is split into its parent path and its name, matching how
    /// rows are keyed.
    /// </summary>
    private static string GetExistSql(string sandboxTable) {
      return "SELECT " + ALL_COLUMNS + " FROM " + sandboxTable + " WHERE " + COLUMN_DIR_PATH +
             " = " + PARAM_DIR_PATH + " AND " + COLUMN_FILE_NAME + " = " + PARAM_FILE_NAME;
    }

    private static string GetObjectByFileRefNumSql(string sandboxTable) {
      return "SELECT " + ALL_COLUMNS + " FROM " + sandboxTable + " WHERE " + COLUMN_FRN + " = " + PARAM_FRN;
    }

    /// <summary>
    /// Matches direct children, whose dir_path equals the root, and every deeper descendant, whose
    /// dir_path matches the escaped "root/%" pattern. Ordering by dir_path and then name keeps the
    /// pages stable. SQLite treats a negative LIMIT as no upper bound, which is how the limit of -1
    /// returns all rows.
    /// </summary>
    private static string GetSubObjectsSql(string sandboxTable, int limit, long offset) {
      return "SELECT " + ALL_COLUMNS + " FROM " + sandboxTable +
             " WHERE " + COLUMN_DIR_PATH + " = " + PARAM_DIR_PATH +
             " OR " + COLUMN_DIR_PATH + " LIKE " + PARM_PATH_PATTERN + " ESCAPE " + PARAM_ESCAPE_CHARACTER +
             " ORDER BY " + COLUMN_DIR_PATH + ", " + COLUMN_FILE_NAME +
             " LIMIT " + limit + " OFFSET " + offset;
    }

    /// <summary>
    /// Same descendant filter as GetSubObjectsSql, but it reads only MINI_COLUMNS and has no
    /// paging.
    /// </summary>
    private static string GetMiniSubObjectsSql(string sandboxTable) {
      return "SELECT " + MINI_COLUMNS + " FROM " + sandboxTable +
             " WHERE " + COLUMN_DIR_PATH + " = " + PARAM_DIR_PATH +
             " OR " + COLUMN_DIR_PATH + " LIKE " + PARM_PATH_PATTERN + " ESCAPE " + PARAM_ESCAPE_CHARACTER +
             " ORDER BY " + COLUMN_DIR_PATH + ", " + COLUMN_FILE_NAME;
    }

    /// <summary>
    /// Yields a single 0 or 1: whether any descendant row has a non-NULL unpopulated flag. The
    /// parentheses keep the OR inside the path test, so the unpopulated condition applies to both
    /// branches.
    /// </summary>
    private static string GetHasUnpopulatedSubObjectsSql(string sandboxTable) {
      return "SELECT EXISTS(SELECT 1 FROM " + sandboxTable +
             " WHERE (" + COLUMN_DIR_PATH + " = " + PARAM_DIR_PATH +
             " OR " + COLUMN_DIR_PATH + " LIKE " + PARM_PATH_PATTERN + " ESCAPE " + PARAM_ESCAPE_CHARACTER + ")" +
             " AND " + COLUMN_UNPOPULATED + " IS NOT NULL)";
    }

    /// <summary>
    /// Finds rows with identical content by matching both the stored hash and the size.
    /// </summary>
    private static string GetSimilarObjectsSql(string sandboxTable) {
      return "SELECT " + ALL_COLUMNS + " FROM " + sandboxTable + " WHERE " + COLUMN_HASH + " = " + PARAM_SHA256 + " AND " + COLUMN_SIZE + " = " + PARAM_SIZE;
    }

    /// <summary>
    /// Removes exactly one row. Descendants stored under this path are left alone;
    /// DeleteRecursively deletes them.
    /// </summary>
    private static string GetDeleteSelfSql(string sandboxTable) {
      return "DELETE FROM " + sandboxTable +
             " WHERE " + COLUMN_DIR_PATH + " = " + PARAM_DIR_PATH + " AND " + COLUMN_FILE_NAME + " = " + PARAM_FILE_NAME;
    }

    private static string GetFindObjectSql(string sandboxTable, int maxCount, int queryCount) {
      var sb = new StringBuilder();
      sb.Append("SELECT " + COLUMN_DIR_PATH + ", " + COLUMN_FILE_NAME + ", " + COLUMN_DIR + ", " + COLUMN_MTIME +
                " FROM " + sandboxTable + " WHERE " + COLUMN_FILE_NAME + " LIKE " + PARAM_FILE_NAME + 0.ToString() +
                " ESCAPE " + PARAM_ESCAPE_CHARACTER);
      for (int i = 1; i < queryCount; i++) {
        sb.Append(" OR " + COLUMN_FILE_NAME + " LIKE " + PARAM_FILE_NAME + i.ToString() +
                  " ESCAPE " + PARAM_ESCAPE_CHARACTER);
      }
      sb.AppendFormat(" ORDER BY " + COLUMN_MTIME + " DESC LIMIT {0}", maxCount);
      return sb.ToString();
    }

    /// <summary>
    /// Asks SQLite's catalog whether a table with the given name exists, passing the name as a
    /// parameter.
    /// </summary>
    private static string GetIsTableExistSql() {
      return "SELECT name FROM sqlite_master WHERE type = 'table' AND name = " + PARAM_TABLENAME;
    }

    /// <summary>
    /// Rewrites the prefix of dir_path for the source directory and everything below it. With src
    /// "/a/b" and dest "/x", a row under "/a/b/c" becomes "/x" || SUBSTR("/a/b/c", 4+1) = "/x/c",
    /// and a row under "/a/b" itself becomes "/x". The directory's own row, which is stored under
    /// its parent, is not touched here.
    /// </summary>
    private static string GetMoveSubDirSql(string sandboxTable) {
      return "UPDATE " + sandboxTable + " SET " + COLUMN_DIR_PATH + " = " + PARAM_DEST_PATH +
             " || SUBSTR(" + COLUMN_DIR_PATH + ", LENGTH(" + PARAM_SRC_PATH + ") + 1)" +
             " WHERE " + COLUMN_DIR_PATH + " = " + PARAM_SRC_PATH +
             " OR " + COLUMN_DIR_PATH + " LIKE " + PARM_PATH_PATTERN + " ESCAPE " + PARAM_ESCAPE_CHARACTER;
    }

    /// <summary>
    /// Applies the same prefix splice to the sig column. It has no equality branch, so only
    /// signature paths strictly below the source sub-path, which the LIKE pattern ends with a
    /// separator and "%", are renamed.
    /// </summary>
    private static string GetRenameSignaturePathsSql(string sandboxTable) {
      return "UPDATE " + sandboxTable + " SET " + COLUMN_SIG + " = " + PARAM_DEST_SIG +
             " || SUBSTR(" + COLUMN_SIG + ", LENGTH(" + PARAM_SRC_SIG + ") + 1)" +
             " WHERE " + COLUMN_SIG + " LIKE " + PARAM_SIG_LIKE + " ESCAPE " + PARAM_ESCAPE_CHARACTER;
    }

    /// <summary>
    /// Updates one row, the directory row addressed by its parent path and name. Matching no row
    /// changes nothing and raises no error.
    /// </summary>
    private static string GetUpdateCaseVariantsSql(string sandboxTable) {
      return "UPDATE " + sandboxTable + " SET " +
             COLUMN_CASE_VARIANTS + " = " + PARAM_CASE_VARIANTS +
             " WHERE " + COLUMN_DIR_PATH + " = " + PARAM_DIR_PATH +
             " AND " + COLUMN_FILE_NAME + " = " + PARAM_FILE_NAME;
    }

    //SQL 执行部分
    public static bool IsTableExist(string tableName) {

      // The result is simply whether the reader returned at least one row.
      return RenleniaDb.Instance.ExecuteSQLReader(new SqlOperation<bool>((operatorCommand) => {
        operatorCommand.CommandText = GetIsTableExistSql();
        operatorCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter(PARAM_TABLENAME, tableName));
        using (var dataReader = operatorCommand.ExecuteReader()) {
          return dataReader.Read();
        }
      }), true);
    }

    /// <summary>
    /// Only builds the operation; nothing runs until a caller invokes it with a command. The
    /// collation is read from NsConfig when the op runs and becomes fixed for that table, so
    /// changing the setting later affects only tables created afterwards.
    /// </summary>
    public static SqlOperation<object> CreateObjectTableOp(string tableName) {
      Log.IfDebug(() => "Creating object table: " + tableName);
      return new SqlOperation<object>(operatorCommand => {
        var unicodeNoCaseCollation = NsConfig.Instance.SqliteUnicodeNoCaseCollation ? "unicode_nocase" : "nocase";
        // Column list mirrors ALL_COLUMNS. Columns added by later upgrades also appear here, so a
        // fresh table already has the latest layout and the upgrade steps find those columns
        // present.
        operatorCommand.CommandText = "CREATE TABLE " + tableName
                                                     + " (" + COLUMN_DIR_PATH + " TEXT NOT NULL COLLATE " + unicodeNoCaseCollation
                                                     + ", " + COLUMN_FILE_NAME + " TEXT NOT NULL COLLATE " + unicodeNoCaseCollation
                                                     + ", " + COLUMN_VERSION + " INTEGER"
                                                     + ", " + COLUMN_DIR + " INTEGER NOT NULL"
                                                     + ", " + COLUMN_HASH + " TEXT"
                                                     + ", " + COLUMN_MTIME + " INTEGER"
                                                     + ", " + COLUMN_CTIME + " INTEGER"
                                                     + ", " + COLUMN_SIZE + " INTEGER"
                                                     + ", " + COLUMN_SIG + " TEXT"
                                                     + ", " + COLUMN_SIGCRC32 + " INTEGER"
                                                     + ", " + COLUMN_LOCALEXATTR + " TEXT"
                                                     + ", " + COLUMN_USE_CACHE_SPACE + " INTEGER NOT NULL DEFAULT 0"
                                                     + ", " + COLUMN_IMAGE + " INTEGER NOT NULL DEFAULT 0"
                                                     + ", " + COLUMN_TBLID + " TEXT"
                                                     + ", " + COLUMN_FRN + " INTEGER DEFAULT NULL"
                                                     + ", " + COLUMN_UNPOPULATED + " INTEGER DEFAULT NULL"
                                                     + ", " + COLUMN_CASE_VARIANTS + " TEXT"
                                                     + ", " + "PRIMARY KEY (" + COLUMN_DIR_PATH + ", " + COLUMN_FILE_NAME + "));";
        operatorCommand.ExecuteNonQuery();
        // Three indexes serve the frn lookups and clears, the unpopulated EXISTS test and
        // FindObject's mtime DESC ordering. The plain CREATE INDEX fails if the index already
        // exists, whereas UpdateToV17 uses IF NOT EXISTS for the same unpopulated index name.
        operatorCommand.CommandText = "CREATE INDEX " + tableName + "_frn_index ON " + tableName + " (" + COLUMN_FRN + ")";
        operatorCommand.ExecuteNonQuery();
        operatorCommand.CommandText = "CREATE INDEX " + tableName + "_unpopulated_index ON " + tableName + " (" + COLUMN_UNPOPULATED + ")";
        operatorCommand.ExecuteNonQuery();
        operatorCommand.CommandText = "CREATE INDEX " + tableName + "_mtime_desc_index ON " + tableName + " (" + COLUMN_MTIME + " DESC)";
        operatorCommand.ExecuteNonQuery();
        return null;
      });
    }

    /// <summary>
    /// The table name and the root check are resolved when the op is built, so a root object throws
    /// here before any SQL runs.
    /// </summary>
    private static SqlOperation<object> InsertObjectOp(RenleniaObject renleniaObject) {
      Log.IfDebug(() => "Inserting object: " + renleniaObject);
      var tableName = NSSandboxDAO.GetObjectTableName(renleniaObject.NsPath.Sandbox);
      SyvoNor.Utils.Preconditions.CheckArgument(!renleniaObject.NsPath.IsRoot, "Root does not have correct version information");

      return new SqlOperation<object>(operatorCommand => {
        // Runs before the insert, on the same command, so that after this op one frn belongs to at
        // most this row. GetObjectByFileRefNum relies on that when it reads only the first match.
        if (renleniaObject.HasFileRefNum) {
          operatorCommand.CommandText = GetClearFileRefNumSql(tableName);
          operatorCommand.Parameters.AddWithValue(PARAM_FRN, renleniaObject.FileRefNum);
          operatorCommand.ExecuteNonQuery();
        }
        operatorCommand.CommandText = GetInsertSql(tableName);
        // The key is split as the parent's path string plus the object's own name, the same split
        // used by GetObjectOp and DeleteObjectOp.
        operatorCommand.Parameters.AddWithValue(PARAM_DIR_PATH, renleniaObject.NsPath.GetParent().ToRenleniaPath());
        operatorCommand.Parameters.AddWithValue(PARAM_FILE_NAME, renleniaObject.NsPath.GetName());
        operatorCommand.Parameters.AddWithValue(PARAM_VERSION, renleniaObject.Version);
        operatorCommand.Parameters.AddWithValue(PARAM_DIR, renleniaObject.Dir ? 1 : 0);
        // Negative numbers and null references are written as NULL, and CollectRenleniaObjects
        // reads NULL back as -1 or null. For example, Size -1 is stored as NULL and read back as
        // -1, while Size 0 is stored and read as 0.
        operatorCommand.Parameters.Add(renleniaObject.SHA256HashBase64 == null ? NULL_PARAM_SHA256 : new System.Data.SQLite.SQLiteParameter(PARAM_SHA256, renleniaObject.SHA256HashBase64));
        operatorCommand.Parameters.Add(renleniaObject.ModifiedTime < 0 ? NULL_PARAM_MTIME : new System.Data.SQLite.SQLiteParameter(PARAM_MTIME, renleniaObject.ModifiedTime));
        operatorCommand.Parameters.Add(renleniaObject.CreateTime < 0 ? NULL_PARAM_CTIME : new System.Data.SQLite.SQLiteParameter(PARAM_CTIME, renleniaObject.CreateTime));
        operatorCommand.Parameters.Add(renleniaObject.Size < 0 ? NULL_PARAM_SIZE : new System.Data.SQLite.SQLiteParameter(PARAM_SIZE, renleniaObject.Size));
        var sigFilePath = renleniaObject.SigFileRelativePath;
        operatorCommand.Parameters.Add(sigFilePath == null ? NULL_PARAM_SIG : new System.Data.SQLite.SQLiteParameter(PARAM_SIG, sigFilePath));
        operatorCommand.Parameters.Add(renleniaObject.SigFileCRC32 < 0 ? NULL_PARAM_CRC32 : new System.Data.SQLite.SQLiteParameter(PARAM_CRC32, renleniaObject.SigFileCRC32));
        // Extended attributes are stored as JSON text and deserialized with JsonUtils when read.
        operatorCommand.Parameters.Add(renleniaObject.LocalExAttr == null ? NULL_PARAM_LOCALEXATTR : new System.Data.SQLite.SQLiteParameter(PARM_LOCAL_EX_ATTR, renleniaObject.LocalExAttr.ToJson()));
        operatorCommand.Parameters.AddWithValue(PARAM_USE_CACHE_SPACE, renleniaObject.UseCacheSpace ? 1 : 0);
        operatorCommand.Parameters.AddWithValue(PARAM_IMAGE, renleniaObject.IsImage ? 1 : 0);
        operatorCommand.Parameters.Add(renleniaObject.ThumbnailId == null ? NULL_PARAM_THUMBNAIL_ID : new System.Data.SQLite.SQLiteParameter(PARAM_TBL_ID, renleniaObject.ThumbnailId));
        // Written as NULL when the object has no file reference number. The reader turns NULL back
        // into -1.
        operatorCommand.Parameters.Add(renleniaObject.HasFileRefNum ? new System.Data.SQLite.SQLiteParameter(PARAM_FRN, renleniaObject.FileRefNum) : NULL_PARAM_FRN);
        // Stored as 1 or NULL, never 0. The queries test "unpopulated IS NULL" and "IS NOT NULL",
        // so a stored 0 would count as unpopulated.
        operatorCommand.Parameters.Add(renleniaObject.Unpopulated ? new System.Data.SQLite.SQLiteParameter(PARAM_UNPOPULATED, 1) : NULL_PARAM_UNPOPULATED);
        // A null or empty list is stored as NULL. On reading, NULL gives null rather than an empty
        // list, and the column is only read back for directory rows.
        operatorCommand.Parameters.Add(renleniaObject.DirCaseVariants == null || !renleniaObject.DirCaseVariants.Any()
                                         ? NULL_PARAM_CASE_VARIANTS
                                         : new System.Data.SQLite.SQLiteParameter(PARAM_CASE_VARIANTS,
                                                                                  JsonUtils.SerializeObject(renleniaObject.DirCaseVariants)));
        operatorCommand.ExecuteNonQuery();
        return null;
      });
    }

    /// <summary>
    /// The missing-FRN condition only produces a warning; the insert still runs.
    /// </summary>
    internal static void InsertObjectInternal(RenleniaObject renleniaObject) {
      if (!renleniaObject.HasFileRefNum && CloudFileUtils.IsCloudFileEnabled) {
        Log.Warn("Invalid renlenia object with no FRN, may be conflict file?");
      }
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(InsertObjectOp(renleniaObject), false);
    }

    /// <summary>
    /// Insert dir's children objects
    /// </summary>
    /// <param name="dirNsPath">dir to be updated</param>
    /// <param name="childrenObjects">children objects list</param>
    public static void InsertDirChildren(RenleniaPath dirNsPath, IList<RenleniaObject> childrenObjects) {
      // Logs at most one warning and stops scanning at the first child without an FRN. The insert
      // below runs either way.
      foreach (var childrenObject in childrenObjects) {
        if (!childrenObject.HasFileRefNum && CloudFileUtils.IsCloudFileEnabled) {
          Log.Warn("Invalid renlenia object with no FRN, may be conflict file?");
          break;
        }
      }
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(InsertDirChildrenOp(dirNsPath, childrenObjects), false);
    }

    /// <summary>
    /// Update dir's child's case variants.
    /// </summary>
    /// <param name="dirNsPath">Child is the child dir's NsPath</param>
    /// <param name="caseVariants">Child's case variants</param>
    public static void UpdateCaseVariants(RenleniaPath dirNsPath, IList<DirCaseVariant> caseVariants) {
      // Thin wrapper that runs UpdateCaseVariantsOp on its own.
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(UpdateCaseVariantsOp(dirNsPath, caseVariants), false);
    }

    /// <summary>
    /// Runs the delete and the insert as one operation on a single command. The old and new objects
    /// may have different paths. A missing FRN only causes a warning.
    /// </summary>
    internal static void ReplaceObject(RenleniaObject oldObject, RenleniaObject newObject) {
      if (!newObject.HasFileRefNum) {
        if (CloudFileUtils.IsCloudFileEnabled) {
          Log.Warn("Invalid renlenia object with no FRN, may be conflict file?");
        }
      }
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(operatorCommand => {
        // The delete comes first so that the old key disappears even when the new object lives
        // under a different path. When the paths are equal, the insert's OR REPLACE would have
        // overwritten the row anyway.
        DeleteOp(oldObject).Invoke(operatorCommand);
        InsertObjectOp(newObject).Invoke(operatorCommand);
        return null;
      }), false);
    }

    /// <summary>
    /// Insert dir's children objects and reset the dir's unpopulated flag.
    /// </summary>
    /// <param name="dirNsPath">dir to be updated</param>
    /// <param name="childrenObjects">children objects list</param>
    private static SqlOperation<object> InsertDirChildrenOp(RenleniaPath dirNsPath, IList<RenleniaObject> childrenObjects) {
      if (Log.IsDebugEnabled) {
        Log.Debug(string.Format("Inserting children of {0}", dirNsPath));
      }
      var tableName = NSSandboxDAO.GetObjectTableName(dirNsPath.Sandbox);
      return new SqlOperation<object>(operatorCommand => {
        // The directory's row is stored under its parent, so its parent path is needed to address
        // it. When GetParent returns null, no directory row is updated.
        var parentNsPathToRecalculateUnpopulated = dirNsPath.GetParent();
        if (parentNsPathToRecalculateUnpopulated != null) {
          if (Log.IsDebugEnabled) {
            Log.Debug(string.Format("parentNsPathToRecalculateUnpopulated:{0}", parentNsPathToRecalculateUnpopulated));
          }
          operatorCommand.CommandText = "UPDATE " + tableName
                                                  + " SET " + COLUMN_UNPOPULATED + " = " + PARAM_UNPOPULATED
                                                  + " WHERE " + COLUMN_DIR_PATH + " = " + PARAM_DIR_PATH
                                                  + " AND " + COLUMN_FILE_NAME + " = " + PARAM_FILE_NAME;
          operatorCommand.Parameters.AddWithValue(PARAM_UNPOPULATED, DBNull.Value);
          operatorCommand.Parameters.AddWithValue(PARAM_DIR_PATH, parentNsPathToRecalculateUnpopulated.ToRenleniaPath());
          operatorCommand.Parameters.AddWithValue(PARAM_FILE_NAME, dirNsPath.GetName());
          // Zero affected rows is accepted; the directory may have no row yet.
          int rowsAffected = operatorCommand.ExecuteNonQuery();
        }

        foreach (var childObject in childrenObjects) {
          // Both checks throw from inside the running op. Children later in the list are then not
          // written, while earlier ones have already gone through this command.
          Preconditions.CheckArgument(!childObject.NsPath.IsRoot, "Root does not have correct version information");
          Preconditions.CheckArgument(dirNsPath.IsAncestorOf(childObject.NsPath),
                                      string.Format("{0} is not the ancestor of {1}", dirNsPath, childObject.NsPath));

          // Reads the current row with the same command, so the comparison sees writes already
          // made earlier in this loop.
          var oldChildObject = GetObjectOp(childObject.NsPath).Invoke(operatorCommand);

          if (oldChildObject != null) {
            var oldVersion = oldChildObject.Version;
            // Equal versions count as not newer, so replaying the same listing leaves existing
            // rows unchanged.
            if (oldVersion.CompareTo(childObject.Version) >= 0) {
              continue;
            }
            DeleteOp(oldChildObject).Invoke(operatorCommand);
          }
          InsertObjectOp(childObject).Invoke(operatorCommand);
        }
        return null;
      });
    }

    /// <summary>
    /// Update dir's child's case variants.
    /// </summary>
    /// <param name="dirNsPath">Child is the child dir's NsPath</param>
    /// <param name="caseVariants">Child's case variants</param>
    private static SqlOperation<object> UpdateCaseVariantsOp(RenleniaPath dirNsPath, IList<DirCaseVariant> caseVariants) {
      if (Log.IsDebugEnabled) {
        Log.Debug(string.Format("Update case variants of {0}: {1}", dirNsPath, caseVariants));
      }
      Preconditions.CheckArgument(!dirNsPath.IsRoot, "Root does not have case variants");
      Preconditions.CheckNotNull(caseVariants);
      var tableName = NSSandboxDAO.GetObjectTableName(dirNsPath.Sandbox);
      return new SqlOperation<object>(operatorCommand => {
        var parentNsPath = dirNsPath.GetParent();
        // A second root guard, checked when the op runs. The IsRoot check above runs when the op
        // is built.
        Preconditions.CheckNotNull(parentNsPath,
                                   "Uses-case-variants-tracked dirs should never be root", dirNsPath);
        operatorCommand.CommandText = GetUpdateCaseVariantsSql(tableName);
        operatorCommand.Parameters.AddWithValue(PARAM_CASE_VARIANTS, caseVariants.Any()
                                                                       ? JsonUtils.SerializeObject(caseVariants)
                                                                       : (object)DBNull.Value);
        operatorCommand.Parameters.AddWithValue(PARAM_DIR_PATH, parentNsPath.ToRenleniaPath());
        operatorCommand.Parameters.AddWithValue(PARAM_FILE_NAME, dirNsPath.GetName());
        var rowsAffected = operatorCommand.ExecuteNonQuery();
        return null;
      });
    }

    /// <summary>
    /// Requires both paths to be in one sandbox, to differ, and not both to be root. Any exception
    /// from the statement is caught and logged, so a failed signature rename does not stop the rest
    /// of an enclosing composite op.
    /// </summary>
    private static SqlOperation<object> RenameSignaturePathsOp(RenleniaPath from, RenleniaPath to) {
      Preconditions.CheckArgument(from.Sandbox.Equals(to.Sandbox));
      Preconditions.CheckArgument(!from.Equals(to));
      Preconditions.CheckArgument(!from.IsRoot || !to.IsRoot);
      return new SqlOperation<object>(operatorCommand => {
        try {
          operatorCommand.CommandText = GetRenameSignaturePathsSql(NSSandboxDAO.GetObjectTableName(from.Sandbox));
          var fromSigPath = SignatureFileHelper.GetSignatureSubPath(from);
          var toSigPath = SignatureFileHelper.GetSignatureSubPath(to);
          operatorCommand.Parameters.AddWithValue(PARAM_DEST_SIG, toSigPath);
          operatorCommand.Parameters.AddWithValue(PARAM_SRC_SIG, fromSigPath);
          // "^" is doubled first; otherwise the "^" inserted before "_" and "%" would itself be
          // doubled. For example, "a_b%" becomes "a^_b^%", which with the suffix gives "a^_b^%" +
          // separator + "%". Doing "_" first would turn "a_b" into "a^_b" and then into "a^^_b".
          var sigPattern = fromSigPath.Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");
          // Signature paths use the separator from Path, whereas dir_path values are joined with
          // "/" in the path patterns elsewhere.
          sigPattern += Path.DirectorySeparatorChar.ToString();
          sigPattern += "%";
          operatorCommand.Parameters.AddWithValue(PARAM_SIG_LIKE, sigPattern);
          operatorCommand.Parameters.AddWithValue(PARAM_ESCAPE_CHARACTER, "^");
          operatorCommand.ExecuteNonQuery();
        }
        catch (Exception e) {
          Log.Warn("Failed to move " + from.ToRenleniaPath() + " to " + to.ToRenleniaPath(), e);
        }
        return null;
      });
    }

    /// <summary>
    /// Moves every row stored at or below the source directory to the destination by prefix
    /// rewrite. The directory's own row is not included; the RenleniaObject overload deletes and
    /// reinserts it.
    /// </summary>
    private static SqlOperation<object> MoveDirOp(RenleniaPath from, RenleniaPath to) {
      Preconditions.CheckArgument(from.Sandbox.Equals(to.Sandbox));
      Preconditions.CheckArgument(!from.Equals(to));
      Preconditions.CheckArgument(!from.IsRoot || !to.IsRoot);

      return new SqlOperation<object>(operatorCommand => {
        operatorCommand.CommandText = GetMoveSubDirSql(NSSandboxDAO.GetObjectTableName(from.Sandbox));
        operatorCommand.Parameters.AddWithValue(PARAM_DEST_PATH, to.ToRenleniaPath());
        operatorCommand.Parameters.AddWithValue(PARAM_SRC_PATH, from.ToRenleniaPath());
        // Same escape order as the other patterns. The trailing "/%" restricts the LIKE to deeper
        // levels, while the equality branch in the SQL covers the direct children.
        var fromPathString = from.ToRenleniaPath().Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");
        fromPathString += "/";
        fromPathString += "%";
        operatorCommand.Parameters.AddWithValue(PARM_PATH_PATTERN, fromPathString);
        operatorCommand.Parameters.AddWithValue(PARAM_ESCAPE_CHARACTER, "^");
        var rowsAffected = operatorCommand.ExecuteNonQuery();
        return null;
      });
    }

    /// <summary>
    /// Moves descendant rows and renames their signature paths in one operation. The row of the
    /// directory itself stays where it is.
    /// </summary>
    public static void MoveSubObjectsUnderDir(RenleniaPath from, RenleniaPath to) {
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(operatorCommand => {
        var moveDirOp = MoveDirOp(from, to);
        moveDirOp(operatorCommand);
        var renameSignaturePathsOp = RenameSignaturePathsOp(from, to);
        renameSignaturePathsOp(operatorCommand);
        return null;
      }), false);
    }

    /// <summary>
    /// Moves the descendants and their signature paths first, then deletes the old directory row
    /// and inserts the new one. Both moves use the two objects' paths, and the inserted row carries
    /// everything from the new object.
    /// </summary>
    private static SqlOperation<object> MoveDirOp(RenleniaObject from, RenleniaObject to) {
      return new SqlOperation<object>(operatorCommand => {
        MoveDirOp(from.NsPath, to.NsPath).Invoke(operatorCommand);
        RenameSignaturePathsOp(from.NsPath, to.NsPath).Invoke(operatorCommand);
        DeleteOp(from).Invoke(operatorCommand);
        InsertObjectOp(to).Invoke(operatorCommand);
        return null;
      });
    }

    /// <summary>
    /// Runs the whole directory move as one non-query operation on RenleniaDb.
    /// </summary>
    public static void MoveDir(RenleniaObject from, RenleniaObject to) {
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(MoveDirOp(from, to), false);
    }

    /// <summary>
    /// Cache-space files of one sandbox, smallest first, with no paging.
    /// </summary>
    public static List<RenleniaObject> GetCachedObjectsOrderBySize(NSSandbox sandbox) {
      return RenleniaDb.Instance.ExecuteSQLReader(GetCachedObjectsOrderBySizeOp(sandbox), false);
    }

    /// <summary>
    /// Same selection across several sandboxes in one query, paged by maxReadNum and offset.
    /// </summary>
    public static List<RenleniaObject> GetCachedObjectsOrderBySize(List<NSSandbox> sandboxList, int maxReadNum, long offset) {
      return RenleniaDb.Instance.ExecuteSQLReader(GetCachedObjectsOrderBySizeOp(sandboxList, maxReadNum, offset), false);
    }

    private static SqlOperation<List<RenleniaObject>> GetCachedObjectsOrderBySizeOp(NSSandbox sandbox) {
      Preconditions.CheckNotNull(sandbox);
      return new SqlOperation<List<RenleniaObject>>(operatorCommand => {
        var sandboxTable = NSSandboxDAO.GetObjectTableName(sandbox);
        operatorCommand.CommandText = GetCachedObjectsSql(sandboxTable);
        return CollectRenleniaObjects(sandbox, operatorCommand);
      });
    }

    /// <summary>
    /// The checks match what GetCachedObjectsSql needs: it indexes the last sandbox, so the list
    /// must be non-empty. maxReadNum must be positive, so the LIMIT is never the unbounded -1 here.
    /// </summary>
    private static SqlOperation<List<RenleniaObject>> GetCachedObjectsOrderBySizeOp(List<NSSandbox> sandboxList, int maxReadNum, long offset) {
      Preconditions.CheckNotNull(sandboxList);
      Preconditions.CheckArgument(sandboxList.Count > 0);
      Preconditions.CheckArgument(maxReadNum > 0);
      Preconditions.CheckArgument(offset >= 0);
      return new SqlOperation<List<RenleniaObject>>(operatorCommand => {
        operatorCommand.CommandText = GetCachedObjectsSql(sandboxList, maxReadNum, offset);
        // Rows are mapped back to their sandbox through the sandbox_id column. Rows whose ID is
        // not in the list are dropped.
        return CollectRenleniaObjects(sandboxList, operatorCommand);
      });
    }

    /// <summary>
    /// Returns null when no row exists. Passing the root throws from GetObjectOp's precondition
    /// before any query runs.
    /// </summary>
    public static RenleniaObject GetObject(RenleniaPath path) {
      if (Log.IsDebugEnabled) {
        Log.Debug("Get object from:" + path);
      }

      return RenleniaDb.Instance.ExecuteSQLReader(GetObjectOp(path), true);
    }

    /// <summary>
    /// Returns the first matching row, or null when none exists.
    /// </summary>
    [CanBeNull]
    public static RenleniaObject GetObjectByFileRefNum(NSSandbox sandbox, long frn) {
      if (Log.IsDebugEnabled) {
        Log.Debug(string.Format("Get object by frn:{0} from:{1}", frn, sandbox));
      }
      return RenleniaDb.Instance.ExecuteSQLReader(GetObjectByFileRefNumOp(sandbox, frn), true);
    }

    /// <summary>
    /// Binds the exact root path for direct children and an escaped prefix pattern for deeper rows.
    /// For "/a" the pattern is "/a/%". For the root no "/" is appended, so the pattern is the root
    /// string followed by "%" and matches every dir_path that begins with it.
    /// </summary>
    private static SqlOperation<List<RenleniaObject>> GetSubRenleniaObjectsOp(RenleniaPath rootPath, int limit, long offset) {
      return new SqlOperation<List<RenleniaObject>>(operatorCommand => {
        var sandboxTable = NSSandboxDAO.GetObjectTableName(rootPath.Sandbox);
        operatorCommand.CommandText = GetSubObjectsSql(sandboxTable, limit, offset);
        var parentsPath = rootPath.ToRenleniaPath();
        var escapedParentsPath = parentsPath.Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");
        // The separator keeps sibling names that share a prefix out of the match: without it,
        // "/a%" would also match rows under "/ab".
        if (!rootPath.IsRoot) escapedParentsPath += @"/";
        escapedParentsPath += "%";
        const string escapeCharString = "^";
        operatorCommand.Parameters.AddWithValue(PARAM_DIR_PATH, parentsPath);
        operatorCommand.Parameters.AddWithValue(PARM_PATH_PATTERN, escapedParentsPath);
        operatorCommand.Parameters.AddWithValue(PARAM_ESCAPE_CHARACTER, escapeCharString);
        return CollectRenleniaObjects(rootPath.Sandbox, operatorCommand);
      });
    }

    /// <summary>
    /// Same path filter as GetSubRenleniaObjectsOp, but it returns NsObjectLite values built from
    /// the six mini columns.
    /// </summary>
    private static SqlOperation<List<NsObjectLite>> GetMiniSubRenleniaObjectsOp(RenleniaPath rootPath) {
      return new SqlOperation<List<NsObjectLite>>(operatorCommand => {
        var sandboxTable = NSSandboxDAO.GetObjectTableName(rootPath.Sandbox);
        operatorCommand.CommandText = GetMiniSubObjectsSql(sandboxTable);
        var parentsPath = rootPath.ToRenleniaPath();
        var escapedParentsPath = parentsPath.Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");
        if (!rootPath.IsRoot) escapedParentsPath += @"/";
        escapedParentsPath += "%";
        const string escapeCharString = "^";
        operatorCommand.Parameters.AddWithValue(PARAM_DIR_PATH, parentsPath);
        operatorCommand.Parameters.AddWithValue(PARM_PATH_PATTERN, escapedParentsPath);
        operatorCommand.Parameters.AddWithValue(PARAM_ESCAPE_CHARACTER, escapeCharString);
        return CollectCompressedRenleniaObjects(operatorCommand);
      });
    }

    /// <summary>
    /// A limit of -1 is passed into SQL LIMIT, which SQLite treats as unbounded, so this returns
    /// every descendant.
    /// </summary>
    public static List<RenleniaObject> GetSubRenleniaObjects(RenleniaPath rootPath) {
      return GetSubRenleniaObjects(rootPath, -1, 0);
    }

    public static List<RenleniaObject> GetSubRenleniaObjects(RenleniaPath rootPath, int limit, long offset) {
      if (Log.IsDebugEnabled) {
        Log.Debug(string.Format("GetSubRenleniaObject from:{0}, limit: {1}, offset: {2}", rootPath, limit, offset));
      }
      return RenleniaDb.Instance.ExecuteSQLReader(GetSubRenleniaObjectsOp(rootPath, limit, offset), false);
    }

    public static List<NsObjectLite> GetMiniSubRenleniaObjects(RenleniaPath rootPath) {
      if (Log.IsDebugEnabled) {
        Log.Debug("GetMiniSubRenleniaObject from:" + rootPath);
      }
      return RenleniaDb.Instance.ExecuteSQLReader(GetMiniSubRenleniaObjectsOp(rootPath), true);
    }

    /// <summary>
    /// Uses the same prefix pattern as the descendant queries, applied to the EXISTS statement.
    /// </summary>
    private static SqlOperation<bool> HasUnpopulatedSubObjectsOp(RenleniaPath path) {
      return new SqlOperation<bool>(operatorCommand => {
        var sandboxTable = NSSandboxDAO.GetObjectTableName(path.Sandbox);
        operatorCommand.CommandText = GetHasUnpopulatedSubObjectsSql(sandboxTable);
        var parentsPath = path.ToRenleniaPath();
        var escapedParentsPath = parentsPath.Replace("^", "^^").Replace("_", "^_").Replace("%", "^%");
        if (!path.IsRoot) escapedParentsPath += @"/";
        escapedParentsPath += "%";
        const string escapeCharString = "^";
        operatorCommand.Parameters.AddWithValue(PARAM_DIR_PATH, parentsPath);
        operatorCommand.Parameters.AddWithValue(PARM_PATH_PATTERN, escapedParentsPath);
        operatorCommand.Parameters.AddWithValue(PARAM_ESCAPE_CHARACTER, escapeCharString);
        using (SQLiteDataReader dataReader = operatorCommand.ExecuteReader()) {
          // EXISTS always yields one row holding 0 or 1, so this is true only when some descendant
          // carries a non-NULL unpopulated flag.
          return dataReader.Read() && dataReader.GetInt64(0) > 0;
        }
      });
    }

    public static bool HasUnpopulatedSubObjects(RenleniaPath path) {
      if (Log.IsDebugEnabled) {
        Log.Debug("HasUnpopulatedSubObjects " + path);
      }
      return RenleniaDb.Instance.ExecuteSQLReader(HasUnpopulatedSubObjectsOp(path), true);
    }

    /// <summary>
    /// Finds every object in the sandbox with the same hash and size, for example copies of the
    /// same content under different paths.
    /// </summary>
    public static List<RenleniaObject> GetSameRenleniaObjects(
        NSSandbox sandbox, string sha256HashBase64, long size) {

      var searchSql = new SqlOperation<List<RenleniaObject>>(operatorCommand => {
        operatorCommand.CommandText =
            GetSimilarObjectsSql(NSSandboxDAO.GetObjectTableName(sandbox));
        operatorCommand.Parameters.AddWithValue(PARAM_SHA256, sha256HashBase64);
        operatorCommand.Parameters.AddWithValue(PARAM_SIZE, size);

        return CollectRenleniaObjects(sandbox, operatorCommand);
      });
      Log.IfDebug(() => "Get same object: Sha256Base64: " + sha256HashBase64);

      return RenleniaDb.Instance.ExecuteSQLReader(searchSql, true);
    }

    /// <summary>
    /// Executes the command and maps every row with the single-sandbox mapper. An empty result
    /// gives an empty list, never null.
    /// </summary>
    private static List<RenleniaObject> CollectRenleniaObjects(
        NSSandbox sandbox, SQLiteCommand sqLiteCommand) {
      var ret = new List<RenleniaObject>();
      using (SQLiteDataReader dataReader = sqLiteCommand.ExecuteReader()) {
        while (dataReader.Read()) {
          ret.Add(CollectRenleniaObjects(sandbox, dataReader));
        }
      }
      return ret;
    }
    /// <summary>
    /// Like the single-sandbox version, but it skips rows the mapper returns null for, which are
    /// rows whose sandbox_id is not in the list.
    /// </summary>
    private static List<RenleniaObject> CollectRenleniaObjects(
        [NotNull]List<NSSandbox> sandboxList, SQLiteCommand sqLiteCommand) {
      var ret = new List<RenleniaObject>();
      using (SQLiteDataReader dataReader = sqLiteCommand.ExecuteReader()) {
        while (dataReader.Read()) {
          var renleniaObject = CollectRenleniaObjects(sandboxList, dataReader);
          if (renleniaObject != null) {
            ret.Add(renleniaObject);
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Reads columns by name and reverses InsertObjectOp's encoding: a NULL number becomes -1, NULL
    /// text becomes null, and a NULL flag becomes false. Directory rows go through
    /// DirectoryBuilderWithFileRef with frn and the unpopulated flag. File rows go through
    /// FileBuilder with times, size, version, hash and frn.
    /// </summary>
    private static RenleniaObject CollectRenleniaObjects(NSSandbox sandbox, SQLiteDataReader dataReader) {
      string dirName =
          dataReader.GetString(dataReader.GetOrdinal(COLUMN_DIR_PATH));
      string fileName =
          dataReader.GetString(dataReader.GetOrdinal(COLUMN_FILE_NAME));
      var nsPath = RenleniaPath.FromRenleniaPath(sandbox, dirName, fileName);
      var version =
          dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_VERSION));
      var dir =
          (!dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_DIR)) &&
           dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_DIR)));
      var sha256HashBase64 =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_HASH))
              ? null
              : dataReader.GetString(dataReader.GetOrdinal(COLUMN_HASH));
      var modifiedMtime =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_MTIME))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_MTIME));
      var createdTime =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_CTIME))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_CTIME));
      var size =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_SIZE))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_SIZE));
      var sigFileRelativePath =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_SIG))
              ? null
              : dataReader.GetString(dataReader.GetOrdinal(COLUMN_SIG));

      var crc32 =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_SIGCRC32))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_SIGCRC32));
      LocalNSExAttribute localExAttr = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_LOCALEXATTR))
                                         ? null
                                         : JsonUtils.DeserializeObject<LocalNSExAttribute>(dataReader.GetString(dataReader.GetOrdinal(COLUMN_LOCALEXATTR)));
      // Flag columns are stored as 0 or 1. NULL is read as false.
      var useCacheSpace = !dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_USE_CACHE_SPACE)) && dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_USE_CACHE_SPACE));

      var isImage = !dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_IMAGE)) && dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_IMAGE));
      var thumbnailId =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_TBLID))
              ? null
              : dataReader.GetString(dataReader.GetOrdinal(COLUMN_TBLID));
      var frn = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_FRN)) ? -1 : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_FRN));
      var unpopulated = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_UNPOPULATED)) ? false : dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_UNPOPULATED));
      // Case variants are read only for directory rows. For files the column is ignored even when
      // it holds text.
      var caseVariants = dir && !dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_CASE_VARIANTS))
                         ? JsonUtils.DeserializeObject<IList<DirCaseVariant>>(dataReader.GetString(dataReader.GetOrdinal(COLUMN_CASE_VARIANTS)))
                         : null;

      // Both builder paths then receive the same optional fields in the chained calls below.
      RenleniaObject.Builder builder = dir
                     ? RenleniaObject.Builder.DirectoryBuilderWithFileRef(nsPath, version, frn, unpopulated)
                     : RenleniaObject.Builder.FileBuilder(
                              nsPath,
                              modifiedMtime, createdTime, size,
                              version, sha256HashBase64,
                              frn);
      builder = builder.LocalExAttr(localExAttr)
                         .SigFileCRC32(crc32)
                         .SigFilePath(sigFileRelativePath)
                         .UseCacheSpace(useCacheSpace)
                         .IsImage(isImage)
                         .ThumbnailId(thumbnailId)
                         .CaseVariants(caseVariants);
      return builder.Build();

    }

    /// <summary>
    /// Column 0 is the sandbox_id added by the UNION query. SingleOrDefault returns null when no
    /// sandbox has that ID, and it throws if two sandboxes in the list share one, so the IDs must
    /// be distinct.
    /// </summary>
    private static RenleniaObject CollectRenleniaObjects(List<NSSandbox> sandboxList, SQLiteDataReader dataReader) {
      NSSandbox sandbox;
      {
        var sbId = dataReader.IsDBNull(0)
                     ? -1
                     : dataReader.GetInt64(0);
        sandbox = sandboxList.SingleOrDefault(candidate => candidate.ID == sbId);
        if (sandbox == null) return null;
      }
      string dirName =
          dataReader.GetString(dataReader.GetOrdinal(COLUMN_DIR_PATH));
      string fileName =
          dataReader.GetString(dataReader.GetOrdinal(COLUMN_FILE_NAME));
      var nsPath = RenleniaPath.FromRenleniaPath(sandbox, dirName, fileName);
      var version =
          dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_VERSION));
      var dir =
          (!dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_DIR)) &&
           dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_DIR)));
      var sha256HashBase64 =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_HASH))
              ? null
              : dataReader.GetString(dataReader.GetOrdinal(COLUMN_HASH));
      var modifiedMtime =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_MTIME))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_MTIME));
      var createdTime =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_CTIME))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_CTIME));
      var size =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_SIZE))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_SIZE));
      var sigFileRelativePath =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_SIG))
              ? null
              : dataReader.GetString(dataReader.GetOrdinal(COLUMN_SIG));

      var crc32 =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_SIGCRC32))
              ? -1
              : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_SIGCRC32));
      LocalNSExAttribute localExAttr = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_LOCALEXATTR))
                                         ? null
                                         : JsonUtils.DeserializeObject<LocalNSExAttribute>(dataReader.GetString(dataReader.GetOrdinal(COLUMN_LOCALEXATTR)));
      var useCacheSpace = !dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_USE_CACHE_SPACE)) && dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_USE_CACHE_SPACE));

      var isImage = !dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_IMAGE)) && dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_IMAGE));
      var thumbnailId =
          dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_TBLID))
              ? null
              : dataReader.GetString(dataReader.GetOrdinal(COLUMN_TBLID));
      var frn = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_FRN)) ? -1 : dataReader.GetInt64(dataReader.GetOrdinal(COLUMN_FRN));
      var unpopulated = dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_UNPOPULATED)) ? false : dataReader.GetBoolean(dataReader.GetOrdinal(COLUMN_UNPOPULATED));
      var caseVariants = dir && !dataReader.IsDBNull(dataReader.GetOrdinal(COLUMN_CASE_VARIANTS))
                         ? JsonUtils.DeserializeObject<IList<DirCaseVariant>>(dataReader.GetString(dataReader.GetOrdinal(COLUMN_CASE_VARIANTS)))
                         : null;

      RenleniaObject.Builder builder = dir
                     ? RenleniaObject.Builder.DirectoryBuilderWithFileRef(nsPath, version, frn, unpopulated)
                     : RenleniaObject.Builder.FileBuilder(
                              nsPath,
                              modifiedMtime, createdTime, size,
                              version, sha256HashBase64);
      builder = builder.LocalExAttr(localExAttr)
                         .SigFileCRC32(crc32)
                         .SigFilePath(sigFileRelativePath)
                         .UseCacheSpace(useCacheSpace)
                         .IsImage(isImage)
                         .ThumbnailId(thumbnailId)
                         .CaseVariants(caseVariants);
      return builder.Build();
    }
    /// <summary>
    /// Reads by position rather than by name. The size is replaced with the server size whenever
    /// extended attributes are present.
    /// </summary>
    private static List<NsObjectLite> CollectCompressedRenleniaObjects(SQLiteCommand sqLiteCommand) {
      var ret = new List<NsObjectLite>();
      using (SQLiteDataReader dataReader = sqLiteCommand.ExecuteReader()) {
        while (dataReader.Read()) {
          string dirName = dataReader.GetString(0);
          string fileName = dataReader.GetString(1);
          var dir =
              (!dataReader.IsDBNull(2) &&
               dataReader.GetBoolean(2));
          var modifiedTime =
              dataReader.IsDBNull(3)
                  ? -1
                  : dataReader.GetInt64(3);
          var size =
              dataReader.IsDBNull(4)
                  ? -1
                  : dataReader.GetInt64(4);
          LocalNSExAttribute localExAttr = dataReader.IsDBNull(5)
                                             ? null
                                             : JsonUtils.DeserializeObject<LocalNSExAttribute>(dataReader.GetString(5));
          // Stored extended attributes take priority: for example, a local size of 0 with a
          // ServerSize of 4096 yields an NsObjectLite with size 4096.
          if (localExAttr != null) {
            size = localExAttr.ServerSize;
          }
          var nsObjLite = new NsObjectLite(dirName, fileName, dir, modifiedTime, size);
          ret.Add(nsObjLite);
        }
      }
      return ret;
    }

    /// <summary>
    /// The root check runs when the op is built, not when it runs. Returns null when no row matches
    /// the parent path and name.
    /// </summary>
    private static SqlOperation<RenleniaObject> GetObjectOp(RenleniaPath path) {
      Preconditions.CheckArgument(!path.IsRoot, "Root path does not have an object record");
      return new SqlOperation<RenleniaObject>(operatorCommand => {
        operatorCommand.CommandText =
            GetExistSql(NSSandboxDAO.GetObjectTableName(path.Sandbox));
        operatorCommand.Parameters.AddWithValue(
            PARAM_DIR_PATH, path.GetParent().ToRenleniaPath());
        operatorCommand.Parameters.AddWithValue(
            PARAM_FILE_NAME, path.GetName());

        using (SQLiteDataReader dataReader = operatorCommand.ExecuteReader()) {
          if (dataReader.Read()) {
            return CollectRenleniaObjects(path.Sandbox, dataReader);
          }
          return null;
        }
      });
    }

    /// <summary>
    /// Reads only the first matching row. InsertObjectOp clears duplicates before each insert,
    /// which keeps frn values unique.
    /// </summary>
    private static SqlOperation<RenleniaObject> GetObjectByFileRefNumOp(NSSandbox sandbox, long frn) {
      return new SqlOperation<RenleniaObject>(operatorCommand => {
        operatorCommand.CommandText =
            GetObjectByFileRefNumSql(NSSandboxDAO.GetObjectTableName(sandbox));
        operatorCommand.Parameters.AddWithValue(PARAM_FRN, frn);

        using (SQLiteDataReader dataReader = operatorCommand.ExecuteReader()) {
          if (dataReader.Read()) {
            return CollectRenleniaObjects(sandbox, dataReader);
          }
          return null;
        }
      });
    }

    /// <summary>
    /// Deletes only the row for this path. A missing row is not an error, and descendants are
    /// untouched.
    /// </summary>
    private static SqlOperation<object> DeleteObjectOp(RenleniaPath path) {
      Preconditions.CheckNotNull(path, "Path to delete should not be null");
      Preconditions.CheckArgument(!path.IsRoot, "Fatal error, cannot delete root path.");
      return new SqlOperation<object>(operatorCommand => {
        var sandboxTable = NSSandboxDAO.GetObjectTableName(path.Sandbox);
        operatorCommand.CommandText = GetDeleteSelfSql(sandboxTable);
        operatorCommand.Parameters.AddWithValue(
            PARAM_DIR_PATH, path.GetParent().ToRenleniaPath());
        operatorCommand.Parameters.AddWithValue(
            PARAM_FILE_NAME, path.GetName());
        operatorCommand.ExecuteNonQuery();
        return null;
      });
    }

    /// <summary>
    /// Only the object's path is used; its other fields play no part in the delete.
    /// </summary>
    private static SqlOperation<object> DeleteOp(RenleniaObject renleniaObject) {
      Preconditions.CheckNotNull(renleniaObject, "Object to delete should not be null");
      Preconditions.CheckArgument(!renleniaObject.NsPath.IsRoot, "Fatal error, cannot delete root object.");
      return DeleteObjectOp(renleniaObject.NsPath);
    }

    /// <summary>
    /// Deletes the single row for this object's path.
    /// </summary>
    public static void Delete(RenleniaObject renleniaObject) {
      if (Log.IsDebugEnabled) {
        Log.Debug("Delete object: " + renleniaObject);
      }
      var ret =
          RenleniaDb.Instance.ExecuteSQLNonQuery(DeleteOp(renleniaObject), false);
    }

    /// <summary>
    /// Same as the object overload, keyed by path only.
    /// </summary>
    public static void Delete(RenleniaPath nsPath) {
      if (Log.IsDebugEnabled) {
        Log.Debug(string.Format("Delete path: {0}", nsPath));
      }
      RenleniaDb.Instance
                .ExecuteSQLNonQuery(DeleteObjectOp(nsPath), false);
    }

    /// <summary>
    /// Delete subfiles of a path
    /// </summary>
    /// <param name="dirPath">The path to be deleted</param>
    /// <param name="canDelete">Decides whether an object may be deleted</param>
    public static void DeleteRecursively(RenleniaPath dirPath, CanDelete canDelete) {
      if (Log.IsDebugEnabled) {
        Log.Debug("DeleteRecursively: " + dirPath);
      }

      var sqlOperation = new SqlOperation<object>(operatorCommand => {
        // The full list is read before any delete runs, so the reader is closed before the same
        // command is reused for the deletes.
        var subObjects = GetSubRenleniaObjectsOp(dirPath, -1, 0L).Invoke(operatorCommand);
        foreach (var renleniaObject in subObjects) {
          if (canDelete(renleniaObject.NsPath, renleniaObject.Dir)) {
            DeleteOp(renleniaObject).Invoke(operatorCommand);
          }
        }
        if (!dirPath.IsRoot) {
          var obj = GetObjectOp(dirPath).Invoke(operatorCommand);
          if (obj != null) {
            if (canDelete(dirPath, obj.Dir)) DeleteOp(obj).Invoke(operatorCommand);
          }
        }
        return null;
      });
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(sqlOperation, false);
    }

    /// <summary>
    /// Returns at most count results, newest mtime first.
    /// </summary>
    public static List<SearchResult> FindObject(NSSandbox sandbox, string[] queries, int count) {
      return RenleniaDb.Instance.ExecuteSQLReader(FindObjectOp(sandbox, queries, count), true);
    }

    /// <summary>
    /// Rejects a null sandbox or an empty query array before the op is built.
    /// </summary>
    private static SqlOperation<List<SearchResult>> FindObjectOp(NSSandbox sandbox, string[] queries, int count) {
      Preconditions.CheckArgument(sandbox != null, "Sandbox should not be null");
      Preconditions.CheckArgument(queries.Length != 0, "Queries should not be empty");
      return new SqlOperation<List<SearchResult>>(operatorCommand => {
        var result = new List<SearchResult>();

        operatorCommand.CommandText =
            GetFindObjectSql(NSSandboxDAO.GetObjectTableName(sandbox), count,
                             queries.Length);

        operatorCommand.Parameters.AddWithValue(PARAM_ESCAPE_CHARACTER, "^");

        for (int i = 0; i < queries.Length; i++) {
          string query = queries[i];
          // Escapes LIKE wildcards so that each query matches literally as a substring. For
          // example, "50%_off" becomes "50^%^_off" and is bound as "%50^%^_off%".
          query = query.Replace("^", "^^").Replace("%", "^%").Replace("_", "^_");
          operatorCommand.Parameters.AddWithValue(
              PARAM_FILE_NAME + i, "%" + query + "%");
        }
        // start to read
        using (SQLiteDataReader dataReader = operatorCommand.ExecuteReader()) {
          while (dataReader.Read()) {
            var dirPath = dataReader.GetString(0);
            var name = dataReader.GetString(1);
            var isDir = dataReader.GetBoolean(2);
            // Directories always report 0. A file without a stored mtime reports -1.
            var time = isDir ? 0 : (dataReader.IsDBNull(3) ? -1 : dataReader.GetInt64(3));
            var searchResult = new SearchResult {
                NsPath = RenleniaPath.FromRenleniaPath(sandbox, dirPath, name),
                IsDir = isDir,
                Time = time
            };
            result.Add(searchResult);
          }
        }

        return result;
      });
    }

    /// <summary>
    /// A missing property reads as 0, so a database with no recorded version reports that an
    /// upgrade is needed. A stored version above the latest throws instead of returning.
    /// </summary>
    public static bool ShouldUpgradeSchema() {
      int schemaVersion = PropertyDAO.GetInt(RenleniaDb.Instance, PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 0);
      Preconditions.CheckState(schemaVersion <= LATEST_SCHEMA_VERSION, $"Current schema version:{schemaVersion} is higher than latest version: {LATEST_SCHEMA_VERSION}. Incorrect version of client or data is corrupted?");
      return schemaVersion < LATEST_SCHEMA_VERSION;
    }

    /// <summary>
    /// Each step checks the local version after the previous step has raised it, so steps fall
    /// through in order. Starting from 15, for example, it runs V16, V17 and V18. Each step records
    /// its own number inside its operation, so a later run resumes from the last step that was
    /// saved.
    /// </summary>
    public static void UpgradeSchema() {
      int schemaVersion = PropertyDAO.GetInt(RenleniaDb.Instance, PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 0);
      Preconditions.CheckState(schemaVersion <= LATEST_SCHEMA_VERSION, $"Current schema version:{schemaVersion} is higher than latest version: {LATEST_SCHEMA_VERSION}");
      if (schemaVersion == LATEST_SCHEMA_VERSION) {
        return;
      }
      // This also covers the default 0 read when no version was ever saved. New databases avoid it
      // because CreateTable saves the latest version.
      if (schemaVersion < 11) {
        throw new FatalException("Database schema is seriously out of date, to reset database, please remove LocalRenlenia folder and restart current client.");
      }

      if (schemaVersion == 11) {
        UpdateToV12();
        schemaVersion = 12;
      }

      if (schemaVersion == 12) {
        UpdateToV13();
        schemaVersion = 13;
      }

      if (schemaVersion == 13) {
        UpdateToV14();
        schemaVersion = 14;
      }
      if (schemaVersion == 14) {
        UpdateToV15();
        schemaVersion = 15;
      }

      if (schemaVersion == 15) {
        UpdateToV16();
        schemaVersion = 16;
      }

      if (schemaVersion == 16) {
        UpdateToV17();
        schemaVersion = 17;
      }

      if (schemaVersion == 17) {
        UpdateToV18();
        schemaVersion = LATEST_SCHEMA_VERSION;
      }
    }

    /// <summary>
    /// After this, UpgradeSchema returns at once, because the stored version equals the latest.
    /// </summary>
    internal static void CreateTable() {
      // Object tables are made per sync folder (NSSandboxDAO.InitSandbox); a new database starts at
      // the latest schema.
      SaveSchemaVersion();
    }

    /// <summary>
    /// Writes the version immediately. SaveLatestSchemaVersionOp returns the same write as an op,
    /// so it can be combined with other work on one command.
    /// </summary>
    internal static void SaveSchemaVersion() {
      PropertyDAO.Save(RenleniaDb.Instance, PropertyDAO.PROPERTY_KEY_INTERNAL, new Property(PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, LATEST_SCHEMA_VERSION.ToString()));
    }

    public static SqlOperation<object> SaveLatestSchemaVersionOp() {
      return PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, new  Property(PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, LATEST_SCHEMA_VERSION.ToString()));
    }
    /// <summary>
    /// For every sandbox table, lists its columns and adds the version, hash and frn columns that
    /// are missing, so running it on a table that already has some of them adds only the others.
    /// </summary>
    private static void UpdateToV12() {
      Log.Info("Upgrading to v12...");
      RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
          operatorCommand => {
            //find out all sandboxes
            foreach (var sandbox in NSSandboxDAO.CreateReadAllSandboxesOp().Invoke(operatorCommand)) {
              //for each sandbox table, get version
              var tablename = NSSandboxDAO.GetObjectTableName(sandbox);
              operatorCommand.CommandText = "PRAGMA table_info(" + tablename + ")";
              bool version_column_exists = false;
              bool sha256_column_exists = false;
              bool frn_column_exists = false;
              using (SQLiteDataReader dataReader = operatorCommand.ExecuteReader()) {
                var nameColumn = dataReader.GetOrdinal("name");
                while (dataReader.Read()) {
                  string name = dataReader.GetString(nameColumn);
                  if (name.Equals(COLUMN_VERSION)) {
                    version_column_exists = true;
                  } else if (name.Equals(COLUMN_HASH)) {
                    sha256_column_exists = true;
                  } else if (name.Equals(COLUMN_FRN)) {
                    frn_column_exists = true;
                  }
                }
              }
              if (!version_column_exists) {
                operatorCommand.CommandText = "ALTER TABLE " + tablename + " ADD COLUMN " + COLUMN_VERSION + " INTEGER";
                operatorCommand.ExecuteNonQuery();
              }
              if (!sha256_column_exists) {
                operatorCommand.CommandText = "ALTER TABLE " + tablename + " ADD COLUMN " + COLUMN_HASH + " TEXT";
                operatorCommand.ExecuteNonQuery();
              }
              if (!frn_column_exists) {
                operatorCommand.CommandText = "ALTER TABLE " + tablename + " ADD COLUMN " + COLUMN_FRN + " INTEGER DEFAULT NULL";
                operatorCommand.ExecuteNonQuery();
              }
            }
            PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 12).Invoke(operatorCommand);
            return null;
          }), false);


    }

    /// <summary>
    /// For each sandbox whose config holds a non-empty dirty_files list, moves it to a new mirror
    /// location with the same ID. The step drops three config entries, saves the new sandbox
    /// config, renames the config table and replaces the object table with an empty one. That
    /// sandbox's object records are therefore discarded. The config is saved before the rename, so
    /// it moves with the table.
    /// </summary>
    private static void UpdateToV13() {
      Log.Info("Upgrading to v13...");
      RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
          operatorCommand => {
            //find out all sandboxes
            foreach (var sandbox in NSSandboxDAO.CreateReadAllSandboxesOp().Invoke(operatorCommand)) {
              var configTableName = NSSandboxDAO.GetConfigTableName(sandbox);
              var objectTableName = NSSandboxDAO.GetObjectTableName(sandbox);

              var dirtyFilesProperty = PropertyDAO.Get(RenleniaDb.Instance, configTableName, "dirty_files");
              var dirs = dirtyFilesProperty?.Value == null ? null : JsonUtils.DeserializeObject<List<string>>(dirtyFilesProperty.Value);
              if (dirs != null && dirs.Count > 0) {
                var newMirrorLocation = MirrorHelper.CreateNewSandboxBindLocation(sandbox);
                var newSandbox = new NSSandbox(sandbox.ID, sandbox.Magic, newMirrorLocation, false);
                var newConfigTableName = NSSandboxDAO.GetConfigTableName(newSandbox);
                var newObjectTableName = NSSandboxDAO.GetObjectTableName(newSandbox);
                PropertyDAO.DeleteOp(configTableName, "dirty_files")(operatorCommand);
                PropertyDAO.DeleteOp(configTableName, "background_task")(operatorCommand);
                PropertyDAO.DeleteOp(configTableName, "background_task_list_file")(operatorCommand);

                var json = JsonUtils.SerializeObject(newSandbox);
                PropertyDAO.SaveOp(configTableName, PropertyDAO.PROPERTY_NAME_SANDBOX_CONFIG, json)(operatorCommand);
                operatorCommand.CommandText = "ALTER TABLE " + configTableName + " RENAME TO " + newConfigTableName;
                operatorCommand.ExecuteNonQuery();
                operatorCommand.CommandText = "DROP TABLE " + objectTableName;
                operatorCommand.ExecuteNonQuery();
                CreateObjectTableOp(newObjectTableName)(operatorCommand);
              }
            }
            PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 13).Invoke(operatorCommand);
            return null;
          }), false);
    }

    /// <summary>
    /// Replaces a stored plain token with its encrypted form under encrypted_token and removes the
    /// plain entry. When no token exists, only the version is recorded.
    /// </summary>
    private static void UpdateToV14() {
      Log.Info("Upgrading to v14...");
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
        operatorCommand => {
          var tokenProperty = PropertyDAO.GetOp(PropertyDAO.PROPERTY_KEY_INTERNAL, "token").Invoke(operatorCommand);
          if (tokenProperty?.Value != null) {
            var encryptedToken = EncryptedToken.Encrypt(tokenProperty.Value);
            PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, "encrypted_token", encryptedToken).Invoke(operatorCommand);
            PropertyDAO.DeleteOp(PropertyDAO.PROPERTY_KEY_INTERNAL, "token").Invoke(operatorCommand);
          }
          PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 14).Invoke(operatorCommand);
          return null;
        }), false);
    }

    /// <summary>
    /// For every sandbox whose config contains online_only_mode, deletes both that entry and
    /// selective_sync_enabled. Sandboxes without it are left as they are.
    /// </summary>
    private static void UpdateToV15() {
      Log.Info("Upgrading to v15...");
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
        operatorCommand => {
          foreach (var sandbox in NSSandboxDAO.CreateReadAllSandboxesOp().Invoke(operatorCommand)) {
            string configTableName = NSSandboxDAO.GetConfigTableName(sandbox);
            if (PropertyDAO.GetOp(configTableName, "online_only_mode").Invoke(operatorCommand) != null) {
              PropertyDAO.DeleteOp(configTableName, "selective_sync_enabled").Invoke(operatorCommand);
              var unused = PropertyDAO.DeleteOp(configTableName, "online_only_mode").Invoke(operatorCommand);
            }
          }
          PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 15).Invoke(operatorCommand);
          return null;
        }), false);
    }

    /// <summary>
    /// Removes one internal property if it is present, then records version 16.
    /// </summary>
    private static void UpdateToV16() {
      Log.Info("Upgrading to v16...");
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
        operatorCommand => {
          if (PropertyDAO.GetOp(PropertyDAO.PROPERTY_KEY_INTERNAL, "w10_remove_last_token_id").Invoke(operatorCommand) != null) {
            PropertyDAO.DeleteOp(PropertyDAO.PROPERTY_KEY_INTERNAL, "w10_remove_last_token_id").Invoke(operatorCommand);
          }
          PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 16).Invoke(operatorCommand);
          return null;
        }), false);
    }

    /// <summary>
    /// Overwrites CommandText on the shared command, so callers must set their own statement
    /// afterwards, as UpdateToV17 and UpdateToV18 do. The name comparison is an exact,
    /// case-sensitive string match.
    /// </summary>
    private static bool ColumnExists(SQLiteCommand operatorCommand, string tableName, string columnName) {
      operatorCommand.CommandText = "PRAGMA table_info(" + tableName + ")";
      using (SQLiteDataReader dataReader = operatorCommand.ExecuteReader()) {
        var nameColumn = dataReader.GetOrdinal("name");
        while (dataReader.Read()) {
          if (dataReader.GetString(nameColumn).Equals(columnName)) return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Adds the unpopulated, image and tblId columns where missing. It creates the unpopulated
    /// index with IF NOT EXISTS, because tables built by CreateObjectTableOp already have an index
    /// with that name.
    /// </summary>
    private static void UpdateToV17() {
      Log.Info("Upgrading to v17...");
      RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
        operatorCommand => {
          foreach (var sandbox in NSSandboxDAO.CreateReadAllSandboxesOp().Invoke(operatorCommand)) {
            string objectTableName = NSSandboxDAO.GetObjectTableName(sandbox);
            var rowsAffected = 0;
            if (!ColumnExists(operatorCommand, objectTableName, COLUMN_UNPOPULATED)) {
              operatorCommand.CommandText = "ALTER TABLE " + objectTableName + " ADD COLUMN " + COLUMN_UNPOPULATED + " INTEGER DEFAULT NULL";
              rowsAffected = operatorCommand.ExecuteNonQuery();
            }
            operatorCommand.CommandText = "CREATE INDEX IF NOT EXISTS " + objectTableName + "_unpopulated_index ON " + objectTableName + " (" + COLUMN_UNPOPULATED + ")";
            rowsAffected = operatorCommand.ExecuteNonQuery();
            if (!ColumnExists(operatorCommand, objectTableName, COLUMN_IMAGE)) {
              // SQLite only allows adding a NOT NULL column when it has a non-NULL default.
              // Existing rows receive 0, which readers treat as "not an image".
              operatorCommand.CommandText = "ALTER TABLE " + objectTableName + " ADD COLUMN " + COLUMN_IMAGE + " INTEGER NOT NULL DEFAULT 0";
              rowsAffected = operatorCommand.ExecuteNonQuery();
            }
            if (!ColumnExists(operatorCommand, objectTableName, COLUMN_TBLID)) {
              operatorCommand.CommandText = "ALTER TABLE " + objectTableName + " ADD COLUMN " + COLUMN_TBLID + " TEXT";
              rowsAffected = operatorCommand.ExecuteNonQuery();
            }
          }
          PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, 17).Invoke(operatorCommand);
          return null;
        }), false);
    }

    /// <summary>
    /// Adds case_variants to each object table that lacks it. Existing rows get NULL, which readers
    /// turn into null case variants.
    /// </summary>
    private static void UpdateToV18() {
      Log.Info("Upgrading to v18...");
      var ret = RenleniaDb.Instance.ExecuteSQLNonQuery(new SqlOperation<object>(
        operatorCommand => {
          foreach (var sandbox in NSSandboxDAO.CreateReadAllSandboxesOp().Invoke(operatorCommand)) {
            string objectTableName = NSSandboxDAO.GetObjectTableName(sandbox);
            if (!ColumnExists(operatorCommand, objectTableName, COLUMN_CASE_VARIANTS)) {
              operatorCommand.CommandText = "ALTER TABLE " + objectTableName + " ADD COLUMN " + COLUMN_CASE_VARIANTS + " TEXT";
              var rowsAffected = operatorCommand.ExecuteNonQuery();
            }
          }
          PropertyDAO.SaveOp(PropertyDAO.PROPERTY_KEY_INTERNAL, PropertyDAO.PROPERTY_NAME_SCHEMA_VERSION, LATEST_SCHEMA_VERSION).Invoke(operatorCommand);
          return null;
        }), false);
    }
  }
}
