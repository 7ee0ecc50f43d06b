/*
 * Folds a run of server commands into downstream events: non-deleted commands go to a nested-path
 * handler and deleted ones to a directory-delete handler. HandleEvent expects each command's
 * EventID to be one below the last accepted one. Export joins both handlers' output and can merge
 * one directory delete with one directory add into a single rename or move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Event;
using SolsaTec.Event.Handler;

namespace App.Resources
{
    internal class DirectoryEventCoalescer : IEventHandler
    {
        /// <summary>
        /// Stays null until a handler accepts a command, so the first command skips the
        /// consecutive-ID check.
        /// </summary>
        private ServerAppCommand lastCmd;

        /// <summary>
        /// Once the first directory add is seen, any later directory delete is refused.
        /// </summary>
        private bool dirAdded;

        private readonly NestedPathEventHandler addHandler = new NestedPathEventHandler(true);

        private readonly DirectoryDeleteEventHandler deleteHandler = new DirectoryDeleteEventHandler(true);

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            // Example: with a last accepted ID of 10, only ID 9 passes, and 11 or 8 returns false.
            if (lastCmd != null && lastCmd.EventID - curCmd.EventID != 1)
            {
                return false;
            }

            if (!dirAdded && IsDirectoryAdd(curCmd))
            {
                dirAdded = true;
            }
            else if (dirAdded && IsDirectoryDelete(curCmd))
            {
                return false;
            }

            IEventHandler handler;
            if (!curCmd.Deleted)
            {
                handler = addHandler;
            }
            else
            {
                handler = deleteHandler;
            }

            bool handled = handler.HandleEvent(curCmd);
            if (handled)
            {
                // Refused commands leave the anchor unchanged, so the next command is checked
                // against the last accepted ID.
                lastCmd = curCmd;
            }
            return handled;
        }

        public static bool IsDirectoryDelete(ServerAppCommand cmd)
        {
            return cmd.ObjectType == ObjectType.DIRECTORY
                && cmd.OpType == OperationType.Delete
                && cmd.Deleted;
        }

        public static bool IsDirectoryAdd(ServerAppCommand cmd)
        {
            return cmd.ObjectType == ObjectType.DIRECTORY
                && cmd.OpType == OperationType.Add
                && !cmd.Deleted;
        }

        public List<DownstreamEvent> Export()
        {
            var result = new List<DownstreamEvent>();
            var deleted = deleteHandler.Export();
            var added = addHandler.Export();

            // Pairing needs exactly one delete; with two deletes or no adds, both lists pass
            // through unmerged.
            if (deleted.Count == 1 && added.Any())
            {
                var deleteEvent = deleted[0];
                var addEvent = added[0];
                if (deleteEvent.IsDir && addEvent.IsDir)
                {
                    // A directory removed and re-added in a row is treated as a rename or move
                    deleteEvent.DestPath = addEvent.SrcPath;
                    deleteEvent.IsDir = true;
                    // Example: /a/x to /a/y shares a parent and gives Rename, while /a/x to /b/x
                    // gives Move.
                    deleteEvent.Type = deleteEvent.SrcPath.GetParent().Equals(deleteEvent.DestPath.GetParent())
                        ? OperationType.Rename
                        : OperationType.Move;
                    result.Add(deleteEvent);
                    deleted.Clear();
                    added = added.Skip(1).ToList();
                }
            }

            result.AddRange(deleted);
            result.AddRange(added);
            return result;
        }
    }
}
