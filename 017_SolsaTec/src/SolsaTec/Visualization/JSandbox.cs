/*
 * A directory node with extra sid and magic fields. Its inherited constructor sets Type to "dir".
 */
using Newtonsoft.Json;

namespace SolsaTec.Visualization
{
    public class JSandbox : JDir
    {
        [JsonProperty("sid")]
        public string Sid { get; set; }

        [JsonProperty("magic")]
        public string Magic { get; set; }
    }
}
