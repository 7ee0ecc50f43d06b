using SolsaTec.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using Renlenia.Common;

namespace SolsaTec.Helpers
{

    /// <summary>
    /// Pairs an access setting with a path inside the sync folder.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class NSPathAclBean
    {
        [JsonProperty("acl")]
        public SandboxACL Acl { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class SyncFolderDetailBean
    {
        [JsonProperty("isPhotoBucket")]
        public bool IsPhotoBucket { get; set; }

        /// <summary>
        /// Null, not empty, when the reply has no "pathAcls" key.
        /// </summary>
        [JsonProperty("pathAcls")]
        public List<NSPathAclBean> PathAcl { get; set; }
        /// <summary>
        /// 同步文件夹的说明
        /// </summary>
        [JsonProperty("desc")]
        public string Desc { get; set; }
        [JsonProperty("acl")]
        public SandboxACL Acl { get; set; }
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
        [JsonProperty("exclusive")]
        public bool Exclusive { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// 同步文件夹目标的所有者
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; set; }
        /// <summary>
        /// 同步文件夹目标所有者是否为当前用户
        /// </summary>
        [JsonProperty("isOwner")]
        public bool IsOwner { get; set; }
        [JsonProperty("usedStorage")]
        public long UsedStorage { get; set; }
        /// <summary>
        /// Kept as a raw integer; no mapping to named values is applied here.
        /// </summary>
        [JsonProperty("permission")]
        public int Permission { get; set; }
        /// <summary>
        /// Defaults to false when missing, so an omitted key means the folder is synced.
        /// </summary>
        [JsonProperty("doNotSync")]
        public bool DoNotSync { get; set; }

        [JsonProperty("ownerNickName")]
        public string OwnerNickName { get; set; }
    }
}
