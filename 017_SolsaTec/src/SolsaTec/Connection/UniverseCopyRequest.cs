/*
 * JSON request naming a copy's source sandbox id, magic, path and version, plus the destination
 * path; unnamed [JsonProperty] attributes make each field's name its key.
 */
using Renlenia.Common.Models;
using static Renlenia.Common.SandboxACL;
using Newtonsoft.Json;

namespace SolsaTec.Connection
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class UniverseCopyRequest
    {
        [JsonProperty]
        public long srcSandboxId;
        [JsonProperty]
        public long srcSandboxMagic = 0;
        [JsonProperty]
        public string srcPath = null;
        [JsonProperty]
        public string destPath = null;
        [JsonProperty]
        public long srcVersion;
    }
}
