/*
 * Request carrying a namespace path plus the sandbox id and magic from ModelBase. NsPath is
 * get-only and is set once in the constructor.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.Outlook
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NsItemRequest : ModelBase
    {
        public NsItemRequest(long sndId, long sndMagic, string nsPath)
        {
            this.NsPath = nsPath;
            this.SandboxId = sndId;
            this.SandboxMagic = sndMagic;
        }

        [JsonProperty("nsPath")]
        public string NsPath { get; }
    }
}
