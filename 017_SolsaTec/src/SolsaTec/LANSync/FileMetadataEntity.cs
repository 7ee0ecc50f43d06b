/*
 * Holds a JSON-mapped record of two hash-and-size pairs, one current and one original, with all
 * four values publicly settable.
 */
using Newtonsoft.Json;

namespace SolsaTec.LANSync
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FileMetadataEntity
    {
        [JsonProperty(@"hash")]
        public string Hash { get; set; }

        [JsonProperty(@"size")]
        public long Size { get; set; }

        [JsonProperty(@"origHash")]
        public string OrigHash { get; set; }

        [JsonProperty(@"origSize")]
        public long OrigSize { get; set; }

        /// <summary>
        /// Because this constructor is private, other code can build an instance only through the
        /// four-argument constructor.
        /// </summary>
        private FileMetadataEntity()
        {
        }

        public FileMetadataEntity(string hash, long size, string origHash, long origSize)
        {
            this.Hash = hash;
            this.Size = size;
            this.OrigHash = origHash;
            this.OrigSize = origSize;
        }
    }
}
