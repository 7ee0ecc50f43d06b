/*
 * Json.NET class for client settings: speed limit, SSL and custom-auth choices, maximum file size,
 * and a resource URL with a CRC32 string.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EtpConfBean
    {
        public bool preferNativeEMailClient;
        public long speedLimitInBytesPerSeconds;
        public string defaultSandboxName;
        public bool useSSL;
        public bool useCustomAuth;
        public string customUid;
        public long maxFileSize;
        public string resourceUrl;
        public string resourceCrc32;
    }
}
