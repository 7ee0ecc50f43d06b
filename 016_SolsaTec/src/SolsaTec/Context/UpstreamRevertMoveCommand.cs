/*
 * A queued command that undoes a move by carrying both the source and the destination path within
 * one sandbox. The base command's path is the destination, and the source travels in the opaque
 * fields under the "srcPath" key. The dictionary constructor reads that key back when a checkpoint
 * is restored. Equality and hashing add both paths to the base comparison, and the clone methods
 * keep the source while changing the destination path or the queue destination.
 */
using SolsaTec.Common;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;

namespace SolsaTec.Context
{
    public class UpstreamRevertMoveCommand : UpstreamCommand
    {
        private readonly RenleniaPath srcPath;
        private readonly RenleniaPath destPath;
        private const String SERIALIZED_KEY_SRC_PATH = "srcPath";

        /// <summary>
        /// Neither path may be a sandbox root, and both must belong to the same sandbox; otherwise
        /// construction fails.
        /// </summary>
        public UpstreamRevertMoveCommand(RenleniaPath destPath, RenleniaPath srcPath, UpstreamCommandDestination destination)
            : base(destPath, UpstreamCommandType.RevertMove, destination)
        {
            RenleniaPath destNSPath = Preconditions.CheckNotNull(destPath);
            Preconditions.CheckNotNull(srcPath);
            Preconditions.CheckState(!srcPath.IsRoot);
            Preconditions.CheckState(!destPath.IsRoot);
            Preconditions.CheckState(destPath.Sandbox.Equals(srcPath.Sandbox), "Src and dest must be in the same sandbox");
            this.srcPath = srcPath;
            this.destPath = destPath;
        }

        public UpstreamRevertMoveCommand(RenleniaPath destPath, RenleniaPath srcPath)
            : this(destPath, srcPath, UpstreamCommandDestination.ExecutionQueueTail)
        {
        }

        /// <summary>
        /// Used when restoring from storage: the source is parsed in the destination's sandbox from
        /// the "srcPath" entry, so a dictionary without that key fails here.
        /// </summary>
        public UpstreamRevertMoveCommand(RenleniaPath destPath, UpstreamCommandDestination destination, Dictionary<String, String> serializedOpaqueFields)
            : this(destPath, RenleniaPath.FromRenleniaPath(destPath.Sandbox, serializedOpaqueFields[SERIALIZED_KEY_SRC_PATH]), destination)
        {
        }

        public RenleniaPath SrcPath
        {
            get
            {
                return srcPath;
            }
        }

        public RenleniaPath DestPath
        {
            get
            {
                return destPath;
            }
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamRevertMoveCommand(this.DestPath, this.SrcPath, dest);
        }

        /// <summary>
        /// The new path replaces the destination while the source is kept, so the non-root and
        /// same-sandbox checks run again against the new path.
        /// </summary>
        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            return new UpstreamRevertMoveCommand(newPath, this.SrcPath, this.Destination);
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            // Folds both paths into the base hash with factor 31, counting a null path as 0. For
            // example, base 5, dest hash 2 and src hash 3 give (31*5+2)*31+3 = 4870.
            hashCode = 31 * hashCode + ((DestPath == null) ? 0 : DestPath.GetHashCode());
            hashCode = 31 * hashCode + ((SrcPath == null) ? 0 : SrcPath.GetHashCode());
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if (!base.Equals(obj))
                return false;
            // This requires an exact type match, so a subclass instance never equals this one even
            // when the paths agree.
            if (GetType() != obj.GetType())
                return false;
            UpstreamRevertMoveCommand other = (UpstreamRevertMoveCommand)obj;
            if (DestPath == null)
            {
                if (other.DestPath != null)
                    return false;
            }
            else if (!DestPath.Equals(other.DestPath))
                return false;
            if (SrcPath == null)
            {
                if (other.SrcPath != null)
                    return false;
            }
            else if (!SrcPath.Equals(other.SrcPath))
                return false;
            return true;
        }

        public override String ToString()
        {
            return String.Format("UpstreamRevertMoveCommand: src -> {0}, dest -> {1}", srcPath, destPath);
        }

        public override Dictionary<string, string> GetSerializableOpaqueFields()
        {
            var dict = new Dictionary<string, string>();
            // Only the source needs storing here, because the destination is saved as the
            // command's main path.
            dict.Add(SERIALIZED_KEY_SRC_PATH, this.SrcPath.ToRenleniaPath());
            return dict;
        }
    }
}
