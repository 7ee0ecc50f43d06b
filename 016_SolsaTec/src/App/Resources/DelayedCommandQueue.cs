/*
 * Holds commands in a linked list, each stamped with a time after which it may be taken out, and
 * hands them out so that no command leaves while a command on a related path is ahead of it.
 * Enqueue adds ready commands at the tail. RequeueDelayed puts one back at the head with a
 * 15-second delay. DequeueReady returns the first expired command whose path is neither ancestor
 * nor descendant of any command ahead of it. Every insertion and removal is reported to the shared
 * SyncSession instance.
 */
#region

using System;
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;

#endregion

namespace App.Resources
{
    /// <summary>
    ///     根据超时机制保持Command的队列
    /// </summary>
    /// <typeparam name="T">Command的类型</typeparam>
    internal class DelayedCommandQueue<T>
        where T : ICommand
    {
        /// <summary>
        /// Delay used by RequeueDelayed: a command put back this way becomes ready 15 seconds
        /// later.
        /// </summary>
        private readonly TimeSpan expire = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Ordered from head to tail, and the order matters because DequeueReady checks each
        /// candidate only against the commands ahead of it.
        /// </summary>
        private readonly LinkedList<TimedCommand<T>> queue = new LinkedList<TimedCommand<T>>();

        /// <summary>
        ///     把<param>command</param>保存在队尾，该命令立即可以被取出。
        /// </summary>
        public void Enqueue(T command)
        {
            // Stamping with the current time makes the command already expired, so DequeueReady
            // may return it at once.
            var c = new TimedCommand<T>(command, DateTime.Now);
            queue.AddLast(c);
            SyncSession.GetInstance().TrackDownloadPath(command.RenleniaPath);
        }

        /// <summary>
        ///     把<param>command</param>保存在队首，在<value>expire</value>时间之后才能被取出。
        /// </summary>
        public void RequeueDelayed(T command)
        {
            var c = new TimedCommand<T>(command, DateTime.Now.Add(expire));
            // Placed at the head so that it still blocks later commands on related paths while it
            // waits out the delay.
            var node = queue.AddFirst(c);
            SyncSession.GetInstance().TrackDownloadPath(command.RenleniaPath);

        }

        /// <summary>
        ///     如果给定命令的路径与队列中某个命令的路径互为祖先，则返回真，反之返回假。
        /// </summary>
        public bool ContainsRelated(T e)
        {
            if (e == null)
                throw new ArgumentNullException();
            foreach (var c in queue)
                if (CheckConflict(e, c.Command))
                    return true;
            return false;
        }

        private static bool CheckConflict(T x, T y)
        {
            if (x.RenleniaPath.IsAncestorOf(y.RenleniaPath))
                return true;
            return y.RenleniaPath.IsAncestorOf(x.RenleniaPath);
        }

        /// <summary>
        ///     判断参数的超时时间是否在<param>time</param>之前
        /// </summary>
        private bool TimeExpire(DateTime time, TimedCommand<T> t)
        {
            // Equal times count as expired.
            return DateTime.Compare(time, t.ExpireTime) >= 0;
        }

        /// <summary>
        ///     取出队列中第一个超时且与前面的命令没有冲突的命令。 如果没有这样的命令返回<lang>null</lang>
        /// </summary>
        public T DequeueReady()
        {
            var time = DateTime.Now;
            var node = queue.First;
            while (node != null)
            {
                if (TimeExpire(time, node.Value))
                {
                    var conflicts = false;
                    // Compares against every earlier node, expired or not. For example, a delayed
                    // '/a' at the head blocks a ready '/a/b' behind it until '/a' itself is taken.
                    for (var n = queue.First; n != node; n = n.Next)
                        if (CheckConflict(n.Value.Command, node.Value.Command))
                        {
                            conflicts = true;
                            break;
                        }
                    if (!conflicts)
                    {
                        queue.Remove(node);
                        // Each removal calls GetDownloadCount for the path that TrackDownloadPath
                        // was called with on insertion, and ClearAll does the same for every
                        // remaining command.
                        SyncSession.GetInstance().GetDownloadCount(
                                node.Value.Command.RenleniaPath);
                        return node.Value.Command;
                    }
                }
                node = node.Next;
            }
            // Returns default(T), which is null when T is a reference type, if no node is both
            // expired and free of conflicts.
            return default(T);
        }

        /// <summary>
        ///     清空队列
        /// </summary>
        public void ClearAll()
        {
            foreach (var c in queue)
            {
                SyncSession.GetInstance().GetDownloadCount(c.Command
                        .RenleniaPath);
            }
            queue.Clear();
        }

        public void CopyCommandsTo(List<T> result)
        {
            foreach (var c in queue)
                result.Add(c.Command);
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
