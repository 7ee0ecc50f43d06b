/*
 * Base node of a JSON file tree; Name and Type are serialized, while NsPath and Parent stay in
 * memory only.
 */
using Newtonsoft.Json;

namespace SolsaTec.Visualization {
    public class JFSObject {
        private string name;
        private string type;

        private string nsPath;
        private JDir parent;

        [JsonProperty("name")]
        public string Name {
            get { return name; }
            set { name = value; }
        }

        // path on renlenia
        [JsonIgnore]
        public string NsPath {
            get { return nsPath; }
            set { nsPath = value; }
        }

        /// <summary>
        /// Left out of JSON because a parent serializing its Children would otherwise loop back
        /// through this reference.
        /// </summary>
        [JsonIgnore]
        public JDir Parent {
            get { return parent; }
            set { parent = value; }
        }

        [JsonProperty("type")]
        public string Type {
            get { return type; }
            set { type = value; }
        }
    }
}
