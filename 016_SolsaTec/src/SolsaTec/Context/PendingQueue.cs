/*
 * Holds commands in a time-stamped linked list and releases one at a time, once its expiry has
 * passed and no command ahead of it in the list has an overlapping path. Each enqueue registers
 * the command's path as pending in the shared RuntimeContext. Each removal through
 * RemoveExpiredCommand or Clear unregisters it, so the context mirrors the queue. Tail additions
 * are due at once, while head additions wait out EXPIRE_DURATION.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.Common;

namespace SolsaTec.Context
{
    /// <summary>
    /// 操作等待队列
    /// 每一个pending操作有一个时限，
    /// 如果当前时间已经超过了时限，
    /// 那么将操作从此队列中移到通用的命令队列中，
    /// 如果当前时间没有超过时限，则不对队首操作做任何操作；
    /// 默认时限时间：15秒
    /// 一旦一个操作进入pending队列中，
    /// 其path会被加入pathCache中
    /// 中间如果发现此命令取消了（time out 或者 前面的操作没有完成）
    /// 则path cache中对应的路径被清除
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class PendingQueue<T> where T : ICommand
    {
        //PendingQueue中的命令进入执行队列必须要等待的时间，为了防止用户的连续移动等情况引起的
        //上传不一致的问题
        readonly TimeSpan EXPIRE_DURATION = new TimeSpan(0, 0, 15); //15s

        /// <summary>
        /// List position, not expiry time, decides which commands count as earlier in
        /// RemoveExpiredCommand.
        /// </summary>
        readonly LinkedList<TimedCommand<T>> queue = new LinkedList<TimedCommand<T>>();

        public PendingQueue()
        {

        }

        /// <summary>
        /// 队列尾部加入元素
        /// 不用等待时间
        /// </summary>
        public void AddLast(T command)
        {
            // An expiry of now makes the command eligible on the very next RemoveExpiredCommand
            // call.
            TimedCommand<T> tCommand = new TimedCommand<T>(command, DateTime.Now);
            queue.AddLast(tCommand);
            //add to pending queue
            RuntimeContext.GetContext().AddPendingPath(command.RenleniaPath);
        }

        /// <summary>
        /// 队列头部加入元素
        /// 需要等待一个时间段
        /// </summary>
        public void AddFirst(T command)
        {
            // Example: a command added here at time t cannot leave before t plus 15 seconds, even
            // though it is checked first.
            TimedCommand<T> tCommand = new TimedCommand<T>(command, DateTime.Now.Add(EXPIRE_DURATION));
            queue.AddFirst(tCommand);
            RuntimeContext.GetContext().AddPendingPath(command.RenleniaPath);
        }

        private static bool IsPathOverlapped(T c1, T c2)
        {
            return c1.RenleniaPath.IsAncestorOf(c2.RenleniaPath) ||
                c2.RenleniaPath.IsAncestorOf(c1.RenleniaPath);
        }

        /// <summary>
        /// 是否有覆盖给定路径的路径的命令
        /// </summary>
        public bool IsPathOverlapped(T command)
        {
            if (command == null)
            {
                throw new ArgumentNullException();
            }
            foreach (TimedCommand<T> tc in queue)
            {
                if (PendingQueue<T>.IsPathOverlapped(command, tc.Command))
                {
                    return true;
                }
            }
            return false;
        }

        private bool isExpired(DateTime now, TimedCommand<T> command)
        {
            // An expiry equal to now already counts as expired.
            return DateTime.Compare(now, command.ExpireTime) >= 0;
        }

        public T RemoveExpiredCommand()
        {
            DateTime now = DateTime.Now;
            var node = this.queue.First;
            while (node != null)
            {
                // Each expired node is checked against every node ahead of it, expired or not, and
                // the first one with no overlap is returned. Example: [A /a waiting, B /a/b
                // expired, C /c expired] returns C, since B must wait behind its ancestor A.
                if (isExpired(now, node.Value))
                {
                    bool overlapped = false;
                    //scan previous command to determine the operation order                    
                    var prevNode = queue.First;
                    while (prevNode != node)
                    {
                        //判断当前命令与之前命令的路径覆盖性
                        if (PendingQueue<T>.IsPathOverlapped(prevNode.Value.Command, node.Value.Command))
                        {
                            //有重叠，只能接受手续操作了
                            overlapped = true;
                            break;
                        }
                        prevNode = prevNode.Next;
                    }
                    if (!overlapped)
                    {
                        // A removed LinkedListNode keeps its Value, so the command is still read
                        // from it below.
                        queue.Remove(node);
                        //remove path from context
                        RuntimeContext.GetContext().RemovePendingPath(node.Value.Command.RenleniaPath);
                        return node.Value.Command;
                    }
                }
                node = node.Next;
            }

            // default(T) means nothing is ready: the queue is empty or every expired command is
            // blocked.
            return default(T);
        }

        public void Clear()
        {
            foreach (TimedCommand<T> tc in queue)
            {
                RuntimeContext.GetContext().RemovePendingPath(tc.Command.RenleniaPath);
            }
            queue.Clear();
        }

        public void CopyToList(List<T> list)
        {
            // Copies commands in queue order without removing them or touching pending paths.
            foreach (TimedCommand<T> tc in queue)
            {
                list.Add(tc.Command);
            }
        }

        #region getters

        public int Count
        {
            get { return this.queue.Count; }
        }

        public bool IsEmpty
        {
            get { return this.queue.Count == 0; }
        }

        #endregion
    }

    class TimedCommand<T> where T : ICommand
    {
        private readonly T command;
        private readonly DateTime expireTime;

        public TimedCommand(T command, DateTime expireTime)
        {
            this.command = command;
            this.expireTime = expireTime;
        }

        #region getters

        public T Command
        {
            get { return command; }
        }

        public DateTime ExpireTime
        {
            get { return expireTime; }
        }

        #endregion
    }
}
