/*
 * Two JSON payload types share an empty abstract base: a request that carries one sandbox id, and
 * a response that carries an event id and a not-sync-to-disk flag. Both set their values once in
 * the constructor and expose them as get-only properties.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SolsaTec.LANSync
{
    public abstract class EventIdMetaDataEntity
    {
    }

    /// <summary>
    /// With opt-in serialization, only members marked with JsonProperty are written or read, under
    /// the camel-case names given in each attribute.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EventIdRequestMetaData : EventIdMetaDataEntity
    {
        [JsonProperty(@"sandboxId")]
        public long SandboxId { get; }

        public EventIdRequestMetaData(long sandboxId)
        {
            this.SandboxId = sandboxId;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class EventIdResponseMetaData : EventIdMetaDataEntity
    {
        [JsonProperty(@"eventId")]
        public long EventId { get; }

        [JsonProperty(@"notSyncToDisk")]
        public bool NotSyncToDisk { get; }

        public EventIdResponseMetaData(long eventId, bool notSyncToDisk)
        {
            this.EventId = eventId;
            this.NotSyncToDisk = notSyncToDisk;
        }

        public override string ToString()
        {
            return $"EventId: {EventId}, NotSyncToDisk: {NotSyncToDisk}";
        }
    }
}
