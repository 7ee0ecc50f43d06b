/*
 * Carries a user id and a device id as JSON; opt-in mode serializes only the attributed
 * properties.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.LightApp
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
