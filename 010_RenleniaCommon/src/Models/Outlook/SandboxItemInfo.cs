using Newtonsoft.Json;

namespace Renlenia.Common.Models.Outlook
{
    /// <summary>
    /// Opt-in serialization; the sandbox id and magic from ModelBase are fixed at construction.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class SandboxItemInfo : ModelBase
    {
        public SandboxItemInfo(long sndId, long sndMagic)
        {
            SandboxId = sndId;
            SandboxMagic = sndMagic;
        }
        /// <summary>
        /// The underlying underlying sanbox name (e.g. `/Email/我的分享/我的外链`, `/Email/我的空间`)
        /// </summary>
        [JsonProperty("sandboxName")]
        public string SandboxName { get; set; }

        /// <summary>
        /// This flag marks if the underlying sandbox is a private space.
        /// </summary>
        [JsonProperty("isPrivate")]
        public bool IsPrivate { get; set; }

        /// <summary>
        /// This flag marks if the underlying sandbox (a private space) is a default sandbox.
        /// If this flag is true, it means the sandbox cannot be removed, renamed or shared to others.
        /// </summary>
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
    }
}
