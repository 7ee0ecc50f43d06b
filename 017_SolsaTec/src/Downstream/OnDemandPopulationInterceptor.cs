/*
 * Holds back downstream and upstream commands whose path lies under a directory that on-demand
 * population has not yet filled, but only while that feature is enabled. A downstream command on a
 * path with lazy loading in progress is requeued in its sandbox's downstream pending queue and
 * this instance is discarded. Otherwise the nearest ancestor that exists on disk decides. If that
 * ancestor is an on-demand population directory, a downstream command is discarded. An upstream
 * command is also discarded, but it first causes its parent to be populated and is re-enqueued at
 * the execution queue head, except Unbind, which is just dropped.
 */
using System;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using log4net;
using IO = Pri.LongPath.Directory;

namespace Downstream
{
    // <summary>
    // This command interceptor checks whether the command to execute stems from an
    // unpopulated directory. Remove the command lest it leads to chaos unconsciously.
    // </summary>
    internal class OnDemandPopulationInterceptor : CommandInterceptor<ICommand>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OnDemandPopulationInterceptor));

        /// <summary>
        /// Starts at the direct parent and walks up to the first ancestor present on disk; only
        /// that ancestor is tested. For a/b/c with a/b missing and a present, the answer comes from
        /// a. It returns false when no ancestor exists, including when the path has no parent.
        /// </summary>
        private bool RequireParentPopulated(RenleniaPath path)
        {
            RenleniaPath? parent = path.GetParent();
            while (parent != null)
            {
                string absPath = parent.ToAbsolutePath();
                if (IO.Exists(absPath))
                {
                    return CloudFileUtils.IsOnDemandPopulationDir(absPath);
                }

                parent = parent.GetParent();
            }

            return false;
        }

        // <summary>
        // It's likely that a descendant of a dehydrated directory is reached, in which
        // parent is actually online and do not require more downloads. We automatically
        // include the parent in the queue front unless it is still remote.
        // </summary>
        (ICommand? command, DiscardContext? ctx) CommandInterceptor<ICommand>.Process(ICommand cmd)
        {
            // With on-demand population off, every command passes through unchanged.
            if (!CloudFileUtils.IsOnDemandPopulationEnabled)
            {
                return (cmd, null);
            }

            if (cmd is DownstreamCommand c)
            {
                NSSandboxContext? sandbox =
                    SandboxRegistry.SandboxRegistry.Instance.FindNSSandboxContext(cmd.RenleniaPath.Sandbox);
                // Without a sandbox the lazy-loading requeue is skipped, but the ancestor check
                // below still runs.
                if (sandbox != null)
                {
                    if (sandbox.IsLazyLoadingInProgress(c.RenleniaPath))
                    {
                        log.Info("Checking parenthood for " +
                                 $"{string.Format("downstream command: {0} whose exact path requires pending lazy loading operation to complete" +
                                                  ", discard it", cmd)}");

                        RenleniaPath? directParent = cmd.RenleniaPath.GetParent();
                        // A path without a parent has no populate command to wait behind, so it
                        // passes through.
                        if (directParent == null)
                        {
                            return (cmd, null);
                        }

                        // Puts the command after the first pending DownstreamDirPopulatedCommand
                        // for its direct parent, so it runs once that directory is populated. If
                        // no such command is pending, the command goes to the head of the pending
                        // queue instead.
                        if (!sandbox.DownstreamQ.AddAfterFirstCommandInPendingQueue(c, pending =>
                            pending is DownstreamDirPopulatedCommand &&
                            pending.RenleniaPath.Equals(directParent)))
                        {
                            log.Info(
                                $"not append the loading command because the dir: {directParent} is not in pending queue, thus move {c} to head.");
                            sandbox.DownstreamQ.AddToPendingQueueHead(c);
                        }

                        DiscardContext dc = new DiscardContext
                        {
                            SyncErrorReason = SyncErrorReason.DescendantOfUnpopulatedDir,
                            IsUpstream = false,
                            AddToSyncError = false,
                            ShouldExclude = false
                        };
                        // The null command removes only this instance; the requeued copy survives.
                        // AddToSyncError false keeps it out of sync errors.
                        return (null, dc);
                    }
                }


                if (RequireParentPopulated(cmd.RenleniaPath))
                {
                    DiscardContext dc = new DiscardContext
                    {
                        SyncErrorReason = SyncErrorReason.DescendantOfUnpopulatedDir,
                        IsUpstream = false,
                        AddToSyncError = false,
                        ShouldExclude = false
                    };
                    return (null, dc);
                }
            }

            if (cmd is UpstreamCommand cc)
            {
                if (RequireParentPopulated(cc.RenleniaPath))
                {
                    // Unbind commands are discarded without triggering any population.
                    if (cc.Type == UpstreamCommandType.Unbind)
                    {
                        return (null, new DiscardContext
                        {
                            SyncErrorReason = SyncErrorReason.DescendantOfUnpopulatedDir,
                            IsUpstream = true,
                            AddToSyncError = false,
                            ShouldExclude = false
                        });
                    }

                    var parent = cc.RenleniaPath.GetParent();
                    // Cannot fail here, because RequireParentPopulated returns true only when some
                    // ancestor exists, which means the parent is not null.
                    Preconditions.CheckNotNull(parent);
                    // Populates the parent before requeuing, so the retried command finds its
                    // ancestors on disk.
                    DirectoryUtils.PopulateDirTreeWithChildProcess(parent.ToAbsolutePath(), false);

                    var sandbox = SandboxRegistry.SandboxRegistry.Instance.FindNSSandboxContext(cmd.RenleniaPath.Sandbox);
                    if (sandbox != null)
                    {
                        // Moving the command to the execution queue head makes it run right after
                        // population. Without a sandbox it is discarded and never re-enqueued.
                        if (cc.Destination != UpstreamCommandDestination.ExecutionQueueHead)
                        {
                            cc = cc.CloneWithNewDest(UpstreamCommandDestination.ExecutionQueueHead);
                        }

                        sandbox.UpstreamQ.Enqueue(cc);
                    }

                    return (null, new DiscardContext
                    {
                        SyncErrorReason = SyncErrorReason.DescendantOfUnpopulatedDir,
                        IsUpstream = true,
                        AddToSyncError = false,
                        ShouldExclude = false
                    });
                }
            }

            // Commands of any other type, and those with populated ancestors, pass unchanged.
            return (cmd, null);
        }
    }
}
