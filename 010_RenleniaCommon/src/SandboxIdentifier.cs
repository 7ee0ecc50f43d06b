/*
 * Identifies a sandbox by a non-negative id paired with a magic value. Two identifiers are equal
 * only when both values match. The hash folds each 64-bit value into 32 bits, so equal identifiers
 * hash alike. Json.NET writes the two private fields directly.
 */
using System;
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace Renlenia.Common {
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SandboxIdentifier: IEquatable<SandboxIdentifier> {
        [JsonProperty] private readonly long id;
        [JsonProperty] private readonly long magic;

        public SandboxIdentifier(long id, long magic) {
            // Negative ids are rejected; magic accepts any value.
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
            return string.Format("ID: {0} MT: {1}", ID, Magic);
        }

        public override bool Equals(object obj) {
            return Equals(obj as SandboxIdentifier);
        }

        public bool Equals(SandboxIdentifier other) {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return id == other.id && magic == other.magic;
        }

        public override int GetHashCode() {
            var hashCode = 1;
            // XORs the high half into the low half before truncating, e.g. ID = 1 << 32 yields int
            // 1.
            hashCode = 31 * hashCode + (int) (ID ^ (ID >> 32));
            hashCode = 31 * hashCode + (int) (Magic ^ (Magic >> 32));
            return hashCode;
        }
    }
}
