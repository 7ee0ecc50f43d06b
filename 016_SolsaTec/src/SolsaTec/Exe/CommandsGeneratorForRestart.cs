/*
 * Restores a sandbox's work after a restart. It queues the pending downstream events first. It
 * then seeds the upstream queue with either a full root scan or the saved checkpoint, checks path
 * permission changes, and only then tells the listener the root can be watched. A full scan
 * deletes the stored checkpoint, so later resumes do not reuse stale progress.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Disk;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Exe
{
    class CommandsGeneratorForRestart
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CommandsGeneratorForRestart));

        private readonly DownstreamEventsResponse events;
        private readonly FileSystemListener listener;

        public CommandsGeneratorForRestart(DownstreamEventsResponse events, FileSystemListener listener)
        {
            Preconditions.CheckNotNull(events);
            Preconditions.CheckNotNull(listener);

            this.events = events;
            this.listener = listener;
        }


        public void GenerateCommands()
        {
            NSSandbox sandbox = events.Sandbox;

            // Throws if the sandbox has no registered context, before any queue is touched.
            NSSandboxContext context = NSSandboxContainer.Instance.GetOrThrow(sandbox);

            context.DownstreamQ.EnqueueEvents(events);

            // The listener decides whether local changes since the last run require rescanning
            // everything.
            bool rootNeedsFullScan = listener.NeedUpstreamRootScan(sandbox.LocalAbsPath);

            if (rootNeedsFullScan)
            {
                log.DebugFormat("Sandbox {0} needs full upstream scan", context.Name);
                UpstreamCommand scan = new UpstreamScanCommand(
                    RenleniaPath.GetRoot(sandbox),
                    UpstreamCommandDestination.ExecutionQueueTail);
                context.UpstreamQ.Enqueue(scan);
                UpstreamCheckPoint.DeleteFromDB(context);
            }
            else
            {
                UpstreamCheckPoint point = UpstreamCheckPoint.ReadFromDB(context);
                context.UpstreamQ.Enqueue(point);
            }

            // The second argument is true only when resuming from a checkpoint rather than
            // scanning fully.
            NSSandboxHelper.DetectPathPermsChanged(context, !rootNeedsFullScan, true);

            // Called last, after both queues are seeded.
            listener.RootReadyToWatch(sandbox.LocalAbsPath);
        }
    }
}
