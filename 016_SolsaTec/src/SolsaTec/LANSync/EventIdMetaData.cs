/*
 * Defines the JSON bodies of a GET_EVENT_ID exchange: the request carries a sandbox id, and the
 * response carries an event id and a notSyncToDisk flag. Both derive from an empty abstract base
 * so that one header part can hold either body.
 */
using Newtonsoft.Json;

namespace SolsaTec.LANSync
{
    public abstract class EventIdMetaDataEntity
    {
        protected EventIdMetaDataEntity()
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class EventIdRequestMetaData : EventIdMetaDataEntity
    {
        public EventIdRequestMetaData(long sandboxId)
        {
            SandboxId = sandboxId;
        }

        [JsonProperty("sandboxId")]
        public long SandboxId { get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class EventIdResponseMetaData : EventIdMetaDataEntity
    {
        /// <summary>
        /// With no parameterless constructor, Json.NET builds the object through this constructor
        /// and matches the parameter names to the JSON properties.
        /// </summary>
        public EventIdResponseMetaData(long eventId, bool notSyncToDisk)
        {
            EventId = eventId;
            NotSyncToDisk = notSyncToDisk;
        }

        [JsonProperty("eventId")]
        public long EventId { get; }

        [JsonProperty("notSyncToDisk")]
        public bool NotSyncToDisk { get; }

        public override string ToString()
        {
            return string.Format("id: {0} notSyncToDisk: {1}", EventId,
                    NotSyncToDisk);
        }
    }
}
