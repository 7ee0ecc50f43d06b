/*
 * Holds downstream commands waiting to be applied, in a file-backed deque plus a pending queue for
 * commands that conflict with ones already set aside. Producers append to the tail or the head,
 * and batches of events also advance the latest event id. Dequeue serves the pending queue before
 * draining the deque. Every member locks the instance, and because Monitor locks are reentrant,
 * DiscardDuplicateAndEnqueue can call HasPendingBindCommand and Enqueue while holding the lock.
 */
using Downstream;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using System;

namespace SolsaTec.Context
{
    public class DownstreamCommandQueue
    {
        private static ILog logger = LogManager.GetLogger(typeof(DownstreamCommandQueue));
        private readonly DequeFile<DownstreamCommand> commandQueue;
        private readonly PendingCommandQueue<DownstreamCommand> pendingCommandQueue;
        //记录收到的最新事件ID
        private long latestEventId;

        public DownstreamCommandQueue()
        {
            // The deque is built with 4096 and the app temp directory. Its two callbacks keep
            // UserSession in step: the first marks downstream changed and adds path weight for the
            // command's path, and the second removes that weight. The returned weights are not
            // used.
            this.commandQueue = new DequeFile<DownstreamCommand>(4096, UserDataPathHelper.PATH_APP_TEMP, command =>
            {
                UserSession.GetCurrent().MarkDownstreamChanged();
                int weight = UserSession.GetCurrent().AddPathWeight(command.RenleniaPath);
            }, command =>
            {
                int weight = UserSession.GetCurrent().RemovePathWeight(command.RenleniaPath);
            });
            this.pendingCommandQueue = new PendingCommandQueue<DownstreamCommand>();
        }

