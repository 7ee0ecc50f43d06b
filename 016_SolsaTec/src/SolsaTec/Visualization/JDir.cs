/*
 * Directory node for JSON output, holding child nodes that nest into a tree.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Visualization {
    public class JDir : JFSObject {
        private List<JFSObject> children;

        public JDir() {
            // Starts empty, so Children serializes as [] unless reassigned.
            Children = new List<JFSObject>();
            Type = "dir";
        }
        
        [JsonProperty("children")]
        public List<JFSObject> Children {
            get { return children; }
            set { children = value; }
        }
    }
}
