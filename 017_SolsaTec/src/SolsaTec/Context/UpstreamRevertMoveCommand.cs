/*
 * Represents a RevertMove command between two paths in one sandbox; the base path is the
 * destination, and SrcPath is kept alongside it. Every constructor funnels into the first one.
 * That constructor rejects a null source, a root path on either side, and paths from different
 * sandboxes. GetSerializableOpaqueFields saves the source as a path string under SRC_PATH, and the
 * internal mapping constructor resolves it back in the destination's sandbox. Equals and
 * GetHashCode extend the base comparison with both paths.
 */
using System;
using System.Collections.Generic;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.Context
{
    [Serializable]
    public class UpstreamRevertMoveCommand : UpstreamCommand
    {
        private const string SRC_PATH = "srcPath";

        public UpstreamRevertMoveCommand(RenleniaPath destPath, RenleniaPath srcPath,
            UpstreamCommandDestination destination)
            : base(destPath, UpstreamCommandType.RevertMove, destination)
        {
            var destPath1 = Preconditions.CheckNotNull(destPath);
            Preconditions.CheckNotNull(srcPath);
            Preconditions.CheckState(!srcPath.IsRoot, "Source path should not be root");
            Preconditions.CheckState(!destPath.IsRoot, "Destination path should not be root");
            // The mapping constructor depends on this rule: it resolves the saved source string in
            // the destination path's sandbox.
            Preconditions.CheckState(destPath1.Sandbox.Equals(srcPath.Sandbox),
                "Source and destination paths should be in the same sandbox");
            SrcPath = srcPath;
            DestPath = destPath;
        }

        public UpstreamRevertMoveCommand(RenleniaPath destPath, RenleniaPath srcPath)
            : this(destPath, srcPath, UpstreamCommandDestination.ExecutionQueueTail)
        {
        }

        /// <summary>
        /// Rebuilds from saved opaque fields. If the SRC_PATH key is missing, the dictionary
        /// indexer throws; if the value is not a string, the cast fails. Both happen before any
        /// precondition runs.
        /// </summary>
        internal UpstreamRevertMoveCommand(
            RenleniaPath path
            , UpstreamCommandDestination dest
            , Dictionary<string, object> passingMapping)
            : this(
                path,
                RenleniaPath.FromRenleniaPath(path.Sandbox, (string) passingMapping[SRC_PATH]),
                dest)
        {
        }

        public RenleniaPath SrcPath { get; }

        public RenleniaPath DestPath { get; }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamRevertMoveCommand(DestPath, SrcPath, dest);
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            // Only the destination changes and the source stays. The new path must still be
            // non-root and in the source's sandbox, or the constructor's checks throw.
            return new UpstreamRevertMoveCommand(newPath, SrcPath, Destination);
        }

        public override int GetHashCode()
        {
            var prime = 31;
            var result = base.GetHashCode();
            // Folds in both paths with multiplier 31 after the base hash. This matches Equals,
            // which compares the same two paths after base.Equals.
            result = prime*result + (DestPath == null ? 0 : DestPath.GetHashCode());
            result = prime*result + (SrcPath == null ? 0 : SrcPath.GetHashCode());
            return result;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (!base.Equals(obj))
            {
                return false;
            }

            // The exact-type check stops an instance of a derived type from comparing equal to
            // this one.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            var that = (UpstreamRevertMoveCommand) obj;
            if (DestPath == null)
            {
                if (that.DestPath != null)
                    return false;
            }
            else if (!DestPath.Equals(that.DestPath))
                return false;

            if (SrcPath == null)
            {
                if (that.SrcPath != null)
                    return false;
            }
            else if (!SrcPath.Equals(that.SrcPath))
                return false;

            return true;
        }

        public override string ToString()
        {
            return string.Format(
                "Source Path: '{0}', Destination Path: '{1}'\n", SrcPath, DestPath);
        }

        /// <inheritdoc />
        public override Dictionary<string, object> GetSerializableOpaqueFields()
        {
            // Stores the source as a string so the mapping constructor can rebuild it with
            // FromRenleniaPath.
            return new Dictionary<string, object> {{SRC_PATH, SrcPath.ToRenleniaPath()}};
        }
    }
}
