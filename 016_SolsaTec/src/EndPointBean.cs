/*
 * Holds the app and comet host names as JSON fields. With opt-in serialization, only the two
 * JsonProperty fields are read and written, and ToString wraps each value in quotes.
 */
using System;
using System.Text;
using SyvoNor.Utils;
using Newtonsoft.Json;

namespace
   SolsaTec.Connection {
    [JsonObject(MemberSerialization.OptIn)]
    public class EndPointBean {
        // json-encoded
        [JsonProperty]
        public String appServer;
        [JsonProperty]
        public String cometSubServer;

        public EndPointBean() {}

        public override string ToString() {
            StringBuilder sb = new StringBuilder("");
            sb.Append("\"").Append(appServer).Append("\"");
            sb.Append("\"").Append(cometSubServer).Append("\"");
            return sb.ToString();
        }
    }
}
