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
    }
}
