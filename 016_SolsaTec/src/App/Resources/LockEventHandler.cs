/*
 * Captures a single lock-type command as one downstream event. The first HandleEvent call stores
 * it, every later call returns false, and Export yields that event in a one-item list.
 */
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;
using SyvoNor.Utils;

namespace App.Resources
{
    internal class LockEventHandler : IEventHandler
    {
        private DownstreamEvent @event;

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (@event != null)
            {
                return false;
            }

            // Throws when the op type is not a lock operation; this runs only after the
            // already-stored check.
            Preconditions.CheckArgument(IsLockOperation(curCmd.OpType));

            @event = new DownstreamEvent(curCmd);
            return true;
        }

        public static bool IsLockOperation(OperationType op)
        {
            return FileVersionObjectInfo.IsLockOp(op);
        }

        public List<DownstreamEvent> Export()
        {
            // Calling Export before any command was accepted fails here.
            var result = Preconditions.CheckNotNull(@event, StringTable.DecodeString(79766));
            var list = new List<DownstreamEvent>(1);
            list.Add(@event);
            return list;
        }
    }
}
