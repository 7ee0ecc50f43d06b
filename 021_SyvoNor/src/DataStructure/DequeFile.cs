/*
 * Implements a double-ended queue that spills its middle to a temporary SQLite file, so only a
 * bounded number of elements stay in memory. Elements sit in three segments in front-to-back
 * order: an in-memory head list, then rows of one table ordered by integer id, then an in-memory
 * tail list. Adding to an end grows that end's list; when it reaches the limit, about half of it
 * (the part nearest the middle) is serialized into the table with ids below the existing head-side
 * ids or above all existing ids, so ascending id order stays front-to-back. Removing from an empty
 * end either reloads rows from the table or, when the table is empty, takes from the opposite
 * list. Enumeration walks the three segments in order, paging through the table, and each database
 * access opens its own connection under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading;

using SyvoNor.Utils;

using Pri.LongPath;

namespace SyvoNor.DataStructure
{
    public class DequeFile<E>
    {
        /// <summary>
        /// Front segment: its First is the front of the deque and its Last sits next to the disk
        /// segment, so head spills and reloads happen at its Last end.
        /// </summary>
        private readonly LinkedList<E> onHeapHead;
        /// <summary>
        /// Back segment: its First sits next to the disk segment and its Last is the back of the
        /// deque.
        /// </summary>
        private readonly LinkedList<E> onHeapTail;
        /// <summary>
        /// Decremented once per row spilled from the head, giving head-side ids 0, -1, -2 and so
        /// on; Clear does not reset it.
        /// </summary>
        private long sequence;
        /// <summary>
        /// Count of rows the code expects the table to hold; zero means both ends may borrow from
        /// the opposite in-memory list instead of reading the table.
        /// </summary>
        private long onDiskCount;
        /// <summary>
        /// Set once the CREATE TABLE has run, so later connections from this instance skip it.
        /// </summary>
        private bool inited;

        private readonly string connString;

        private readonly Action<E> onEnqueue;
        private readonly Action<E> onDequeue;

        /// <summary>
        /// Caps how many rows, and therefore how many $n parameters, a single INSERT statement
        /// carries.
        /// </summary>
        private const int SQLITE_BULK_CAPACITY = 999;

        /// <summary>
        /// Size at which either in-memory list spills to disk; half of it, at least 1, is also the
        /// page size for reading rows back.
        /// </summary>
        private readonly int maxOnHeapSize;

        private const string TABLE_NAME = "t";

        // buffering up to this amount of data (2MB)
        // before writing to sqlite file
        private const int BLOB_BUFFER_CAPACITY = 2 * 1024 * 1024;

        /// <summary>
        /// AUTOINCREMENT makes SQLite give each NULL-id insert an id larger than any it has used
        /// before in the table, so tail spills always sort after existing rows.
        /// </summary>
        private const string CREATE_TABLE_SQL = @"CREATE TABLE IF NOT EXISTS {0} (id INTEGER PRIMARY KEY AUTOINCREMENT, data BLOB NULL);";

        /// <summary>
        /// maxOnHeapCount must be positive; the SQLite file path combines tmpDir (or the system
        /// temp folder) with a new GUID, and the file is created when the first connection opens.
        /// </summary>
        public DequeFile(int maxOnHeapCount, string tmpDir = null, Action<E> onEnqueue = null, Action<E> onDequeue = null)
        {
            Preconditions.CheckArgument(maxOnHeapCount > 0);
            maxOnHeapSize = maxOnHeapCount;

            onHeapHead = new LinkedList<E>();
            onHeapTail = new LinkedList<E>();

            this.onEnqueue = onEnqueue;
            this.onDequeue = onDequeue;

            string tmpFilePath = Path.Combine(tmpDir ?? Path.GetTempPath(), string.Format("{0}.{1}.s3", nameof(DequeFile<E>), Guid.NewGuid()));

            connString = @"data source=" + tmpFilePath + @";";

            // The file is removed only when the process exits, not when this instance becomes
            // unreachable.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                IOUtils.DeleteFileQuietly(tmpFilePath);
            };

            // Starting at 1 makes the first head-side id 0, so head-side ids count down and stay
            // apart from the increasing ids AUTOINCREMENT gives tail spills.
            sequence = 1;
        }

        private string ConnectionString => connString;

        /// <summary>
        /// Runs the callback on a fresh connection while holding dbLock, disposes the connection
        /// before the lock is released, and returns the callback's result.
        /// </summary>
        private T WithConnection<T>(Func<SQLiteConnection, T> callback)
        {
            lock (dbLock)
            {
                using (var conn = OpenConnection())
                {
                    return callback(conn);
                }
            }
        }

        /// <summary>
        /// The caller owns and disposes the returned connection; the first open per instance also
        /// creates the table.
        /// </summary>
        private SQLiteConnection OpenConnection()
        {
            var conn = new SQLiteConnection(ConnectionString);
            conn.Open();
            TryCreateSqliteTable(conn);
            return conn;
        }

        private void TryCreateSqliteTable(SQLiteConnection conn)
        {
            if (inited) { return; }
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = string.Format(CREATE_TABLE_SQL, TABLE_NAME);
                int rowcount = cmd.ExecuteNonQuery();
                inited = true;
            }
        }

        /// <summary>
        /// Fires onDequeue for every element in front-to-back order before anything is removed
        /// (ForEach ignores a null callback), then empties both lists and the table.
        /// </summary>
        public void Clear()
        {
            this.ForEach(onDequeue);
            this.onHeapHead.Clear();
            this.onHeapTail.Clear();
            int rowcount = WithConnection(conn =>
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "DELETE FROM " + TABLE_NAME + ";";
                    return cmd.ExecuteNonQuery();
                }
            });
            this.onDiskCount = 0;
        }



        /// <summary>
        /// Nulls are rejected up front. Example with maxOnHeapCount 4: the fourth AddLast brings
        /// the tail to 4, MoveToDisk spills its 2 oldest elements, and 2 stay in memory; onEnqueue
        /// runs only after any spill.
        /// </summary>
        private void EnqueueFrom(E obj, bool beginning)
        {
            Preconditions.CheckNotNull(obj, "Enqueued element is null");
            int count;
            if (beginning)
            {
                this.onHeapHead.AddFirst(obj);
                count = this.onHeapHead.Count;
            }
            else
            {
                this.onHeapTail.AddLast(obj);
                count = this.onHeapTail.Count;
            }

            if (count >= maxOnHeapSize) { if (beginning) { MoveToDiskBackward(); } else { MoveToDisk(); } }
            onEnqueue?.Invoke(obj);
        }

        /// <summary>
        /// Builds one multi-row INSERT with NULL ids; batchSize must be at least 1, e.g. 3 gives
        /// "INSERT INTO t VALUES (NULL, $0), (NULL, $1), (NULL, $2);".
        /// </summary>
        private static string GenCreateDiskBatchSqlForward(int batchSize)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"INSERT INTO ");
            sb.Append(TABLE_NAME);
            sb.Append(@" VALUES ");
            int i = 0;
            for (; i < batchSize - 1; i++)
            {
                sb.Append(@"(NULL, $");
                sb.Append(i);
                sb.Append(@"), ");
            }
            sb.Append(@"(NULL, $");
            sb.Append(i);
            sb.Append(@");");
            return sb.ToString();
        }

        /// <summary>
        /// Consumes sequence while building the SQL, one id per row; e.g. sequence 1 and batchSize
        /// 2 give "(0, $0), (-1, $1)" and leave sequence at -1, so $0, the element nearest the
        /// middle, gets the largest id.
        /// </summary>
        private string GenCreateDiskBatchSqlBackward(int batchSize)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"INSERT INTO ");
            sb.Append(TABLE_NAME);
            sb.Append(@" VALUES ");
            int i = 0;
            for (; i < batchSize - 1; i++)
            {
                sb.Append(@"(");
                sb.Append(--sequence);
                sb.Append(@", $");
                sb.Append(i);
                sb.Append(@"), ");
            }
            sb.Append(@"(");
            sb.Append(--sequence);
            sb.Append(@", $");
            sb.Append(i);
            sb.Append(@");");
            return sb.ToString();
        }


        private void MoveToDiskBackward()
        {
            WithConnection((conn) => { return InsertDataBackward(conn); });
        }

        private void MoveToDisk()
        {
            WithConnection((conn) => { return InsertData(conn); });
        }

        /// <summary>
        /// Takes elements from the head's Last toward its front, so each gets a smaller id than the
        /// one before it, across batches as well, since ids are only assigned at flush time in
        /// parameter order.
        /// </summary>
        private bool InsertDataBackward(SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                int numberOfBlobs = 0;
                long cumulatedBlobLength = 0;

                cmd.CommandType = CommandType.Text;


                // Half the list rounded down, but at least 1: 4 elements move 2, 5 move 2, 1 moves
                // 1.
                var numberToMove = Math.Max(onHeapHead.Count >> 1, 1);

                void flushCmd()
                {
                    cmd.CommandText = GenCreateDiskBatchSqlBackward(numberOfBlobs);
                    int rowcount = cmd.ExecuteNonQuery();
                    // Resetting the counters restarts parameter names at $0 for the next batch.
                    cumulatedBlobLength = numberOfBlobs = 0;
                    cmd.Parameters.Clear();
                }
                while (numberToMove != 0)
                {
                    string paramName = @"$" + numberOfBlobs;
                    E obj = onHeapHead.Last.Value;
                    onHeapHead.RemoveLast();
                    if (obj == null)
                    {
                        cmd.Parameters.Add(new SQLiteParameter(paramName, DBNull.Value));
                    }
                    else
                    {
                        byte[] blob = IOUtils.Serialize(obj);
                        var p = cmd.Parameters.Add(new SQLiteParameter(paramName, blob));
                        cumulatedBlobLength += blob.Length;
                    }

                    numberOfBlobs++;

                    onDiskCount++;

                    numberToMove--;

                    // Checked after adding, so a batch flushes at 999 rows, or may exceed 2MB by
                    // at most its last blob.
                    if (numberOfBlobs >= SQLITE_BULK_CAPACITY || cumulatedBlobLength >= BLOB_BUFFER_CAPACITY)
                    {
                        flushCmd();
                    }
                }

                // Writes the final partial batch; numberToMove is at least 1, so at least one row
                // is always written.
                if (numberOfBlobs != 0) { flushCmd(); }

                return true;
            }
        }


        /// <summary>
        /// Takes the oldest tail elements, those nearest the middle, from its First in order, so
        /// AUTOINCREMENT ids rise in front-to-back order.
        /// </summary>
        private bool InsertData(SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                int numberOfBlobs = 0;
                long cumulatedBlobLength = 0;

                cmd.CommandType = CommandType.Text;

                var numberToMove = Math.Max(onHeapTail.Count >> 1, 1);

                void flushCmd()
                {
                    cmd.CommandText = GenCreateDiskBatchSqlForward(numberOfBlobs);
                    int rowcount = cmd.ExecuteNonQuery();
                    cumulatedBlobLength = numberOfBlobs = 0;
                    cmd.Parameters.Clear();
                }
                while (numberToMove != 0)
                {
                    string paramName = @"$" + numberOfBlobs;
                    E obj = onHeapTail.First.Value;
                    onHeapTail.RemoveFirst();
                    if (obj == null)
                    {
                        cmd.Parameters.Add(new SQLiteParameter(paramName, DBNull.Value));
                    }
                    else
                    {
                        byte[] blob = IOUtils.Serialize(obj);
                        cmd.Parameters.Add(new SQLiteParameter(paramName, blob));
                        cumulatedBlobLength += blob.Length;
                    }

                    numberOfBlobs++;

                    onDiskCount++;

                    numberToMove--;

                    if (numberOfBlobs >= SQLITE_BULK_CAPACITY || cumulatedBlobLength >= BLOB_BUFFER_CAPACITY)
                    {
                        flushCmd();
                    }
                }

                if (numberOfBlobs != 0) { flushCmd(); }

                return true;
            }
        }

        /// <summary>
        /// Reads up to half of maxOnHeapSize rows with the smallest ids, which are the elements
        /// directly behind the head, and appends them to the head in ascending order so the head's
        /// Last is again the one next to the remaining rows.
        /// </summary>
        private void MoveFromDiskBackward()
        {
            WithConnection(conn =>
            {
                long minIndex = long.MinValue;
                long rowCount = 0;
                using (var cmd = conn.CreateCommand())
                {
                    int rowCountNeededReading = Math.Max(maxOnHeapSize >> 1, 1);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = $@"SELECT id, data FROM {TABLE_NAME} ORDER BY id ASC LIMIT {rowCountNeededReading};";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            minIndex = reader.GetInt64(0);
                            onHeapHead.AddLast(ReadObjFromStream(reader, 1));
                            rowCount++;
                        }
                    }
                }

                // Ensures onDiskCount and the table agree; with none read, minIndex would still be
                // long.MinValue.
                Preconditions.CheckState(rowCount != 0, "Inconsistent state between DequeInDisk obj and Sqlite DB, onDiskCount>0 but no rows returned from db");

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Since the rows read were the smallest ids, deleting everything up to the
                    // last id read removes exactly those rows, e.g. reading ids -3 and -2 deletes
                    // id <= -2.
                    cmd.CommandText = $@"DELETE FROM {TABLE_NAME} WHERE id <= {minIndex};";
                    int rowDeleted = cmd.ExecuteNonQuery();
                    Preconditions.CheckState(rowDeleted == rowCount, "Inconsitent state between DequeInDisk obj and Sqlite DB, deleted {0} rows while {1} rows is expected", rowDeleted, rowCount);
                }
                onDiskCount -= rowCount;
                return true;
            });
        }

        /// <summary>
        /// Only the first row of the descending result is read, so each call moves one element, the
        /// one with the largest id, to the tail's front and deletes id &gt;= that id.
        /// </summary>
        private void MoveFromDisk()
        {
            WithConnection(conn =>
            {
                long maxIndex = long.MaxValue;
                long rowCount = 0;
                using (var cmd = conn.CreateCommand())
                {
                    int rowCountNeededReading = Math.Max(maxOnHeapSize >> 1, 1);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = $@"SELECT id, data FROM {TABLE_NAME} ORDER BY id DESC LIMIT {rowCountNeededReading};";
                    using (var reader = cmd.ExecuteReader())
                    {
                        bool read = reader.Read();
                        maxIndex = reader.GetInt64(0);
                        onHeapTail.AddFirst(ReadObjFromStream(reader, 1));
                        rowCount++;
                    }
                }

                Preconditions.CheckState(rowCount != 0, "Inconsistent state between DequeInDisk obj and Sqlite DB, onDiskCount>0 but no rows returned from db");

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = $@"DELETE FROM {TABLE_NAME} WHERE id >= {maxIndex};";
                    int rowDeleted = cmd.ExecuteNonQuery();
                    Preconditions.CheckState(rowDeleted == rowCount, "Inconsitent state between DequeInDisk obj and Sqlite DB, deleted {0} rows while {1} rows is expected", rowDeleted, rowCount);
                }
                onDiskCount -= rowCount;
                return true;
            });
        }

        /// <summary>
        /// The new element becomes the front; a full head spills to disk.
        /// </summary>
        public void AddFirst(E e)
        {
            EnqueueFrom(e, true);
        }

        /// <summary>
        /// The new element becomes the back; a full tail spills to disk.
        /// </summary>
        public void AddLast(E e)
        {
            EnqueueFrom(e, false);
        }


        /// <summary>
        /// Fallback order: the head's front, then rows reloaded from disk, and when the disk is
        /// empty too, the tail's front, which is then the deque's front. Throws
        /// InvalidOperationException when all three are empty.
        /// </summary>
        public E RemoveFirst()
        {
            E e;
            if (onHeapHead.Count == 0)
            {
                if (onDiskCount == 0)
                {
                    if (onHeapTail.First == null) throw new InvalidOperationException();

                    e = onHeapTail.First.Value;
                    onHeapTail.RemoveFirst();
                    onDequeue?.Invoke(e);
                    return e;
                }
                MoveFromDiskBackward();
            }

            if (onHeapHead.First == null) throw new InvalidOperationException();
            e = onHeapHead.First.Value;
            onHeapHead.RemoveFirst();
            onDequeue?.Invoke(e);
            return e;
        }

        /// <summary>
        /// Mirror of RemoveFirst: the tail's back, then a reload from disk, then the head's Last
        /// when the disk is empty.
        /// </summary>
        public E RemoveLast()
        {
            E e;
            if (onHeapTail.Count == 0)
            {
                if (onDiskCount == 0)
                {
                    if (onHeapHead.Last == null) throw new InvalidOperationException();
                    e = onHeapHead.Last.Value;
                    onHeapHead.RemoveLast();
                    onDequeue?.Invoke(e);
                    return e;
                }

                MoveFromDisk();
            }

            if (onHeapTail.Last == null) throw new InvalidOperationException();
            e = onHeapTail.Last.Value;
            onHeapTail.RemoveLast();
            onDequeue?.Invoke(e);
            return e;
        }

        /// <summary>
        /// Sum of both list counts and the rows on disk, in long so a large disk segment cannot
        /// overflow it.
        /// </summary>
        public long SizeLong => onHeapHead.Count + onDiskCount + onHeapTail.Count;

        public int Size
        {
            get
            {
                long longSize = SizeLong;
                // The mask keeps bits 31 to 63, so any set bit means a value above int.MaxValue:
                // 2147483647 passes, 2147483648 fails.
                Preconditions.CheckState((longSize & unchecked((long)0xFFFFFFFF80000000)) == 0, "size overflow: " + longSize);
                return (int)longSize;
            }
        }

        public bool IsEmpty => SizeLong == 0;


        /// <summary>
        /// Appends every element to the list in front-to-back order without removing any.
        /// </summary>
        public void CopyToList(ICollection<E> list)
        {
            Preconditions.CheckNotNull(list);
            this.ForEach(list.Add);
        }

        /// <summary>
        /// A null callback is a no-op; the using disposes the enumerator, releasing any held disk
        /// lock, even if the callback throws.
        /// </summary>
        public void ForEach(Action<E> callback, bool reverse = false)
        {
            if (callback == null)
            {
                return;
            }

            using (var e = GetEnumerator(reverse))
            {
                while (e.MoveNext())
                {
                    callback.Invoke(e.Current);
                }
            }
        }

        /// <summary>
        /// Same walk, but stops as soon as the callback returns false.
        /// </summary>
        public void ForEach(Func<E, bool> callback, bool reverse = false)
        {
            if (callback == null)
            {
                return;
            }

            using (var e = GetEnumerator(reverse))
            {
                while (e.MoveNext())
                {
                    if (!callback(e.Current))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// reverse=false gives front-to-back (head, disk ascending, tail); true gives tail
        /// reversed, disk descending, head reversed.
        /// </summary>
        public IEnumerator<E> GetEnumerator(bool reverse = false)
        {
            return new DequeEnumerator(this, !reverse);
        }

        /// <summary>
        /// State machine over the three segments that reads the live lists and pages through the
        /// table by id instead of loading all rows.
        /// </summary>
        private class DequeEnumerator : IEnumerator<E>
        {
            private readonly DequeFile<E> outer;
            private IteratorPhase internalState;
            private IEnumerator<E> internalEnumerator;
            /// <summary>
            /// Exclusive id bound set to the last row yielded: rows must be above it when going up
            /// and below it when going down.
            /// </summary>
            private long indexLowerbound;

            private readonly bool isUpwards;

            public DequeEnumerator(DequeFile<E> outer, bool isUpwards)
            {
                this.outer = outer;
                this.isUpwards = isUpwards;
                Reset();
            }

            public E Current => internalEnumerator.Current;

            object System.Collections.IEnumerator.Current => Current;
            /// <summary>
            /// Iterator returning one page of rows; the lock is taken on its first MoveNext and
            /// held, through yields to the caller, until the page runs out or the enumerator is
            /// disposed. Example with page size 2 and ids -1, 0, 1, 5: first page -1, 0; the bound
            /// becomes 0; the next page is 1, 5.
            /// </summary>
            private IEnumerator<E> GetDiskEnumerator()
            {
                object lockObject = outer.dbLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject, ref lockTaken);

                    using (var connection = outer.OpenConnection())
                    using (var command = connection.CreateCommand())
                    {
                        int rowCountNeededReading = Math.Max(outer.maxOnHeapSize >> 1, 1);

                        command.CommandType = CommandType.Text;
                        command.CommandText = isUpwards
                            ? $@"SELECT id, data FROM {TABLE_NAME} WHERE id > {indexLowerbound} ORDER BY id ASC LIMIT {rowCountNeededReading};"
                            : $@"SELECT id, data FROM {TABLE_NAME} WHERE id < {indexLowerbound} ORDER BY id DESC LIMIT {rowCountNeededReading};";

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The bound moves before the yield, so the next page starts after
                                // this row.
                                indexLowerbound = reader.GetInt64(0);
                                yield return ReadObjFromStream(reader, 1);
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken) { Monitor.Exit(lockObject); }
                }
            }

            /// <summary>
            /// Walks tail, then disk, then head. In the Disk case the first MoveNext continues the
            /// current page (on arrival from Tail it is the spent tail enumerator and returns
            /// false), then a new page is fetched; an empty page means the disk is done.
            /// </summary>
            private bool PopulateInternalEnumeratorReverse()
            {
                switch (internalState)
                {
                    case IteratorPhase.Tail:
                        if (internalEnumerator.MoveNext()) { return true; }
                        internalState = IteratorPhase.Disk;
                        goto case IteratorPhase.Disk;
                    case IteratorPhase.Disk:
                        if (internalEnumerator.MoveNext()) { return true; }

                        internalEnumerator = GetDiskEnumerator();
                        if (internalEnumerator.MoveNext()) { return true; }

                        internalState = IteratorPhase.Head;

                        internalEnumerator = outer.onHeapHead.Reverse().GetEnumerator();
                        goto case IteratorPhase.Head;
                    case IteratorPhase.Head:
                        return internalEnumerator.MoveNext();
                }

                return false;
            }

            /// <summary>
            /// Forward counterpart: head, then disk pages ascending, then tail, with the same
            /// page-continuation logic.
            /// </summary>
            private bool PopulateInternalEnumerator()
            {
                switch (internalState)
                {
                    case IteratorPhase.Head:
                        if (internalEnumerator.MoveNext()) { return true; }
                        internalState = IteratorPhase.Disk;
                        goto case IteratorPhase.Disk;
                    case IteratorPhase.Disk:
                        if (internalEnumerator.MoveNext()) { return true; }

                        internalEnumerator = GetDiskEnumerator();
                        if (internalEnumerator.MoveNext()) { return true; }

                        internalState = IteratorPhase.Tail;

                        internalEnumerator = outer.onHeapTail.GetEnumerator();
                        goto case IteratorPhase.Tail;
                    case IteratorPhase.Tail:
                        return internalEnumerator.MoveNext();
                }

                return false;
            }

            public bool MoveNext()
            {
                return isUpwards ? PopulateInternalEnumerator() : PopulateInternalEnumeratorReverse();
            }

            /// <summary>
            /// Disposing an unfinished disk page runs its finally, which releases dbLock.
            /// </summary>
            public void Dispose()
            {
                internalEnumerator?.Dispose();
            }

            /// <summary>
            /// Starting the bound at long.MinValue or long.MaxValue makes the first page begin at
            /// the smallest or largest id.
            /// </summary>
            public void Reset()
            {
                if (isUpwards)
                {
                    internalState = IteratorPhase.Head;
                    internalEnumerator = outer.onHeapHead.GetEnumerator();
                    indexLowerbound = long.MinValue;
                }
                else
                {
                    internalState = IteratorPhase.Tail;
                    internalEnumerator = outer.onHeapTail.Reverse().GetEnumerator();
                    indexLowerbound = long.MaxValue;
                }
            }

            /// <summary>
            /// Segment the enumerator is walking, in front-to-back order.
            /// </summary>
            private enum IteratorPhase
            {
                Head = 0,
                Disk = 1,
                Tail = 2,
            }
        }

        /// <summary>
        /// field is the column index; the SELECTs put data at index 1. A NULL value fails the state
        /// check before deserializing.
        /// </summary>
        private static E ReadObjFromStream(SQLiteDataReader reader, int field)
        {
            Preconditions.CheckState(!reader.IsDBNull(field), "Inconsitent state between DequeInDisk obj and Sqlite DB, field is dbNull");
            using (System.IO.Stream s = reader.GetStream(field))
            {
                return IOUtils.Deserialize<E>(s);
            }
        }

        /// <summary>
        /// Shared by WithConnection and the disk enumerator, so table reads and writes never
        /// overlap between threads.
        /// </summary>
        private readonly object dbLock = new object();


        /// <summary>
        /// Debug summary of segment sizes, sequence and the in-memory limit.
        /// </summary>
        public override string ToString()
        {
            return "{ "
                + $@"onHeapHeadCount: {onHeapHead.Count}"
                + $@", onHeapTailCount: {onHeapTail.Count}"
                + $@", sequence: {sequence}"
                + $@", onDiskCount: {onDiskCount}"
                + $@", onHeapHeadCount: {onHeapHead.Count}"
                + $@", onHeapTailCount: {onHeapTail.Count}"
                + $@", maxOnHeapSize: {maxOnHeapSize}"
                + " }";
        }


    }
}
