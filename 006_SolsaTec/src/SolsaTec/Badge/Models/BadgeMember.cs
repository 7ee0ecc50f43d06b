/*
 * Models a badge member for Newtonsoft.Json, each property bound to a fixed JSON key with an empty
 * or zero default.
 */
using Newtonsoft.Json;

namespace SolsaTec.Badge.Models
{
    public class BadgeMember
    {
        public BadgeMember() { }

        /// <summary>
        /// Leaves MachineId and StartMills at their defaults, empty and 0.
        /// </summary>
        public BadgeMember(string userName, string nickName, string machineName)
        {
            UserName = userName;
            NickName = nickName;
            MachineName = machineName;
        }

        [JsonProperty("username")]
        public string UserName { get; set; } = string.Empty;

        [JsonProperty("nickname")]
        public string NickName { get; set; } = string.Empty;

        [JsonProperty("machineId")]
        public string MachineId { get; set; } = string.Empty;

        /// <summary>
        /// A null MachineName, such as one passed to the constructor, is left out of serialized
        /// JSON.
        /// </summary>
        [JsonProperty("machineName", NullValueHandling = NullValueHandling.Ignore)]
        public string MachineName { get; set; } = string.Empty;

        [JsonProperty("startMillis")]
        public long StartMills { get; set; }

    }
}
