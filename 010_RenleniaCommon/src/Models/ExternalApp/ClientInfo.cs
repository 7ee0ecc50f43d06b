/*
 * Opt-in JSON model carrying a user id and a device unique id. Any unannotated member added later
 * would be skipped.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.ExternalApp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ClientInfo
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }
        [JsonProperty("deviceUniqueId")]
        public string DeviceUniqueId { get; set; }
    }
}
