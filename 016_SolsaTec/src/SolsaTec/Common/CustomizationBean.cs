/*
 * Holds customization settings read from JSON. Only members marked JsonProperty map to JSON keys;
 * DefaultSandboxName and CustomUid are set at runtime and never read from or written to JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using App.Resources;

namespace SolsaTec.Common
{
    /// <summary>
    /// Opt-in serialization skips any member without JsonProperty, even without JsonIgnore.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomizationBean
    {
        /// <summary>
        /// Null or empty means no custom value; the getter then falls back.
        /// </summary>
        private String customUid = null;

        [JsonProperty("serverIp")]
        public String ServerIP { get; set; }

        [JsonProperty("useSSL")]
        public Boolean UseSSL { get; set; }

        [JsonProperty("defaultSyncPath")]
        public String DefaultSyncPath { get; set; }

        [JsonProperty("defaultSyncPathHasVar")]
        public Boolean DefaultSyncPathHasVar { get; set; }

        [JsonProperty("defaultSandboxPath")]
        public String DefaultSandboxPath { get; set; }

        [JsonProperty("defaultSandboxPathHasVar")]
        public Boolean DefaultSandboxPathHasVar { get; set; }

        [JsonProperty("content")]
        public Dictionary<String, String> Content { get; set; }

        [JsonProperty("token")]
        public String Token { get; set; }

        [JsonProperty("userID")]
        public String UserID { get; set; }

        [JsonProperty("userName")]
        public String UserName { get; set; }

        [JsonProperty("doNotSyncToLocal")]
        public Boolean DoNotSyncToLocal { get; set; }

        [JsonIgnore]
        public String DefaultSandboxName { get; set; }

        [JsonIgnore]
        public String CustomUid
        {
            get
            {
                // An empty string counts as unset: after setting "", the getter returns
                // LocalizedResources.EMAIL.
                if (!String.IsNullOrEmpty(this.customUid))
                {
                    return this.customUid;
                }
                return LocalizedResources.EMAIL;
            }
            set
            {
                this.customUid = value;
            }
        }
    }
}
