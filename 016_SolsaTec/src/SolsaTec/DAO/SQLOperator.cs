/*
 * Serializes all SQLite work for one database file onto a single background executor thread. Init
 * builds the connection string and starts the thread, which loops taking Runnable delegates from
 * executeQueue. Each public operation wraps its work in a delegate, enqueues it through AddTaskToQ
 * and blocks on a DBFuture until the executor stores a result or an exception. The one
 * SQLiteConnection is opened lazily by the first request and is only touched from tasks running on
 * the executor, which is why closing, overwriting and deleting the file are queued as tasks too.
 * Subclasses must set dataBaseFilePath and call Init before any request, and they supply the
 * CreateTable that OverwriteDatabase uses.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.IO;
using SyvoNor.DataStructure;
using SolsaTec.Common;
using SyvoNor.Utils;
using log4net;

namespace SolsaTec.DAO
{
    public abstract class SQLOperator
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(SQLOperator));
        /// <summary>
        /// Goes into the connection string as Version=3.
        /// </summary>
        private const int SQLITE_VERSION = 3;
        /// <summary>
        /// Name of the SQL parameter meant to carry ESCAPE_VALUE as the LIKE escape character.
        /// </summary>
        public const string PARAM_ESCAPE = "@escape";
        public const string ESCAPE_VALUE = "|";
        public const string WILDCARD_ZERO_OR_MORE = "%";
        public const string WILDCARD_ONE = "_";

        /// <summary>
        /// Escaped forms of the two wildcards and of the escape character itself; replacing each
        /// occurrence in user text with these gives a LIKE pattern that matches that text literally
        /// when "|" is the escape character.
        /// </summary>
        public const string ESCAPE_REPLACE_WILDCARD_ZERO_OR_MORE = "|%";
        public const string ESCAPE_REPLACE_WILDCARD_ONE = "|_";
        public const string ESCAPE_REPLACE_ESCAPE_VALUE = "||";
        /// <summary>
        /// 10485760 bytes is 10 MiB; ShouldVacuum compares both the file size and the free-page
        /// bytes against it.
        /// </summary>
        private const long DB_VACUUM_FREELIST_SIZE_THRESHOLD = 10485760;

        /// <summary>
        /// Set by the subclass before Init; Init refuses to run while it is null or empty.
        /// </summary>
        protected string dataBaseFilePath;

        protected string connectionString;

        /// <summary>
        /// Null until Init; Init uses it to reject a second call, and AddTaskToQ compares its
        /// thread ID with the caller's.
        /// </summary>
        protected Thread executor;

        private string synchronousMode;

        /// <summary>
        /// The open connection, or null when none is open; it is created, used and disposed only
        /// inside tasks run on the executor thread, so no lock guards it.
        /// </summary>
        [ThreadStatic]
        protected SQLiteConnection threadLocalConn;

        /// <summary>
        /// Shared between calling threads, which enqueue, and the executor, the only thread that
        /// dequeues.
        /// </summary>
        private readonly BlockingQueue executeQueue = 
            new BlockingQueue(4096);

        /// <summary>
        /// Disposes the current connection if there is one and clears the field, so the next
        /// ExecuteSQLRequest opens a fresh one; it must run on the executor.
        /// </summary>
        private void CloseThreadLocalConn()
        {
            SQLiteConnection conn = this.threadLocalConn;
            if (conn != null) 
            {
                conn.Dispose();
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
        
        protected void Init()
        {
            Init(null);
        }

        /// <summary>
        /// All checks run before the thread is created, so a failed check leaves executor null and
        /// Init can be called again.
        /// </summary>
        protected void Init(string synchronousMode)
        {
            Preconditions.CheckState(this.executor == null, "can't init twice");
            Preconditions.CheckState(!String.IsNullOrEmpty(dataBaseFilePath), "don't have database file path!");
            if (!String.IsNullOrEmpty(synchronousMode))
            {
                CheckPragmaValue(synchronousMode);
            }
            this.synchronousMode = synchronousMode;
            this.connectionString = "Data Source=" + dataBaseFilePath + ";Version=" + SQLITE_VERSION;
            this.executor = new Thread(this.taskLoop);
            // A background thread does not keep the process alive on its own.
            this.executor.IsBackground = true;
            this.executor.Priority = ThreadPriority.AboveNormal;
            // Only the file name is used, e.g. a database at data\cache.db gives a thread named
            // "SQLOperator<cache.db>".
            this.executor.Name = string.Format("SQLOperator<{0}>", Path.GetFileName(dataBaseFilePath));
            this.executor.Start();

            if (log.IsDebugEnabled)
            {
                log.Debug("DB executor started");
            }
        }

        /// <summary>
        /// Tasks run one at a time in queue order, so requests from all threads are serialized on
        /// this thread.
        /// </summary>
        protected void taskLoop()
        {
            while (true)
            {
                Runnable task = null;
                try
                {
                    task = this.executeQueue.Dequeue() as Runnable;
                }
                catch (ThreadAbortException)
                {
                    // An abort while blocked in Dequeue leaves the loop so the connection can be
                    // closed below.
                    break;
                }

                task();
            }
            CloseThreadLocalConn();
        }

        /// <summary>
        /// Every caller blocks on a future right after enqueuing; if the executor did that, it
        /// would wait for a task only it can run. Such a call therefore fails at once with
        /// FatalException.
        /// </summary>
        private void AddTaskToQ(Runnable task)
        {
            if (Thread.CurrentThread.ManagedThreadId == executor.ManagedThreadId)
            {
                throw new FatalException("The db executor is pushing another task to the queue. This may cause deadlock when the exeuctor enters into block wait. Please fix it");
            }
            this.executeQueue.Enqueue(task);
        }

        /// <summary>
        /// One-shot result slot passed from the executor to the waiting caller: only one of Set or
        /// SetException may be called, and Get blocks until then.
        /// </summary>
        private class DBFuture<T>
        {
            private T value;
            private System.Exception exception;
            private bool done = false;

            public T Get()
            {
                T ret;
                lock (this)
                {
                    // Checking done in a loop under the lock means a Set that happened before Get
                    // is seen without waiting, and any wake-up that comes before done is true
                    // waits again.
                    while (!done)
                    {
                        bool success = Monitor.Wait(this);
                        Preconditions.CheckState(success, "Why ret is not true");
                    }

                    if (exception != null)
                    {
                        // The executor's exception becomes the inner exception and is thrown on
                        // the caller's thread, so a failed request always reaches callers as
                        // SQLiteException.
                        throw new SQLiteException("Get exception while executing db task", exception);
                    }

                    ret = value;
                }
                return ret;
            }

            public void Set(T value)
            {
                lock (this)
                {
                    // A second Set or SetException fails this check, so a stored value is never
                    // overwritten.
                    Preconditions.CheckState(!done, "The future has been set some value");
                    this.value = value;
                    done = true;
                    // Wakes every thread waiting in Get.
                    Monitor.PulseAll(this);
                }
            }

            public void SetException(System.Exception exception)
            {
                Preconditions.CheckNotNull(exception);
                lock (this)
                {
                    Preconditions.CheckState(!done, "The future has been set some value");
                    done = true;
                    this.exception = exception;
                    Monitor.PulseAll(this);
                }
            }
        }

        /// <summary>
        /// Closes the connection first so the file is not held open, then recreates an empty
        /// database file at the same path; the next request opens a new connection to it.
        /// </summary>
        private void OverwriteDBFile()
        {
            DBFuture<Object> future = new DBFuture<Object>();
            AddTaskToQ(delegate() 
            {
                try
                {
                    CloseThreadLocalConn();
                    DirectoryUtils.PrepareEnvironmentForCreatingFile(dataBaseFilePath);
                    SQLiteConnection.CreateFile(this.dataBaseFilePath);
                    future.Set(null);
                }
                catch (System.Exception ex)
                {
                    future.SetException(ex);
                }
            });

            if (log.IsDebugEnabled)
            {
                log.Debug("Overwrite DB file");
            }

            future.Get();
        }

        /// <summary>
        /// Queued like other work, so the file is deleted only after earlier requests finish and
        /// the connection is closed; a missing file is not an error.
        /// </summary>
        public void DeleteDatabase()
        {
            DBFuture<Object> future = new DBFuture<Object>();
            AddTaskToQ(delegate()
            {
                try
                {
                    CloseThreadLocalConn();
                    if (File.Exists(this.dataBaseFilePath))
                    {
                        File.Delete(this.dataBaseFilePath);
                    }
                    future.Set(null);
                }
                catch (System.Exception ex)
                {
                    future.SetException(ex);
                }
            });

            future.Get();
        }

        /// <summary>
        /// Closes the connection but leaves the executor running, so a later request reopens the
        /// database.
        /// </summary>
        public void Close()
        {
            DBFuture<Object> future = new DBFuture<Object>();
            AddTaskToQ(delegate()
            {
                CloseThreadLocalConn();
                future.Set(null);
            });

            future.Get();
        }

        /// <summary>
        /// Work run on the executor against a command created on the shared connection; its return
        /// value becomes the caller's result.
        /// </summary>
        internal delegate T SqlOperation<T>(SQLiteCommand cmd);

        /// <summary>
        /// Blocks the calling thread until the operation has run on the executor, then returns its
        /// result or throws SQLiteException wrapping the failure. With autoCommit true the
        /// operation runs without an explicit transaction; with false all its statements run in one
        /// transaction.
        /// </summary>
        internal T ExecuteSQLRequest<T>(SqlOperation<T> operation, bool autoCommit)
        {
            DBFuture<T> future = new DBFuture<T>();
            AddTaskToQ(delegate()
            {
                try
                {
                    if (this.threadLocalConn == null)
                    {
                        SQLiteConnection conn = new SQLiteConnection(connectionString);
                        conn.Open();
                        if (!String.IsNullOrEmpty(synchronousMode))
                        {
                            using (var cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = String.Format("PRAGMA synchronous = {0};", synchronousMode);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        this.threadLocalConn = conn;
                    }
                    // Each request gets a fresh command that is disposed afterwards, so command
                    // text and parameters never carry over between operations.
                    using (var cmd = this.threadLocalConn.CreateCommand())
                    {
                        T ret;
                        if (autoCommit)
                        {
                            ret = operation(cmd);
                        }
                        else
                        {
                            using (var transaction = this.threadLocalConn.BeginTransaction())
                            {
                                // shouldCommit becomes true only when the operation returns, so an
                                // exception from it rolls the transaction back and still reaches
                                // the catch below, which hands it to the future.
                                bool shouldCommit = false;
                                try
                                {
                                    ret = operation(cmd);
                                    shouldCommit = true;
                                }
                                finally
                                {
                                    if (shouldCommit)
                                    {
                                        transaction.Commit();
                                    }
                                    else
                                    {
                                        transaction.Rollback();
                                    }
                                }
                            }
                        }
                        // Reached only after any commit has succeeded; a failing commit goes to
                        // the catch and is reported through SetException.
                        future.Set(ret);
                    }
                }
                catch (System.Exception ex)
                {
                    future.SetException(ex);
                }
            });
            return future.Get();
        }

        /// <summary>
        /// Unlike the page and free-list counts, a missing row is treated as an error here.
        /// </summary>
        public int GetDBPageSize()
        {
            return ExecuteSQLRequest<int>
                (delegate(SQLiteCommand cmd) {
                    cmd.CommandText = String.Format("PRAGMA page_size");
                    int ret;
                    using (var rd = cmd.ExecuteReader()) 
                    {
                        if (rd.Read()) 
                        {
                            ret = rd.GetInt32(0);
                        }
                        else 
                        {
                            throw new ApplicationException("Can not read page size");
                        }
                    }
                    return ret;
                },
                true);
        }

        public int GetDBPageCount()
        {
            int pageCount = 0;
            ExecuteSQLRequest<Object>
                (delegate(SQLiteCommand cmd)
                {
                    cmd.CommandText = String.Format("PRAGMA page_count");
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            pageCount = rd.GetInt32(0);
                        }
                    }
                    return null;
                },
                true);

            return pageCount;
        }
        
        /// <summary>
        /// Same pattern as GetDBPageCount, for the number of unused pages inside the file.
        /// </summary>
        public int GetDBFreelistCount()
        {
            int freelistCount = 0;
            ExecuteSQLRequest<Object>
                (delegate(SQLiteCommand cmd)
                {
                    cmd.CommandText = String.Format("PRAGMA freelist_count");
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            freelistCount = rd.GetInt32(0);
                        }
                    }
                    return null;
                },
                true);

            return freelistCount;
        }

        /// <summary>
        /// shoduld only be called when the db file is already exists
        /// </summary>
        /// <returns></returns>
        public bool ShouldVacuum()
        {
            // The file-size check comes first, so files under the threshold never cost the two
            // queued requests.
            var file = new FileInfo(DataBaseFilePath);
            var fileSize = file.Length;
            if (fileSize >= DB_VACUUM_FREELIST_SIZE_THRESHOLD)
            {
                var pageSize = GetDBPageSize();
                var freelistCount = GetDBFreelistCount();
                // Free-list bytes; e.g. a page size of 4096 with 2560 free pages gives 10485760,
                // which meets the threshold.
                var freeListSize = pageSize * freelistCount;
                if (freeListSize >= DB_VACUUM_FREELIST_SIZE_THRESHOLD)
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
            // Runs with autoCommit true because SQLite refuses VACUUM inside a transaction; VACUUM
            // rebuilds the file and drops the free pages that ShouldVacuum counts.
            ExecuteSQLRequest<Object>
                (delegate(SQLiteCommand cmd)
                {
                    cmd.CommandText = String.Format("VACUUM");
                    cmd.ExecuteNonQuery();
                    return null;
                }, 
                true);
        }

        /* See https://www.sqlite.org/pragma.html */
        public static class JournalMode 
        {
            public const string SQL_KEY = "journal_mode";

            public const String Delete = "DELETE";
            public const String Truncate = "TRUNCATE";
            public const String Persist = "PERSIST";
            public const String Memory = "MEMORY";
            public const String Wal = "WAL";
            public const String Off = "OFF";
        }

        public void SetJournalMode(string mode)
        {
            // Validated on the calling thread before queuing, so a bad value throws
            // ArgumentException without touching the database.
            CheckPragmaValue(mode);
            ExecuteSQLRequest<Object>
                (delegate(SQLiteCommand cmd)
                {
                    cmd.CommandText = String.Format("PRAGMA {0}={1}", JournalMode.SQL_KEY, mode);
                    cmd.ExecuteNonQuery();
                    return null;
                },
                true);
        }


        public static class SynchronousMode {
            public const string SQL_KEY = "synchronous";

            public const String Off = "off";
            public const String Normal = "normal";
            public const String Full = "full";
        }

        public void SetSyncMode(string mode)
        {
            CheckPragmaValue(mode);
            // Stored before it is applied, so a connection reopened after Close or OverwriteDBFile
            // gets the same setting; if no connection is open yet, the request opens one that
            // already has the mode, and it is set again below.
            this.synchronousMode = mode;
            ExecuteSQLRequest<Object>
                (delegate(SQLiteCommand cmd)
                {
                    cmd.CommandText = String.Format("PRAGMA {0}={1}", SynchronousMode.SQL_KEY, mode);
                    cmd.ExecuteNonQuery();
                    return null;
                },
                true);
        }

        /// <summary>
        /// Called by OverwriteDatabase once the new empty file exists, to create the schema in it.
        /// </summary>
        internal abstract void CreateTable();

        public string DataBaseFilePath 
        {
            get 
            {
                return dataBaseFilePath;
            }
        }

        public string ConnectionString
        { 
            get 
            {
                return connectionString;
            }
        }

        public virtual void OverwriteDatabase()
        {
            // Get returns only after the file is recreated, so CreateTable always works on the new
            // file.
            this.OverwriteDBFile();
            this.CreateTable();
        }

        /// <summary>
        /// A unit of work queued to the executor; it takes no arguments and returns nothing, so
        /// results travel through a DBFuture.
        /// </summary>
        public delegate void Runnable();
    }
}
