/*
 * Names one host file and its images' relative paths; opt-in serialization limits the JSON to
 * these two attributed properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Renlenia.Common.Models.LightApp
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class BatchImagePathInfo
    {
        [JsonProperty("hostFile")]
        public string HostFilePath { get; set; }

        [JsonProperty("images")]
        public IReadOnlyList<string> ImageRelativePaths { get; set; }
    }
}
