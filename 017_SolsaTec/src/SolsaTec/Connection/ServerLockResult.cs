/*
 * Holds a server result's operation order stamp, read from the "opOrderStamp" key through the
 * private constructor.
 */
using Newtonsoft.Json;


namespace SolsaTec.Connection
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ServerLockResult
    {
        [JsonConstructor]
        private ServerLockResult(long opOrderStamp)
        {
            OperationOrderStamp = opOrderStamp;
        }

        [JsonProperty("opOrderStamp")]
        public long OperationOrderStamp { get; }

        /// <summary>
        /// The doubled braces are escaped literals, so a stamp of 42 prints {OperationOrderStamp:
        /// 42}.
        /// </summary>
        public override string ToString()
        {
            return $"{{OperationOrderStamp: {OperationOrderStamp}}}";
        }
    }
}
