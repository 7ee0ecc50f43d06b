using Newtonsoft.Json;

namespace Renlenia.Common.Models
{
    /// <summary>
    /// Base of the pipe models that name a sandbox: its id and magic travel as "sndId" and
    /// "sndMagic", the names the models' constructors take.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ModelBase
    {
        [JsonProperty("sndId")]
        public long SandboxId { get; protected set; }

        [JsonProperty("sndMagic")]
        public long SandboxMagic { get; protected set; }
    }
}
