/*
 * Directory node of the JSON file tree. Type is set to "dir" and Children starts empty rather than
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaTec.Visualization
{
    public class JDir : JFSObject
    {
        public JDir()
        {
            Children = new List<JFSObject>();
            Type = "dir";
        }

        [JsonProperty("children")]
        public List<JFSObject> Children { get; set; }
    }
}
