/*
 * Wraps exactly one UpdateIgnoreFile command in a DownstreamEvent so it is never grouped with
 * other commands. Once _theEvent is set, every further command is refused.
 */
namespace Downstream
{
    using SolsaTec.Commands;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using SyvoNor.Utils;
    using OperationType = SolsaTec.Common.OperationType;
    using System.Collections.Generic;

    internal class ExclusiveEventHandler : IEventHandler
    {
        private DownstreamEvent _theEvent;

        public ExclusiveEventHandler()
        {
        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (_theEvent != null)
            {
                return false;
            }
            // A first command of any other type fails this precondition check instead of being
            // refused.
            Preconditions.CheckArgument(curCmd.OpType == OperationType.UpdateIgnoreFile);
            _theEvent = new DownstreamEvent(curCmd);
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            var e = Preconditions.CheckNotNull(_theEvent, StringPool.GetString(160202));
            return new List<DownstreamEvent>(1)
            {
                _theEvent
            };
        }
    }
}
