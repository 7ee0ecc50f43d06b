/*
 * Folder variant of UpstreamCommand: the constructor fixes the type to FolderChange. Each clone
 * copies the field it does not replace, the destination or the path, so it differs only in the
 * named field.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using SolsaTec.Commands;

namespace SolsaTec.Context
{
    /// <summary>
    /// UpstreamFolderChangeCommand describes a change of a folder to be applied 
    /// to remote server
    /// </summary>
    public class UpstreamFolderChangeCommand : UpstreamCommand
    {

        /// <summary>
        /// The path must not be null, because the base constructor checks it.
        /// </summary>
        public UpstreamFolderChangeCommand(RenleniaPath path, UpstreamCommandDestination dest) : base(path, UpstreamCommandType.FolderChange, dest)
        {
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamFolderChangeCommand(newPath, Destination); 
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamFolderChangeCommand(RenleniaPath, dest);
        }
        
    }
}
