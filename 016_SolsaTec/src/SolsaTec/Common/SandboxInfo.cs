/*
 * Holds one sandbox's server-side metadata, which Newtonsoft.Json reads into and writes from the
 * private fields, and adds a local sync location on top. The sync location is an NSSandbox built
 * from the sandbox id and magic. Whether it is present, and whether it is a placeholder, decide
 * SyncState, and SyncState in turn drives IsSyncToDisk and the sort order in CompareTo. Clone
 * gives an independent copy of the cipher bytes but shares the other reference fields. The
 * obsolete integer permission is only turned into caps by ConvertPermToCaps and is kept out of
 * serialized output.
 */
using System.Collections.Generic;
using App.Resources;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Newtonsoft.Json;
using System;

namespace SolsaTec.Common {

    /// <summary>
    /// Under OptOut, Newtonsoft.Json serializes public members by default, and the [JsonProperty]
    /// marks bring the private fields into serialization as well.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SandboxInfo : IComparable<SandboxInfo> {
        [JsonProperty]
        private SandboxACL.Caps caps = null;
        /// <summary>
        /// Only ConvertPermToCaps reads this value, and ShouldSerializepermission keeps it out of
        /// output.
        /// </summary>
        [JsonProperty]
        [Obsolete]
        private int permission = 0;
        [JsonProperty]
        private bool exclusiveUser = false;
        [JsonProperty]
        private byte[] lanSyncCipher = null;

        [JsonProperty]
        private string channelId = null;

        [JsonProperty]
        private long sandboxId;
        /// <summary>
        /// The magic is paired with sandboxId to build both SandboxIdentifier and NSSandbox.
        /// </summary>
        [JsonProperty]
        private long magic;
        [JsonProperty]
        private bool isDefault = false;
        [JsonProperty]
        private bool isOwner = false;
        [JsonProperty]
        private string owner = null;
        [JsonProperty]
        private string ownerNick = null;
        [JsonProperty]
        private string name = null;
        [JsonProperty]
        private string desc = null;
        [JsonProperty]
        private long usedSpace = 0L;
        [JsonProperty]
        private bool canSync;
        /// <summary>
        /// 不再同步，但依然可以打开到网盘的连接
        /// 只有当管理员手动取消沙盒的同步并停止使用客户端的情况下，doNotSync属性会被设置为true
        /// 配合isDefault属性，能够保证在客户端登录的时候不会出现默认文件夹重复include的情况
        /// </summary>
        [JsonProperty]
        private bool doNotSync = false;

        /// <summary>
        /// May stay null after deserialization; IspathPermsNull tests it without going through the
        /// PathPerms check.
        /// </summary>
        [JsonProperty]
        private List<CapsOnPathBean> pathPerms = null;

        /// <summary>
        /// A null value means no local sync location is set, which makes SyncState Closed.
        /// </summary>
        [JsonProperty]
        private NSSandbox sandbox = null;

        /// <summary>
        /// Instances come only from deserialization or from Clone, because both constructors are
        /// private.
        /// </summary>
        [JsonConstructor]
        private SandboxInfo() { }

        /// <summary>
        /// The copy is shallow except for the cipher. caps, pathPerms and sandbox are shared
        /// references, so changing the list through either object affects both. permission is not
        /// copied, so the clone holds 0.
        /// </summary>
        private SandboxInfo(SandboxInfo info)
        {
            caps = info.caps;
            exclusiveUser = info.exclusiveUser;
            if (info.lanSyncCipher == null) lanSyncCipher = null;
            else
            {
                // A fresh array keeps later byte changes on either object from showing through in
                // the other.
                var tmp = new byte[info.lanSyncCipher.Length];
                info.lanSyncCipher.CopyTo(tmp, 0);
                this.lanSyncCipher = tmp;
            }
            this.channelId = info.channelId;
            this.sandboxId = info.sandboxId;
            this.magic = info.magic;
            this.isDefault = info.isDefault;
            this.isOwner = info.isOwner;
            this.owner = info.owner;
            this.ownerNick = info.ownerNick;
            this.name = info.name;
            this.desc = info.desc;
            this.canSync = info.canSync;
            this.doNotSync = info.doNotSync;
            this.pathPerms = info.pathPerms;
            this.sandbox = info.sandbox;
            this.usedSpace = info.usedSpace;
        }

        public void SetSyncLocation(string location)
        {
            // Replaces any earlier location and uses the current id and magic.
            this.sandbox = new NSSandbox(this.SandboxId, this.SandboxMagic, location);
        }

        public SandboxSyncState SyncState
        {
            get
            {
                // There are three outcomes: no sandbox gives Closed, a real sandbox gives Opened,
                // and a placeholder gives Syncing.
                if (!IsSyncLocationSet) return SandboxSyncState.Closed;
                else
                {
                    if (!sandbox.IsPlaceHolder) return SandboxSyncState.Opened;
                    else return SandboxSyncState.Syncing;
                }
            }
        }

        public bool IsSyncLocationSet
        {
            get
            {
                return sandbox != null;
            }
        }

        public void ClearSyncLocation()
        {
            this.sandbox = null;
        }