        public void Enqueue(DownstreamCommand command)
        {
            lock (this)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Enqueue command into commandQueueTail: {command}");
                }
                commandQueue.AddLast(command);
            }
        }

        /// <summary>
        /// Puts the command ahead of all queued ones. Unlike Enqueue, it rejects null through
        /// Preconditions.
        /// </summary>
        public void AddToQueueHead(DownstreamCommand command)
        {
            lock (this)
            {
                Preconditions.CheckNotNull(command);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Enqueue command into commandQueueHead: {command}");
                }
                commandQueue.AddFirst(command);
            }
        }

        public void AddToPendingQueueHead(DownstreamCommand command)
        {
            lock (this)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Enqueue command into pendingCommandQueueHead: {command}");
                }
                pendingCommandQueue.EnqueueFirst(command);
            }
        }

        public bool AddAfterFirstCommandInPendingQueue(DownstreamCommand command, Predicate<DownstreamCommand> predicate)
        {
            lock (this)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Add {command} after first command matches {predicate} in pending queue");
                }
                return pendingCommandQueue.RefreshMatching(command, predicate);
            }
        }

        /// <summary>
        /// Commands are appended in response order before the sequence is checked, so if the
        /// sequence is older than latestEventId, the exception leaves them queued.
        /// </summary>
        public void EnqueueEvents(DownstreamEventsResponse response)
        {
            lock (this)
            {
                foreach (var command in response.Commands)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Enqueue event into commandQueueTail: {command}");
                    }
                    commandQueue.AddLast(command);
                }
                CheckPointEventId(response.Sequence);
            }
        }

        /// <summary>
        /// Equal ids are accepted and only a smaller id throws, so the stored id never decreases.
        /// Example: with 10 stored, 10 passes and 9 throws.
        /// </summary>
        public void CheckPointEventId(long latestEventID)
        {
            lock (this)
            {
                if (this.latestEventId > latestEventID)
                {
                    throw new ArgumentException($"new event id {this.latestEventId} is less than {latestEventID}");
                }
                this.latestEventId = latestEventID;
            }
        }

        public DownstreamCommand Dequeue()
        {
            return DequeNoLock();
        }

        /// <summary>
        /// Returns the next pending command if TakeNext yields one. Otherwise it pops deque heads,
        /// moving each one that conflicts with the pending queue into that queue, until a
        /// non-conflicting command turns up or the deque runs empty, which gives null. Example:
        /// with deque A, B where A conflicts, A goes to pending and B is returned.
        /// </summary>
        private DownstreamCommand DequeNoLock()
        {
            DownstreamCommand result = null;
            lock (this)
            {
                result = pendingCommandQueue.TakeNext();
                if (null != result)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Dequeue command from pendingCommandQueueHead: {result}");
                    }
                    return result;
                }
                while (true)
                {
                    if (!commandQueue.IsEmpty)
                    {
                        result = commandQueue.RemoveFirst();
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Dequeue command from commandQueueHead: {result}");
                        }
                    }
                    else
                    {
                        return null;
                    }
                    if (!pendingCommandQueue.ConflictsWith(result))
                    {
                        break;
                    }
                    pendingCommandQueue.Enqueue(result);
                }
                return result;
            }
        }

        /// <summary>
        /// Safe only when both queues are empty, so a checkpoint taken while commands from a batch
        /// are still queued carries no id and cannot move past unapplied events.
        /// </summary>
        public DownstreamCheckPoint EventIdCheckPoint
        {
            get
            {
                lock (this)
                {
                    //确保本地数据库中的checkpoint和命令队列中保存的一致
                    if (pendingCommandQueue.IsEmpty && commandQueue.IsEmpty)
                    {
                        return new DownstreamCheckPoint(latestEventId);
                    }
                    return new DownstreamCheckPoint();
                }
            }
        }

        /// <summary>
        /// Counts both queues, including commands parked in the pending queue.
        /// </summary>
        public long Count
        {
            get
            {
                lock (this)
                {
                    return commandQueue.Size + pendingCommandQueue.Count;
                }
            }
        }

        public long PendingCount
        {
            get
            {
                lock (this)
                {
                    return pendingCommandQueue.Count;
                }
            }
        }

        /// <summary>
        /// latestEventId is left as it is, so a later response with an older sequence still throws.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                commandQueue.Clear();
                pendingCommandQueue.ReleaseAll();
            }
        }

        /// <summary>
        /// Searches only the deque, not the pending queue. A queued bind matches when its
        /// identifier equals the new one's or its local path matches ignoring case. The callback
        /// returns true to move past other commands and false at the first match, so that if
        /// ForEach stops on false, a later non-matching bind cannot reset result.
        /// </summary>
        public bool HasPendingBindCommand(SandboxInfo newSandboxInfo)
        {
            lock (this)
            {
                var result = false;
                commandQueue.ForEach(command =>
                {
                    var pendingSnd = command as DownstreamBindSandboxCommand;
                    if (pendingSnd == null)
                    {
                        return true;
                    }
                    result = pendingSnd.SandboxInfo.ToIdentifier().Equals(newSandboxInfo.ToIdentifier())
                          || pendingSnd.SandboxInfo.Sandbox.LocalAbsPath.Equals(newSandboxInfo.Sandbox?.LocalAbsPath, StringComparison.OrdinalIgnoreCase);
                    return !result;
                }, false);
                return result;
            }
        }

        /// <summary>
        /// Whether a bind of the sandbox with this identifier is still queued (the older session's
        /// form, which knows only the identifier).
        /// </summary>
        public bool HasPendingBindCommand(Renlenia.Common.SandboxIdentifier identifier)
        {
            // Same walk as the SandboxInfo overload but matches on the identifier alone, so a
            // queued bind for another sandbox at the same local path does not count.
            lock (this)
            {
                var result = false;
                commandQueue.ForEach(command =>
                {
                    var pendingSnd = command as DownstreamBindSandboxCommand;
                    if (pendingSnd == null)
                    {
                        return true;
                    }
                    result = pendingSnd.SandboxInfo.ToIdentifier().Equals(identifier);
                    return !result;
                }, false);
                return result;
            }
        }

        /// <summary>
        /// A bind already queued for the same sandbox identifier or local path wins, and the new
        /// command is dropped silently.
        /// </summary>
        public void DiscardDuplicateAndEnqueue(DownstreamBindSandboxCommand command)
        {
            lock (this)
            {
                var forceClean = HasPendingBindCommand(command.SandboxInfo);
                if (forceClean)
                {
                    return;
                }
                Enqueue(command);
            }
        }
    }
}
