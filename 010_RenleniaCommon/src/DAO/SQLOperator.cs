using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using Renlenia.Common.Exceptions;
using SyvoNor.Utils;

namespace Renlenia.Common.DAO
{
    /// <summary>
    /// All database work runs on one background executor thread, which owns a thread-static
    /// connection. Callers queue delegates and block on a future until the executor finishes.
    /// The database file path is read through a delegate each time a connection is opened.
    /// </summary>
    public abstract class SQLOperator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SQLOperator));
        private const int SQLITE_VERSION = 3;
        public const string PARAM_ESCAPE = "@escape";
        public const string ESCAPE_VALUE = "|";
        public const string WILDCARD_ZERO_OR_MORE = "%";
        public const string WILDCARD_ONE = "_";

        public const string ESCAPE_REPLACE_WILDCARD_ZERO_OR_MORE = "|%";
        public const string ESCAPE_REPLACE_WILDCARD_ONE = "|_";
        public const string ESCAPE_REPLACE_ESCAPE_VALUE = "||";
        private const long DB_VACUUM_FREELIST_SIZE_THRESHOLD = 10485760;

        /// <summary>
        /// Name of the case-insensitive collation RenleniaObjectDAO puts on file names when
        /// NsConfig.SqliteUnicodeNoCaseCollation is on.
        /// </summary>
        public const string UNICODE_NOCASE_COLLATION = "unicode_nocase";

        private readonly Func<string> dataBaseFilePathGetter;

        protected readonly Thread executor;

        private string synchronousMode;

        private volatile bool isUnicodeNoCaseCollationEnabled;

        /// <summary>
        /// Only the executor thread opens, uses and closes this connection.
        /// </summary>
        private SQLiteConnection threadLocalConn;

        private readonly BlockingCollection<Runnable> executeQueue =
            new BlockingCollection<Runnable>(4096);

        protected SQLOperator(Func<string> dataBaseFilePathGetter)
        {
            Preconditions.CheckNotNull(dataBaseFilePathGetter);
            this.dataBaseFilePathGetter = dataBaseFilePathGetter;
            this.executor = new Thread(this.taskLoop);
            this.executor.IsBackground = true;
            this.executor.Priority = ThreadPriority.AboveNormal;
            this.executor.Name = string.Format("SQLOperator<{0}>", GetType().Name);
            this.executor.Start();
        }

        public delegate T SqlOperation<T>(SQLiteCommand cmd);

        public delegate void Runnable();

        public string DataBaseFilePath
        {
            get { return dataBaseFilePathGetter(); }
        }

        public string ConnectionString
        {
            get { return "Data Source=" + DataBaseFilePath + ";Version=" + SQLITE_VERSION; }
        }

        protected abstract void CreateTable();

        private void taskLoop()
        {
            foreach (var task in this.executeQueue.GetConsumingEnumerable())
            {
                // Tasks that use futures catch their exceptions and pass them to the future.
                task();
            }
            CloseThreadLocalConn();
        }

        private void CloseThreadLocalConn()
        {
            if (this.threadLocalConn != null)
            {
                this.threadLocalConn.Dispose();
            }
            this.threadLocalConn = null;
        }

        private static void CheckPragmaValue(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.All(char.IsLetterOrDigit))
            {
                throw new ArgumentException("Invalid pragma value: " + value);
            }
        }

        /// <summary>
        /// If the executor queued a task and then waited on it, it would wait for itself forever,
        /// so that case fails fast.
        /// </summary>
        private void AddTaskToQ(Runnable task)
        {
            if (Thread.CurrentThread.ManagedThreadId == executor.ManagedThreadId)
            {
                throw new FatalException("The db executor is pushing another task to the queue. This may cause deadlock when the exeuctor enters into block wait. Please fix it");
            }
            this.executeQueue.Add(task);
        }

        /// <summary>
        /// A one-shot result holder, set once with a value or an exception; Get blocks until then
        /// and rethrows a stored exception wrapped in a SQLiteException.
        /// </summary>
        private class DBFuture<T>
        {
            private T value;
            private Exception exception;
            private bool done;

            public T Get()
            {
                lock (this)
                {
                    while (!done)
                    {
                        Monitor.Wait(this);
                    }
                    if (exception != null)
                    {
                        throw new SQLiteException("Get exception while executing db task", exception);
                    }
                    return value;
                }
            }

            public void Set(T value)
            {
                lock (this)
                {
                    Preconditions.CheckState(!done, "The future has been set some value");
                    this.value = value;
                    done = true;
                    Monitor.PulseAll(this);
                }
            }

            public void SetException(Exception exception)
            {
                Preconditions.CheckNotNull(exception);
                lock (this)
                {
                    Preconditions.CheckState(!done, "The future has been set some value");
                    this.exception = exception;
                    done = true;
                    Monitor.PulseAll(this);
                }
            }
        }

        private T RunOnExecutor<T>(Func<T> work)
        {
            var future = new DBFuture<T>();
            AddTaskToQ(delegate
            {
                try
                {
                    future.Set(work());
                }
                catch (Exception ex)
                {
                    future.SetException(ex);
                }
            });
            return future.Get();
        }

        private SQLiteConnection GetConnection()
        {
            if (this.threadLocalConn == null)
            {
                var conn = new SQLiteConnection(ConnectionString);
                conn.Open();
                if (isUnicodeNoCaseCollationEnabled)
                {
                    RegisterUnicodeNoCaseCollation(conn);
                }
                if (!string.IsNullOrEmpty(synchronousMode))
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("PRAGMA synchronous = {0};", synchronousMode);
                        cmd.ExecuteNonQuery();
                    }
                }
                this.threadLocalConn = conn;
            }
            return this.threadLocalConn;
        }

        /// <summary>
        /// Without autoCommit, the operation runs in a transaction that commits only if the
        /// operation returns normally and rolls back if it throws.
        /// </summary>
        private T ExecuteSQLRequest<T>(SqlOperation<T> operation, bool autoCommit)
        {
            return RunOnExecutor(() =>
            {
                var conn = GetConnection();
                using (var cmd = conn.CreateCommand())
                {
                    if (autoCommit)
                    {
                        return operation(cmd);
                    }
                    using (var transaction = conn.BeginTransaction())
                    {
                        cmd.Transaction = transaction;
                        var ret = operation(cmd);
                        transaction.Commit();
                        return ret;
                    }
                }
            });
        }

        public T ExecuteSQLNonQuery<T>(SqlOperation<T> operation, bool autoCommit = false)
        {
            return ExecuteSQLRequest(operation, autoCommit);
        }

        public T ExecuteSQLReader<T>(SqlOperation<T> operation, bool autoCommit = false)
        {
            return ExecuteSQLRequest(operation, autoCommit);
        }

        /// <summary>
        /// Registers the unicode_nocase collation on an open connection: strings compare by
        /// Unicode case-insensitive ordinal order.
        /// </summary>
        public static void RegisterUnicodeNoCaseCollation(SQLiteConnection conn)
        {
            conn.BindFunction(new SQLiteFunctionAttribute(UNICODE_NOCASE_COLLATION, 2, FunctionType.Collation),
                new UnicodeNoCaseCollation());
        }

        private class UnicodeNoCaseCollation : SQLiteFunction
        {
            public override int Compare(string param1, string param2)
            {
                return string.Compare(param1, param2, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Closes the executor's connection; the next request opens a new one, with the
        /// unicode_nocase collation registered when enabled.
        /// </summary>
        public void Restart(bool isUnicodeNoCaseCollationEnabled)
        {
            RunOnExecutor<object>(() =>
            {
                CloseThreadLocalConn();
                this.isUnicodeNoCaseCollationEnabled = isUnicodeNoCaseCollationEnabled;
                return null;
            });
        }

        /// <summary>
        /// Runs PRAGMA integrity_check with at most maxErrors rows; true when the database is ok.
        /// </summary>
        public bool IntegrityCheck(int maxErrors)
        {
            var rows = ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = string.Format("PRAGMA integrity_check({0})", maxErrors);
                var result = new List<string>();
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        result.Add(rd.GetString(0));
                    }
                }
                return result;
            }, true);
            var ok = rows.Count == 1 && rows[0] == "ok";
            if (!ok)
            {
                log.Error("Database integrity check failed: " + string.Join("; ", rows));
            }
            return ok;
        }

        private void OverwriteDBFile()
        {
            RunOnExecutor<object>(() =>
            {
                // The open connection is closed first so the file can be recreated. The next
                // request opens a new connection.
                CloseThreadLocalConn();
                var path = DataBaseFilePath;
                Preconditions.CheckState(!string.IsNullOrEmpty(path), "don't have database file path!");
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                SQLiteConnection.CreateFile(path);
                return null;
            });
            if (log.IsDebugEnabled)
            {
                log.Debug("Overwrite DB file");
            }
        }

        public void DeleteDatabase()
        {
            RunOnExecutor<object>(() =>
            {
                CloseThreadLocalConn();
                if (File.Exists(DataBaseFilePath))
                {
                    File.Delete(DataBaseFilePath);
                }
                return null;
            });
        }

        public void Close()
        {
            RunOnExecutor<object>(() =>
            {
                CloseThreadLocalConn();
                return null;
            });
        }

        private int ReadPragmaInt(string pragma)
        {
            return ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "PRAGMA " + pragma;
                using (var rd = cmd.ExecuteReader())
                {
                    if (rd.Read())
                    {
                        return rd.GetInt32(0);
                    }
                    throw new ApplicationException("Can not read " + pragma);
                }
            }, true);
        }

        public int GetDBPageSize()
        {
            return ReadPragmaInt("page_size");
        }

        public int GetDBPageCount()
        {
            return ReadPragmaInt("page_count");
        }

        public int GetDBFreelistCount()
        {
            return ReadPragmaInt("freelist_count");
        }

        /// <summary>
        /// Only when the file is at least 10 MiB and its free pages add up to 10 MiB or more.
        /// Should only be called when the db file already exists.
        /// </summary>
        public bool ShouldVacuum()
        {
            var fileSize = new FileInfo(DataBaseFilePath).Length;
            if (fileSize >= DB_VACUUM_FREELIST_SIZE_THRESHOLD)
            {
                var pageSize = GetDBPageSize();
                var freelistCount = GetDBFreelistCount();
                if ((long)pageSize * freelistCount >= DB_VACUUM_FREELIST_SIZE_THRESHOLD)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("There are {0} free list pages, and the page size is {1}.",
                            freelistCount, pageSize);
                    }
                    return true;
                }
            }
            return false;
        }

        public void VacuumDBFile()
        {
            ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "VACUUM";
                cmd.ExecuteNonQuery();
                return null;
            }, true);
        }

        /* See https://www.sqlite.org/pragma.html */
        public static class JournalMode
        {
            public const string SQL_KEY = "journal_mode";

            public const string Delete = "DELETE";
            public const string Truncate = "TRUNCATE";
            public const string Persist = "PERSIST";
            public const string Memory = "MEMORY";
            public const string Wal = "WAL";
            public const string Off = "OFF";
        }

        public void SetJournalMode(string mode)
        {
            CheckPragmaValue(mode);
            ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = string.Format("PRAGMA {0}={1}", JournalMode.SQL_KEY, mode);
                cmd.ExecuteNonQuery();
                return null;
            }, true);
        }

        public static class SynchronousMode
        {
            public const string SQL_KEY = "synchronous";

            public const string Off = "off";
            public const string Normal = "normal";
            public const string Full = "full";
        }

        /// <summary>
        /// Applies the mode now and to every connection opened later.
        /// </summary>
        public void SetSyncMode(string mode)
        {
            CheckPragmaValue(mode);
            this.synchronousMode = mode;
            ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = string.Format("PRAGMA {0}={1}", SynchronousMode.SQL_KEY, mode);
                cmd.ExecuteNonQuery();
                return null;
            }, true);
        }

        /// <summary>
        /// The file is recreated on the executor first, and then the tables are created on the
        /// fresh database.
        /// </summary>
        public virtual void OverwriteDatabase()
        {
            this.OverwriteDBFile();
            this.CreateTable();
        }
    }
}
