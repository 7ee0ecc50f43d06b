/*
 * The process id and upstream-handled flag are JsonIgnore'd, so only the base path and process
 * name reach JSON. DeletionDeviceInfo separately carries the device user name and host name.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.ClickHouse
{
    public class DeletionEvent : ClickHouseEvent
    {
        [JsonIgnore]
        public int ProcessId { get; set; }

        [JsonIgnore]
        public bool IsUpstreamHandled { get; set; }
    }

    public class DeletionDeviceInfo
    {
        [JsonProperty("deviceUsername")]
        public string UserName { get; set; }

        [JsonProperty("deviceHostname")]
        public string HostName { get; set; }
    }
}
