/*
 * Json.NET reads one eventId value; under OptIn only members marked JsonProperty are mapped.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class LatestEventIdResponse
    {
        [JsonProperty]
        public long eventId;
    }
}
