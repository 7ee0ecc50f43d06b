/*
 * Holds web-edit records in insertion order, each paired with the UTC time from which it is due.
 * Additions append an entry due now or after ten seconds. Removal scans from the head and takes
 * the first entry that is due, so a later entry can be returned before an earlier one that is not
 * yet due. The class has no locking of its own, so callers must serialize access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.WebEdit
{
    public class WebEditPendingQueue<T> where T : WebEditFileInfo
    {
        private readonly LinkedList<WebEditTimedCommand<T>> _queue = new LinkedList<WebEditTimedCommand<T>>();
        private readonly TimeSpan _delayBeforeCheck = TimeSpan.FromSeconds(10);

        public WebEditPendingQueue()
        {
        }

        private void AddInternal(T command, TimeSpan delay)
        {
            var newItem = new WebEditTimedCommand<T>(command, DateTime.UtcNow.Add(delay));
            var node = _queue.AddLast(newItem);
        }

        public void AddNoDelay(T command)
        {
            AddInternal(command, TimeSpan.Zero);
        }

        public void AddWithDelay(T command)
        {
            AddInternal(command, _delayBeforeCheck);
        }

        private bool IsExpired(DateTime now, WebEditTimedCommand<T> timedCommand)
        {
            return DateTime.Compare(now, timedCommand.ExpireTime) >= 0;
        }
        /// <summary>
        /// Example: A is added with the delay, then B without it; an immediate call skips A and
        /// returns B. Returns null when the queue is empty or nothing is due yet.
        /// </summary>
        public T RemoveExpiredCommand()
        {
            if (IsEmpty)
            {
                return null;
            }

            var now = DateTime.UtcNow;
            for (var node = _queue.First; node != null;)
            {
                if (IsExpired(now, node.Value))
                {
                    _queue.Remove(node);
                    return node.Value.Command;
                }
                node = node.Next;
            }

            return null;
        }

        public void Clear()
        {
            _queue.Clear();
        }

        public void CopyToList(List<T> list)
        {
            list.AddRange(_queue.Select(x => x.Command));
        }

        public int Count => _queue.Count;

        public bool IsEmpty => _queue.Count == 0;

        public bool Exist(T command)
        {
            // Matching is by local path alone, ignoring case, so "C:\A.txt" and "c:\a.TXT" count
            // as the same record.
            return _queue.Any(i => i.Command.LocalPath.Equals(command.LocalPath, StringComparison.OrdinalIgnoreCase));
        }
    }

}
