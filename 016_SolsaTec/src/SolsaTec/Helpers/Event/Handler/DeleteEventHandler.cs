/*
 * Collapses a run of delete commands under one deleted directory into a single downstream event.
 * The first command is always accepted. Later commands join only if they are deletes, or in move
 * mode moves marked Deleted, and the first command is a directory that is an ancestor of theirs.
 * Export then emits one event built from the first command, with the nested directories and files
 * counted.
 */
using System.Collections.Generic;
using log4net;
using SolsaTec.Context;
using SolsaTec.Exe.Downstream;

namespace SolsaTec.Helpers.Event.Handler
{
    class DeleteEventHandler : IEventHandler
    {
        /// <summary>
        /// When true, Move commands flagged Deleted are grouped like deletes.
        /// </summary>
        private readonly bool isDirMoveMode;
        private readonly List<ServerAppCommand> commands = new List<ServerAppCommand>();

        public DeleteEventHandler(bool isDirMoveMode)
        {
            this.isDirMoveMode = isDirMoveMode;
        }

        public DeleteEventHandler() : this(false)
        {
            
        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (commands.Count == 0)
            {
                commands.Add(curCmd);
                return true;
            }

            // A false return means the command was not taken into this group.
            if (curCmd.OpType != Common.OperationType.Delete
                 && !isMoveDelEvent(curCmd))
            {
                return false;
            }

            ServerAppCommand cmd = commands[0];
            if (cmd.ObjectType == ObjectType.DIRECTORY
                    && cmd.RenleniaPath.IsAncestorOf(curCmd.RenleniaPath))
            {
                commands.Add(curCmd);
                return true;
            }

            return false;
        }

        private bool isMoveDelEvent(ServerAppCommand cmd)
        {
            return isDirMoveMode
                    && cmd.OpType == Common.OperationType.Move
                    && cmd.Deleted;
        }

        public List<DownstreamEvent> Export()
        {
            List<DownstreamEvent> ret = new List<DownstreamEvent>();
            // Requires at least one handled command, since commands[0] is read. Example: a delete
            // of directory a, then a/b (directory) and a/c.txt (file), gives one event for a with
            // DirCount raised once and FileCount raised once.
            ServerAppCommand cmd = commands[0];
            var evt = new DownstreamEvent(cmd);

            if (commands.Count > 1)
            {
                for (int i = 1; i < commands.Count; i++)
                {
                    if (commands[i].ObjectType == ObjectType.DIRECTORY)
                    {
                        evt.DirCount++;
                    }
                    else
                    {
                        evt.FileCount++;
                    }
                }
            }
             
            ret.Add(evt);
            return ret;
        }
    }
}
