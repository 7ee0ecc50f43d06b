/*
 * Holds the reply to one downstream request: the id passed in as handlerId, an NSSandbox
 * reference, and a list of DownstreamObjectCommand entries that grows one at a time or in batches.
 * The two subclasses add nothing but separate types for the all-objects and events replies.
 */
using System.Collections.Generic;
using SolsaTec.Common;
using SolsaTec.Commands;

namespace SolsaTec.Exe.Downstream {
    public class DownstreamCommandResponse {

        private readonly long _handlerId;
        private readonly NSSandbox _sandbox;
        /// <summary>
        /// Commands returns this same list, not a copy, so callers see later additions and can
        /// change its contents.
        /// </summary>
        private readonly List<DownstreamObjectCommand> _serverCommands = new List<DownstreamObjectCommand>();

        internal DownstreamCommandResponse(long handlerId, NSSandbox sb) {
            _handlerId = handlerId;
            _sandbox = sb;
        }

        internal void AddCommand(DownstreamObjectCommand objCommand) {
            _serverCommands.Add(objCommand);
        }

        internal void AddCommands(List<DownstreamObjectCommand> objCmds) {
            _serverCommands.AddRange(objCmds);
        }

        /// <summary>
        /// Exposes the constructor's handlerId under another name.
        /// </summary>
        internal long RequestId {
            get { return _handlerId; }
        }

        internal List<DownstreamObjectCommand> Commands {
            get { return _serverCommands; }
        }

        internal NSSandbox Sandbox {
            get { return _sandbox; }
        }
    }

    public class GetAllObjectsResponse : DownstreamCommandResponse {
        internal GetAllObjectsResponse(long handlerId, NSSandbox sb)
            : base(handlerId, sb) {
        }
    }

    public class DownstreamEventsResponse : DownstreamCommandResponse {
        internal DownstreamEventsResponse(long handlerId, NSSandbox sb)
            : base(handlerId, sb) {
        }
    }
}
