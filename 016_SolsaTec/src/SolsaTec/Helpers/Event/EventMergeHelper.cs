/*
 * Reads stored events in batches, groups them by sandbox, editor account and source machine, and
 * collects each group's exports into one list of downstream events. The read position (startId
 * plus readedCount) and the groups persist across GetEvents calls, so each call continues where
 * the last one stopped. Events from sandboxes not given to the constructor are read and counted
 * but dropped. The result is sorted into descending order and pruned so each path keeps at most
 * one lock event.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exe.Event;
using SolsaTec.Exe.Notification;
using SolsaTec.Respository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Helpers.Event
{
    class EventMergeHelper
    {
        private const int MAX_GET_EVENTS_NUM = 500;

        private long startId;
        private long readedCount;
        private Dictionary<EventGroup.GroupKey, EventGroup> allGroup;
        private Dictionary<long, NSSandbox> allSandbox;

        /// <summary>
        /// A sandbox ID appearing twice in the list makes Dictionary.Add throw.
        /// </summary>
        public EventMergeHelper(long startId, List<NSSandbox> sandboxes)
        {
            this.startId = startId;
            readedCount = 0;
            allGroup = new Dictionary<EventGroup.GroupKey, EventGroup>();
            allSandbox = new Dictionary<long, NSSandbox>(sandboxes.Count);
            foreach (NSSandbox sb in sandboxes)
            {
                allSandbox.Add(sb.ID, sb);
            }
        }

        public List<DownstreamEvent> GetEvents(int num)
        {
            List<DownstreamEvent> list = new List<DownstreamEvent>();
            // Whole batches are processed, so the list can exceed num; it stays shorter when an
            // empty batch shows nothing is left.
            while (list.Count < num)
            {
                List<EventDAO.Event> events = EventDAO.GetEvents(startId, readedCount, MAX_GET_EVENTS_NUM);
                int e = events.Count;
                if (e == 0)
                {
                    //nothing
                    break;
                }
                // Counts every row read, including dropped ones, so the next read skips exactly
                // the rows already seen.
                readedCount += e;
                foreach (EventDAO.Event evt in events)
                {
                    ServerAppCommand.EntityBean bean = evt.Command;
                    EventGroup eventGroup = GetGroup(evt.SandboxId, bean.editorAccount, bean.srcMachineName);
                    if (eventGroup != null)
                    {
                        eventGroup.AddEvent(evt);
                    }
                }

                foreach (EventGroup group in allGroup.Values)
                {
                    group.Handle();
                    list.AddRange(group.Export());
                    //clear cache
                    group.Clear();
                }
            }

            //如果当前队列里没有可优化的数据，那么查看上下文无依赖的事件是否已经完备
            foreach (EventGroup group in allGroup.Values)
            {
                // After reading stops, groups whose End returns true get one more Export and
                // Clear.
                if (group.End())
                {
                    list.AddRange(group.Export());
                    group.Clear();
                }
            }
            //因为存在批量上传，所以需要排序
            SortEvents(list);
            CleanLockedEvents(list);
            return list;

        }

        private EventGroup GetGroup(long sandboxId, string editor, string machineName)
        {
            NSSandbox sandbox = GetSandbox(sandboxId);
            if (sandbox == null)
            {
                return null;
            }
            EventGroup.GroupKey groupKey = new EventGroup.GroupKey(sandboxId, editor, machineName);
            EventGroup group;
            if (!allGroup.TryGetValue(groupKey, out group))
            {
                group = new EventGroup(groupKey, sandbox);
                allGroup.Add(groupKey, group);
            }
            return group;
        }

        private NSSandbox GetSandbox(long sandboxId)
        {
            NSSandbox sb;
            if (!allSandbox.TryGetValue(sandboxId, out sb))
            {
                return null;
            }
            return sb;
        }

        private void SortEvents(List<DownstreamEvent> list)
        {
            list.Sort((event1, event2) =>
            {
                long num = 0;
                // Event IDs decide only within one sandbox; across sandboxes, or on equal IDs, the
                // timestamp decides, then the source path.
                if (event1.SrcPath.Sandbox.ID == event2.SrcPath.Sandbox.ID)
                {
                    //比较Eventid
                    num = event1.EventId - event2.EventId;
                    if (num != 0)
                    {
                        // Mapping the long difference to 1 or -1 avoids casting it to int, where a
                        // difference of 2^32 would become 0.
                        return num > 0 ? 1 : -1;
                    }
                }

                //比较
                num = event1.Timestamp - event2.Timestamp;
                if (num != 0)
                {
                    return num > 0 ? 1 : -1;
                }

                //继续比较SrcPath

                return event1.SrcPath.CompareTo(event2.SrcPath);
            });
            // The ascending sort is reversed so the largest IDs and timestamps come first, which
            // is the order CleanLockedEvents walks.
            list.Reverse();
        }

        /// <summary>
        /// For each path, only the first Lock or Unlock in list order survives, and it too is
        /// dropped when it is an Unlock; other types pass through. Example: [Unlock, Lock] for one
        /// path leaves neither, while [Lock, Unlock] keeps the Lock.
        /// </summary>
        private void CleanLockedEvents(List<DownstreamEvent> list)
        {
            //每个路径只保留第一个锁定事件，若它是解锁事件则也去掉
            Dictionary<RenleniaPath, object> handledPaths = new Dictionary<RenleniaPath, object>();
            int index = 0;
            while (index < list.Count)
            {
                DownstreamEvent evt = list[index];
                if (evt.Type != OperationType.Lock && evt.Type != OperationType.Unlock)
                {
                    index++;
                }
                else if (handledPaths.ContainsKey(evt.SrcPath))
                {
                    list.RemoveAt(index);
                }
                else
                {
                    handledPaths.Add(evt.SrcPath, null);
                    if (evt.Type == OperationType.Unlock)
                    {
                        list.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }
    }
}
