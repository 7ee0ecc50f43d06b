using System;
using System.Collections.Generic;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO.EventDAO;
using SolsaTec.Helpers.Event.Handler;
using SyvoNor.Utils;

namespace SolsaTec.Helpers.Event
{
    /// <summary>
    /// Groups the server change events that share one sandbox, editor and machine, and turns them
    /// into downstream operations. Among other things it detects a folder move sent as a delete
    /// followed by add or move commands under it.
    /// </summary>
    internal class EventGroup
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EventGroup));

        public struct GroupKey
        {
            private Int64 sandboxId;
            private string editor;
            private string machineName;

            public GroupKey(Int64 sandboxId, String editor, String machineName)
            {
                Preconditions.CheckNotNull(editor);
                Preconditions.CheckNotNull(machineName);
                this.sandboxId = sandboxId;
                this.editor = editor;
                this.machineName = machineName;
            }

            public override String ToString()
            {
                return String.Format("{0}:{1}:{2}", sandboxId, editor, machineName);
            }

            public override Int32 GetHashCode()
            {
                // Uses the common 31-based hash. The 64-bit id is folded by XOR of its high and
                // low halves.
                const Int32 prime = 31;
                Int32 result = 1;
                result = prime * result + editor.GetHashCode();
                result = prime * result + machineName.GetHashCode();
                result = prime * result + (Int32)(sandboxId ^ (sandboxId >> 32));
                return result;
            }

            public override bool Equals(object obj)
            {
                if (obj is GroupKey == false)
                    return false;
                GroupKey key = (GroupKey)obj;
                return sandboxId == key.sandboxId && machineName.Equals(key.machineName) && editor.Equals(key.editor);
            }
        }

        private GroupKey key;
        private NSSandbox sandbox;
        private List<SolsaTec.DAO.EventDAO.Event> inputs;
        private List<DownstreamEvent> outputs;
        private List<ServerAppCommand> dirMoveCommands;
        private IEventHandler curHandler = null;

        public EventGroup(GroupKey key, NSSandbox sandbox)
        {
            this.key = key;
            this.sandbox = sandbox;
            this.inputs = new List<SolsaTec.DAO.EventDAO.Event>();
            this.outputs = new List<DownstreamEvent>();
            this.dirMoveCommands = new List<ServerAppCommand>();
        }

        public void AddEvent(DAO.EventDAO.Event evt)
        {
            // Keeps inputs sorted by descending event id, scanning from the end. Duplicate ids are
            // rejected. For example, adding id 5 to [9, 7, 3] gives [9, 7, 5, 3].
            int curPos = inputs.Count - 1;
            while (curPos>=0)
            {
                Preconditions.CheckArgument(inputs[curPos].EventId != evt.EventId);
                if (inputs[curPos].EventId > evt.EventId)
                    break;
                --curPos;
            }
            inputs.Insert(curPos + 1, evt);
        }

        public void Handle()
        {
            foreach (var evt in inputs)
            {
                handleEvent(evt);
            }
        }

        private void handleEvent(DAO.EventDAO.Event evt)
        {
            ServerAppCommand curCmd = new ServerAppCommand(sandbox, evt.Command); 
            bool handled = false, needFinalTest = false;
            //test special cases
            //this switch is for the indirect moving of a folder using 2 directly commands:Delete and Add
            if (curHandler is DeleteEventHandler || dirMoveCommands.Count > 0)
            {
                needFinalTest = true;
                if (detectFolderMoveAction(curCmd))
                    return;
            }
            //normal cases
            if (curHandler != null)
            {
                handled = curHandler.HandleEvent(curCmd);
                //handle cannot handle this type command, change a handler
                if (!handled)
                {
                    // The handler cannot take this command, so its collected output is flushed and
                    // a new handler is picked below.
                    outputs.AddRange(curHandler.Export());
                    curHandler = null;
                }
            }
            if (curHandler == null)
            {
                //we need to test the indirect method again to delay operation
                if (!needFinalTest && detectFolderMoveAction(curCmd))
                    return;
                //assign a new handler and handle operation
                curHandler = getHandler(curCmd.OpType);
                handled = curHandler.HandleEvent(curCmd);
            }
            // Every command must end up handled, either by the current handler or by a fresh
            // handler for its type.
            Preconditions.CheckState(handled);
        }

        /// <summary>
        /// Returns true when the command was held back as part of a possible folder move. Returns
        /// false when the caller should handle it normally. Folder deletes are buffered in
        /// dirMoveCommands until a Move under the first deleted folder confirms a move.
        /// </summary>
        private bool detectFolderMoveAction(SolsaTec.Context.ServerAppCommand curCmd)
        {
            if (dirMoveCommands.Count > 0)
            {
                RenleniaPath startPoint = dirMoveCommands[0].RenleniaPath;

                //if current command is child of previous delete command
                if (startPoint.IsAncestorOf(curCmd.RenleniaPath))
                {
                    //only need to add Add command of the moving action, this will not affect the move detecting
                    if (MoveOrRenameDirEventHandler.IsDirDelete(curCmd)) //for 2 delete, rare in win
                    {
                        dirMoveCommands.Add(curCmd);
                        return true;
                    }
                    else if (curCmd.OpType == OperationType.Move)
                    {
                        if (curHandler != null)
                        {
                            outputs.AddRange(curHandler.Export());
                            curHandler = null;
                        }
                        dirMoveCommands.Add(curCmd);//add this command to move command lists
                        curHandler = new MoveOrRenameDirEventHandler();
                        DispatchEvents(curHandler, dirMoveCommands);
                        dirMoveCommands.Clear();
                        return true;
                    }
                }
                //otherwise the pending commands are not part of a direct move, need to handle those commands
                //watch out for the situation where a folder which is not on the direct moving path is deleted,
                //need to handle it as delete command, it will match add command in following process
                if (curHandler == null)
                {
                    curHandler = new DeleteEventHandler();
                }
                else if (!(curHandler is DeleteEventHandler))
                {
                    //not a delete event handler, quit it
                    outputs.AddRange(curHandler.Export());
                    curHandler = new DeleteEventHandler();
                }
                else
                {
                    Preconditions.CheckState(curHandler is DeleteEventHandler);
                    //curHandler is DeleteEventHandler
                    // Buffered commands are replayed in order, and the handler is switched
                    // whenever one refuses a command.
                    foreach (var command in dirMoveCommands)
                    {
                        if (curHandler == null)
                        {
                            curHandler = getHandler(command.OpType);
                        }
                        if (!curHandler.HandleEvent(command))
                        {
                            outputs.AddRange(curHandler.Export());
                            curHandler = getHandler(command.OpType);
                            curHandler.HandleEvent(command);
                        }
                    }
                    dirMoveCommands.Clear();
                    return false;//curHandler finished
                }
                {
                    bool success = DispatchEvents(curHandler, dirMoveCommands);
                    Preconditions.CheckState(success);
                    dirMoveCommands.Clear();
                }
            }
            else
            {
                //the start of a direct move, watch out for delete and copy folder
                if (MoveOrRenameDirEventHandler.IsDirDelete(curCmd))
                {
                    dirMoveCommands.Add(curCmd);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// dispatch commands to handler one by one, if they are not handled,
        /// cut the handler and assign a new one
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="commands"></param>
        /// <returns>if all the commands are handled by the handler</returns>
        private static bool DispatchEvents(IEventHandler handler, IEnumerable<ServerAppCommand> commands)
        {
            bool success = true, curHandled;
            foreach (var command in commands)
            {
                curHandled = handler.HandleEvent(command);
                if (success && !curHandled)
                {
                    success = false;
                    log.WarnFormat("dispatchEvents failed on event: {0}", command);
                }
            }
            return success;
        }

        /// <summary>
        /// Take away the rest ServerAppCommands in handler.
        /// </summary>
        /// <returns>whether commands are processed</returns>
        public bool End()
        {
            if (curHandler != null)
            {
                outputs.AddRange(curHandler.Export());
            }
            return outputs.Count > 0;
        }

        public List<DownstreamEvent> Export()
        {
            return outputs;
        }

        /// <summary>
        /// dirMoveCommands and curHandler are not reset here.
        /// </summary>
        public void Clear()
        {
            inputs.Clear();
            outputs.Clear();
        }

        /// <summary>
        /// make a clear distinguish about what the event really will be
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private IEventHandler getHandler(OperationType type)
        {
            IEventHandler ret = null;
            switch (type)
            {
                    //none direct move action include normal rename action, and move action between one level directories
                    case OperationType.Rename:
                    case OperationType.Move:
                        ret = new MoveOrRenameFileEventHandler();
                        break;

                    //normal restore action
                    case OperationType.Restore:
                        ret = new RestoreEventHandler();
                        break;

                    //event handler could not just handle truely delete, so for purge, we need to use purge handler
                    case OperationType.Purge:
                        ret = new PurgeEventHandler();
                        break;

                    //normal edit
                    case OperationType.Edit:
                        ret = new EditEventHandler();
                        break;

                    //for normal add
                    case OperationType.Add:
                    case OperationType.Copy:
                        ret = new AddEventHandler();
                        break;

                    //for normal delete
                    case OperationType.Delete:
                        ret = new DeleteEventHandler();
                        break;
                    case OperationType.Lock:
                    case OperationType.Unlock:
                        ret = new LockEventHandler();
                        break;

                    default:
                        // Any operation type without a handler is rejected here instead of being
                        // dropped without notice.
                        throw new ArgumentOutOfRangeException();
            }
            return ret;
        }

        public GroupKey Key
        {
            get { return this.key; }
        }
    }
}
