/*
 * Opt-in JSON model pairing a host file path with a read-only list of image relative paths, under
 * the keys hostFile and images.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Renlenia.Common.Models.ExternalApp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BatchImagePathInfo
    {
        [JsonProperty("hostFile")]
        public string HostFilePath { get; set; }

        [JsonProperty("images")]
        public IReadOnlyList<string> ImageRelativePaths { get; set; }
    }
}
