/*
 * Identifies a local sync folder by numeric id, magic value and normalized absolute path, and
 * converts to and from JSON. The id and magic together form the SandboxIdentifier, while equality
 * and hashing also include the path, compared without regard to case. Whether the folder is a
 * mirror is decided by MirrorHelper and is not stored here.
 */
using Newtonsoft.Json;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Pri.LongPath;
using System;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NSSandbox
    {
        [JsonProperty]
        private readonly long id;
        [JsonProperty]
        private readonly long magic;
        [JsonProperty]
        private readonly string localAbsPath;

        public NSSandbox(long id, long magic, String localAbsPath)
        {
            // Rejects any path that DirectoryUtils.IsNormalized refuses for the platform
            // separator, so every instance built here holds a normalized path.
            if (!DirectoryUtils.IsNormalized(localAbsPath, Path.DirectorySeparatorChar))
            {
                throw new ArgumentException(localAbsPath + " is not normalized path");
            }
            this.id = id;
            this.magic = magic;
            this.localAbsPath = localAbsPath;
        }

        public long ID
        {
            get
            {
                return this.id;
            }
        }

        public long Magic
        {
            get
            {
                return magic;
            }
        }

        public string LocalAbsPath
        {
            get
            {
                return localAbsPath;
            }
        }

        public SandboxIdentifier Identifier
        {
            get { return new SandboxIdentifier(id, magic); }
        }
        public string Name
        {
            get
            {
                // Returns the last path segment, so the path D:\Work\Sync gives Sync.
                return Path.GetFileName(localAbsPath);
            }
        }

        public bool IsPlaceHolder
        {
            get
            {
                return MirrorHelper.IsMirrorSandbox(this);
            }
        }
        public string ToJson()
        {
            return JsonUtils.SerializeObject(this);
        }

        public static NSSandbox FromJson(String js)
        {
            return JsonUtils.DeserializeObject<NSSandbox>(js);
        }

        public override String ToString()
        {
            return string.Format("Sandbox[abspath={0}, id={1}]", this.localAbsPath, this.id);
        }

#pragma warning disable
        public override bool Equals(object obj)
        {
            // obj is typed object, so this compares references and does not call the overloaded
            // operator.
            if (this == obj) return true;
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            NSSandbox other = (NSSandbox)obj;
            if (!localAbsPath.Equals(other.localAbsPath, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (this.id != other.id) return false;
            if (this.magic != other.magic) return false;

            return true;
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;

            // append lowercase localAbsPath
            for (int i = 0; i < localAbsPath.Length; i++)
            {
                // Lower-casing each character makes C:\Sync and c:\sync hash alike, matching the
                // case-insensitive path test in Equals. The int arithmetic wraps on overflow in
                // the default unchecked context.
                result = prime * result + char.ToLower(localAbsPath[i]);
            }

            // XOR of the high and low 32 bits folds the whole long into an int, so ids that differ
            // only in the high half still change the hash.
            result = prime * result + (int)(this.id ^ (this.id >> 32));
            result = prime * result + (int)(this.magic ^ (this.magic >> 32));

            return result;
        }
#pragma warning restore

        public static bool operator ==(NSSandbox s1, NSSandbox s2)
        {
            // Static object.Equals returns true for two nulls and false for one null; otherwise it
            // calls the override above.
            return Equals(s1, s2);
        }

        public static bool operator !=(NSSandbox s1, NSSandbox s2)
        {
            return !(s1 == s2);
        }
    }
}
