/*
 * Holds upstream commands in three queues and hands them out one at a time: an execution queue
 * that can be fed at either end, a delete queue, and a delayed pending queue. A dictionary of
 * queued commands makes Enqueue ignore a command that is already waiting, and each add and remove
 * keeps it in step with the queues. Dequeue takes ready pending commands first, then execution,
 * then delete commands, and moves change commands back to the pending queue while a related
 * command is still pending. CheckPoint takes a snapshot of the queued commands together with the
 * latest journal info, and Enqueue(UpstreamCheckPoint) replays such a snapshot into empty queues.
 * Every public member locks on the instance.
 */
using App.Resources;
using log4net;
using SolsaTec.Disk;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;

namespace SolsaTec.Context
{
    public class UpstreamCommandQueue
    {
        public UpstreamCommandQueue()
        {
            executionQueue = new CommandQueue<UpstreamCommand>();
            deleteQueue = new CommandQueue<UpstreamCommand>();
            pendingQueue = new DelayedCommandQueue<UpstreamCommand>();
            queuedCommands = new Dictionary<UpstreamCommand, object>();
            journalInfo = new ImmutableNTFSJournalInfo();
        }

        private CommandQueue<UpstreamCommand> executionQueue;

        private CommandQueue<UpstreamCommand> deleteQueue;

        private DelayedCommandQueue<UpstreamCommand> pendingQueue;

        /// <summary>
        /// Used only as a set of the commands currently held in any of the three queues; its values
        /// are always null. Which commands count as duplicates depends on how the dictionary
        /// compares UpstreamCommand keys.
        /// </summary>
        private Dictionary<UpstreamCommand, object> queuedCommands;

        /// <summary>
        /// Starts as a default instance and is replaced by SetLatestJournalInfo; CheckPoint returns
        /// commands only while this reports IsValid.
        /// </summary>
        private ImmutableNTFSJournalInfo journalInfo;

        private static ILog log = LogManager.GetLogger(typeof(UpstreamCommandQueue));

        /// <summary>
        /// A command already in queuedCommands is dropped without notice, so enqueuing the same
        /// command twice leaves one entry. A null command throws before the lock is taken.
        /// </summary>
        public void Enqueue(UpstreamCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException();
            }
            lock (this)
            {
                if (!queuedCommands.ContainsKey(command))
                {
                    AddToQueue(command);
                }
            }
        }

        public void SetLatestJournalInfo(ImmutableNTFSJournalInfo latestJournalInfo)
        {
            lock (this)
            {
                journalInfo = latestJournalInfo;
            }
        }

