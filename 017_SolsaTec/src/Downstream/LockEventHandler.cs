/*
 * Keeps one lock-type command, as decided by FileVersionObjectInfo.IsLockOp, as a standalone
 * event. The first command is checked and stored, later commands are refused, and Export returns
 * the stored event as a one-item list.
 */
namespace Downstream
{
    using SolsaTec.Commands;
    using SolsaTec.Common;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using SyvoNor.Utils;
    using OperationType = SolsaTec.Common.OperationType;
    using System.Collections.Generic;

    internal class LockEventHandler : IEventHandler
    {
        private DownstreamEvent _theEvent;

        public LockEventHandler()
        {
        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (_theEvent != null)
            {
                return false;
            }
            Preconditions.CheckArgument(IsLockOperation(curCmd.OpType));
            _theEvent = new DownstreamEvent(curCmd);
            return true;
        }

        public static bool IsLockOperation(OperationType op)
        {
            return FileVersionObjectInfo.IsLockOp(op);
        }

        public List<DownstreamEvent> Export()
        {
            // Calling Export before a command was accepted fails this not-null check instead of
            // returning an empty list.
            var e = Preconditions.CheckNotNull(_theEvent, StringPool.GetString(160202));
            return new List<DownstreamEvent>(1)
            {
                _theEvent
            };
        }
    }
}
