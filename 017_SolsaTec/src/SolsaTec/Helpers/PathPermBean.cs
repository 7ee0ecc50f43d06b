/*
 * Plain data holder for a path with integer permission and caps values; only the three attributed
 * properties take part in JSON conversion.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PathPermBean
    {
        public PathPermBean() { }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("permission")]
        public int Permission { get; set; }

        [JsonProperty("caps")]
        public int Caps { get; set; }
    }
}
