/*
 * Pairs the two commands that make up a file move or rename into one downstream event. The first
 * command becomes the event, and if it is not marked Deleted it becomes an Add that accepts
 * nothing more. The next command joins as destination only when its EventID is exactly one less
 * than the event's. The type then becomes Rename when both paths share a parent, otherwise Move.
 * An event left without a destination is exported as a Delete.
 */
using System;
using System.Collections.Generic;
using log4net;
using SolsaTec.Context;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.Helpers.Event.Handler
{
    class MoveOrRenameFileEventHandler : IEventHandler
    {
        private static ILog log = LogManager.GetLogger(typeof(MoveOrRenameFileEventHandler));
        private DownstreamEvent evt;

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (evt == null)
            {
                evt = new DownstreamEvent(curCmd);
                if (!curCmd.Deleted)
                    evt.Type = OperationType.Add;
                return true;
            }

            // move / rename should only have two command
            if (evt.Type == OperationType.Add
                || evt.DestPath != null
                || evt.EventId - curCmd.EventID != 1)
            {
                return false;
            }

            // These checks throw when the destination is marked Deleted or its OpType differs from
            // the event's current type.
            Preconditions.CheckArgument(!curCmd.Deleted);
            Preconditions.CheckArgument(curCmd.OpType == evt.Type);
            evt.DestPath = curCmd.RenleniaPath;

            if (evt.SrcPath.GetParent().Equals(evt.DestPath.GetParent()))
            {
                evt.Type = OperationType.Rename;
            }
            else
            {
                evt.Type = OperationType.Move;
            }
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            Preconditions.CheckNotNull(evt, "No events is added?");
            List<DownstreamEvent> list = new List<DownstreamEvent>(1);
            if (evt.DestPath == null && evt.Type != OperationType.Add)
            {
                evt.Type = OperationType.Delete;
            }

            list.Add(evt);
            return list;
        }
    }
}
