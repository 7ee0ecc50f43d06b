/*
 * Records a group's id, name and permission for JSON, storing the SandboxPermission as its integer
 * value. The Permission property casts that integer in both directions.
 */
using Newtonsoft.Json;

namespace Renlenia.Common {
    [JsonObject(MemberSerialization.OptIn)]
    public class GroupEntity {
        [JsonProperty]
        private int id;
        [JsonProperty]
        private string name;
        /// <summary>
        /// A stored 3 reads back as READ_WRITE. An integer outside the enum still casts without
        /// error.
        /// </summary>
        [JsonProperty]
        private int perm;

        public GroupEntity(int id, string name, SandboxACL.SandboxPermission perm) {
            this.id = id;
            this.name = name;
            this.perm = (int)perm;
        }

        public int Id {
            get { return id; }
        }

        public string Name {
            get { return name; }
        }

        public SandboxACL.SandboxPermission Permission {
            get { return (SandboxACL.SandboxPermission)perm; }
            set { perm = (int)value; }
        }

        /// <summary>
        /// Uses empty rather than null, so ToString keeps returning a string.
        /// </summary>
        public void RemoveUnusedData() {
            name = string.Empty;
        }
        public override string ToString() {
            return name;
        }
    }
}
