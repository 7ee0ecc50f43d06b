/*
 * Stores the server-side size and Base64 SHA-256 hash of a file and converts it to and from JSON
 * through JsonUtils. ToJson and FromJson round-trip the two private fields marked JsonProperty.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LocalNSExAttribute
    {
        [JsonProperty]
        private long serverSize;

        [JsonProperty]
        private string serverSHA256HashBase64;

        /// <summary>
        /// Leaves the size at 0 and the hash null.
        /// </summary>
        public LocalNSExAttribute()
        {

        }

        public LocalNSExAttribute(long serverSize, string serverSHA256HashBase64)
        {
            this.serverSize = serverSize;
            this.serverSHA256HashBase64 = serverSHA256HashBase64;
        }

        public long ServerSize => serverSize;

        public string ServerSHA256HashBase64 => serverSHA256HashBase64;

        public string ToJson()
        {
            return JsonUtils.SerializeObject(this);
        }

        public static LocalNSExAttribute FromJson(string js)
        {
            return JsonUtils.DeserializeObject<LocalNSExAttribute>(js);
        }

        public override string ToString()
        {
            // Example: hash "abc" and size 10 give "SHA: abc; Size: 10 Bytes".
            return "SHA: " + this.serverSHA256HashBase64 + "; Size: " + this.serverSize + " Bytes";
        }
    }
}
