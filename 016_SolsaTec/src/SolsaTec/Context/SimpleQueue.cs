/*
 * Keeps pending commands in a linked list and mirrors its membership into the runtime context:
 * each add registers the command's path with AddSyncingPath, and each removal or Clear unregisters
 * it, so the context's syncing paths follow what is queued. SimpleQueue inserts at either end.
 * SizeOrderedQueue turns off those inserts and places each command by size through Add, replacing
 * a queued command for the same path.
 */
using System;
using System.Collections.Generic;
using SyvoNor.Utils;
using SolsaTec.Helpers;

using SolsaTec.Commands;
namespace SolsaTec.Context
{
    internal class SimpleQueue<T> where T : ICommand
    {
        /// <summary>
        /// Shared with SizeOrderedQueue, which edits it directly and so must make the matching
        /// syncing-path calls itself.
        /// </summary>
        protected readonly LinkedList<T> queue;

        public SimpleQueue()
        {
            this.queue = new LinkedList<T>();
        }

        public virtual void Clear()
        {
            // Every queued path is released before the list is emptied.
            foreach (var command in queue) {
                RuntimeContext.GetContext().RemoveSyncingPath(command.RenleniaPath);
            }
            queue.Clear();
        }

        public virtual void AddFirst(T command)
        {
            RuntimeContext.GetContext().AddSyncingPath(command.RenleniaPath);
            queue.AddFirst(command);
        }

        public virtual void AddLast(T command)
        {
            RuntimeContext.GetContext().AddSyncingPath(command.RenleniaPath);
            queue.AddLast(command);
        }

        public virtual T RemoveFirst()
        {
            // On an empty queue First is null, so callers check IsEmpty before removing from
            // either end.
            T first = queue.First.Value;
            queue.RemoveFirst();
            RuntimeContext.GetContext().RemoveSyncingPath(first.RenleniaPath);
            return first;
        }

        public virtual T RemoveLast()
        {
            T last = queue.Last.Value;
            queue.RemoveLast();
            RuntimeContext.GetContext().RemoveSyncingPath(last.RenleniaPath);
            return last;
        }

        public virtual int Count
        {
            get
            {
                return queue.Count;
            }
        }

        public virtual bool IsEmpty
        {
            get
            {
                return Count == 0;
            }
        }

        /// <summary>
        /// Appends in queue order to whatever the list already holds, and does not register or
        /// release any syncing path.
        /// </summary>
        public void CopyToList(List<T> list)
        {
            foreach (var value in queue)
            {
                list.Add(value);
            }
        }
    }

    internal class SizeOrderedQueue : SimpleQueue<DownstreamObjectCommand>
    {
        public SizeOrderedQueue() : base()
        {
        }

        public override void AddFirst(DownstreamObjectCommand comamnd)
        {
            throw new NotSupportedException("This queue does not support this method");
        }

        public override void AddLast(DownstreamObjectCommand command)
        {
            throw new NotSupportedException("This queue does not support this method");
        }

        public void Add(DownstreamObjectCommand newCommand)
        {
            var node = queue.First;

            while (node != null)
            {
                var command = node.Value;
                if (command.RenleniaPath.ToRenleniaPath().Equals(
                    newCommand.RenleniaPath.ToRenleniaPath()))
                {
                    // A newer or equal version replaces the queued one and releases its path. An
                    // older version returns before it is added, which leaves the queue unchanged.
                    if (newCommand.Version >= command.Version)
                    {
                        queue.Remove(node);
                        RuntimeContext.GetContext().RemoveSyncingPath(command.RenleniaPath);
                        break;
                    }
                    else
                    {
                        return;
                    }
                }
                node = node.Next;
            }

            // Deleted commands get the largest possible length, so the backward scan stops at the
            // last node and they go to the tail.
            long length = Int64.MaxValue;

            if (!newCommand.Deleted)
            {
                length = newCommand.Size;
            }

            // Scanning from the tail keeps sizes ascending and puts a new command after any equal
            // sizes: with sizes 10, 50, 50, a new 50 lands after the last 50, while a new 5
            // matches no node and reaches AddFirst.
            node = queue.Last;

            while (node != null)
            {
                if (length >= node.Value.Size)
                {
                    queue.AddAfter(node, newCommand);
                    RuntimeContext.GetContext().AddSyncingPath(newCommand.RenleniaPath);
                    return;
                }
                node = node.Previous;
            }

            queue.AddFirst(newCommand);
            RuntimeContext.GetContext().AddSyncingPath(newCommand.RenleniaPath);
        }
    }
}
