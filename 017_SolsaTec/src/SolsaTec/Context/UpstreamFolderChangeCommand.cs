/*
 * Represents a queued folder-change command whose only extra state is ProcessingPath, which is
 * read and written under a lock. That path is NonSerialized and neither clone method passes it on,
 * so copies and deserialized commands start with it null.
 */
namespace SolsaTec.Context
{
    using System;
    using System.Collections.Generic;

    using SolsaTec.Common;

    /// <summary>
    /// Command class of updating folder operation.
    /// </summary>
    ///
    [Serializable]
    public class UpstreamFolderChangeCommand : UpstreamCommand
    {
        [NonSerialized] private RenleniaPath processing_path_;
        /// <summary>
        /// Guards processing_path_ for both ProcessingPath accessors.
        /// </summary>
        private readonly object _syncRoot = new object();

        public UpstreamFolderChangeCommand(RenleniaPath path, UpstreamCommandDestination dest)
            : base(path, UpstreamCommandType.FolderChange, dest)
        {
        }

        public RenleniaPath ProcessingPath
        {
            get { lock (_syncRoot) { return this.processing_path_; } }
            set { lock (_syncRoot) { this.processing_path_ = value; } }
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamFolderChangeCommand(newPath, this.Destination);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamFolderChangeCommand(this.RenleniaPath, dest);
        }

        /// <inheritdoc />
        public override Dictionary<string, object> GetSerializableOpaqueFields()
        {
            return EMPTY_DICTIONARY;
        }
    }
}
