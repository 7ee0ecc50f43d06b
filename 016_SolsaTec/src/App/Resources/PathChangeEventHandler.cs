/*
 * Builds one downstream event from a command, and after a deletion also from the next consecutive
 * command. A non-deleted first command yields an Add and finishes at once. A deleted one yields a
 * Delete, which a following non-deleted command with the same operation type and an EventID one
 * lower turns into that operation with a destination. After finishing, every call returns false.
 */
using System;
using System.Collections.Generic;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;
using SyvoNor.Utils;

namespace App.Resources
{
    internal class PathChangeEventHandler : IEventHandler
    {
        private DownstreamEvent @event;
        private static readonly ILog logger = LogManager.GetLogger(typeof(PathChangeEventHandler));

        /// <summary>
        /// Holds the first command's operation type, which the follow-up command must match or the
        /// precondition throws.
        /// </summary>
        private OperationType opType;

        private bool finish = false;

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (@event == null)
            {
                opType = curCmd.OpType;

                @event = new DownstreamEvent(curCmd);
                if (!curCmd.Deleted)
                {
                    @event.Type = OperationType.Add;
                    finish = true;
                }
                else
                {
                    @event.Type = OperationType.Delete;
                }
                return true;
            }

            if (finish)
            {
                return false;
            }

            // Any other op type still goes through this call, but finishes the handler either way.
            if (curCmd.OpType != OperationType.Rename && curCmd.OpType != OperationType.Move)
            {
                finish = true;
            }

            // 如果是连续的event。则认为是Move/Rename操作
            if (@event.EventId - curCmd.EventID != 1)
            {
                finish = true;
                return false;
            }

            Preconditions.CheckArgument(!curCmd.Deleted, StringTable.DecodeString(79807));
            Preconditions.CheckArgument(curCmd.OpType == opType, "{0}, {1}", curCmd.OpType, opType);

            // Example: a deleted Rename followed by a non-deleted Rename one ID lower becomes a
            // single Rename whose DestPath comes from the second command.
            @event.DestPath = curCmd.RenleniaPath;
            @event.Type = curCmd.OpType;
            finish = true;
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            Preconditions.CheckNotNull(@event, StringTable.DecodeString(79955));
            var result = new List<DownstreamEvent>(1);
            result.Add(@event);
            return result;
        }
    }
}
