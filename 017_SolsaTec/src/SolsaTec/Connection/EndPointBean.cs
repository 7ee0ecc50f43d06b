/*
 * JSON-mapped pair of server addresses; with opt-in serialization Newtonsoft.Json reads and writes
 * only the two [JsonProperty] fields, and ToString formats both.
 */
using Downstream;
using Newtonsoft.Json;

namespace SolsaTec.Connection
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EndPointBean
    {
        [JsonProperty]
        public string appServer;
        [JsonProperty]
        public string cometSubServer;

        public EndPointBean()
        {
        }

        public override string ToString()
        {
            return StringPool.GetString(202006) + this.appServer + StringPool.GetString(202055) + this.cometSubServer + StringPool.GetString(51261);
        }
    }
}
