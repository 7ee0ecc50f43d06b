/*
 * Holds customization settings read from JSON; with opt-in serialization only members marked
 * JsonProperty map to the JSON names shown, and the two JsonIgnore members are set at runtime
 * instead.
 */
using System.Collections.Generic;
using Downstream;
using Newtonsoft.Json;

namespace SolsaTec.Common {
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomizationBean {
        [JsonProperty("serverIp")]
        public string ServerIP { get; set; }

        [JsonProperty("useSSL")]
        public bool UseSSL { get; set; }

        [JsonProperty("defaultSyncPath")]
        public string DefaultSyncPath { get; set; }

        [JsonProperty("defaultSyncPathHasVar")]
        public bool DefaultSyncPathHasVar { get; set; }

        [JsonProperty("defaultSandboxPath")]
        public string DefaultSandboxPath { get; set; }

        [JsonProperty("defaultSandboxPathHasVar")]
        public bool DefaultSandboxPathHasVar { get; set; }

        /// <summary>
        /// Maps resource names to image file names relative to the customization directory, as
        /// NetworkConfigurator reads it; null when the JSON has no content object.
        /// </summary>
        [JsonProperty("content")]
        public Dictionary<string, string> Content { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("userID")]
        public string UserID { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("doNotSyncToLocal")]
        public bool DoNotSyncToLocal { get; set; }

        [JsonIgnore]
        public string DefaultSandboxName { get; set; }

        string customUid;

        [JsonIgnore]
        public string CustomUid {
            get {
                // Null and empty both count as unset, so the getter returns StringResources.EMAIL
                // in either case.
                if (!string.IsNullOrEmpty(customUid)) {
                    return customUid;
                }
                return StringResources.EMAIL;
            }
            set {
                customUid = value;
            }
        }
    }
}
