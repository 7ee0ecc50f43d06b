/*
 * Carries one object's record as a mutable JSON shape: its id, path bytes, type, version, size,
 * hash, flags and table id. The nested ExAttribute and AuxInfoBean blocks serialize under their
 * own opt-in rules.
 */
using Newtonsoft.Json;

namespace Renlenia.Common {
    [JsonObject(MemberSerialization.OptIn)]
    public class DownstreamObjectEntityBean {
        [JsonProperty]
        public long id;

        /// <summary>
        /// Json.NET writes a byte array as a Base64 string.
        /// </summary>
        [JsonProperty]
        public byte[] path;

        [JsonProperty]
        public string objectType;

        [JsonProperty]
        public long version;

        [JsonProperty]
        public long size;

        [JsonProperty]
        public string hash;

        [JsonProperty]
        public bool deleted;

        [JsonProperty]
        public bool compressible;

        [JsonProperty]
        public string srcMachineName;

        [JsonProperty]
        public ExAttribute exAttr;

        [JsonProperty]
        public AuxInfoBean auxInfo;

        [JsonProperty]
        public string tblId;

        [JsonProperty]
        public bool image;
    }
}