        /// <summary>
        /// The caller must hold the lock and check queuedCommands first, because Dictionary.Add
        /// throws on a key that is already present. PendingQueueHead goes through RequeueDelayed
        /// instead of Enqueue. An unknown destination throws before the command is recorded, so the
        /// set and the queues stay consistent.
        /// </summary>
        private void AddToQueue(UpstreamCommand command)
        {
            UpstreamCommandDestination c = command.Destination;
            switch (c)
            {
                case UpstreamCommandDestination.ExecutionQueueTail:
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(174381) + command);
                    }
                    executionQueue.EnqueueTail(command);
                    break;
                case UpstreamCommandDestination.ExecutionQueueHead:
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(174466) + command);
                    }
                    executionQueue.EnqueueHead(command);
                    break;
                case UpstreamCommandDestination.DeleteQueue:
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(174551) + command);
                    }
                    deleteQueue.EnqueueTail(command);
                    break;
                case UpstreamCommandDestination.PendingQueueTail:
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(174620) + command);
                    }
                    pendingQueue.Enqueue(command);
                    break;
                case UpstreamCommandDestination.PendingQueueHead:
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(174701) + command);
                    }
                    pendingQueue.RequeueDelayed(command);
                    break;
                default:
                    throw new ArgumentException(StringTable.DecodeString(174782) + command.Destination);
            }
            queuedCommands.Add(command, null);
        }

        /// <summary>
        /// Returns null only when the pending queue has no ready command and both other queues are
        /// empty; pending commands that are still delayed stay where they are.
        /// </summary>
        public UpstreamCommand Dequeue()
        {
            lock (this)
            {
                UpstreamCommand c = pendingQueue.DequeueReady();
                if (c != null)
                {
                    queuedCommands.Remove(c);
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(174825) + c);
                    }
                    return c;
                }
                // The loop runs until it finds a command to hand out. Each pass removes one
                // command from the execution queue, or from the delete queue once the execution
                // queue is empty.
                while (true)
                {
                    if (!executionQueue.IsEmpty)
                    {
                        c = executionQueue.DequeueHead();
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(StringTable.DecodeString(174908) + c);
                        }
                    }
                    else if (!deleteQueue.IsEmpty)
                    {
                        c = deleteQueue.DequeueHead();
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(StringTable.DecodeString(174995) + c);
                        }
                    }
                    else
                    {
                        return null;
                    }
                    queuedCommands.Remove(c);
                    UpstreamCommandType type = c.Type;
                    // Scan and Unbind commands are returned at once. A change or RevertMove
                    // command is returned only when no related command is in the pending queue;
                    // otherwise a copy aimed at PendingQueueTail is queued, unless an equal copy
                    // is already queued, and the loop goes on. Any other type is removed without
                    // being returned.
                    switch (type)
                    {
                        case UpstreamCommandType.Scan:
                        case UpstreamCommandType.Unbind:
                            return c;
                        case UpstreamCommandType.FileChange:
                        case UpstreamCommandType.FolderChange:
                        case UpstreamCommandType.RevertMove:
                            {
                                if (!pendingQueue.ContainsRelated(c))
                                {
                                    return c;
                                }
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(StringTable.DecodeString(56045) + (c.RenleniaPath?.ToString()) + StringTable.DecodeString(175076));
                                }
                                UpstreamCommand pendingCommand = c.CloneWithNewDest(UpstreamCommandDestination.PendingQueueTail);
                                if (!queuedCommands.ContainsKey(pendingCommand))
                                {
                                    if (log.IsDebugEnabled)
                                    {
                                        log.Debug(StringTable.DecodeString(174620) + c);
                                    }
                                    AddToQueue(pendingCommand);
                                }
                                continue;
                            }
                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Includes pending commands that are not yet ready, so a nonzero count does not mean
        /// Dequeue will return a command.
        /// </summary>
        public long Count
        {
            get
            {
                lock (this)
                {
                    return pendingQueue.Count + executionQueue.Count + deleteQueue.Count;
                }
            }
        }

        public long PendingCount
        {
            get
            {
                lock (this)
                {
                    return pendingQueue.Count;
                }
            }
        }

        internal UpstreamCheckPoint CheckPoint
        {
            get
            {
                lock (this)
                {
                    // An empty checkpoint is returned when the journal info is not valid or when
                    // 200 or more commands are queued. With 150 commands queued, all 150 are
                    // copied in the order pending, execution, then delete.
                    if (!journalInfo.IsValid)
                    {
                        return new UpstreamCheckPoint();
                    }
                    int num = pendingQueue.Count + executionQueue.Count + deleteQueue.Count;
                    if (num >= 200)
                    {
                        return new UpstreamCheckPoint();
                    }
                    List<UpstreamCommand> list = new List<UpstreamCommand>(num);
                    pendingQueue.CopyCommandsTo(list);
                    executionQueue.CopyItemsTo(list);
                    deleteQueue.CopyItemsTo(list);
                    return new UpstreamCheckPoint(list, journalInfo);
                }
            }
        }

        /// <summary>
        /// Empties the three queues and the set together, so commands enqueued later are not
        /// rejected as duplicates; the journal info is kept.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                executionQueue.Flush();
                deleteQueue.Flush();
                pendingQueue.ClearAll();
                queuedCommands.Clear();
            }
        }

        /// <summary>
        /// May only be called while all three queues are empty, and every command in the checkpoint
        /// must target ExecutionQueueTail, so a restored snapshot lands in the execution queue in
        /// its saved order. Each command goes through Enqueue, which takes the same lock again (C#
        /// locks are reentrant) and skips duplicates.
        /// </summary>
        public void Enqueue(UpstreamCheckPoint ck)
        {
            lock (this)
            {
                bool allEmpty = pendingQueue.IsEmpty && executionQueue.IsEmpty && deleteQueue.IsEmpty;
                Preconditions.CheckState(allEmpty, StringTable.DecodeString(175139), new object[0]);
                using (IEnumerator<UpstreamCommand> enumerator = ck.CommandsInQueue.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        UpstreamCommand current = enumerator.Current;
                        Preconditions.CheckArgument(current.Destination == UpstreamCommandDestination.ExecutionQueueTail, StringTable.DecodeString(175281), new object[0]);
                        Enqueue(current);
                    }
                }
            }
        }
    }
}
