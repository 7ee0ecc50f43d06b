using SolsaTec.Helpers;
using Newtonsoft.Json;
using System;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class NsLinkModel
    {
        /// <summary>
        /// Get-only properties are filled through this constructor.
        /// </summary>
        public NsLinkModel(long sndId, String nsPath)
        {
            SndId = sndId;
            NsPath = nsPath;
        }

        /// <summary>
        /// Gets the identifier of which sandbox the NskeyPath is under
        /// </summary>
        [JsonProperty("sndId")]
        public long SndId { get; }

        /// <summary>
        /// Gets the complete path.
        /// </summary>
        [JsonProperty("path")]
        public string NsPath { get; }

        /// <summary>
        /// Sandbox ID zero counts as valid; only negative IDs and empty paths fail.
        /// </summary>
        public bool IsValid()
        {
            return SndId >= 0 && !String.IsNullOrEmpty(NsPath);
        }

        public override String ToString()
        {
            // Doubled braces print literal braces: sandbox 7 and path "/a" give "NsKey {7 : /a}".
            return string.Format("NsKey {{{0} : {1}}}", SndId, NsPath ?? "");
        }
    }
}
