/*
 * Groups a first command with the later commands that fall under it, so that a directory operation
 * and the events for its contents are reported as one DownstreamEvent. HandleEvent always takes
 * the first command. A later command must be a Delete, or a deleted Move when ignoreDeleteAncestor
 * is set, and its path must lie under a first command that is a directory. Export turns the group
 * into a single event whose directory and file counts grow by one for each later command.
 */
namespace Downstream
{
    using SolsaTec.Commands;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using SyvoNor.Utils;
    using OperationType = SolsaTec.Common.OperationType;
    using System.Collections.Generic;
    using ObjectType = SolsaTec.Common.ObjectType;

    internal class DirectoryContentsEventHandler : IEventHandler
    {
        private readonly bool _ignoreDeleteAncestor;

        private readonly List<ServerAppCommand> _commands =
            new List<ServerAppCommand>();

        public DirectoryContentsEventHandler(bool ignoreDeleteAncestor)
        {
            _ignoreDeleteAncestor = ignoreDeleteAncestor;
        }

        public DirectoryContentsEventHandler() : this(false)
        {
        }

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            // The first command starts the group whatever its type, and every later decision
            // compares against it.
            if (_commands.Count == 0)
            {
                _commands.Add(curCmd);
                return true;
            }

            // Only Delete commands, and the moves that ShouldIgnore accepts, can go on to the path
            // check; every other command is refused.
            if (curCmd.OpType != OperationType.Delete)
            {
                if (!ShouldIgnore(curCmd))
                {
                    return false;
                }
            }

            var firstEvent = _commands[0];
            // When the first command is not a directory, every later command is refused.
            if (firstEvent.ObjectType == ObjectType.DIRECTORY)
            {
                if (firstEvent.RenleniaPath.IsAncestorOf(curCmd.RenleniaPath))
                {
                    _commands.Add(curCmd);
                    return true;
                }
            }

            return false;
        }

        private bool ShouldIgnore(ServerAppCommand c)
        {
            if (_ignoreDeleteAncestor)
            {
                if (c.OpType == OperationType.Move)
                {
                    return c.Deleted;
                }
            }
            return false;
        }

        public List<DownstreamEvent> Export()
        {
            var events = new List<DownstreamEvent>();
            if (_commands.Count == 0)
            {
                return events;
            }
            
            // The first command carries the whole group and later ones only add to its counts.
            var firstEvent = new DownstreamEvent(_commands[0]);
            if (_commands.Count > 1)
            {
                for (var i = 1; i < _commands.Count; i++)
                {
                    if (_commands[i].ObjectType == ObjectType.DIRECTORY)
                    {
                        firstEvent.DirCount++;
                    }
                    else
                    {
                        firstEvent.FileCount++;
                    }
                }
            }

            events.Add(firstEvent);
            return events;
        }
    }
}
