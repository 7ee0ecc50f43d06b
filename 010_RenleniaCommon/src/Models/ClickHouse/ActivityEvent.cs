/*
 * JSON shape of an activity event. It adds a timestamp that is always written, plus BIOS and user
 * name fields that Json.NET omits when null, on top of the base path and process name.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.ClickHouse
{
    public class ActivityEvent : ClickHouseEvent
    {
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("device_bios",
                     DefaultValueHandling =
                     DefaultValueHandling.Ignore)]
        public string DeviceBios { get; set; }

        [JsonProperty("device_username",
                     DefaultValueHandling =
                     DefaultValueHandling.Ignore)]
        public string DeviceUserName { get; set; }
    }
}
