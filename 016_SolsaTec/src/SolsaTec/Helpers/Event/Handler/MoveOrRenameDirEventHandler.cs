/*
 * Groups a run of delete and add commands into one directory move or rename. The first command
 * always goes to the delete handler. Each later command must have an EventID exactly one below the
 * last accepted command, and it is then routed to the delete handler or the add handler. Export
 * merges a single delete and a single add into one event; otherwise it returns the events of both
 * handlers.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Common;
using SolsaTec.Context;
using SyvoNor.Utils;
namespace SolsaTec.Helpers.Event.Handler
{
    internal class MoveOrRenameDirEventHandler : IEventHandler
    {
        private readonly AddEventHandler addHandler = new AddEventHandler(true);
        private readonly DeleteEventHandler delHandler = new DeleteEventHandler(true);
        private readonly List<ServerAppCommand> commands = new List<ServerAppCommand>();
        public bool HandleEvent(ServerAppCommand curCmd)
        {
            bool result = false;
            if (commands.Count == 0)
            {
                commands.Add(curCmd);
                result = delHandler.HandleEvent(curCmd);
                Preconditions.CheckState(result);
                return true;
            }
            // Event IDs must descend without gaps, so after 42 only 41 is accepted.
            if (commands[commands.Count - 1].EventID - curCmd.EventID != 1L)
            {
                return false;
            }
            IEventHandler handler = null;
            if (IsDirDelete(curCmd))
            {
                handler = delHandler;
            }
            else
            {
                if (IsDirAdd(curCmd))
                {
                    handler = addHandler;
                }
                else
                {
                    // Commands that are neither a directory delete nor a directory add are routed
                    // by the Deleted flag alone, whatever their OpType.
                    handler = (curCmd.Deleted ? ((IEventHandler)delHandler) : ((IEventHandler)addHandler));
                }
            }
            result = handler.HandleEvent(curCmd);
            if (result)
            {
                commands.Add(curCmd);
            }
            return result;
        }
        public static bool IsDirDelete(ServerAppCommand cmd)
        {
            return cmd.ObjectType == SolsaTec.Context.ObjectType.DIRECTORY && cmd.OpType == OperationType.Delete && cmd.Deleted;
        }
        public static bool IsDirAdd(ServerAppCommand cmd)
        {
            return cmd.ObjectType == SolsaTec.Context.ObjectType.DIRECTORY && cmd.OpType == OperationType.Add && !cmd.Deleted;
        }
        public List<DownstreamEvent> Export()
        {
            List<DownstreamEvent> result = new List<DownstreamEvent>();
            List<DownstreamEvent> delEvts = delHandler.Export();
            List<DownstreamEvent> addEvts = addHandler.Export();
            // Only exactly one delete plus one add is paired into a move; any other counts fall
            // through and are returned unmerged.
            if (addEvts.Count == 1 && delEvts.Count == 1)
            {
                DownstreamEvent addEvt = addEvts[0];
                DownstreamEvent delEvt = delEvts[0];
                // The delete event supplies the old path, and the add event's SrcPath becomes
                // DestPath.
                DownstreamEvent moveEvt = delEvt;
                moveEvt.DestPath = addEvt.SrcPath;
                moveEvt.IsDir = true;
                // A shared parent means a rename: /a/x to /a/y is a Rename, while /a/x to /b/x is
                // a Move.
                moveEvt.Type = (moveEvt.SrcPath.GetParent().Equals(moveEvt.DestPath.GetParent()) ? OperationType.Rename : OperationType.Move);
                result.Add(moveEvt);
                return result;
            }
            // Delete events come first, followed by add events.
            result.AddRange(delHandler.Export());
            result.AddRange(addHandler.Export());
            return result;
        }
    }
}
