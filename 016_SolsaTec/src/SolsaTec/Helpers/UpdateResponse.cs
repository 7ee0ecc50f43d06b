/*
 * Json.NET reads one long version value; under OptIn only members marked JsonProperty are mapped.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class UpdateResponse
    {
        [JsonProperty]
        public long version;
    }
}
