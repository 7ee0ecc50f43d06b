/*
 * Holds upstream commands in three queues and hands them out one at a time: the pending queue
 * first, then the execution queue, then the delete queue. A set of each queued command's
 * CustomHashCode drops duplicates on enqueue and loses a hash when its command is dequeued.
 * Dequeue moves change commands that conflict with pending work into the pending queue, and
 * CheckPoint snapshots small queues with the latest journal info so Enqueue(UpstreamCheckPoint)
 * can refill an empty queue. Every public member locks on the instance.
 */
using System;
using System.Collections.Generic;
using Downstream;
using SolsaTec.Disk;
using SolsaTec.Helpers;
using SyvoNor.DataStructure;
using SyvoNor.Utils;

namespace SolsaTec.Context
{
    public class UpstreamCommandQueue
    {
        private readonly DequeFile<UpstreamCommand> executionQueue;
        private readonly DequeFile<UpstreamCommand> deleteQueue;
        private readonly PendingCommandQueue<UpstreamCommand> pendingQueue;
        /// <summary>
        /// Holds CustomHashCode values, not commands, so two distinct commands with equal codes
        /// count as duplicates.
        /// </summary>
        private readonly CuckooHashSet enqueuedHashes;
        private readonly bool wakeSyncThreadOnEnqueue;
        private ImmutableNTFSJournalInfo latestJournalInfo;

        public UpstreamCommandQueue(bool wakeSyncThreadOnEnqueue = true)
        {
            this.wakeSyncThreadOnEnqueue = wakeSyncThreadOnEnqueue;
            // Both DequeFile queues get OnCommandAdded and OnCommandRemoved as callbacks; the
            // pending queue is created without them.
            executionQueue = new DequeFile<UpstreamCommand>(4096, UserDataPathHelper.PATH_APP_TEMP, OnCommandAdded, OnCommandRemoved);
            deleteQueue = new DequeFile<UpstreamCommand>(4096, UserDataPathHelper.PATH_APP_TEMP, OnCommandAdded, OnCommandRemoved);
            pendingQueue = new PendingCommandQueue<UpstreamCommand>();
            enqueuedHashes = new CuckooHashSet(16, 16);
            latestJournalInfo = new ImmutableNTFSJournalInfo();
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(UpstreamCommandQueue));
        /// <summary>
        /// Optionally wakes the sync thread, then raises the counter for the command's
        /// RenleniaPath; OnCommandRemoved lowers the same counter, so the two must stay paired per
        /// command.
        /// </summary>
        private void OnCommandAdded(UpstreamCommand command)
        {
            if (wakeSyncThreadOnEnqueue) UserSession.GetInstance().WakeSyncThread();
            int pendingCount = UserSession.GetInstance().IncreasePendingCount(command.RenleniaPath);
        }

        private void OnCommandRemoved(UpstreamCommand command)
        {
            UserSession.GetInstance().DecreasePendingCount(command.RenleniaPath);
        }


        public void Enqueue(UpstreamCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException();
            }

            lock (this)
            {
                // A command whose hash is already in the set is skipped without error, so
                // enqueuing an equal-hash command twice before it is dequeued adds it once.
                if (!enqueuedHashes.Contains(command.CustomHashCode))
                {
                    EnqueueInternal(command);
                }
            }
        }

        public void SetLatestJournalInfo(ImmutableNTFSJournalInfo latestJournalInfo)
        {
            lock (this)
            {
                this.latestJournalInfo = latestJournalInfo;
            }
        }

        private void EnqueueInternal(UpstreamCommand command)
        {
            // Head destinations go to the front and come out before earlier tail entries of that
            // queue; an unknown destination throws before the hash is recorded.
            switch(command.Destination)
            {
                case UpstreamCommandDestination.ExecutionQueueTail:
                    if (Log.IsDebugEnabled) Log.Debug(
                        StringPool.GetString(200418) + command);
                    executionQueue.AddLast(command);
                    break;
                case UpstreamCommandDestination.ExecutionQueueHead:
                    if (Log.IsDebugEnabled) Log.Debug(
                        StringPool.GetString(200503) + command);
                    executionQueue.AddFirst(command);
                    break;
                case UpstreamCommandDestination.DeleteQueue:
                    if (Log.IsDebugEnabled) Log.Debug(
                        StringPool.GetString(200588) + command);
                    deleteQueue.AddLast(command);
                    break;
                case UpstreamCommandDestination.PendingQueueTail:
                    if (Log.IsDebugEnabled) Log.Debug(
                        StringPool.GetString(200657) + command);
                    pendingQueue.Enqueue(command);
                    break;
                case UpstreamCommandDestination.PendingQueueHead:
                    if (Log.IsDebugEnabled) Log.Debug(
                        StringPool.GetString(200738) + command);
                    pendingQueue.EnqueueFirst(command);
                    break;
                default:
                    throw new ArgumentException(
                        StringPool.GetString(200819) + command.Destination.ToString()
                    );
            }

            var added = enqueuedHashes.Add(command.CustomHashCode);

        }

