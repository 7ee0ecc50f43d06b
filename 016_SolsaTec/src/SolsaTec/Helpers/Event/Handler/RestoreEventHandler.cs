/*
 * Collects exactly one Restore command as a downstream event. The first HandleEvent call stores it
 * and returns true, and later calls return false without checking. Export wraps the stored event
 * in a one-item list and fails its null check if nothing was stored.
 */
using SolsaTec.Common;
using SolsaTec.Context;
using SyvoNor.Utils;

namespace SolsaTec.Helpers.Event.Handler
{
    class RestoreEventHandler : IEventHandler
    {
        private DownstreamEvent evt = null;

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (evt != null)
            {
                return false;
            }
            Preconditions.CheckArgument(curCmd.OpType == OperationType.Restore);
            evt = new DownstreamEvent(curCmd);
            return true;
        }

        public System.Collections.Generic.List<DownstreamEvent> Export()
        {
            Preconditions.CheckNotNull(evt, "No events was added?");
            return new System.Collections.Generic.List<DownstreamEvent>() { evt };
        }
    }
}
