/*
 * Pairs a RenleniaPath with a Caps value under value equality, with CapsOnPathBean as its JSON
 * form that holds the path as a string. A pair becomes a bean through path.ToRenleniaPath().
 * Turning a bean back into a pair needs an NSSandbox, which RenleniaPath.FromRenleniaPath uses to
 * rebuild the path.
 */
using System;
using System.Collections.Generic;
using static Renlenia.Common.SandboxACL;
using SyvoNor.Utils;
using Newtonsoft.Json;
using Renlenia.Common.Models;

namespace SolsaTec.Common
{
    [Serializable]
    public class CapsOnPath
    {
        /// <summary>
        /// Both references are null-checked, and the getter-only properties mean neither can be
        /// replaced afterward.
        /// </summary>
        internal CapsOnPath(RenleniaPath path, Caps caps)
        {
            Preconditions.CheckNotNull(path);
            Caps caps2 = Preconditions.CheckNotNull(caps);
            this.Path = path;
            this.Caps = caps;
        }

        public CapsOnPath(NSSandbox sandbox, CapsOnPathBean bean) : this(RenleniaPath.FromRenleniaPath(sandbox, bean.Path), bean.Caps)
        {
        }

        public RenleniaPath Path { get; }

        public Caps Caps { get; }

        public override string ToString()
        {
            return "[path=" + Path + ",caps=" + Caps + "]";
        }

        /// <summary>
        /// Order-sensitive: the same entries in a different order are not equal. Neither list may
        /// be null.
        /// </summary>
        /// <summary>The older callers' name of <see cref="AreEqual"/>.</summary>
        public static bool Equal(IList<CapsOnPath> o1, IList<CapsOnPath> o2)
        {
            return AreEqual(o1, o2);
        }

        /// <summary>
        /// A length mismatch returns false before any element is compared, and two empty lists are
        /// equal.
        /// </summary>
        public static bool AreEqual(IList<CapsOnPath> o1, IList<CapsOnPath> o2)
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
            // Because of the exact-type check, a subclass instance never equals a plain
            // CapsOnPath, even with the same fields.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            CapsOnPath that = (CapsOnPath)obj;
            if (!that.Path.Equals(Path, true))
            {
                return false;
            }
            if (that.Caps != Caps)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 23;
            // Passes true just as Equals does for Path, so pairs that compare equal also hash
            // alike. For example, a path hash of 1 and a caps hash of 2 give (31*23+1)*23+2 =
            // 16424.
            hash = (31 * hash) + Path.GetHashCode(true);
            hash = (23 * hash) + Caps.GetHashCode();
            return hash;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class CapsOnPathBean
    {
        /// <summary>
        /// Newtonsoft.Json calls this private constructor, then sets Path and Caps from the "path"
        /// and "caps" keys.
        /// </summary>
        [JsonConstructor]
        private CapsOnPathBean() { }

        public CapsOnPathBean(CapsOnPath perm) : this(perm.Path, perm.Caps)
        {
        }

        public CapsOnPathBean(RenleniaPath path, Caps caps)
        {
            this.Path = path.ToRenleniaPath();
            this.Caps = caps;
        }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("caps")]
        public Caps Caps { get; set; }
    }
}
