/*
 * Collapses a run of edits to one file into a single DownstreamEvent. The first command seeds the
 * event, and each later matching command raises its Count. A false result means the command does
 * not belong to this run. Export needs at least one handled command.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Common;
using SolsaTec.Context;
using SyvoNor.Utils;
namespace SolsaTec.Helpers.Event.Handler
{
    internal class EditEventHandler : IEventHandler
    {
        private const int ACTION_WINDOW_SECONDS = 600;
        private DownstreamEvent evt = null;
        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (evt == null)
            {
                // The first command is checked only for being a file; its OpType is not checked.
                Preconditions.CheckArgument(curCmd.ObjectType == SolsaTec.Context.ObjectType.FILE);
                evt = new DownstreamEvent(curCmd);
                return true;
            }
            // Accepts only file edits on the first event's path whose timestamp is at most 600
            // below the first one. With a first timestamp of 1000, 500 is accepted and 300 is
            // rejected.
            if (curCmd.OpType != OperationType.Edit || curCmd.ObjectType != SolsaTec.Context.ObjectType.FILE || evt.Timestamp - curCmd.Timestamp > ACTION_WINDOW_SECONDS || !evt.SrcPath.Equals(curCmd.RenleniaPath))
            {
                return false;
            }
            evt.Count++;
            return true;
        }
        public List<DownstreamEvent> Export()
        {
            Preconditions.CheckNotNull(evt, "No events was added?");
            return new List<DownstreamEvent>(1) {
evt
};
        }
    }
}
