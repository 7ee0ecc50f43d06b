/*
 * Holds pending file entries, each stamped with a ready time of now or now plus ten seconds.
 * RemoveExpiredCommand scans in insertion order and takes the first entry whose time has passed.
 * Nothing in it locks, so callers must serialize access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.WebEdit
{
    public class WebEditPendingQueue<T> where T : WebEditFileInfo
    {
        private readonly TimeSpan delay = new TimeSpan(0, 0, 10);

        private readonly LinkedList<WebEditTimedCommand<T>> list = new LinkedList<WebEditTimedCommand<T>>();

        public WebEditPendingQueue() { }

        private void AddCommandWithTimeSpan(T command, TimeSpan time)
        {
            // Uses local DateTime.Now, so a change to the system clock shifts when entries become
            // ready.
            var timedCommand = new WebEditTimedCommand<T>(command, DateTime.Now.Add(time));
            list.AddLast(timedCommand);
        }

        public void AddNoDelay(T command)
        {
            AddCommandWithTimeSpan(command, new TimeSpan(0));
        }

        public void AddWithDelay(T command)
        {
            AddCommandWithTimeSpan(command, delay);
        }

        private bool HasExpired(DateTime now, WebEditTimedCommand<T> command)
        {
            // Ready once now equals or passes the expire time.
            return DateTime.Compare(now, command.ExpireTime) >= 0;
        }

        public T RemoveExpiredCommand()
        {
            var now = DateTime.Now;
            // A delayed entry at the front does not block a ready one behind it; an entry added
            // with delay at t=0 and one without delay at t=1 yield the second at t=1.
            for (LinkedListNode<WebEditTimedCommand<T>> cursor = list.First; cursor != null; )
            {
                if (HasExpired(now, cursor.Value))
                {
                    list.Remove(cursor);
                    // The removed node still carries its Value, so it can be read after removal.
                    return cursor.Value.Command;
                }
                LinkedListNode<WebEditTimedCommand<T>> next = cursor.Next;
                cursor = next;
            }
            // Returns null when no entry is ready or the list is empty.
            return default(T);
        }

        public void Clear()
        {
            list.Clear();
        }

        public void CopyToList(List<T> list)
        {
            list.AddRange(from i in this.list select i.Command);
        }

        public int Count { get { return list.Count; } }

        public bool IsEmpty { get { return list.Count == 0; } }

        public bool Exist(T command)
        {
            // Compares LocalPath ordinally and case-sensitively, unlike the case-insensitive
            // lookups in WebEditFiles.
            return list.Any(pair => pair.Command.LocalPath.Equals(command.LocalPath, StringComparison.Ordinal));
        }
    }
}
