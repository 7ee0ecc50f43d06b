/*
 * Pairs a sandbox path with a set of capabilities and gives the pair value equality: paths compare
 * without regard to case, and the capabilities must match exactly. Instances are built from a
 * CapsOnPathBean, whose string path is resolved against a sandbox. Lists of them can be compared
 * element by element, in order.
 */
namespace SolsaTec.Common
{
    using SyvoNor.Utils;
    using System;
    using NCPath;
    using SolsaTec.Shared;
    using System.Collections.Generic;

    public class CapsOnPath
    {
        private readonly RenleniaPath mPath;
        private readonly SandboxACL.Caps mCaps;

        private CapsOnPath(RenleniaPath path, SandboxACL.Caps caps)
        {
            RenleniaPath _path = Preconditions.CheckNotNull(path);
            SandboxACL.Caps _mode = Preconditions.CheckNotNull(caps);
            mPath = path;
            mCaps = caps;
        }

        /// <summary>
        /// Turns the bean's string path into a RenleniaPath inside the given sandbox.
        /// </summary>
        public CapsOnPath(NSSandbox sandbox, CapsOnPathBean bean) : this(RenleniaPath.FromRenleniaPath(sandbox, bean.Path), bean.Caps) { }

        public RenleniaPath Path
        {
            get { return mPath; }
        }

        public SandboxACL.Caps Caps
        {
            get { return mCaps; }
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}", Path, Caps);
        }

        /// <summary>
        /// Order matters, so two lists holding the same entries in a different order are not equal.
        /// Lists of different length return false before any element is compared.
        /// </summary>
        public static bool Equal(IList<CapsOnPath> o1, IList<CapsOnPath> o2)
        {
            if (o1.Count != o2.Count) return false;
            for (var i = 0; i < o1.Count; i++) if (!o1[i].Equals(o2[i])) return false;
            return true;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            CapsOnPath other = (CapsOnPath)obj;
            // Case is ignored for paths, so "A/b" and "a/B" with the same caps are equal.
            if (!this.Path.Equals(other.Path, ignoreCase: true)) return false;
            if (other.Caps != this.Caps) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Mixes the case-insensitive path hash with the caps hash, so any two objects that
            // Equals treats as equal get the same hash.
            int result = 23;
            result = 31 * result + this.Path.GetHashCode(ignoreCase: true);
            result = 23 * result + this.Caps.GetHashCode();
            return result;
        }
    }
}