        public UpstreamCommand Dequeue()
        {
            lock (this)
            {
                // Pending commands take precedence; the other queues are consulted only when
                // TakeNext yields null.
                var command = pendingQueue.TakeNext();
                if (command != null)
                {
                    enqueuedHashes.Remove(command.CustomHashCode);
                    if (Log.IsDebugEnabled) Log.Debug(StringPool.GetString(200860) + command);
                    return command;
                }

                // Loops until a command can be returned or both queues are empty; each command
                // taken here loses its hash whether it is returned, dropped or re-queued.
                while (true)
                {
                    if (!executionQueue.IsEmpty)
                    {
                        command = executionQueue.RemoveFirst();
                        if (Log.IsDebugEnabled)
                            Log.Debug(
                                StringPool.GetString(200943) + command
                            );
                    }
                    else if (!deleteQueue.IsEmpty)
                    {
                        command = deleteQueue.RemoveFirst();
                        if (Log.IsDebugEnabled)
                            Log.Debug(
                                StringPool.GetString(201030) + command
                            );
                    }
                    else
                    {
                        return null;
                    }

                    var removed = enqueuedHashes.Remove(
                        command.CustomHashCode
                    );

                    // Scan and Unbind return at once with no conflict check, the four change kinds
                    // go on to the check, and any other type is dropped by moving to the next
                    // command.
                    switch (command.Type)
                    {
                        case UpstreamCommandType.Scan:
                        case UpstreamCommandType.Unbind:
                            return command;
                        case UpstreamCommandType.FileChange:
                        case UpstreamCommandType.FolderChange:
                        case UpstreamCommandType.RevertMove:
                        case UpstreamCommandType.RevertDelete:
                            break;
                        default:
                            continue;
                    }

                    // A change that does not conflict with pending work leaves the loop and is
                    // returned.
                    if (!pendingQueue.ConflictsWith(command))
                    {
                        break;
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(StringPool.GetString(73454) + command.RenleniaPath?.ToString() + StringPool.GetString(201111));
                    }

                    // A conflicting change is re-queued as a clone bound for the pending queue's
                    // tail, unless that clone's hash is already queued, and the loop then tries
                    // the next command.
                    var pendingCommand = command.CloneWithNewDest(
                        UpstreamCommandDestination.PendingQueueTail);
                    if (!enqueuedHashes.Contains(pendingCommand.CustomHashCode))
                    {
                        if (Log.IsDebugEnabled)
                            Log.Debug(StringPool.GetString(200657) + command);
                        EnqueueInternal(pendingCommand);
                    }
                }

                return command;
            }
        }

        public int Count
        {
            get
            {
                lock (this)
                {
                    // Sums all three queues, while PendingCount covers only the pending queue.
                    return pendingQueue.Count +
                           executionQueue.Size +
                           deleteQueue.Size;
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
                    // Without valid journal info, or with 200 or more queued commands, an empty
                    // checkpoint replaces the snapshot: 150 queued commands are copied, 200 are
                    // not.
                    if (!latestJournalInfo.IsValid)
                    {
                        return new UpstreamCheckPoint();
                    }

                    var c = Count;
                    if (c >= 200)
                    {
                        return new UpstreamCheckPoint();
                    }

                    var commands = new List<UpstreamCommand>(c);
                    // Commands are copied in dequeue priority order: pending, then execution, then
                    // delete.
                    pendingQueue.AppendCommandsTo(commands);
                    executionQueue.CopyToList(commands);
                    deleteQueue.CopyToList(commands);
                    return new UpstreamCheckPoint(commands,
                        latestJournalInfo);
                }
            }
        }

        public void Clear()
        {
            lock (this)
            {
                executionQueue.Clear();
                deleteQueue.Clear();
                // Pending commands are released rather than cleared, and emptying the hash set
                // lets the same commands be enqueued again.
                pendingQueue.ReleaseAll();
                enqueuedHashes.Clear();
            }
        }

        public void Enqueue(UpstreamCheckPoint ck)
        {
            lock (this)
            {
                // Restoring needs an empty queue and every command targeting the execution queue
                // tail; each goes through the public Enqueue, whose lock is re-entrant on this
                // thread, so duplicates by hash are still dropped.
                Preconditions.CheckState(pendingQueue.IsEmpty && executionQueue.IsEmpty &&
                                         deleteQueue.IsEmpty, 
                    StringPool.GetString(201174)
                );
                foreach (var command in ck.CommandsInQueue)
                {
                    Preconditions.CheckArgument(command.Destination ==
                                                UpstreamCommandDestination.ExecutionQueueTail, StringPool.GetString(201316));
                    Enqueue(command);
                }
            }
        }
    }
}
