/*
 * Directory node tagged with sid and magic values, serialized alongside the inherited children
 * list.
 */
using Newtonsoft.Json;

namespace SolsaTec.Visualization {
    public class JSandbox : JDir {
        private string sid;
        private string magic;

        /// <summary>
        /// JDir's constructor still runs, so Type is "dir" and Children starts empty.
        /// </summary>
        public JSandbox() { }

        [JsonProperty("sid")]
        public string Sid {
            get { return sid; }
            set { sid = value; }
        }

        [JsonProperty("magic")]
        public string Magic {
            get { return magic; }
            set { magic = value; }
        }
    }
}
