using SolsaTec.Helpers;
using Newtonsoft.Json;
namespace SolsaTec.Helpers;

/// <summary>
/// Opt-in: only members marked with JsonProperty are read or written; other members keep their
/// defaults when a key is absent.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class UserMeteringBean
{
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

    /// <summary>
    /// Remaining time until expiry; zero when the reply omits the key.
    /// </summary>
    [JsonProperty("accountExpireLeftTime")]
    public long AccountExpireLeftTime { get; set; }

    [JsonProperty("rateResetLeftMills")]
    public long RateResetLeftMills { get; set; }
}
