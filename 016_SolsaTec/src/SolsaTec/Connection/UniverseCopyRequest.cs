/*
 * JSON request naming the source sandbox id, srcSandboxMagic, source path, source version and
 * destination path. Every field is serialized, and unset fields stay 0 or null.
 */
namespace SolsaTec.Connection
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptOut)]
    internal class UniverseCopyRequest
    {
        [JsonProperty]
        public long srcSandboxId = 0;

        [JsonProperty]
        public long srcSandboxMagic = 0;

        [JsonProperty]
        public string srcPath = null;

        [JsonProperty]
        public string destPath = null;

        [JsonProperty]
        public long srcVersion = 0;
    }
}
