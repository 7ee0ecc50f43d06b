using System;
using System.Collections.Generic;
using System.Threading;

namespace Concurrency
{
    /// <summary>
    /// Reader-writer locks by name (here: by path, case-insensitive). A lock exists while someone holds
    /// or waits for it; a thread that holds the write lock may take the read lock of the same name.
    /// </summary>
    public class NamedReaderWriterLock
    {
        private readonly Dictionary<string, Entry> locks = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        private sealed class Entry
        {
            public readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            public int Users;
        }

        public T RunWithReadLock<T>(string name, Func<T> action)
        {
            var entry = Acquire(name);
            entry.Lock.EnterReadLock();
            try
            {
                return action();
            }
            finally
            {
                entry.Lock.ExitReadLock();
                Release(name, entry);
            }
        }

        public void RunWithReadLock(string name, Action action)
        {
            RunWithReadLock<object>(name, () =>
            {
                action();
                return null;
            });
        }

        public T RunWithWriteLock<T>(string name, Func<T> action)
        {
            var entry = Acquire(name);
            entry.Lock.EnterWriteLock();
            try
            {
                return action();
            }
            finally
            {
                entry.Lock.ExitWriteLock();
                Release(name, entry);
            }
        }

        public void RunWithWriteLock(string name, Action action)
        {
            RunWithWriteLock<object>(name, () =>
            {
                action();
                return null;
            });
        }

        private Entry Acquire(string name)
        {
            lock (locks)
            {
                if (!locks.TryGetValue(name, out var entry))
                {
                    entry = new Entry();
                    locks[name] = entry;
                }

                entry.Users++;
                return entry;
            }
        }

        private void Release(string name, Entry entry)
        {
            lock (locks)
            {
                if (--entry.Users == 0)
                {
                    locks.Remove(name);
                }
            }
        }
    }
}
