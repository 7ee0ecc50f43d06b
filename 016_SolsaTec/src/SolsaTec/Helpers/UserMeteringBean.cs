/*
 * Json.NET class for account usage: used and total storage, upload and download rates, paid and
 * team flags, and time left before expiry and rate reset. Each property maps to the key named in
 * its attribute.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UserMeteringBean
    {
        /// <summary>
        /// Json.NET creates the instance through this parameterless constructor, then sets each
        /// property found in the JSON.
        /// </summary>
        public UserMeteringBean() { }

        /// <summary>
        /// A key missing from the JSON leaves 0 or false, so an absent value looks the same as a
        /// real zero.
        /// </summary>
        [JsonProperty("usedStorageSize")]
        public long UsedStorageSize { get; set; }

        [JsonProperty("totalStorageSize")]
        public long TotalStorageSize { get; set; }

        [JsonProperty("freeDownRate")]
        public long FreeDownRate { get; set; }

        [JsonProperty("freeUpRate")]
        public long FreeUpRate { get; set; }

        [JsonProperty("usedUpRate")]
        public long UsedUpRate { get; set; }

        [JsonProperty("usedDownRate")]
        public long UsedDownRate { get; set; }

        [JsonProperty("isPaidUser")]
        public bool IsPaidUser { get; set; }

        [JsonProperty("isInTeam")]
        public bool IsInTeam { get; set; }

        [JsonProperty("accountExpireLeftTime")]
        public long AccountExpireLeftTime { get; set; }

        [JsonProperty("rateResetLeftMills")]
        public long RateResetLeftMills { get; set; }
    }
}
