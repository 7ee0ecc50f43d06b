/*
 * Keeps a reference count for each path in a trie keyed by the path's absolute form. Increment
 * either bumps an existing count or inserts a new count of 1, and Decrement lowers a count and
 * drops the trie entry once it reaches zero. HasPrefixMatch and IsFullyAssociated query the same
 * trie. Every trie access happens under the instance lock, so a count and its presence in the trie
 * change together.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Common;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using log4net;

namespace App.Resources
{
    class PathRefCounter
    {
        /// <summary>
        /// Each value is a mutable RefCount held by reference, so bumping it in place updates the
        /// stored entry without another Put.
        /// </summary>
        private readonly PathTrie<RefCount> trie;
        public PathRefCounter()
        {
            trie = new PathTrie<RefCount>();
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(PathRefCounter));

        public int Increment(RenleniaPath nsPath)
        {
            RenleniaPath _nsPath = Preconditions.CheckNotNull(nsPath);

            lock (this)
            {
                // Lookups, puts and removals all use the absolute form, so one path always maps to
                // one entry.
                var lockCount = trie.Get(nsPath.ToAbsolutePath());
                if (lockCount != null)
                {
                    lockCount.Increment();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(172302) +
                                nsPath + StringTable.DecodeString(172351) + lockCount.Count);
                    }
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(172376) + nsPath);
                    }
                    // A first reference starts at 1, so the first call for a path returns 1 and a
                    // second returns 2.
                    lockCount = new RefCount(1);
                    trie.Put(nsPath.ToAbsolutePath(), lockCount);
                }

                return lockCount.Count;
            }
        }

        public int Decrement(RenleniaPath nsPath)
        {
            RenleniaPath _nsPath = Preconditions.CheckNotNull(nsPath);

            lock (this)
            {
                var lockCount = trie.Get(nsPath.ToAbsolutePath());
                // Example: a count of 2 becomes 1 and the entry stays; a count of 1 becomes 0 and
                // the entry is removed below.
                lockCount.Decrement();

                if (lockCount.Count == 0)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(172425) + nsPath);
                    }

                    bool removed = trie.Remove(nsPath.ToAbsolutePath());
                }
                else if (log.IsDebugEnabled)
                {
                    log.Debug(StringTable.DecodeString(172480) +
                            nsPath + StringTable.DecodeString(172351) + lockCount.Count);
                }

                // After removal the detached RefCount is still in hand, so the caller gets 0.
                return lockCount.Count;
            }
        }

        public bool HasPrefixMatch(RenleniaPath nsPath)
        {
            bool isLocked = false;
            // A null path yields false instead of throwing.
            if (nsPath != null)
            {
                lock (this)
                {
                    isLocked = trie.PrefixMatch(nsPath.ToAbsolutePath());
                }
            }
            return isLocked;
        }

        public bool IsFullyAssociated(RenleniaPath nsPath)
        {
            lock (this)
            {
                bool hasMatchedFullpath = trie.FullyAssociateMatch(nsPath.ToAbsolutePath());
                return hasMatchedFullpath;
            }
        }
    }

    /// <summary>
    /// Not synchronized on its own; it relies on PathRefCounter's lock around every change.
    /// </summary>
    class RefCount
    {
        private int count;

        public RefCount(int count)
        {
            this.count = count;
        }

        public void Increment()
        {
            count++;
        }

        public void Decrement()
        {
            count--;
        }

        public int Count
        {
            get { return count; }
        }
    }
}
