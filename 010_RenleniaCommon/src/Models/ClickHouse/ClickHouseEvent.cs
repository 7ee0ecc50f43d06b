/*
 * Base JSON event carrying a path and a process name. With DefaultValueHandling.Ignore, either one
 * is left out of the output when it is null.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.ClickHouse
{
    public class ClickHouseEvent
    {
        [JsonProperty("path",
                     DefaultValueHandling =
                     DefaultValueHandling.Ignore)]
        public string RenleniaPath { get; set; }

        [JsonProperty("processName",
                     DefaultValueHandling =
                     DefaultValueHandling.Ignore)]
        public string ProcessName { get; set; }
    }
}
