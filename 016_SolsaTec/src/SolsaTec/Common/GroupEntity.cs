/*
 * Holds one group's id, name and sandbox permission for JSON serialization. The permission is
 * stored as an int and cast to and from the enum by the Permission property and the constructor,
 * so values outside the enum pass through unchanged.
 */
using System;
using Newtonsoft.Json;

namespace SolsaTec.Common
{
    [JsonObject( MemberSerialization.OptIn)]
    public class GroupEntity
    {
        [JsonProperty]
        private int id;
        [JsonProperty]
        private String name;
        [JsonProperty]
        private int perm;  // SandboxACL.SandboxPermission

        public GroupEntity(int id, String name, SandboxACL.SandboxPermission perm)
            {
                this.id = id;
                this.name = name;
                this.perm = (int)perm;
            }

        public int Id { get { return id; } }
        public String Name { get { return name; } }
        public SandboxACL.SandboxPermission Permission
        {
            get {return (SandboxACL.SandboxPermission)perm; }
            set { this.perm =(int)value; }
        }
        
        /// <summary>
        /// Only the name is blanked, so id and permission still serialize, with the name as an
        /// empty string.
        /// </summary>
        public void RemoveUnusedData()
        {
            name = String.Empty;
        }

        public override String ToString()
        {
            return this.name;
        }

    }
}
