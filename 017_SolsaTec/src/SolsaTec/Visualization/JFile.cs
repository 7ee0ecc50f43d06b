/*
 * File leaf of the JSON tree, typed "file", carrying a size and a last-modified text.
 */
using Newtonsoft.Json;

namespace SolsaTec.Visualization
{
    public class JFile : JFSObject
    {
        public JFile()
        {
            Type = "file";
        }

        [JsonProperty("lastModifyTime")]
        public string LastModifyTime { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
