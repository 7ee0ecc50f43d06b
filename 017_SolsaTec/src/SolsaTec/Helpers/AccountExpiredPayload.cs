using SolsaTec.Connection;
using SyvoNor.Utils;
using Newtonsoft.Json;

namespace SolsaTec.Helpers;

[JsonObject(MemberSerialization.OptIn)]
public class AccountExpiredPayload
{
    [JsonProperty]
    public string owner;
    [JsonProperty]
    public string nickName;

    /// <summary>
    /// Returns null when the exception has no payload, so callers must check for null.
    /// </summary>
    public static AccountExpiredPayload From(RequestException e)
    {
        if (!string.IsNullOrEmpty(e.Payload))
        {
            return JsonUtils.DeserializeObject<AccountExpiredPayload>(e.Payload);
        }

        return null;
    }
}

/// <summary>
/// Same shape and null rule as AccountExpiredPayload, for storage-full errors.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class StorageExhaustedPayload
{
    [JsonProperty]
    public string owner;
    [JsonProperty]
    public string nickName;

    /// <summary>
    /// Null when the payload is empty; otherwise parsed as JSON.
    /// </summary>
    public static StorageExhaustedPayload From(RequestException e)
    {
        if (!string.IsNullOrEmpty(e.Payload))
        {
            return JsonUtils.DeserializeObject<StorageExhaustedPayload>(e.Payload);
        }

        return null;
    }
}
