/*
 * Describes who may access a sandbox: a permission for signed users, a per-account permission map,
 * account nicknames and a list of groups, all serialized to JSON. Static helpers classify a
 * permission as readable, writable or exclusive by equality checks, and the Private property
 * combines signed, users and groups. RemoveUnusedData empties the nicknames and blanks each
 * group's name, while signed, users and group permissions are kept.
 */
using System;
using System.Collections.Generic;
using log4net;
using SyvoNor.Utils;
using Newtonsoft.Json;
namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SandboxACL
    {
        public enum SandboxPermission
        {
            /// <summary>
            /// READ_WRITE equals READ_ONLY | WRITE_ONLY, but 0x4 and 0x5 are not bit combinations,
            /// so the helpers below compare whole values rather than testing bits.
            /// </summary>
            UNDEFINED = -1, NO_RIGHT = 0x0, READ_ONLY = 0x1, WRITE_ONLY = 0x2, READ_WRITE = 0x3,
            READ_WRITE_EXCLUSIVE = 0x4,
            /// <summary>
            /// Only efficient to individual user. If calling SetSignedPermission(false, PREVIEW_ONLY),
            /// then user has no permission to download the sandbox, this is equal to 
            /// SetSignedPermission(false, NO_RIGHT) and:
            /// SetSharedUserPermission(, PREVIEW_ONLY) == SetSharedUserPermission(, NO_RIGHT)
            /// </summary>
            PREVIEW_ONLY = 0x5
        }

        [JsonProperty]
        public SandboxPermission signed;
        [JsonProperty]
        public Dictionary<String, SandboxPermission> users;
        [JsonProperty] 
        public Dictionary<String, String> userNicks;
        [JsonProperty]
        public List<GroupEntity> groups;

        public static SandboxACL GetDefaultPerm()
        {
            SandboxACL acl = new SandboxACL(SandboxPermission.NO_RIGHT);
            return acl;
        }

        public static bool IsPermissionRW(SandboxPermission permission)
        {
            // Both tests must pass, so only READ_WRITE and READ_WRITE_EXCLUSIVE give true;
            // WRITE_ONLY fails because IsPermissionWritable does not list it.
            return (IsPermissionWritable(permission) && IsPermissionReadable(permission));
        }

        public static bool IsPermissionWritable(SandboxPermission permission)
        {
            return (permission == SandboxPermission.READ_WRITE || permission == SandboxPermission.READ_WRITE_EXCLUSIVE);
        }

        public static bool IsPermissionReadable(SandboxPermission permission)
        {
            return permission == SandboxPermission.READ_WRITE
                || permission == SandboxPermission.READ_ONLY
                || permission == SandboxPermission.READ_WRITE_EXCLUSIVE;
        }

        public static bool IsPrivate(SandboxPermission perm)
        {
            return perm == SandboxPermission.READ_WRITE_EXCLUSIVE;
        }

        /// <summary>
        /// All three collections start empty, so Private, AddUser and RemoveUnusedData can use them
        /// directly after construction.
        /// </summary>
        public SandboxACL(SandboxPermission signed)
        {
            this.signed = signed;
            this.users = new Dictionary<String, SandboxPermission>();
            this.userNicks = new Dictionary<String, String>();
            this.groups = new List<GroupEntity>();
        }

        public bool Private
        {
            get 
            {
                // && binds tighter than ||, so the second case needs NO_RIGHT with no users and no
                // groups; for example NO_RIGHT with one user added gives false.
                return (this.signed == SandboxPermission.READ_WRITE_EXCLUSIVE
                    || this.signed == SandboxPermission.NO_RIGHT && users.Count == 0 && groups.Count == 0);
                    
            }
        }
        public SandboxPermission Signed { get { return signed; } set { this.signed = value; } }
        public Dictionary<String, SandboxPermission> Users { get { return users; } }

        public void AddUser(String account, SandboxPermission permission)
        {
            // The indexer assignment adds a new account or overwrites an existing one's permission
            // without throwing.
            this.users[account] = permission;
        }

        public void SetACLOrThrow(String account, SandboxPermission permission)
        {
            // Reading the entry first throws KeyNotFoundException for an unknown account, so only
            // accounts already present get updated.
            SandboxPermission p = users[account];
            users[account] = permission;
        }

        public void RemoveUser(String account)
        {
            this.users.Remove(account);
        }

        public void RemoveUnusedData()
        {
            // A new empty dictionary replaces the nicknames instead of clearing the shared one.
            this.userNicks = new Dictionary<String, String>();
            foreach (GroupEntity group in groups)
            {
                group.RemoveUnusedData();
            }
        }

        public override string ToString()
        {
            // Concatenating the dictionary yields its type name, not its entries.
            return "SandboxACL [signed=" + signed + ", users=" + users + "]";
        }
    }
}
