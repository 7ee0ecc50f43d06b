/*
 * Holds one release record read from JSON. Opt-in serialization fills only the private fields
 * marked JsonProperty, and read-only properties expose them.
 */
using Newtonsoft.Json;
using System;

namespace SolsaTec.Upgrade {
    [JsonObject(MemberSerialization.OptIn)]
    class LatestVersionInfo {
        [JsonProperty]
        private String OS;
        [JsonProperty]
        private int exPercent;
        [JsonProperty]
        private String stVer;
        [JsonProperty]
        private String exVer;
        [JsonProperty]
        private String stUrl;
        [JsonProperty]
        private String exUrl;

        /// <summary>
        /// UpgradeChecker.FindUpgrade compares this case-insensitively with the channel name.
        /// </summary>
        public String OperationSystem {
            get {
                return OS;
            }
        }

        /// <summary>
        /// Parses the string on every read; new Version throws on a null or malformed value such as
        /// "1.x".
        /// </summary>
        public Version StableVersion {
            get {
                return new Version(stVer);
            }
        }

        public Version ExperimentalVersionNumbers {
            get {
                return new Version(exVer);
            }
        }

        public String StUrl {
            get {
                return stUrl;
            }
        }

        public String ExUrl {
            get {
                return exUrl;
            }
        }

        public int UserPercentageInExperimental {
            get {
                return exPercent;
            }
        }

    }
}
