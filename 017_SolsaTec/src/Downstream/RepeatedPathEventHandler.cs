/*
 * Folds repeated Read commands on one file into a single event whose Count grows by one for each
 * repeat.
 */
namespace Downstream
{
    using SolsaTec.Commands;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using SyvoNor.Utils;
    using OperationType = SolsaTec.Common.OperationType;
    using System.Collections.Generic;
    using ObjectType = SolsaTec.Common.ObjectType;

    internal class RepeatedPathEventHandler : IEventHandler
    {
        private const int SEC_CONTINUOUS_DELTA_FILE_UPDATE = 10 * 60;
        private DownstreamEvent _theEvent;

        public RepeatedPathEventHandler()
        {
        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (_theEvent == null)
            {
                // Only a file command can start the group; its operation type is not checked.
                Preconditions.CheckArgument(curCmd.ObjectType == ObjectType.FILE);
                _theEvent = new DownstreamEvent(curCmd);
                return true;
            }

            // A later command joins when it is a file Read at the same path and the first
            // timestamp minus its own is at most 600 (10 * 60). A timestamp above the first's
            // gives a negative difference, which also passes.
            if (curCmd.OpType == OperationType.Read && 
                curCmd.ObjectType == ObjectType.FILE && 
                _theEvent.Timestamp - curCmd.Timestamp <= SEC_CONTINUOUS_DELTA_FILE_UPDATE &&
                _theEvent.SrcPath.Equals(curCmd.RenleniaPath))
            {
                _theEvent.Count++;
                return true;
            }
            return false;
        }

        public List<DownstreamEvent> Export()
        {
            var e = Preconditions.CheckNotNull(_theEvent, StringPool.GetString(160202));
            return new List<DownstreamEvent>(1) {_theEvent};
        }
    }
}
