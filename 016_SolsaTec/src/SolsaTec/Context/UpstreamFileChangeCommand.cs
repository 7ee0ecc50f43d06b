using SolsaTec.Common;
using SyvoNor.Utils;
using SolsaTec.Commands;

namespace SolsaTec.Context
{
    /// <summary>
    /// UpstreamFileChangeCommand describes a change of a file to be applied 
    /// to remote server
    /// </summary>
    public class UpstreamFileChangeCommand : UpstreamCommand
    {

        /// <summary>
        /// Fixes the type to FileChange; only the path and destination vary.
        /// </summary>
        public UpstreamFileChangeCommand(RenleniaPath path, UpstreamCommandDestination dest) : base(path, UpstreamCommandType.FileChange, dest)
        {
        }

        /// <summary>
        /// The copy keeps the current destination and takes only the new path.
        /// </summary>
        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamFileChangeCommand(newPath, Destination);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamFileChangeCommand(RenleniaPath, dest);
        }
    }
}
