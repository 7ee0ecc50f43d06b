/*
 * File leaf node of the JSON tree, adding size and a modification time to the base fields.
 */
using Newtonsoft.Json;

namespace SolsaTec.Visualization {
    public class JFile : JFSObject {
        private long size;
        private string lastModifyTime;

        public JFile() {
            Type = "file";
        }

        /// <summary>
        /// Stored and serialized as a plain string; no date parsing happens.
        /// </summary>
        [JsonProperty("lastModifyTime")]
        public string LastModifyTime {
            get { return lastModifyTime; }
            set { lastModifyTime = value; }
        }

        [JsonProperty("size")]
        public long Size {
            get { return size; }
            set { size = value; }
        }
    }
}
