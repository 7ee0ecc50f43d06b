/*
 * Keeps exactly one restore command as a downstream event. HandleEvent accepts only the first call
 * and throws if that command is not a Restore. Export returns the stored event in a one-item list.
 */
using System.Collections.Generic;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;
using SyvoNor.Utils;

namespace App.Resources
{
    internal class RestoreEventHandler : IEventHandler
    {
        private DownstreamEvent @event;

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (@event != null)
            {
                return false;
            }

            Preconditions.CheckArgument(curCmd.OpType == OperationType.Restore);

            @event = new DownstreamEvent(curCmd);
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            // Export fails here if no command was accepted.
            var result = Preconditions.CheckNotNull(@event, StringTable.DecodeString(79766));
            var list = new List<DownstreamEvent>();
            list.Add(@event);
            return list;
        }
    }
}
