/*
 * Pools open SQLite connections behind one lock: Rent pops an idle connection or opens and tracks
 * a new one, and Return pushes tracked ones back. Rent records the most connections out at once in
 * minRetain. Every two minutes a timer disposes idle connections beyond that mark and resets it,
 * so each period measures demand afresh.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using SyvoNor.Utils;

namespace Renlenia.Common.DAO
{
    public class NsSQLiteConnectionPool
    {
        private readonly string sqliteConnString;
        private readonly Timer releaseTimer;
        /// <summary>
        /// High-water mark of connections rented at once since the last timer tick.
        /// </summary>
        private int minRetain;
        private readonly bool isUnicodeNoCaseCollationEnabled;

        /// <summary>
        /// Every connection opened and not yet disposed, whether rented or idle; Return accepts
        /// only these.
        /// </summary>
        private readonly List<SQLiteConnection> allConnections =
            new List<SQLiteConnection>();

        private readonly Stack<SQLiteConnection> available =
            new Stack<SQLiteConnection>();

        private readonly object lockObj = new object();

        public NsSQLiteConnectionPool(string connectionString, bool isUnicodeNoCaseCollationEnabled)
        {
            this.sqliteConnString = connectionString;
            this.isUnicodeNoCaseCollationEnabled = isUnicodeNoCaseCollationEnabled;
            var interval = TimeSpan.FromMinutes(2);
            this.releaseTimer = new Timer(this.OnReleaseTimerTimeout,
                null,
                interval,
                interval); // The period is the same as due time.
        }

        public SQLiteConnection Rent()
        {
            lock (this.lockObj)
            {
                SQLiteConnection conn;
                if (this.available.Count > 0)
                {
                    conn = this.available.Pop();
                } else
                {
                    // The connection is opened and given the collation before it is tracked, so a
                    // failing Open leaves the pool unchanged.
                    conn = new SQLiteConnection(this.sqliteConnString);
                    conn.Open();
                    if (isUnicodeNoCaseCollationEnabled)
                    {
                        SQLOperator.RegisterUnicodeNoCaseCollation(conn);
                    }
                    this.allConnections.Add(conn);
                }
                // Counts connections rented after this call: with 3 tracked and 1 idle, popping
                // the idle one gives 3 - 0 = 3.
                minRetain = Math.Max(minRetain, allConnections.Count - available.Count);
                Preconditions.CheckState(minRetain >= 0);
                return conn;
            }
        }

        public void Return(SQLiteConnection conn)
        {
            lock (this.lockObj)
            {
                // Untracked connections, such as ones rented before Clear, are not pushed back.
                if (this.allConnections.Contains(conn))
                {
                    this.available.Push(conn);
                }
            }
        }

        public void Clear()
        {
            lock (this.lockObj)
            {
                this.available.Clear();
                // Disposes rented connections too, not only idle ones.
                allConnections.ForEach(conn => conn.Dispose());
                allConnections.Clear();
                minRetain = 0;
            }
        }

        private void OnReleaseTimerTimeout(object state)
        {
            lock (this.lockObj) // Lock the inner state
            {
                if (this.available.Count > minRetain)
                {
                    // Reversing into tempStack puts the oldest idle connections on top, so they
                    // are disposed first. With 5 idle and minRetain 2, it disposes the bottom 3
                    // and keeps the 2 most recently returned, in their original order.
                    var tempStack = new Stack<SQLiteConnection>(
                        this.available.Count);
                    while (this.available.Count > 0)
                    {
                        tempStack.Push(this.available.Pop());
                    }
                    this.available.Clear();
                    // Keeps exactly minRetain idle connections and disposes the rest, removing
                    // each from allConnections so Clear never disposes it twice.
                    while (tempStack.Count > minRetain)
                    {
                        var conn = tempStack.Pop();
                        Preconditions.CheckState(this.allConnections.Remove(conn));
                        conn.Dispose();
                    }
                    while (tempStack.Count > 0)
                    {
                        this.available.Push(tempStack.Pop());
                    }
                    this.available.TrimExcess();
                }
            }
            minRetain = 0;
        }
    }
}
