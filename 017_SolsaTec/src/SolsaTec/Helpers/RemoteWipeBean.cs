using SolsaTec.Helpers;
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Opt-in, so only the flag below is bound from the reply.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RemoteWipeBean
    {

        /// <summary>
        /// False when the key is absent from the reply.
        /// </summary>
        [JsonProperty("remoteWipe")]
        public bool RemoteWipe { get; set; }
    }
}
