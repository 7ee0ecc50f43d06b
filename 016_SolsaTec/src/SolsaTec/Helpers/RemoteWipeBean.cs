/*
 * Json.NET maps the remoteWipe JSON key to RemoteWipe, which stays false when that key is absent.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RemoteWipeBean
    {
        public RemoteWipeBean() { }

        [JsonProperty("remoteWipe")]
        public bool RemoteWipe { get; set; }
    }
}
