/*
 * Collects one purge command into a single downstream event. The first HandleEvent call requires a
 * Purge command, stores it and returns true, and every later call returns false without checking
 * it. Export returns a one-item list and throws if nothing was accepted.
 */
using SolsaTec.Common;
using System.Collections.Generic;
using SolsaTec.Context;
using SyvoNor.Utils;

namespace SolsaTec.Helpers.Event.Handler
{
    class PurgeEventHandler : IEventHandler
    {
        private DownstreamEvent evt;

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (evt != null)
            {
                return false;
            }
            Preconditions.CheckArgument(curCmd.OpType == OperationType.Purge);
            evt = new DownstreamEvent(curCmd);
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            Preconditions.CheckNotNull(evt, "No events was added?");
            return new List<DownstreamEvent>(1) { evt };
        }
    }
}
