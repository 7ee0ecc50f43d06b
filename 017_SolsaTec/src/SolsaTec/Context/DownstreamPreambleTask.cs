/*
 * Runs one incoming downstream command, or a batch of event commands, through a shared interceptor
 * chain and enqueues what survives into the sandbox context's DownstreamQ. The chain is static and
 * built once in the static constructor. In order, it holds the sync-path, upstream-command and
 * shortcut-create interceptors, plus a discard handler that cleans up shortcut files. Each task is
 * built for exactly one TaskType, which fixes whether command or events is set.
 */
using Downstream;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Exe.Downstream;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using System;

namespace SolsaTec.Context {
    public class DownstreamPreambleTask : IRunnable {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DownstreamPreambleTask));

        public enum TaskType {
            SANDBOX_COMMAND,
            SANDBOX_EVENTS
        }

        private readonly NSSandboxContext sndContext;
        private readonly DownstreamCommand command;
        private readonly DownstreamEventsResponse events;
        private readonly TaskType taskType;
        private static readonly InterceptorChain<ICommand> downstreamSequence = new InterceptorChain<ICommand>();

        static DownstreamPreambleTask()
        {
            downstreamSequence.AddInterceptor(new SyncPathInterceptor());
            downstreamSequence.AddInterceptor(new UpstreamCommandInterceptor());
            downstreamSequence.AddInterceptor(new ShortcutCreateInterceptor());
            downstreamSequence.AddDiscardHandler(ShortcutCleanupInterceptor.CleanupShortcutFiles);
        }

        public DownstreamPreambleTask(NSSandboxContext sndContext, DownstreamCommand command)
        {
            Preconditions.CheckNotNull(sndContext);
            Preconditions.CheckNotNull(command);
            this.sndContext = sndContext;
            this.command = command;
            taskType = TaskType.SANDBOX_COMMAND;
            events = null;
        }

        public DownstreamPreambleTask(NSSandboxContext sndContext, DownstreamEventsResponse events)
        {
            var _ = Preconditions.CheckNotNull(sndContext);
            Preconditions.CheckNotNull(events);
            this.sndContext = sndContext;
            this.events = events;
            taskType = TaskType.SANDBOX_EVENTS;
            command = null;
        }

        public void Run()
        {
            switch (taskType)
            {
                case TaskType.SANDBOX_COMMAND:
                    // A null result means the chain discarded the command, so nothing is queued.
                    var cmd = (DownstreamCommand)downstreamSequence.Process(command);
                    if (cmd != null)
                    {
                        EnqueueIncoming(cmd);
                    }
                    break;
                case TaskType.SANDBOX_EVENTS:
                    // The new response copies the sequence and sandbox, so the event id checkpoint
                    // still advances even when every command in the batch is discarded;
                    // EnqueueEvents checks the sequence however many commands remain.
                    var newEvents = new DownstreamEventsResponse(events.Sequence, events.Sandbox);
                    foreach (var eventCommand in events.Commands)
                    {
                        // Each processed result must be a DownstreamObjectCommand, or the cast
                        // throws InvalidCastException.
                        var processed = (DownstreamObjectCommand)downstreamSequence.Process(eventCommand);
                        if (processed != null)
                        {
                            // Keeps the value the chain returned, not the original command.
                            newEvents.AddCommand(processed);
                        }
                    }
                    EnqueueIncoming(newEvents);
                    break;
                default:
                    // Reachable only if taskType holds a value outside the enum.
                    throw new ArgumentOutOfRangeException($"Can't handle downstream task type {taskType}, it may be messed up");
            }
        }

        private void EnqueueIncoming(DownstreamCommand incoming)
        {
            sndContext.DownstreamQ.Enqueue(incoming);
        }

        private void EnqueueIncoming(DownstreamEventsResponse cmds)
        {
            sndContext.DownstreamQ.EnqueueEvents(cmds);
        }
    }
}
