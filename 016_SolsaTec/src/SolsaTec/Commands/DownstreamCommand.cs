/*
 * Base for commands that carry a RenleniaPath, set once at construction and exposed read-only.
 */
using SolsaTec.Common;

namespace SolsaTec.Commands
{
    public abstract class DownstreamCommand : ICommand
    {
        private readonly RenleniaPath _nsPath;

        protected DownstreamCommand(RenleniaPath nsPath)
        {
            this._nsPath = nsPath;
        }

        public RenleniaPath RenleniaPath
        {
            get { return this._nsPath; }
        }
    }
}
