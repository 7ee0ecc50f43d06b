using System;
using Newtonsoft.Json;
using Renlenia.Common;

namespace SolsaTec.Commands
{
    /// <summary>
    /// A downstream object bean that also carries "timestamp", the object's modification time in
    /// Unix seconds. The client's commands read and write that field, but the shared
    /// Renlenia.Common.DownstreamObjectEntityBean (018) has no such member, so the client
    /// deserializes into this subclass wherever it builds commands from server replies and reads
    /// the value through <see cref="TimestampOf"/> (zero for a plain bean).
    /// </summary>
    public class TimestampedObjectEntityBean : DownstreamObjectEntityBean
    {
        [JsonProperty]
        public long timestamp;

        /// <summary>The bean's timestamp, or zero when it was read as a plain bean.</summary>
        public static long TimestampOf(DownstreamObjectEntityBean bean)
        {
            TimestampedObjectEntityBean timed = bean as TimestampedObjectEntityBean;
            return timed != null ? timed.timestamp : 0L;
        }

        /// <summary>
        /// Reads a member declared as the plain bean into this subclass, so a stored bean keeps
        /// its timestamp (writing already includes it: the runtime type is written).
        /// </summary>
        public class Converter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return typeof(DownstreamObjectEntityBean).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                Type target = objectType.IsAssignableFrom(typeof(TimestampedObjectEntityBean))
                    ? typeof(TimestampedObjectEntityBean)
                    : objectType;
                object bean = Activator.CreateInstance(target);
                serializer.Populate(reader, bean);
                return bean;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
