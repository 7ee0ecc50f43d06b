using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Renlenia.Common.DAO;
using Xunit;

namespace Common.Tests
{
    public class SqlOperatorTests : IDisposable
    {
        private sealed class TestDb : SQLOperator
        {
            public TestDb(string path) : base(() => path) { }

            protected override void CreateTable()
            {
                ExecuteSQLNonQuery<object>(cmd =>
                {
                    cmd.CommandText = "CREATE TABLE t (k TEXT PRIMARY KEY, v INTEGER)";
                    cmd.ExecuteNonQuery();
                    return null;
                });
            }
        }

        private readonly string path = Path.Combine(Path.GetTempPath(), "sqlop-" + Guid.NewGuid() + ".db");
        private readonly TestDb db;

        public SqlOperatorTests()
        {
            db = new TestDb(path);
            db.OverwriteDatabase();
        }

        public void Dispose()
        {
            db.DeleteDatabase();
        }

        private int Count()
        {
            return db.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT COUNT(*) FROM t";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }, true);
        }

        [Fact]
        public void StatementRunsOnExecutorThreadAndReturnsItsResult()
        {
            var caller = Thread.CurrentThread.ManagedThreadId;
            var ran = db.ExecuteSQLNonQuery(cmd =>
            {
                cmd.CommandText = "INSERT INTO t (k, v) VALUES (@k, @v)";
                cmd.Parameters.AddWithValue("@k", "a");
                cmd.Parameters.AddWithValue("@v", 7);
                cmd.ExecuteNonQuery();
                return Thread.CurrentThread.ManagedThreadId;
            });
            var v = db.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT v FROM t WHERE k = @k";
                cmd.Parameters.AddWithValue("@k", "a");
                return Convert.ToInt32(cmd.ExecuteScalar());
            });
            Assert.NotEqual(caller, ran);
            Assert.Equal(7, v);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void ErrorReachesCallerAndRollsBackTheTransaction()
        {
            var e = Assert.Throws<SQLiteException>(() => db.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "INSERT INTO t (k, v) VALUES ('b', 1)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO no_such_table VALUES (1)";
                cmd.ExecuteNonQuery();
                return null;
            }, false));
            Assert.IsType<SQLiteException>(e.InnerException);
            Assert.Equal(0, Count());
        }

        [Fact]
        public void UnicodeNoCaseCollationMatchesNonAsciiCase()
        {
            db.Restart(true);
            var n = db.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT 'ÄBC' = 'äbc' COLLATE unicode_nocase";
                return Convert.ToInt32(cmd.ExecuteScalar());
            });
            Assert.Equal(1, n);
        }
    }
}
