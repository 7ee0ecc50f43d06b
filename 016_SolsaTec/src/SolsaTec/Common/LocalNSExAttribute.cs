/*
 * Carries the size and Base64-encoded SHA-256 hash that the server reports for an object, and
 * converts them to and from JSON. Only the two private fields are serialized, and the
 * parameterless constructor leaves the size at 0 and the hash null.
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

        public LocalNSExAttribute()
        {
        }
        public LocalNSExAttribute(long serverSize, string serverSHA256HashBase64)
        {
            this.serverSize = serverSize;
            this.serverSHA256HashBase64 = serverSHA256HashBase64;
        }

        public long ServerSize
        {
            get
            {
                return this.serverSize;
            }
        }

        public string ServerSHA256HashBase64
        {
            get
            {
                return this.serverSHA256HashBase64;
            }
        }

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
            // For size 10 and hash "abc" this gives "SHA256Hash=abc serverSize=10"; with a null
            // hash nothing follows the equals sign.
            return "SHA256Hash=" + this.serverSHA256HashBase64 + " serverSize=" + this.serverSize.ToString() + "";
        }
    }
}
