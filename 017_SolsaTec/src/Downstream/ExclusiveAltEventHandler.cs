/*
 * Holds a single ForceResyncDir command as its own event. The first command is accepted after a
 * precondition check on its type, every later command is refused, and Export wraps that one event
 * in a list.
 */
namespace Downstream
{
    using System.Collections.Generic;
    using SolsaTec.Commands;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using SyvoNor.Utils;
    using OperationType = SolsaTec.Common.OperationType;

    internal class ExclusiveAltEventHandler : IEventHandler
    {
        private DownstreamEvent _theEvent;

        public ExclusiveAltEventHandler()
        {
        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (_theEvent != null)
            {
                return false;
            }
            Preconditions.CheckArgument(curCmd.OpType == OperationType.ForceResyncDir);
            _theEvent = new DownstreamEvent(curCmd);
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            // Calling Export before any command was accepted fails this not-null check.
            var e = Preconditions.CheckNotNull(_theEvent, StringPool.GetString(160202));
            return new List<DownstreamEvent>(){
                _theEvent
            };
        }
    }
}
