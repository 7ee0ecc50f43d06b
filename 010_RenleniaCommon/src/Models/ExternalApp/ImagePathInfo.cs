/*
 * Opt-in JSON model naming one image by host file path and image name, under the keys hostFilePath
 * and imageName.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.ExternalApp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ImagePathInfo
    {
        [JsonProperty("hostFilePath")]
        public string HostFilePath { get; set; }
        [JsonProperty("imageName")]
        public string ImageName { get; set; }
    }
}
