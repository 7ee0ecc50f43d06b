using Newtonsoft.Json;

namespace Renlenia.Common.Models.ShellNamespace {
    /// <summary>
    /// The client's answer to the shell extension's "user root path" request: the folder holding
    /// the signed-in user's data, the active user's suffix of the sync-folder names, and whether
    /// the user's mirror sits directly under the root (013 NsExtContext builds its paths from them).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UserDataPathModel {
        [JsonProperty("rootPath")]
        public string RootPath { get; set; }

        [JsonProperty("pathSuffix")]
        public string PathSuffix { get; set; }

        [JsonProperty("useNewMirrorName")]
        public bool UseNewMirrorName { get; set; }
    }
}
