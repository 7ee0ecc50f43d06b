/*
 * Json.NET reads only the name field, the sole member marked JsonProperty.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ObjectNameResponse
    {
        [JsonProperty]
        public string name;
    }
}
