/*
 * Collects the events for one resource key and merges them into downstream events. Each event is
 * run through one current handler, picked by operation type. When that handler refuses a command,
 * its exported events go into the result list and a new handler takes the command. Directory
 * deletes are held back in a cache while later commands stay under the first cached path. They are
 * replayed through handlers once an unrelated command, or a move under that path, arrives.
 * HasDownstreamEvents flushes the cache and the handler into the results, and GetDownstreamEvents
 * then returns them.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using Event = SolsaTec.DAO.EventDAO.Event;
using LockEventHandler = Downstream.LockEventHandler;

namespace App.Resources
{
    class EventCoordinator
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof (EventCoordinator));

        public struct ResourceKey
        {
            private readonly long mEventId;
            private readonly String mFullPath;
            private readonly String mDestPath;

            public ResourceKey(long tEventId, String tFullPath, String tDestPath)
            {
                String tF = Preconditions.CheckNotNull(tFullPath);
                String tD = Preconditions.CheckNotNull(tDestPath);
                mEventId = tEventId;
                mFullPath = tFullPath;
                mDestPath = tDestPath;
            }

            public override String ToString()
            {
                return String.Format("Key(%s, %s, %s)", mEventId, mFullPath, mDestPath);
            }

            /// <summary>
            /// Mixes both paths and the event id with multiplier 31, using the same three fields
            /// that Equals compares, so equal keys hash alike. The id's high 32 bits are XORed into
            /// its low ones before the int cast: an id of 0x100000002 folds to 3.
            /// </summary>
            public override int GetHashCode()
            {
                int tP = 31;
                int tRslt = 1;
                tRslt = tP*tRslt + (((Object) mFullPath) == null ? 0 : mFullPath.GetHashCode());
                tRslt = tP*tRslt + (((Object) mDestPath) == null ? 0 : mDestPath.GetHashCode());
                tRslt = tP*tRslt + ((int) (mEventId ^ (mEventId >> 32)));
                return tRslt;
            }

            /// <summary>
            /// Only another ResourceKey with the same id and ordinally equal paths counts as equal;
            /// boxed values of any other type give false.
            /// </summary>
            public override bool Equals(Object obj)
            {
                if (!(obj is ResourceKey))
                {

                    return false;
                }
                var tO = (ResourceKey)obj;
                return mEventId == tO.mEventId &&
                    ((Object)mFullPath).Equals(tO.mFullPath) && ((Object)mDestPath).Equals(tO.mDestPath);
            }
        }

        private readonly NSSandbox mSandbox;
        /// <summary>
        /// Kept in descending EventId order by InsertEventSorted. Only Reset empties it.
        /// </summary>
        private readonly List<Event> mJustArrivedEvents;
        /// <summary>
        /// Accumulates exported handler output across merges until Reset clears it.
        /// </summary>
        private readonly List<DownstreamEvent> mMergeResult;
        /// <summary>
        /// Cached directory-delete commands; the first entry's path is the ancestor that later
        /// commands are tested against.
        /// </summary>
        private readonly List<ServerAppCommand> mCaching;
        private readonly ResourceKey mKey;

        /// <summary>
        /// The handler currently absorbing commands, or null when none is active.
        /// </summary>
        private IEventHandler mEventHandler;

        public EventCoordinator(ResourceKey tKey, NSSandbox tNSSandbox)
        {
            mKey = tKey;
            mSandbox = tNSSandbox;

            mJustArrivedEvents = new List<Event>();
            mMergeResult = new List<DownstreamEvent>();
            mCaching = new List<ServerAppCommand>();
        }

        public ResourceKey Key
        {
            get { return mKey; }
        }
        
        /// <summary>
        /// Walks back from the smallest id and stops at the first larger id, inserting just after
        /// it. With ids [5,3,1], inserting 2 stops at 3 and yields [5,3,2,1]. An empty list inserts
        /// at 0. A repeated id is always met before the stop and fails the argument check.
        /// </summary>
        public void InsertEventSorted(Event tEvent)
        {
            int i = mJustArrivedEvents.Count - 1;
            for (; i >= 0; --i)
            {
                Preconditions.CheckArgument(mJustArrivedEvents[i].EventId != tEvent.EventId);
                if (mJustArrivedEvents[i].EventId > tEvent.EventId)
                {
                    break;
                }
            }
            mJustArrivedEvents.Insert(i + 1, tEvent);
        }

        /// <summary>
        /// Merges in list order, largest id first, and leaves the list in place.
        /// </summary>
        public void ProcessPendingEvents()
        {
            foreach (var tSysEvt in mJustArrivedEvents)
            {
                MergeAnEvent(tSysEvt);
            }
        }

        private void MergeAnEvent(Event tSysEvt)
        {
            var tCmd = new ServerAppCommand(mSandbox, tSysEvt.Command);
            var tHasHandled = false;
            var tCmdCachingEnabled = false;
            // Caching is tried first while a delete handler is active or deletes are already
            // cached, so a directory delete can join them.
            if (mEventHandler is DirectoryDeleteEventHandler || mCaching.Count > 0)
            {
                tCmdCachingEnabled = true;
                if (CacheCmd(tCmd))
                {
                    return;
                }
            }
            if (mEventHandler != null)
            {
                tHasHandled = mEventHandler.HandleEvent(tCmd);
                // A refused command closes the handler: its output is exported, and a new handler
                // is made below.
                if (!tHasHandled)
                {
                    mMergeResult.AddRange(mEventHandler.Export());
                    mEventHandler = null;
                }
            }
            // With no handler left and no earlier caching attempt, a directory delete can still
            // start a new cache here.
            if (mEventHandler == null && !tCmdCachingEnabled && CacheCmd(tCmd))
            {
                return;
            }
            if (!tHasHandled)
            {
                mEventHandler = CreateEventHandler(tCmd.OpType);
                tHasHandled = mEventHandler.HandleEvent(tCmd);
            }
            // Every command that is not cached must end up accepted by some handler.
            Preconditions.CheckState(tHasHandled, "Handle event %s failed", tSysEvt);
        }

        /// <summary>
        /// Returns true only when the command was cached, in which case the caller stops. When the
        /// cache is non-empty and the command is not cached, the cached commands are replayed and
        /// cleared and false is returned, so the caller still processes the command, often through
        /// the handler the replay left behind.
        /// </summary>
        private bool CacheCmd(ServerAppCommand tCmd)
        {
            if (mCaching.Count > 0)
            {
                if (mCaching[0].RenleniaPath.IsAncestorOf(tCmd.RenleniaPath))
                {
                    if (DirectoryEventCoalescer.IsDirectoryDelete(tCmd))
                    {
                        mCaching.Add(tCmd);
                        return true;
                    }
                    // A move under the cached directory closes the current handler and routes the
                    // cached deletes through a fresh DirectoryEventCoalescer.
                    if (tCmd.OpType == OperationType.Move)
                    {
                        if (mEventHandler != null)
                        {
                            mMergeResult.AddRange(mEventHandler.Export());
                        }
                        mEventHandler = new DirectoryEventCoalescer();
                    }
                }
                foreach (var tCmdCached in mCaching)
                {
                    // Each cached command goes to the current handler; on refusal, that handler is
                    // exported and replaced by one for the command's type.
                    if (mEventHandler == null || !mEventHandler.HandleEvent(tCmdCached))
                    {
                        if (mEventHandler != null)
                        {
                            mMergeResult.AddRange(mEventHandler.Export());
                        }
                        mEventHandler = CreateEventHandler(tCmdCached.OpType);
                        var tHandled = mEventHandler.HandleEvent(tCmdCached);
                    }
                }
                mCaching.Clear();
                return false;
            }
            else
            {
                if (DirectoryEventCoalescer.IsDirectoryDelete(tCmd))
                {
                    mCaching.Add(tCmd);
                    return true;
                }
            }
            return false;
        }

        public bool HasDownstreamEvents()
        {
            // The handler's output is added to the results here and the handler is dropped, so
            // its events are handed out once; calling this again, or after Reset, adds nothing
            // for it. Directory deletes still held for a move are handed to handlers first, as
            // CacheCmd does when a later command arrives, so a last folder delete is listed too.
            foreach (var tCmdCached in mCaching)
            {
                if (mEventHandler == null || !mEventHandler.HandleEvent(tCmdCached))
                {
                    if (mEventHandler != null)
                    {
                        mMergeResult.AddRange(mEventHandler.Export());
                    }
                    mEventHandler = CreateEventHandler(tCmdCached.OpType);
                    mEventHandler.HandleEvent(tCmdCached);
                }
            }
            mCaching.Clear();
            if (mEventHandler != null)
            {
                mMergeResult.AddRange(mEventHandler.Export());
                mEventHandler = null;
            }

            // Also true for results left over from earlier flushes that Reset has not cleared.
            return mMergeResult.Count > 0;
        }

        /// <summary>
        /// Returns the coordinator's own list, so a later Reset empties what the caller holds.
        /// </summary>
        public List<DownstreamEvent> GetDownstreamEvents()
        {
            return mMergeResult;
        }

        public void Reset()
        {
            mJustArrivedEvents.Clear();
            mMergeResult.Clear();
        }

        /// <summary>
        /// Rename and Move share a handler, as do Copy and Add, and Lock and Unlock. A Delete
        /// handler also turns on caching for the next merged command. Any other type throws.
        /// </summary>
        private IEventHandler CreateEventHandler(OperationType nOpType)
        {
            IEventHandler rtEventHandler = null;
            switch (nOpType)
            {
                case OperationType.Rename:
                case OperationType.Move:
                    rtEventHandler = new PathChangeEventHandler();
                    break;
                case OperationType.Restore:
                    rtEventHandler = new RestoreEventHandler();
                    break;
                case OperationType.Purge:
                    rtEventHandler = new PurgeEventHandler();
                    break;
                case OperationType.Edit:
                    rtEventHandler = new FileEditCoalescer();
                    break;
                case OperationType.Copy:
                case OperationType.Add:
                    rtEventHandler = new NestedPathEventHandler();
                    break;
                case OperationType.Delete:
                    rtEventHandler = new DirectoryDeleteEventHandler();
                    break;
                case OperationType.Lock:
                case OperationType.Unlock:
                    rtEventHandler = new LockEventHandler();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return rtEventHandler;
        }

    }
}
