/*
 * Turns a change in sandbox permissions into sync work. Process clears two stored sandbox
 * properties and passes the old and new permission lists to UpdateAce. UpdateAce merges the lists
 * into per-path AclChange entries using CalcularteAction. It then queues unbinds for lost read
 * access, runs downstream preamble scans for newly readable paths and queues upstream scans for
 * gained access. Before each grant or scan, a PreparseCache helper handles the path's uncached
 * ancestors top-down, sharing one cache per pass so each ancestor is handled once.
 */
using Downstream;
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SolsaTec.Exe.Downstream
{
    public class DownstreamUpdateAclProcessor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DownstreamUpdateAclProcessor));
        public void Process(DownstreamUpdateAclCommand command)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug(string.Format("processing DownstreamUpdateAclCommand{0}", command));
            }

            var sandbox = command.RenleniaPath.Sandbox;
            var context = SandboxRegistry.Instance.GetContext(sandbox);
            // Both properties are removed from the sandbox's config table even when the permission
            // lists later turn out to be equal.
            PropertyDAO.Delete(RenleniaDb.Instance, NSSandboxDAO.GetConfigTableName(sandbox), StringPool.GetString(150535));
            PropertyDAO.Delete(RenleniaDb.Instance, NSSandboxDAO.GetConfigTableName(sandbox), StringPool.GetString(79274));
            // ScheduleUpstreamScan is passed as downSyncGrant, which gates the upstream scans
            // below, and ScheduleDownstreamScan as doUpSyncGrant, which gates the downstream
            // preamble grants.
            UpdateAce(context, command.OldPerms, command.NewPerms, command.ScheduleUpstreamScan, command.ScheduleDownstreamScan);
        }

        /// <summary>
        /// Result of comparing one path's old and new caps; NoChange entries are collected but
        /// produce no work.
        /// </summary>
        private enum AclAction
        {
            GrantWrite = 0,
            GrantRead = 1,
            NoChange = 2,
            RevokeRead = 3
        }

        /// <summary>
        /// Immutable pairing of a path with the action computed for it during the merge.
        /// </summary>
        private class AclChange
        {
            private readonly RenleniaPath path;
            private readonly AclAction action;
            internal AclChange(RenleniaPath path, AclAction action)
            {
                this.path = path;
                this.action = action;
            }

            internal RenleniaPath Path
            {
                get { return path; }
            }

            internal AclAction Action
            {
                get { return action; }
            }
        }

        private static void UpdateAce(NSSandboxContext ctx, List<CapsOnPath> oldPerms,
            List<CapsOnPath> newPerms, bool downSyncGrant, bool doUpSyncGrant)
        {
            // Arguments are swapped, so both lists sort in descending path order; the merge
            // depends on both lists sharing that order.
            Comparison<CapsOnPath> comparator = delegate (CapsOnPath p1, CapsOnPath p2)
            {
                return p2.Path.CompareTo(p1.Path, true);
            };

            oldPerms.Sort(comparator);
            newPerms.Sort(comparator);

            if (CapsOnPath.AreEqual(oldPerms, newPerms))
            {
                return;
            }

            /* calculates update chunk */
            var chunks = new List<AclChange>();
            // hungryHierarchy parks old entries that have no matching new path, and
            // generousHierarchy parks new entries that have no matching old path. Each entry waits
            // until the other list reaches a path that is its ancestor, whose caps then stand in
            // as the inherited value.
            var hungryHierarchy = new List<CapsOnPath>();
            var generousHierarchy = new List<CapsOnPath>();
            var oldIdx = 0; var newIdx = 0;
            while (oldIdx < oldPerms.Count && newIdx < newPerms.Count)
            {
                var oldPerm = oldPerms[oldIdx];
                var newPerm = newPerms[newIdx];
                // Walked backwards so RemoveAt does not shift entries still to be visited; a
                // parked old-only path is settled against its ancestor's new caps.
                for (var idx = hungryHierarchy.Count - 1; idx >= 0; --idx)
                {
                    var ancestor = hungryHierarchy[idx];
                    if (newPerm.Path.IsAncestorOfByServerOrder(ancestor.Path))
                    {
                        var oldAction = CalcularteAction(ancestor.Caps, newPerm.Caps);
                        chunks.Add(new AclChange(ancestor.Path, oldAction));
                        hungryHierarchy.RemoveAt(idx);
                    }
                }

                // Mirror case: a parked new-only path is settled against its ancestor's old caps.
                for (var idx = generousHierarchy.Count - 1; idx >= 0; --idx)
                {
                    var ancestor = generousHierarchy[idx];
                    if (oldPerm.Path.IsAncestorOfByServerOrder(ancestor.Path))
                    {
                        var oldAction = CalcularteAction(oldPerm.Caps, ancestor.Caps);
                        chunks.Add(new AclChange(ancestor.Path, oldAction));
                        generousHierarchy.RemoveAt(idx);
                    }
                }

                // Example: old [/a R], new [/a/b RW, /a R]. If /a compares below /a/b, the first
                // pass parks /a/b in generousHierarchy. On the next pass, old /a is its ancestor,
                // giving GrantWrite for /a/b, and the equal /a paths give NoChange.
                var pathResult = oldPerm.Path.CompareTo(newPerm.Path, true);
                if (pathResult == 0)
                {
                    var path = oldPerm.Path;
                    var action = CalcularteAction(oldPerm.Caps, newPerm.Caps);
                    chunks.Add(new AclChange(path, action));
                    ++oldIdx;
                    ++newIdx;
                }
                else if (pathResult > 0)
                {
                    hungryHierarchy.Add(oldPerm);
                    ++oldIdx;
                }
                else
                {
                    generousHierarchy.Add(newPerm);
                    ++newIdx;
                }
            }

            // The loop runs only while both lists have entries; any path still parked at that
            // point makes these checks throw.
            Preconditions.CheckState(hungryHierarchy.Count == 0,
                "No more old permissions, but ancestors are hungy.{0}", hungryHierarchy);
            Preconditions.CheckState(generousHierarchy.Count == 0,
                "No more new permissions, but ancestors are generuous.{0}", generousHierarchy);

            var grantCandidates = new List<RenleniaPath>();
            var scanCandidates = new List<RenleniaPath>();
            foreach (var chunk in chunks)
            {
                var action = chunk.Action;
                var path = chunk.Path;
                switch (action)
                {
                    case AclAction.GrantRead:
                        if (doUpSyncGrant)
                        {
                            grantCandidates.Add(path);
                        }
                        if (downSyncGrant)
                        {
                            scanCandidates.Add(path);
                        }

                        break;
                    case AclAction.GrantWrite:
                        if (downSyncGrant)
                        {
                            scanCandidates.Add(path);
                        }

                        break;
                    case AclAction.RevokeRead:
                        LOG.InfoFormat("revoking whole location. {0}", path);
                        // Climbs until the parent passes IsAncestorOfReadablePath, so the unbind
                        // covers the widest location below that parent, or the root if no parent
                        // passes.
                        while (!path.IsRoot)
                        {
                            var temp = path.GetParent();
                            if (ctx.IsAncestorOfReadablePath(temp, false))
                            {
                                break;
                            }

                            path = temp;
                        }

                        ctx.UpstreamQ.Enqueue(new UpstreamUnbindCommand(path, UpstreamCommandDestination.ExecutionQueueTail));
                        break;
                }
            }

            if (grantCandidates.Count > 0)
            {
                // One cache per pass, shared by all candidates, so common ancestors are pre-parsed
                // only once.
                var cache = new Dictionary<RenleniaPath, object>();
                // Ascending order puts an ancestor before its descendants. lastGranted is set only
                // from the first candidate, so only that candidate's descendants are skipped.
                grantCandidates.Sort();
                RenleniaPath lastGranted = null;
                foreach (var grantCandidate in grantCandidates)
                {
                    if (lastGranted == null)
                    {
                        lastGranted = grantCandidate;
                    }
                    else if (lastGranted.IsAncestorOf(grantCandidate))
                    {
                        continue;
                    }

                    LOG.InfoFormat("granting {0}", grantCandidate);
                    try
                    {
                        // Ancestors are fetched first, then the candidate itself is scanned
                        // downstream against the old permissions.
                        PreparseCache(ctx, grantCandidate, cache);
                        var task = new DownstreamPreambleTask(ctx, new DownstreamScanCommand(grantCandidate, oldPerms));
                        task.Run();
                    }
                    catch (RequestException e)
                    {
                        // A RequestException ends only this candidate and the loop continues; it
                        // is logged, as lost access to the path, only when its error code matches
                        // the pooled value.
                        if (StringPool.GetString(52534).Equals(e.ErrorCode))
                        {
                            LOG.Info($"你已没有权限访问路径 {grantCandidate}", e);
                        }
                    }
                }
            }

            if (scanCandidates.Count > 0)
            {
                var cache = new Dictionary<RenleniaPath, object>();
                // Same ordering and skip rule as the grant pass, with lastScanned fixed to the
                // first candidate.
                scanCandidates.Sort();
                RenleniaPath lastScanned = null;
                foreach (var scanCandidate in scanCandidates)
                {
                    if (lastScanned == null)
                    {
                        lastScanned = scanCandidate;
                    }
                    else if (lastScanned.IsAncestorOf(scanCandidate))
                    {
                        continue;
                    }

                    LOG.InfoFormat("scanning {0}", scanCandidate);
                    // Folder-change commands for uncached ancestors go to the queue tail before
                    // this path's scan command, so they are queued ahead of it.
                    PreparseCacheForUpdatableFolder(ctx, scanCandidate, cache);
                    ctx.UpstreamQ.Enqueue(new UpstreamScanCommand(scanCandidate, UpstreamCommandDestination.ExecutionQueueTail,
                        oldPerms));
                }
            }

            // Reached on every call that passes the early return, after all commands are queued or
            // run.
            ctx.SetPermDiffFromDb();
        }

        /// <summary>
        /// Fetches batch metadata for the path and each uncached ancestor below the root, running a
        /// preamble task per returned command. Example: for /a/b/c with /a cached, the queue holds
        /// /a/b/c and /a/b, reversed to /a/b then /a/b/c.
        /// </summary>
        private static void PreparseCache(NSSandboxContext ctx, RenleniaPath path, Dictionary<RenleniaPath, object> cache)
        {
            var preparseQueue = new List<RenleniaPath>();
            var tmpNode = path;
            while (!tmpNode.IsRoot)
            {
                if (cache.ContainsKey(tmpNode))
                {
                    break;
                }

                preparseQueue.Add(tmpNode);
                // Paths are marked before the fetch; because the fetch is retried until it
                // succeeds, later candidates can rely on the mark.
                cache.Add(tmpNode, null);
                tmpNode = tmpNode.GetParent();
            }

            // Reversed once, before any retry, so ancestors are fetched before their children.
            preparseQueue.Reverse();
            // Created on the first failure so its backoff state carries across later retries.
            ConnectionRetryTimer retryTimer = null;
            // Retries without limit: only a pass with no RemoteException leaves the loop. An
            // interrupted wait is ignored and the retry goes ahead.
            for (; ; )
            {
                try
                {
                    if (preparseQueue.Count > 0)
                    {
                        foreach (var command in ApiEndpoints.GetBatchMetaData(ctx.Name, preparseQueue))
                        {
                            var task = new DownstreamPreambleTask(ctx, command);
                            task.Run();
                        }
                    }

                    break;      
                }
                catch (RemoteException e)
                {
                    LOG.Warn("Re-scan for conflict files after exception caught.", e);
                    if (retryTimer == null)
                    {
                        retryTimer = new ConnectionRetryTimer();
                    }

                    try
                    {
                        Thread.Sleep(retryTimer.GetNextTimer());
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same ancestor walk as PreparseCache, but it queues an UpstreamFolderChangeCommand for
        /// each uncached path, parent first, instead of fetching metadata.
        /// </summary>
        private static void PreparseCacheForUpdatableFolder(NSSandboxContext ctx,
            RenleniaPath path, Dictionary<RenleniaPath, object> cache)
        {
            var tmpPath = path;
            var cachePath = new List<RenleniaPath>();

            while (!tmpPath.IsRoot)
            {
                if (cache.ContainsKey(tmpPath))
                {
                    break;
                }

                cache.Add(tmpPath, null);
                cachePath.Add(tmpPath);
                tmpPath = tmpPath.GetParent();
            }

            if (cachePath.Count > 0)
            {
                cachePath.Reverse();

                foreach (var path2Cache in cachePath)
                {
                    ctx.UpstreamQ.Enqueue(new UpstreamFolderChangeCommand(
                        path2Cache, UpstreamCommandDestination.ExecutionQueueTail));
                }
            }
        }

        /// <summary>
        /// Read changes take precedence: gaining read gives GrantRead and losing it gives
        /// RevokeRead, whatever happens to write. Write is checked only when read is unchanged, and
        /// only a write gain counts. Examples: R to RW gives GrantWrite, RW to none gives
        /// RevokeRead, RW to R gives NoChange.
        /// </summary>
        private static AclAction CalcularteAction(Renlenia.Common.SandboxACL.Caps oldCap, Renlenia.Common.SandboxACL.Caps newCap)
        {
            bool oldR = Renlenia.Common.SandboxACL.HasReadCap(oldCap);
            bool oldW = Renlenia.Common.SandboxACL.HasWriteCap(oldCap);
            bool newR = Renlenia.Common.SandboxACL.HasReadCap(newCap);
            bool newW = Renlenia.Common.SandboxACL.HasWriteCap(newCap);
            if (newR)
            {
                if (!oldR)
                {
                    return AclAction.GrantRead;
                }
            }
            else
            {
                if (oldR)
                {
                    return AclAction.RevokeRead;
                }
            }

            if (newW)
            {
                if (!oldW)
                {
                    return AclAction.GrantWrite;
                }
            }

            return AclAction.NoChange;
        }

    }
}
