using Newtonsoft.Json;

namespace Renlenia.Common.Models.ShellNamespace {
    /// <summary>
    /// The JSON body of the shell extension's requests to the client (013 NsExtPipeClient sends it,
    /// the client's namespace-extension pipe server reads it): the item's path and whichever of the
    /// other fields the command needs; the rest keep their defaults.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DataTransferModel {
        [JsonProperty("fullPath")]
        public string FullPath { get; set; }

        /// <summary>
        /// How to open the file once it is downloaded.
        /// </summary>
        [JsonProperty("openType")]
        public FileOpenType OpenType { get; set; }

        [JsonProperty("pinToDisk")]
        public bool PinToDisk { get; set; }

        [JsonProperty("sndId")]
        public long SandboxId { get; set; }

        [JsonProperty("sndMagic")]
        public long SandboxMagic { get; set; }

        /// <summary>
        /// The server's thumbnail of the file and its type; without one the client previews the
        /// file's own content up to a size limit.
        /// </summary>
        [JsonProperty("thumbnailId")]
        public string ThumbnailId { get; set; }

        [JsonProperty("thumbnailType")]
        public string ThumbnailType { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }
    }
}
