/*
 * A queued scan command for a path that either always asks for a scan or decides per path from the
 * capabilities recorded at the last scan. The public two-argument constructor builds the first
 * kind with an empty capability list, and the constructor that takes a list builds the second
 * kind. NeedScan applies that choice, and the clone methods carry both the flag and the list over
 * to the copy.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Properties;
using SolsaTec.Shared;
using SolsaTec.Shared.DAO;
using SyvoNor.RenleniaService;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace SolsaTec.Context
{
    /// <summary>
    /// USN日志工作队列中同步命令的类
    /// </summary>
    public class UpstreamScanCommand : UpstreamCommand
    {
        /// <summary>
        /// True when the command was built without a capability list; NeedScan then answers true
        /// for any path.
        /// </summary>
        private readonly bool dispatchByMarks;
        private readonly IList<CapsOnPath> permsWhenLastScan;

        public UpstreamScanCommand(RenleniaPath path, UpstreamCommandDestination dest)
            : this(path, dest, true, new List<CapsOnPath>())
        {
        }

        public UpstreamScanCommand(RenleniaPath path, UpstreamCommandDestination dest, IList<CapsOnPath> permsWhenLastScan)
            : this(path, dest, false, permsWhenLastScan)
        {
        }

        private UpstreamScanCommand(RenleniaPath path, UpstreamCommandDestination dest, bool dispatchByMarks, IList<CapsOnPath> permsWhenLastScan)
            : base(path, UpstreamCommandType.Scan, dest)
        {
            IList<CapsOnPath> cp = Preconditions.CheckNotNull(permsWhenLastScan);
            this.dispatchByMarks = dispatchByMarks;
            this.permsWhenLastScan = permsWhenLastScan;
        }

        public bool NeedScan(RenleniaPath path)
        {
            if (this.dispatchByMarks)
            {
                return true;
            }
            // Looks up the caps recorded for the path in the saved list; a scan is needed unless
            // they include read-write.
            return !SandboxACL.HasReadWriteCap(NSSandboxContext.GetPathCaps(path, this.permsWhenLastScan));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("permsWhenLastScan=<");
            // Each entry is followed by a comma, so two entries a and b print as <a,b,>.
            foreach (CapsOnPath capsOnPath in this.permsWhenLastScan)
            {
                sb.Append(capsOnPath);                
                StringBuilder capsSb = sb.Append(',');
            }
            StringBuilder stringBuilder = sb.Append('>');
            return String.Format("ScanCommand: nsPath = {0}\t", this.RenleniaPath) +
                    String.Format("type = {0}\t", this.Type) +
                    String.Format("destination = {0}\t", this.Destination) +
                    String.Format("capsWhenScan = {0}", sb);
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is UpstreamScanCommand))
            {
                return false;
            }
            else if (base.Equals(obj))
            {
                UpstreamScanCommand sc = (UpstreamScanCommand)obj;
                // The dispatch flag is not compared, so a by-marks scan equals a caps-based scan
                // that has an empty list and the same base fields.
                return CapsOnPath.Equal(this.permsWhenLastScan, sc.permsWhenLastScan);
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            foreach (CapsOnPath cop in this.permsWhenLastScan)
            {
                // Caps are folded in list order, so the hash depends on the order of the list as
                // well as its contents.
                hashCode = hashCode * 31 + cop.GetHashCode();
            }
            return hashCode;
        }

        public override UpstreamCommand CloneWithNewPath(RenleniaPath newPath)
        {
            // The copy shares the same list object rather than a copy of it.
            return new UpstreamScanCommand(newPath, this.Destination, this.dispatchByMarks, this.permsWhenLastScan);
        }

        public override UpstreamCommand CloneWithNewDest(UpstreamCommandDestination dest)
        {
            return new UpstreamScanCommand(this.RenleniaPath, dest, this.dispatchByMarks, this.permsWhenLastScan);
        }

    }
}
