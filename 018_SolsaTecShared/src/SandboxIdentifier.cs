/*
 * Identifies a sandbox by a non-negative id paired with a magic value. Equality is defined over
 * both values, so two identifiers with the same pair compare equal and hash alike. Equals and
 * GetHashCode stay consistent because both use exactly ID and Magic.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace SolsaTec.Shared {
    [JsonObject(MemberSerialization.OptIn)]
    public class SandboxIdentifier {
        [JsonProperty]
        private readonly long id;
        [JsonProperty]
        private readonly long magic;

        public SandboxIdentifier(long id, long magic) {
            // Only id is range-checked; magic may be any value, including a negative one.
            Preconditions.CheckArgument(id >= 0);
            this.id = id;
            this.magic = magic;
        }

        public long ID {
            get { return id; }
        }

        public long Magic {
            get { return magic; }
        }

        public override string ToString() {
            return string.Format("SandboxIdentifier [id={0}, magic={1}]", ID, Magic);
        }

        public override bool Equals(object obj) {
            if (this == obj)
                return true;
            if (obj == null)
                return false;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (GetType() != obj.GetType())
                return false;
            SandboxIdentifier other = (SandboxIdentifier)obj;
            if (ID != other.ID)
                return false;
            if (Magic != other.Magic)
                return false;
            return true;
        }

        public override int GetHashCode() {
            int prime = 31;
            int result = 1;
            // XORs the high 32 bits into the low ones before truncating. For ID 1 and Magic 0 the
            // result is 31*(31*1+1)+0 = 992.
            result = prime * result + (int)(ID ^ ((long)((ulong)ID >> 32)));
            result = prime * result + (int)(Magic ^ ((long)((ulong)Magic >> 32)));
            return result;
        }
    }
}
