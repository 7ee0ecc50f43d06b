/*
 * Applies a server-side ACL change to a sandbox. It clears the stored ACL digests, diffs the old
 * and new capability lists path by path, and turns each changed path into queued or immediate
 * work. Read revocations enqueue unbind commands. Read grants fetch metadata for the folder and
 * its uncached ancestors, retrying on remote errors. Grants can also enqueue upstream
 * folder-change commands followed by a scan. The caller's flags choose which scans run, and at the
 * end the context re-reads its permission diff from the database.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Resources;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Shared;
using SyvoNor.Utils;

namespace SolsaTec.Exe.Downstream
{
    public class DownstreamUpdateAclProcessor
    {
        private static readonly log4net.ILog logger = log4net.LogManager
                .GetLogger(typeof(DownstreamUpdateAclProcessor));

        /// <summary>
        /// Both digest properties are deleted before the diff runs, whether or not any capability
        /// actually changed.
        /// </summary>
        public void Process(DownstreamUpdateAclCommand command)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("Received DownstreamUpdateAclCommand: {0}", command));
            }
            NSSandbox sandbox = command.RenleniaPath.Sandbox;
            NSSandboxContext sandboxContext = SandboxRegistry.Instance.GetContext(sandbox);
            // clear acl on sandbox
            PropertyDAO.Delete(RenleniaDb.Instance, NSSandboxDAO.GetConfigTableName(sandbox),
                    Constants.NSSANDBOX_MOUNT_POINT_ACL_DIGEST);
            PropertyDAO.Delete(RenleniaDb.Instance, NSSandboxDAO.GetConfigTableName(sandbox),
                    Constants.NSSANDBOX_ACTIVE_PERM_DIGEST);
            ProcessAclChanges(sandboxContext, command.OldPerms, command.NewPerms,
                    command.ScheduleUpstreamScan, command.ScheduleDownstreamScan);
        }

        /// <summary>
        /// Result of comparing one path's old and new capabilities; Compare decides which single
        /// action applies when several bits change.
        /// </summary>
        private enum AclAction
        {
            GrantWrite,
            GrantRead,
            NoChange,
            RevokeRead,
        }

        /// <summary>
        /// Immutable pairing of a path with the action decided for it, collected during the diff
        /// and applied afterwards.
        /// </summary>
        private class PendingAclChange
        {
            private readonly RenleniaPath path;
            private readonly AclAction action;

            internal PendingAclChange(RenleniaPath path, AclAction action)
            {
                this.path = path;
                this.action = action;
            }

            internal RenleniaPath Path
            {
                get
                {
                    return this.path;
                }
            }

            internal AclAction Action
            {
                get
                {
                    return this.action;
                }
            }
        }

        /// <summary>
        ///     Perform the necessary actions in response to an ACL change.
        ///
        ///     The old and new capabilities are compared path by path, and each changed
        ///     path gets one of these actions:
        ///
        ///     GrantRead: fetch the folder structure downstream and, if requested, scan it upstream.
        ///     GrantWrite: if requested, scan the folder upstream.
        ///     RevokeRead: unbind the local folder.
        ///     NoChange: nothing.
        /// </summary>
        private static void ProcessAclChanges(NSSandboxContext cc, List<CapsOnPath> oldPerms,
                List<CapsOnPath> newPerms,
                bool scheduleUpstreamScan, bool scheduleDownstreamScan)
        {
            // Both lists are sorted in place in descending order by CompareTo with the flag set,
            // so the merge below can walk them in step; this reorders the command's own lists.
            oldPerms.Sort(
                    delegate(CapsOnPath o1, CapsOnPath o2)
                    {
                        return o2.Path.CompareTo(o1.Path, true);
                    });
            newPerms.Sort(
                    delegate(CapsOnPath o1, CapsOnPath o2)
                    {
                        return o2.Path.CompareTo(o1.Path, true);
                    });
            // Identical lists after sorting return at once, with no actions and no permission
            // refresh.
            if (CapsOnPath.Equal(oldPerms, newPerms))
            {
                return;
            }
            List<PendingAclChange> actions = new List<PendingAclChange>();
            // rCapStack holds old entries with no matching new path yet, and wCapStack holds new
            // entries with no matching old path; each waits for an entry on the other side whose
            // path is its ancestor, and compares against that entry's capabilities.
            List<CapsOnPath> rCapStack = new List<CapsOnPath>();
            List<CapsOnPath> wCapStack = new List<CapsOnPath>();
            int oldIndex = 0;
            int newIndex = 0;
            // The merge stops when either list runs out; the checks after the loop require every
            // pending entry to have been resolved by then.
            while (oldIndex < oldPerms.Count && newIndex < newPerms.Count)
            {
                CapsOnPath oldEntry = oldPerms[oldIndex];
                CapsOnPath newEntry = newPerms[newIndex];
                // Iterating backwards keeps RemoveAt from skipping entries, and several pending
                // paths can be resolved by the same ancestor.
                for (int i = rCapStack.Count - 1; i >= 0; i--)
                {
                    CapsOnPath entry = rCapStack[i];
                    if (newEntry.Path.IsAncestorOfByServerOrder(entry.Path))
                    {
                        AclAction action = Compare(entry.Caps, newEntry.Caps);
                        actions.Add(new PendingAclChange(entry.Path, action));
                        rCapStack.RemoveAt(i);
                    }
                }

                for (int i = wCapStack.Count - 1; i >= 0; i--)
                {
                    CapsOnPath entry = wCapStack[i];
                    if (oldEntry.Path.IsAncestorOfByServerOrder(entry.Path))
                    {
                        // Here the old ancestor supplies the old caps for a path that has only an
                        // explicit new entry. For example, with old [A read] and new [A/B
                        // read-write, A read] in that order, A/B is stacked first, then resolved
                        // against old A as GrantWrite, and A itself matches as NoChange.
                        AclAction action = Compare(oldEntry.Caps, entry.Caps);
                        actions.Add(new PendingAclChange(entry.Path, action));
                        wCapStack.RemoveAt(i);
                    }
                }

                int cmp = oldEntry.Path.CompareTo(newEntry.Path, true);
                if (cmp == 0)
                {
                    RenleniaPath path = oldEntry.Path;
                    AclAction action = Compare(oldEntry.Caps, newEntry.Caps);
                    actions.Add(new PendingAclChange(path, action));
                    oldIndex++;
                    newIndex++;
                }
                else if (cmp > 0)
                {
                    // A positive comparison means the old path comes first in the descending order
                    // and has no new counterpart yet.
                    rCapStack.Add(oldEntry);
                    oldIndex++;
                }
                else
                {
                    // Likewise, a new path with no old counterpart yet waits for an old ancestor.
                    wCapStack.Add(newEntry);
                    newIndex++;
                }
            }

            // Fails if an unmatched entry found no ancestor on the other side before the loop
            // ended.
            Preconditions.CheckState(rCapStack.Count == 0,
                    "Missing old capabilities for left over: {0}", rCapStack);
            Preconditions.CheckState(wCapStack.Count == 0,
                    "Missing new capabilities for left over: {0}", wCapStack);

            List<RenleniaPath> unblockedFolders = new List<RenleniaPath>();
            List<RenleniaPath> upstreamScanFolders = new List<RenleniaPath>();

            // NoChange has no case and produces no work.
            foreach (PendingAclChange item in actions)
            {
                AclAction action = item.Action;
                RenleniaPath path = item.Path;
                switch (action)
                {
                    case AclAction.GrantRead:
                        // A newly readable folder may go into both lists, depending on the
                        // caller's flags.
                        if (scheduleDownstreamScan)
                        {
                            unblockedFolders.Add(path);
                        }
                        if (scheduleUpstreamScan)
                        {
                            upstreamScanFolders.Add(path);
                        }
                        break;
                    case AclAction.GrantWrite:
                        if (scheduleUpstreamScan)
                        {
                            upstreamScanFolders.Add(path);
                        }
                        break;
                    case AclAction.RevokeRead:
                        {
                            logger.InfoFormat("Performing MOVE->2UNBIND operation on path {0}", path);
                            // The unbind command goes to the tail of the execution queue rather
                            // than being run here.
                            cc.UpstreamQ.Enqueue(new UpstreamUnbindCommand(
                                    path, Context.UpstreamCommandDestination.ExecutionQueueTail));
                            break;
                        }
                }
            }

            // We have a chance here to optimize the acl looping by Sort the unblocked
            // folders in the local namespace order. Doing so can ensure we would never loop
            // back to ancestors.
            if (unblockedFolders.Count > 0)
            {
                // The cache is shared across folders, so an ancestor already fetched for one
                // folder is not fetched again for the next.
                Dictionary<RenleniaPath, object> childExistsCache = new Dictionary<RenleniaPath, object>();

                unblockedFolders.Sort();
                RenleniaPath last = null;
                foreach (RenleniaPath folder in unblockedFolders)
                {
                    // last is taken only from the first sorted folder, so only later folders under
                    // that first folder are skipped; every other folder is fetched.
                    if (last == null)
                    {
                        last = folder;
                    }
                    else if (last.IsAncestorOf(folder))
                    {
                        continue;
                    }
                    logger.InfoFormat(
                            "Fetching metadata for unblocked file object {0}",
                            folder);
                    try
                    {
                        PrepareMetadataAndChildrenList(
                                cc,
                                folder,
                                childExistsCache);
                        // After the metadata fetch, a SetPathCapsCommand carrying the old
                        // permissions is run through the same preamble task for the folder.
                        new DownstreamPreambleTask(cc, new SetPathCapsCommand(folder, oldPerms)).Run();
                    }
                    catch (RequestException e)
                    {
                        // Every RequestException is caught so one failing folder does not stop the
                        // rest; only NOT_FOUND is logged.
                        if (NsErrorCode.NOT_FOUND.Equals(e.ErrorCode))
                        {
                            logger.Info(string.Format("Downstream node \"{0}\" returns 404.", folder), e);
                        }
                    }
                }
            }

            if (upstreamScanFolders.Count > 0)
            {
                Dictionary<RenleniaPath, object> childExistsCache = new Dictionary<RenleniaPath, object>();
                upstreamScanFolders.Sort();
                RenleniaPath last = null;
                foreach (RenleniaPath folder in upstreamScanFolders)
                {
                    if (last == null)
                    {
                        last = folder;
                    }
                    else if (last.IsAncestorOf(folder))
                    {
                        continue;
                    }

                    logger.InfoFormat(
                            "Fetching metadata for unblocked file object for scanable {0}",
                            folder);
                    // Folder-change commands for the folder and its uncached ancestors are
                    // enqueued before the scan, so they reach the execution queue ahead of it.
                    EnsureAncestorFolderExists(cc,
                            folder,
                            childExistsCache);
                    cc.UpstreamQ.Enqueue(new UpstreamScanCommand(
                            folder, UpstreamCommandDestination.ExecutionQueueTail, oldPerms));
                }
            }

            // Runs only after all grants and revocations have been queued or fetched.
            cc.SetPermDiffFromDB();
        }

        /// <summary>
        /// Fetches downstream metadata for a folder and each ancestor not yet in the cache,
        /// outermost first. For folder A/B/C with A already cached, the walk collects C and B,
        /// stops at A, and reverses them to [A/B, A/B/C]; the root is never included.
        /// </summary>
        private static void PrepareMetadataAndChildrenList(NSSandboxContext cc, RenleniaPath folder,
                Dictionary<RenleniaPath, object> existsCache)
        {
            List<RenleniaPath> ancestors = new List<RenleniaPath>();
            RenleniaPath node = folder;
            while (!node.IsRoot)
            {
                if (existsCache.ContainsKey(node))
                {
                    break;
                }
                ancestors.Add(node);
                // Paths are marked in the cache as they are collected, before any fetch succeeds.
                existsCache.Add(node, null);
                node = node.GetParent();
            }

            ancestors.Reverse();
            ConnectionRetryTimer timer = null;
            // A remote error retries the whole batch after a delay from ConnectionRetryTimer,
            // which is created on the first failure; there is no retry limit, and an interrupted
            // sleep just starts the next attempt.
            while (true)
            {
                try
                {
                    if (ancestors.Count > 0)
                    {
                        foreach (
                                DownstreamObjectCommand cmd in AccountApi.GetCommandsForPaths(cc.Name,
                                        ancestors))
                        {
                            new DownstreamPreambleTask(cc, cmd).Run();
                        }
                    }
                }
                catch (RemoteException e)
                {
                    logger.Warn("Error fetching metadata", e);
                    if (timer == null)
                    {
                        timer = new ConnectionRetryTimer();
                    }
                    try
                    {
                        Thread.Sleep(timer.GetNextTimer());
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Makes the same upward walk as PrepareMetadataAndChildrenList, but instead of fetching it
        /// enqueues one UpstreamFolderChangeCommand per uncached path, outermost ancestor first and
        /// ending with start itself.
        /// </summary>
        private static void EnsureAncestorFolderExists(NSSandboxContext sandboxContext,
                RenleniaPath start, Dictionary<RenleniaPath, object> existsCache)
        {
            RenleniaPath node = start;
            List<RenleniaPath> ancestors = new List<RenleniaPath>();
            while (!node.IsRoot)
            {
                if (existsCache.ContainsKey(node))
                {
                    break; // No need to fetch ancestor since child exists.
                }
                existsCache.Add(node, null);
                ancestors.Add(node);
                node = node.GetParent();
            }

            if (ancestors.Count > 0)
            {
                ancestors.Reverse();
                foreach (RenleniaPath path in ancestors)
                {
                    sandboxContext.UpstreamQ.Enqueue(new UpstreamFolderChangeCommand(path,
                            UpstreamCommandDestination.ExecutionQueueTail));
                }
            }
        }

        /// <summary>
        /// A read change outranks a write change: gaining read gives GrantRead and losing read
        /// gives RevokeRead, whatever happens to write. Only when read is unchanged does gaining
        /// write give GrantWrite, and losing write alone is NoChange. For example, read to
        /// read-write is GrantWrite, and read-write to nothing is RevokeRead.
        /// </summary>
        private static AclAction Compare(SandboxACL.Caps oldCap, SandboxACL.Caps newCap)
        {
            bool oldAwardsRead = SandboxACL.HasReadCap(oldCap);
            bool oldAwardsWrite = SandboxACL.HasWriteCap(oldCap);
            bool newAwardsRead = SandboxACL.HasReadCap(newCap);
            bool newAwardsWrite = SandboxACL.HasWriteCap(newCap);
            if (newAwardsRead)
            {
                if (!oldAwardsRead)
                {
                    return AclAction.GrantRead;
                }
            }
            else if (oldAwardsRead)
            {
                return AclAction.RevokeRead;
            }
            if (newAwardsWrite)
            {
                if (!oldAwardsWrite)
                    return AclAction.GrantWrite;
            }
            return AclAction.NoChange;
        }
    }
}
