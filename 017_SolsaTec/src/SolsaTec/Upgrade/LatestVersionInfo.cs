/*
 * Deserialized release metadata: a stable and an experimental channel, each with a version string
 * and a download URL, plus an OS label and the experimental rollout percentage.
 */
using Newtonsoft.Json;
using System;

namespace SolsaTec.Upgrade
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LatestVersionInfo
    {
        [JsonProperty("stVer")]
        private string _stVer;

        [JsonProperty("exVer")]
        private string _exVer;

        public LatestVersionInfo()
        {
        }

        [JsonProperty("OS")]
        public string OperationSystem { get; private set; }

        /// <summary>
        /// Parsed again on every read from the raw JSON string, so a missing or malformed value
        /// throws here rather than during deserialization.
        /// </summary>
        public Version StableVersion => new Version(_stVer);

        public Version ExperimentalVersion => new Version(_exVer);

        [JsonProperty("stUrl")]
        public string StableUrl { get; private set; }

        [JsonProperty("exUrl")]
        public string ExperimentalUrl { get; private set; }
        
        [JsonProperty("exPercent")]
        public int ExperimentalPercentage { get; private set; }
    }
}
