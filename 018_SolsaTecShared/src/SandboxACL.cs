using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace Renlenia.Common {
    /// <summary>
    /// Share permissions: signed applies to all signed-in users, with per-user entries and group
    /// entries on top.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SandboxACL {
        [JsonProperty]
        public SandboxPermission signed;
        [JsonProperty]
        public Dictionary<string, SandboxPermission> users;
        [JsonProperty]
        public Dictionary<string, string> userNicks;
        [JsonProperty]
        public List<GroupEntity> groups;

        public SandboxACL(SandboxPermission signed) {
            this.signed = signed;
            users = new Dictionary<string, SandboxPermission>();
            userNicks = new Dictionary<string, string>();
            groups = new List<GroupEntity>();
        }
        /// <summary>
        /// The numeric values index PERM_TO_CAPS, so reordering or inserting a member breaks that
        /// mapping.
        /// </summary>
        public enum SandboxPermission {
            UNDEFINED = -1,
            NO_RIGHT = 0,
            READ_ONLY = 1,
            WRITE_ONLY = 2,
            READ_WRITE = 3,
            MANAGE = 4,
            PREVIEW_ONLY = 5,
            /// <summary>
            /// The older client's name of value 4: read and write, exclusive to the owner.
            /// </summary>
            READ_WRITE_EXCLUSIVE = MANAGE,
            /// <summary>
            /// Signed-in users get nothing, so only the creator can reach the folder (as GetDefaultPerm).
            /// </summary>
            AccessibleByMe = NO_RIGHT,
            /// <summary>
            /// The older sharing dialog's names (016 SyncFolderACLControl): OWNER is a member or
            /// group with the manage right, shown as manager; BEFORE_SIGNED is the signed level of a
            /// folder shared with invitees only, which signed-in users cannot reach.
            /// </summary>
            OWNER = MANAGE,
            BEFORE_SIGNED = NO_RIGHT,
        }
        [Flags]
        public enum Caps {
            NoRight = 0,
            Preview = 0x01,
            Read = 0x02,
            Write = 0x04,
            Manage = 0x08,
            /// <summary>
            /// The caps each sharing level gives (PERM_TO_CAPS), under the names the new-sync-folder
            /// list shows them by (016 Wpf NewSyncFolderItem).
            /// </summary>
            PREVIEW_ONLY = Preview,
            READ_ONLY = Read | Preview,
            WRITE_ONLY = Write,
            READ_WRITE_PRIVATE = Read | Write | Preview,
            MANAGER = Read | Write | Manage | Preview,
        }
        /// <summary>
        /// Indexed by SandboxPermission value 0 to 5; for example MANAGE (4) gives Read, Write,
        /// Manage and Preview, and PREVIEW_ONLY (5) gives only Preview.
        /// </summary>
        private static readonly Caps[] PERM_TO_CAPS = new Caps[] {
            Caps.NoRight,
            Caps.Read | Caps.Preview,
            Caps.Write,
            Caps.Read | Caps.Write | Caps.Preview,
            Caps.Read | Caps.Write | Caps.Manage | Caps.Preview,
            Caps.Preview,
        };

        [Obsolete]
        public static Caps ConvertPermToCaps(int perm) {
            // Negatives, including UNDEFINED, are rejected here; values above 5 pass and make the
            // array index throw IndexOutOfRangeException.
            if (perm < 0) {
                throw new NotSupportedException("unimplemented sandbox caps: " + perm);
            }
            return PERM_TO_CAPS[perm];
        }


        public static SandboxACL GetDefaultPerm() {
            return new SandboxACL(SandboxPermission.NO_RIGHT);
        }

        /// <summary>
        /// The older client's permission checks: readable and writable are READ_ONLY/READ_WRITE and
        /// READ_WRITE with value 4; WRITE_ONLY alone counts as neither.
        /// </summary>
        public static bool IsPermissionRW(SandboxPermission permission) {
            return IsPermissionWritable(permission) && IsPermissionReadable(permission);
        }

        public static bool IsPermissionWritable(SandboxPermission permission) {
            return permission == SandboxPermission.READ_WRITE || permission == SandboxPermission.READ_WRITE_EXCLUSIVE;
        }

        public static bool IsPermissionReadable(SandboxPermission permission) {
            return permission == SandboxPermission.READ_WRITE
                || permission == SandboxPermission.READ_ONLY
                || permission == SandboxPermission.READ_WRITE_EXCLUSIVE;
        }

        public static bool HasReadWriteCap(Caps caps) {
            return HasReadCap(caps) && HasWriteCap(caps);

        }

        /// <summary>
        /// Read-only means read without write, so a caps value with Read plus Manage and no Write
        /// counts as read-only.
        /// </summary>
        public static bool IsReadOnlyCap(Caps caps) {
            return HasReadCap(caps) && !HasWriteCap(caps);
        }

        public static bool HasReadCap(Caps caps) {
            return (caps & Caps.Read) > 0;
        }

        public static bool HasWriteCap(Caps caps) {
            return (caps & Caps.Write) > 0;
        }

        public static bool HasPreviewCap(Caps caps) {
            return (caps & Caps.Preview) > 0;
        }

        public static bool HasManageCap(Caps caps) {
            return (caps & Caps.Manage) > 0;
        }

        /// <summary>
        /// Private only when signed users have no right and there are no user or group entries;
        /// userNicks is not considered.
        /// </summary>
        public bool IsPrivate {
            get {
                return signed == SandboxPermission.NO_RIGHT
                    && users.Count == 0 &&
                    groups.Count == 0;
            }
        }
        public SandboxPermission Signed {
            get { return signed; }
            set { signed = value; }
        }
        public Dictionary<string, SandboxPermission> Users {
            get { return users; }
        }

        /// <summary>
        /// Adds or overwrites; an existing entry is replaced without error.
        /// </summary>
        public void AddUser(string account, SandboxPermission permission) {
            users[account] = permission;
        }

        /// <summary>
        /// The indexer read throws KeyNotFoundException when the account has no entry, so only
        /// existing entries are changed.
        /// </summary>
        public void SetACLOrThrow(string account, SandboxPermission permission) {
            SandboxPermission old = users[account];
            users[account] = permission;
        }

        public void RemoveUser(string account) {
            users.Remove(account);
        }

        /// <summary>
        /// Drops nicknames and group names while keeping the permissions themselves.
        /// </summary>
        public void RemoveUnusedData() {
            userNicks = new Dictionary<string, string>();
            foreach (var grp in groups) {
                grp.RemoveUnusedData();
            }
        }
        public override string ToString() {
            // Users prints as the dictionary type name, not its entries.
            return string.Format("SandboxACL [signed={0}, users={1}]", signed, users);
        }
    }
}
