/*
 * Envelope that writes events under an "events" array, each item serialized with its runtime
 * type's properties.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Renlenia.Common.Models.ClickHouse
{
    public class ClickHouseEvents
    {
        [JsonProperty("events")]
        public ICollection<ClickHouseEvent> Events { get; set; }
    }
}
