/*
 * Keeps a reference count per absolute path in a trie, so a path added several times stays present
 * until it is removed as many times. Each method locks on the instance, so count changes and trie
 * updates are atomic with respect to one another and to HasPath.
 */
using SolsaTec.Common;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using log4net;

namespace SolsaTec.Context
{
    class PathCountingSet
    {
        private static ILog log = LogManager.GetLogger(typeof(PathCountingSet));

        private readonly PathTrie<Counter> innerTrie;

        public PathCountingSet()
        {
            innerTrie = new PathTrie<Counter>();
        }

        /// <summary>
        /// Returns the count after incrementing: 1 for a new path, 3 after the third add of the
        /// same path.
        /// </summary>
        public int AddPath(RenleniaPath path)
        {
            Preconditions.CheckNotNull(path);
            lock (this)
            {
                Counter count = innerTrie.Get(path.ToAbsolutePath());
                if (count != null)
                {
                    count.Inc();
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("+++++Inc counting path: " + path +
                            " Counter is " + count.Value);
                    }
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("+++++Add counting path: " + path);

                    }
                    count = new Counter(1);
                    innerTrie.Put(path.ToAbsolutePath(), count);
                }
                return count.Value;
            }
        }

        public int RemovePath(RenleniaPath path)
        {
            Preconditions.CheckNotNull(path);
            lock (this)
            {
                // Calls must pair with earlier AddPath calls; when the count reaches zero the
                // entry leaves the trie, so two adds followed by two removes return 1, then 0.
                Counter count = innerTrie.Get(path.ToAbsolutePath());
                count.Dec();
                if (count.Value == 0)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("-----Remove counting path: " + path);
                    }
                    innerTrie.Remove(path.ToAbsolutePath());
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("-----Dec counting path: " + path +
                            " Counter is " + count.Value);
                    }
                }

                return count.Value;
            }
        }

        public bool HasPath(RenleniaPath path)
        {
            bool result = false;
            // A null path reports false rather than failing a precondition, and the lookup uses
            // PrefixMatch instead of the exact Get used above.
            if (path != null)
            {
                lock (this)
                {
                    result = innerTrie.PrefixMatch(path.ToAbsolutePath());
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Mutable count stored as the trie value so it can change without re-inserting; it has no lock
    /// of its own and relies on PathCountingSet's lock.
    /// </summary>
    class Counter
    {
        private Int32 counter;

        public Counter(Int32 i)
        {
            this.counter = i;
        }

        public void Inc()
        {
            ++counter;
        }

        public void Dec()
        {
            --counter;
        }
        public Int32 Value
        {
            get { return this.counter; }
        }
    }
}
