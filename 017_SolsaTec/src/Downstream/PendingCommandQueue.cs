/*
 * Holds commands in a linked list and hands them out one at a time, so that no command is released
 * while an earlier queued command overlaps it. Two commands overlap when the main or auxiliary
 * path of one is an ancestor or descendant of a path of the other. Each entry carries a UTC time
 * from which TakeNext may return it. Enqueue adds entries at the tail that are ready at once,
 * while EnqueueFirst and RefreshMatching add entries that wait the fixed delay. Every insertion
 * increments, and every removal decrements, the shared UserSession counter for the command's
 * RenleniaPath.
 */
using SolsaTec.Commands;
using SolsaTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Downstream
{
    class PendingCommandQueue<T> where T : ICommand
    {
        /// <summary>The second path a command touches (a move's source), for the commands that have one.</summary>
        private static SolsaTec.Common.RenleniaPath AuxiliaryPathOf(T command)
        {
            switch (command)
            {
                case DownstreamCommand d: return d.AuxiliaryPath;
                case SolsaTec.Context.UpstreamCommand u: return u.AuxiliaryPath;
                default: return null;
            }
        }

        /// <summary>
        /// Wait given to entries added by EnqueueFirst and RefreshMatching. An entry added at time
        /// t first becomes eligible at t plus 15 seconds.
        /// </summary>
        private readonly TimeSpan _delay = TimeSpan.FromSeconds(15);
        private readonly LinkedList<CommandEntry> queue = new LinkedList<CommandEntry>();
        class CommandEntry
        {
            private readonly T command;
            /// <summary>
            /// Earliest UTC time at which TakeNext may return this entry.
            /// </summary>
            private readonly DateTime expireTime;

            public CommandEntry(T command, DateTime expireTime)
            {
                this.command = command;
                this.expireTime = expireTime;
            }

            public T Command
            {
                get { return command; }
            }
            public DateTime ExpireTime
            {
                get { return expireTime; }
            }
        }
        public void Enqueue(T command)
        {
            // The ready time is now, so TakeNext can return this entry as soon as no earlier entry
            // overlaps it.
            var element = new CommandEntry(command, DateTime.UtcNow);
            queue.AddLast(element);
            UserSession.GetInstance().IncrementCommandQueueCount(command.RenleniaPath);
        }

        public void EnqueueFirst(T command)
        {
            var element = new CommandEntry(command, DateTime.UtcNow.Add(_delay));
            // At the head, this entry blocks every later overlapping entry even while it is itself
            // still waiting out the delay.
            var node = queue.AddFirst(element);
            UserSession.GetInstance().IncrementCommandQueueCount(command.RenleniaPath);
        }

        /// <summary>
        /// Inserts command, with the delayed ready time, right after the first entry from the head
        /// that satisfies predicate, and leaves that matched entry in place. If no entry matches,
        /// it adds nothing and returns false.
        /// </summary>
        public bool RefreshMatching(T command, Predicate<T> predicate)
        {
            var curr = queue.First;
            while (curr != null)
            {
                if (predicate(curr.Value.Command))
                {
                    queue.AddAfter(curr, new CommandEntry(command, DateTime.UtcNow.Add(_delay)));
                    UserSession.GetInstance().IncrementCommandQueueCount(command.RenleniaPath);
                    return true;
                }
                curr = curr.Next;
            }
            return false;
        }

        static bool _IsPrefix(RenleniaPath parent, RenleniaPath child)
        {
            // The check is symmetric: either path may be the ancestor of the other.
            return parent.IsAncestorOf(child) || child.IsAncestorOf(parent);
        }
        static bool _IsPrefix(T op1, T op2)
        {
            // Tests the main-to-main pairing and every pairing that involves a non-null auxiliary
            // path.
            return _IsPrefix(op1.RenleniaPath, op2.RenleniaPath) ||
                   AuxiliaryPathOf(op1) != null && _IsPrefix(AuxiliaryPathOf(op1), op2.RenleniaPath) ||
                   AuxiliaryPathOf(op2) != null && _IsPrefix(AuxiliaryPathOf(op2), op1.RenleniaPath) ||
                   (AuxiliaryPathOf(op1) != null && AuxiliaryPathOf(op2) != null && _IsPrefix(AuxiliaryPathOf(op1), AuxiliaryPathOf(op2)));
        }

        public bool ConflictsWith(T op)
        {
            // Null is rejected, so the overlap checks below can read op's paths.
            if (op == null)
                throw new ArgumentNullException();
            foreach (var element in queue)
            {
                if (_IsPrefix(op, element.Command))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ready once time has reached ExpireTime, including exactly equal times.
        /// </summary>
        bool _IsExpired(DateTime time, CommandEntry element)
        {
            return DateTime.Compare(time, element.ExpireTime) >= 0;
        }

        /// <summary>
        /// Returns the first ready entry, scanning from the head, that no earlier entry overlaps,
        /// whether or not the earlier entry is ready. For example, with A on /x waiting and B on
        /// /x/y ready, B is skipped when /x counts as an ancestor of /x/y. If nothing qualifies,
        /// the method returns default(T).
        /// </summary>
        public T TakeNext()
        {
            if (IsEmpty)
                return default(T);
            var time = DateTime.UtcNow;
            var node = queue.First;
            while (node != null)
            {
                if (_IsExpired(time, node.Value))
                {
                    // find if an element exists in front which is a prefix of the selected element.
                    // if no prefix found the selected element is a good element to dequeue
                    bool prefixFound = false;
                    var leftNode = queue.First;
                    while (leftNode != node)
                    {
                        if (_IsPrefix(leftNode.Value.Command, node.Value.Command))
                        {
                            prefixFound = true;
                            break;
                        }
                        leftNode = leftNode.Next;
                    }
                    if (!prefixFound)
                    {
                        queue.Remove(node);
                        // The decrement follows the removal so that the counter matches what is
                        // left in the queue.
                        UserSession.GetInstance().DecrementCommandQueueCount(node.Value.Command.RenleniaPath);
                        return node.Value.Command;
                    }
                }
                node = node.Next;
            }
            return default(T);
        }

        public void ReleaseAll()
        {
            // Decrements once per queued entry before the list is cleared.
            foreach (var element in queue)
            {
                int updatedValue = UserSession.GetInstance().DecrementCommandQueueCount(element.Command.RenleniaPath);
            }
            queue.Clear();
        }

        public void AppendCommandsTo(List<T> list)
        {
            // Commands are appended in queue order, head first.
            list.AddRange(queue.Select(e => e.Command));
        }

        public int Count
        {
            get { return queue.Count; }
        }

        public bool IsEmpty
        {
            get { return queue.Count == 0; }
        }
    }
}
