/*
 * Represents a queued RevertDelete command that carries nothing beyond the base path and
 * destination. Its clone methods rebuild it with one of those two values replaced. ToString prints
 * path, type and destination on separate lines. Because it has no extra state,
 * GetSerializableOpaqueFields returns the base empty map and nothing more needs saving.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Common;

namespace SolsaTec.Context
{
    [Serializable]
    public class UpstreamRevertDeleteCommand : UpstreamCommand
    {
        public UpstreamRevertDeleteCommand(RenleniaPath nsPath,
            UpstreamCommandDestination dest)
            :
                base(nsPath, UpstreamCommandType.RevertDelete, dest)
        {
        }

        public override string ToString()
        {
            return
                string.Format("Path: {0}\n", RenleniaPath)
                + string.Format("Type: {0}\n",
                    Type)
                + string.Format("Destination:{0}\n", Destination);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return
                new UpstreamRevertDeleteCommand(this.RenleniaPath, dest);
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamRevertDeleteCommand(newPath, Destination);
        }

        /// <inheritdoc />
        public override Dictionary<string, object> GetSerializableOpaqueFields()
        {
            return EMPTY_DICTIONARY;
        }
    }
}
