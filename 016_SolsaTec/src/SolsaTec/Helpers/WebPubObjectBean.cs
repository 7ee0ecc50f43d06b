/*
 * Json.NET class with id, magic and path; under OptIn each marked field maps to a key of its own
 * name.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WebPubObjectBean
    {
        [JsonProperty]
        public long id;

        [JsonProperty]
        public long magic;

        [JsonProperty]
        public string path;
    }
}
