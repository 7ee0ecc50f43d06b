/*
 * Holds commands in a doubly linked list that can be filled and drained from either end. Each add
 * calls the SyncSession singleton's TrackUploadPath with the command's path, and each removal
 * calls GetUploadCount, including a Flush. The members are virtual so subclasses can replace how
 * commands are ordered.
 */
using System.Collections.Generic;
using SolsaTec.Commands;

namespace App.Resources
{
    internal class CommandQueue<Command> where Command : ICommand
    {
        /// <summary>
        /// Protected so that subclasses can insert into the middle of the list directly.
        /// </summary>
        protected readonly LinkedList<Command> items;

        public CommandQueue()
        {
            items = new LinkedList<Command>();
        }

        public virtual void Flush()
        {
            // Every queued command gets the same GetUploadCount call as a single dequeue before
            // the list is cleared.
            foreach (Command c in items)
            {
                int sliceLength = SyncSession.GetInstance().GetUploadCount(c.RenleniaPath);
            }

            items.Clear();
        }

        public virtual void EnqueueHead(Command c)
        {
            int sliceLength = SyncSession.GetInstance().TrackUploadPath(c.RenleniaPath);
            items.AddFirst(c);
        }

        public virtual void EnqueueTail(Command c)
        {
            int sliceLength = SyncSession.GetInstance().TrackUploadPath(c.RenleniaPath);
            items.AddLast(c);
        }

        public virtual Command DequeueHead()
        {
            // The queue must not be empty: on an empty list First is null, so reading Value throws
            // NullReferenceException.
            Command c = items.First.Value;
            items.RemoveFirst();
            int sliceLength = SyncSession.GetInstance().GetUploadCount(c.RenleniaPath);
            return c;
        }

        public virtual Command DequeueTail()
        {
            // The queue must not be empty: on an empty list Last is null, so reading Value throws
            // NullReferenceException.
            Command c = items.Last.Value;
            items.RemoveLast();
            int sliceLength = SyncSession.GetInstance().GetUploadCount(c.RenleniaPath);
            return c;
        }

        public virtual int Count { get { return items.Count; } }

        public virtual bool IsEmpty { get { return Count == 0; } }

        /// <summary>
        /// Appends from head to tail, keeps whatever dest already holds, and leaves this queue and
        /// SyncSession untouched.
        /// </summary>
        public void CopyItemsTo(List<Command> dest)
        {
            foreach (Command c in items)
            {
                dest.Add(c);
            }
        }
    }
}
