/*
 * Keeps the lock records and operation order stamps for the files of one sandbox. It loads the
 * records through LockedFileDAO when built and persists each added or removed lock through it.
 * lockInfos holds the current lock records keyed by path string. orderStamps holds the latest
 * order stamp per path and can outlive a released lock. pathRefCounter counts the locked paths for
 * prefix lookups. Public methods check that the path belongs to this table's sandbox, then read or
 * change the maps while holding a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.DAO;
using SolsaTec.Common;
using System.Threading;
using SyvoNor.Utils;
using System.IO;

namespace App.Resources {
    class FileLockTable {
        private readonly Dictionary<string, long> orderStamps;
        private readonly Dictionary<string, LockInfo> lockInfos;
        private readonly PathRefCounter pathRefCounter;
        private readonly NSSandbox sandbox;
        /// <summary>
        /// Seeds the maps from persisted records. Only positive stamps go into orderStamps, so a
        /// record with stamp 0 behaves as if it had no stamp.
        /// </summary>
        public FileLockTable(NSSandbox sandbox)
        {
            lockInfos = 
                LockedFileDAO.GetAllFile(sandbox);
            orderStamps = new Dictionary<string, long>();
            pathRefCounter = new PathRefCounter();
            foreach (var pathKey in lockInfos.Keys)
            {
                pathRefCounter.Increment(
                    RenleniaPath.FromRenleniaPath(sandbox, pathKey));
                var lockInfo = lockInfos[pathKey];
                if (lockInfo.OpOrderStamp > 0)
                {
                    orderStamps[pathKey] = 
                        lockInfo.OpOrderStamp;
                }
            }
            this.sandbox = sandbox;
        }

        /// <summary>
        /// The copy is taken under the lock, so callers can iterate it while other threads change
        /// the table. It is a shallow copy, so the LockInfo objects are shared.
        /// </summary>
        public Dictionary<string, LockInfo> GetLockInfosSnapshot()
        {
            lock (this)
            {
                return new Dictionary<string, LockInfo>(lockInfos);
            }
        }

        /// <summary>
        /// Returns false when no stamp is stored. For example, with a stored stamp of 5 and a
        /// request of 5, inclusive gives true and exclusive gives false.
        /// </summary>
        public bool IsOpOrderStampAtLeast(
            RenleniaPath path,
            long opOrderStamp,
            bool inclusive)
        {
            Preconditions.CheckArgument(
                path.Sandbox.Equals(sandbox), 
                "Incoming: {}. Need: {}");
            var pathKey = path.ToRenleniaPath();
            lock (this)
            {
                long stamp;
                if (orderStamps.TryGetValue(pathKey, out stamp))
                {
                    return inclusive ? 
                        stamp >= opOrderStamp : stamp > opOrderStamp;
                }
                return false;
            }
        }

        /// <summary>
        /// -1 means no stamp is stored for the path.
        /// </summary>
        public long GetOpOrderStamp(RenleniaPath path)
        {
            Preconditions.CheckArgument(
                path.Sandbox.Equals(sandbox), "Incoming: {}. Need: {}");
            var pathKey = path.ToRenleniaPath();
            lock (this)
            {
                long stamp;
                if (orderStamps.TryGetValue(pathKey, out stamp))
                {
                    return stamp;
                }
                return -1;
            }
        }

        public void PutLockInfo(
                RenleniaPath path, LockInfo lockInfo)
        {
            Preconditions.CheckArgument(
                path.Sandbox.Equals(sandbox), 
                "Incoming: {}. Need: {}");
            var pathKey = path.ToRenleniaPath();
            // Caps the table at 512 lock records, counting the entries already held.
            Preconditions.CheckState(lockInfos.Count < 512,
                "Allowed number of files has reached the limit.");
            lock (this)
            {
                long stamp;
                if (orderStamps.TryGetValue(pathKey, out stamp))
                {
                    // Rejects a lock that LockInfo.IsBefore reports as older than the stored
                    // stamp, so stamps never go backwards.
                    Preconditions.CheckArgument(!lockInfo.IsBefore(stamp),
                        "Lock is out-dated? Path: {}. Order: {} Current: {}",
                            pathKey, lockInfo.OpOrderStamp, stamp);
                }
                // Make sure order stamp increases monotonously.
                orderStamps[pathKey] = lockInfo.OpOrderStamp;
                // The counter is incremented only for a path that is new to the table, so
                // replacing a lock does not count it twice. ReleaseLock's Decrement balances this.
                if (!lockInfos.ContainsKey(pathKey))
                {
                    var size = pathRefCounter.Increment(path);
                }
                lockInfos[pathKey] = lockInfo;
                // Persisting inside the lock keeps the store and the in-memory maps updated in the
                // same order.
                LockedFileDAO.AddFile(path, lockInfo);
            }
        }

        public LockInfo GetLockInfo(RenleniaPath path)
        {
            Preconditions.CheckArgument(
                path.Sandbox.Equals(sandbox), 
                "Incoming: {}. Need: {}");
            lock (this)
            {
                LockInfo lockInfo;
                if (!lockInfos.TryGetValue(
                        path.ToRenleniaPath(), out lockInfo))
                {
                    // A path with no lock yields null.
                    return null;
                }
                return lockInfo;
            }
        }

        public bool ReleaseLock(
                RenleniaPath path, 
                long opOrderStamp, bool keepStamp)
        {
            Preconditions.CheckArgument(
                path.Sandbox.Equals(sandbox), 
                "Incoming: {}. Need: {}");
            lock (this)
            {
                var pathKey = path.ToRenleniaPath();
                long stamp;
                if(orderStamps.TryGetValue(pathKey, out stamp)) {
                    // Equal stamps pass: with a stored 7, an incoming 7 is accepted and 6 throws.
                    Preconditions.CheckArgument(opOrderStamp >= stamp,
                        "Lock order is decreasing? Path: {}. Previous: {}; Incoming: {}",
                        pathKey, stamp, opOrderStamp);
                }
                // Keeping the incoming stamp makes it the floor for later PutLockInfo calls. This
                // happens even when no lock record exists for the path.
                if (keepStamp)
                {
                    orderStamps[pathKey] = opOrderStamp;
                }
                else
                { // Clear memory
                    orderStamps.Remove(pathKey);
                }
                // Only an actual removal deletes the persisted record and decrements the counter,
                // and only then does the method return true.
                if (lockInfos.Remove(pathKey))
                {
                    LockedFileDAO.RemoveFile(path);
                    var size = pathRefCounter.Decrement(path);
                    return true;
                }
                return false;
            }
        }

        public bool ContainsIndexedPath(RenleniaPath path)
        {
            Preconditions.CheckArgument(
                path.Sandbox.Equals(sandbox), 
                "Incoming: {}. Need: {}");
            lock (this)
            {
                // Answers from the path counter rather than lockInfos, so matching follows
                // PathRefCounter.HasPrefixMatch rather than exact keys.
                return pathRefCounter.HasPrefixMatch(path);
            }
        }
    }
}