        public string Name
        {
            get
            {
                // Only a default folder falls back to the localized name when its name is null or
                // empty; any other sandbox returns the raw name, which may be null.
                if (isDefault)
                {
                    if (string.IsNullOrEmpty(name)) return LocalizedResources.DEFAULT_SYNC_FOLDER_NAME;
                }
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Desc
        {
            get
            {
                // Callers never receive null from Desc; a missing description reads as an empty
                // string.
                return desc ?? "";
            }
            set
            {
                desc = value;
            }
        }

        public long SandboxId
        {
            get
            {
                return sandboxId;
            }
        }

        public long SandboxMagic
        {
            get
            {
                return magic;
            }
        }

        public SandboxIdentifier ToIdentifier()
        {
            return new SandboxIdentifier(this.SandboxId, this.SandboxMagic);
        }

        public string DisplayOwnerName
        {
            get
            {
                // For a sandbox owned by someone else with ownerNick "Kim" and owner "kim01", the
                // result is "Kim (kim01)"; a null part is concatenated as an empty string.
                if (!isOwner)
                {
                    return ownerNick + " (" + owner + ")";
                }
                return LocalizedResources.YOU;
            }
        }


        public SandboxACL.Caps Caps
        {
            get
            {
                return caps;
            }
        }

        public bool IsPrivate
        {
            get
            {
                return exclusiveUser;
            }
        }

        public bool IsDefaultSyncFolder
        {
            get
            {
                return isDefault;
            }
        }
        public bool IsOwner
        {
            get
            {
                return isOwner;
            }
        }

        public NSSandbox Sandbox
        {
            get
            {
                return sandbox;
            }
            private set
            {
                this.sandbox = value;
            }
        }

        public bool IsSyncToDisk
        {
            get
            {
                // Only Opened counts, so a placeholder that is still Syncing does not count as
                // synced to disk.
                return SyncState == SandboxSyncState.Opened;
            }
        }

        public byte[] LanSyncCipher
        {
            get
            {
                return this.lanSyncCipher;
            }
        }

        public string ChannelId
        {
            get
            {
                return this.channelId;
            }
        }

        public string Owner
        {
            get
            {
                return this.owner;
            }
        }

        public string OwnerNick
        {
            get
            {
                return this.ownerNick;
            }
        }

        public long UsedSpace
        {
            get { return usedSpace; }
        }

        public bool DoNotSync
        {
            get
            {
                return doNotSync;
            }
        }

        public SandboxInfo Clone()
        {
            return new SandboxInfo(this);
        }

        public List<CapsOnPathBean> PathPerms
        {
            // Checked through Preconditions.CheckNotNull, so callers that may face a missing list
            // should test IspathPermsNull first.
            get { return Preconditions.CheckNotNull(pathPerms); }
        }

        [Obsolete]
        public void ConvertPermToCaps()
        {
            // Overwrites any caps that are already present with the value derived from the legacy
            // integer.
            this.caps = SandboxACL.ConvertPermToCaps(this.permission);
        }

        /// <summary>
        /// Never serialize permission as it is an obsolete field
        /// </summary>
        public bool ShouldSerializepermission()
        {
            // Newtonsoft.Json calls ShouldSerialize methods by naming convention before it writes
            // the matching member.
            return false;
        }

        public int CompareTo(SandboxInfo that)
        {
            // The ordering keys are, in turn: the default folder first, then synced-to-disk, then
            // owned, then Name using culture-sensitive string comparison.
            if (this.IsDefaultSyncFolder && !that.IsDefaultSyncFolder) return -1;
            if (!this.IsDefaultSyncFolder && that.IsDefaultSyncFolder) return 1;
            // Closed compared with Syncing differs in state, but neither side IsSyncToDisk, so
            // neither branch returns and the comparison falls through to ownership.
            if (this.SyncState != that.SyncState)
            {
                if (this.IsSyncToDisk) { if (!that.IsSyncToDisk) return -1; }
                if (!this.IsSyncToDisk) { if (that.IsSyncToDisk) return 1; }
            }
            if (this.IsOwner) { if (!that.IsOwner) return -1; }
            if (!this.IsOwner) { if (that.IsOwner) return 1; }
            return this.Name.CompareTo(that.Name);
        }

        public override string ToString()
        {
            // Reads the field directly, so a null pathPerms is printed as "null".
            string pathPermsJson = pathPerms != null ? JsonUtils.SerializeObject(pathPerms) : "null";
            // lanSyncCipher goes through string.Format, so it prints the array's type name rather
            // than its bytes.
            return  "[channelId: " + channelId + ", " +
                    string.Format("desc: {0}, isDefault: {1}, isOwner: {2}, lanSyncCipher: {3}, ", desc, isDefault, isOwner, lanSyncCipher) +
                    string.Format("magic: {0}, name: {1}, owner: {2}, ownerNick: {3}, ", magic, name, owner, ownerNick) +
                    string.Format("sandboxId: {0}, syncState: {1}, ", sandboxId, this.SyncState) +
                    string.Format("sandbox: {0}, userSpace: {1},", sandbox, usedSpace) +
                    "pathPerms: " + pathPermsJson + "]";
        }

        /// <summary>
        /// 标示从服务器收到的SandboxInfo是否独占
        /// </summary>
        public bool ShouldSerializeexclusiveUser()
        {
            // Returning true means exclusiveUser is written on every serialization.
            return true;
        }
        public bool IspathPermsNull()
        {
            // Lets callers test for a missing list without tripping the not-null check in
            // PathPerms.
            return pathPerms == null;
        }

    }

}
