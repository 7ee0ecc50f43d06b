/*
 * Json.NET reads only the token field from a signup reply.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class UserSignupResponse
    {
        [JsonProperty]
        public string token;
    }
}
