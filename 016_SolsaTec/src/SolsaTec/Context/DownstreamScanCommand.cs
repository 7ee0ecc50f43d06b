/*
 * Describes a downstream scan request for a sandbox path, carrying the permissions seen at the
 * previous scan so callers can ask whether a path was already covered by it. The sandbox-only
 * constructor targets the sandbox root, marks the scan as part of sync initialization and starts
 * with an empty permission list, while the other constructor requires a non-null list.
 */
using System.Collections.Generic;
using System.Text;
using SolsaTec.Common;
using SyvoNor.Utils;

namespace SolsaTec.Context {
    internal class DownstreamScanCommand : DownstreamCommand {
        private RenleniaPath listingPath;
        private readonly bool duringSyncInit;
        private readonly IList<PermOnPath> permsWhenLastScan;

        public DownstreamScanCommand(NSSandbox sandbox)
                : base(RenleniaPath.GetRoot(sandbox)) {
            duringSyncInit = true;
            permsWhenLastScan = new List<PermOnPath>();
        }

        public DownstreamScanCommand(RenleniaPath path,
                IList<PermOnPath> permsWhenLastScan)
                : base(path) {
            Preconditions.CheckNotNull(permsWhenLastScan);
            duringSyncInit = false;
            this.permsWhenLastScan = permsWhenLastScan;
        }

        public bool DuringSyncInit {
            get { return duringSyncInit; }
        }

        /// <summary>
        /// Guarded by a lock on the instance so the listing path can be set and read from different
        /// threads.
        /// </summary>
        public RenleniaPath ListingPath {
            get {
                lock (this) {
                    return listingPath;
                }
            }
            set {
                lock (this) {
                    listingPath = value;
                }
            }
        }

        /// <summary>
        /// During sync initialization nothing counts as scanned; otherwise a path counts only if
        /// the permission recorded for it at the last scan is readable.
        /// </summary>
        public bool WasScanned(RenleniaPath path) {
            if (duringSyncInit) {
                return false;
            }
            return SandboxACL.IsPermissionReadable(
                NSSandboxContext.GetPathPerm(path, permsWhenLastScan));
        }

        public override string ToString() {
            StringBuilder permsString = new StringBuilder();
            permsString.Append("[");
            // Each entry is followed by a comma, so a non-empty list renders with a trailing comma
            // before the closing bracket.
            foreach (PermOnPath perm in permsWhenLastScan) {
                permsString.Append(perm.ToString());
                permsString.Append(",");
            }
            permsString.Append("]");
            return string.Format(
                "DownstreamScanCommand [nsPath={0}, ListingPath={1}, " +
                "duringSyncInit={2}, permsWhenLastScan={3}]",
                nsPath, ListingPath, duringSyncInit, permsString.ToString());
        }
    }
}
