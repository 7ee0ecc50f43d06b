/*
 * Holds one batch of downstream object commands together with its sequence number and sandbox.
 * Commands returns the internal list itself, so callers share the same list that AddCommand and
 * AddCommands fill.
 */
using System.Collections.Generic;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;

namespace SolsaTec.Exe.Downstream
{
    public class DownstreamCommandResponse
    {
        private readonly long id;

        private readonly NSSandbox ns;

        private readonly List<DownstreamObjectCommand> commands = new List<DownstreamObjectCommand>();

        internal DownstreamCommandResponse(long id, NSSandbox ns)
        {
            this.id = id;
            this.ns = ns;
        }

        internal void AddCommand(DownstreamObjectCommand o)
        {
            commands.Add(o);
        }

        internal void AddCommands(List<DownstreamObjectCommand> commands)
        {
            this.commands.AddRange(commands);
        }

        internal long Sequence
        {
            get { return id; }
        }

        internal List<DownstreamObjectCommand> Commands
        {
            get { return commands; }
        }

        internal NSSandbox Sandbox
        {
            get { return ns; }
        }
    }
}
