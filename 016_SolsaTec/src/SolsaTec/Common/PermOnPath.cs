/*
 * Pairs a sandbox path with a permission and gives the pair value equality. PermOnPathBean carries
 * the same pair with the path as a string for JSON. The bean-based constructor turns that string
 * back into a path within a given sandbox. Equals and GetHashCode both call the path's overloads
 * with true, so pairs that compare equal also hash alike.
 */
using System;
using System.Collections.Generic;
using SyvoNor.Utils;

namespace SolsaTec.Common
{
    public class PermOnPath
    {
        private RenleniaPath path;

        private SandboxACL.SandboxPermission permission;

        public PermOnPath(RenleniaPath path,
            SandboxACL.SandboxPermission permission)
        {
            // Both values must be present, since ToString, Equals and GetHashCode call members on
            // them without null checks.
            Preconditions.CheckNotNull(path);
            Preconditions.CheckNotNull(permission);
            this.path = path;
            this.permission = permission;
        }

        public PermOnPath(NSSandbox sandbox, PermOnPathBean bean)
            : this(RenleniaPath.FromRenleniaPath(sandbox, bean.Path), bean.Permission)
        {
        }

        public RenleniaPath Path
        {
            get
            {
                return path;
            }
        }

        public SandboxACL.SandboxPermission Permission
        {
            get
            {
                return permission;
            }
        }

        public override string ToString()
        {
            return path.ToString() + ":" + permission.ToString();
        }

        /// <summary>
        /// Compares two lists element by element, so order matters. Lists with the same pairs in a
        /// different order are unequal, and a null list throws on Count.
        /// </summary>
        public static bool Equal(IList<PermOnPath> o1, IList<PermOnPath> o2)
        {
            if (o1.Count != o2.Count)
            {
                return false;
            }
            for (int i = 0; i < o1.Count; i++)
            {
                if (!o1[i].Equals(o2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            PermOnPath other = (PermOnPath)obj;
            if (!path.Equals(other.path, true))
            {
                return false;
            }
            if (other.permission != permission)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Folds the path hash p and the permission hash q as (31 * 23 + p) * 23 + q. For example,
        /// p = 1 and q = 2 give (713 + 1) * 23 + 2 = 16424.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 31;
            hash = hash * 23 + path.GetHashCode(true);
            hash = hash * 23 + permission.GetHashCode();
            return hash;
        }
    }
}
