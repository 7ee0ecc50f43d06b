/*
 * A downstream command for a directory path that also carries the list of child entries to
 * populate under it; both values are fixed at construction.
 */
using SolsaTec.Common;
using SolsaTec.Placeholder.PlaceholderProviders;
using System;
using System.Collections.Generic;

namespace SolsaTec.Commands
{
    [Serializable]
    public class DownstreamDirPopulatedCommand : DownstreamCommand
    {
        public DownstreamDirPopulatedCommand(
            RenleniaPath dirNsPath, IList<CloudFilePopulateEntry> subEntries)
            : base(dirNsPath)
        {
            this.SubEntries = subEntries;
        }

        public IList<CloudFilePopulateEntry> SubEntries { get; }
    }
}
