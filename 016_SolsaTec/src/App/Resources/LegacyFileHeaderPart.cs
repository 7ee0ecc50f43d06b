/*
 * Carries a file's hash and size in the payload of a GET_FILE_SUCCESS header and reads them back.
 * SerializeFileMetadata writes the private entity as UTF-8 JSON behind a 4-byte big-endian length
 * prefix. FromBytes checks that prefix against the array length before it parses the JSON.
 * SerializeAsLANSyncHeader wraps the prefixed bytes in a LANSyncHeader and returns the header's
 * encrypted wire form, while Hash and Size read straight from the wrapped entity.
 */
using Newtonsoft.Json;
using SolsaTec.Context;
using SolsaTec.LANSync;
using SyvoNor.Utils;

namespace App.Resources
{
    /// <summary>
    /// File metadata (hash and size) embedded in a GET_FILE_SUCCESS LANSyncHeader's "other bytes" array.
    /// </summary>
    internal class LegacyFileHeaderPart
    {
        private FileMetadataEntity _metadataEntity;

        public LegacyFileHeaderPart(string hash, long size)
            : this(new FileMetadataEntity(hash, size))
        {
        }

        private LegacyFileHeaderPart(FileMetadataEntity metadataEntity)
        {
            _metadataEntity = metadataEntity;
        }

        /// <summary>
        /// Desserialize LegacyFileHeaderPart from otherBytes.
        /// </summary>
        /// <exception cref="LANSyncPeerMisbehavingException">if otherBytes is corrupted</exception>
        public static LegacyFileHeaderPart FromBytes(byte[] otherBytes)
        {
            // Fewer than 4 bytes cannot hold the length prefix, so the payload is rejected before
            // anything is read.
            if (otherBytes.Length < 4)
            {
                throw new LANSyncPeerMisbehavingException(
                        StringTable.DecodeString(48749) + otherBytes.Length);
            }

            int len = BinaryNumberUtils.BigEndianBytesToInt32(otherBytes, 0);
            // The prefix must account for every remaining byte exactly: a 10-byte array passes
            // only with len 6, and both trailing and missing bytes throw.
            if (4 + len != otherBytes.Length)
            {
                throw new LANSyncPeerMisbehavingException(string.Format(
                            "Invalid metadata length. {0}, totalLength: {1}", len,
                            otherBytes.Length));
            }

            // Only the length-checked slice after the prefix is decoded as UTF-8 and parsed as
            // JSON into the entity.
            return new LegacyFileHeaderPart(JsonUtils.DeserializeObject<FileMetadataEntity>(
                        StringUtils.UTF8BytesToString(otherBytes, 4, len)));
        }

        public byte[] SerializeFileMetadata()
        {
            byte[] metadata = StringUtils.StringToUTF8Bytes(
                        JsonUtils.SerializeObject(_metadataEntity));
            // The layout is [4-byte big-endian length][UTF-8 JSON]; for example, 30 bytes of JSON
            // give a 34-byte array whose first four bytes are 00 00 00 1E.
            byte[] serialized = new byte[4 + metadata.Length];
            BinaryNumberUtils.ToBigEndianBytes(metadata.Length).CopyTo(
                        serialized, 0);
            metadata.CopyTo(serialized, 4);
            return serialized;
        }

        /// <summary>
        /// Serialize as a LANSyncHeader.
        /// </summary>
        public byte[] SerializeAsLANSyncHeader(NSSandboxContext sandboxContext,
                byte flags, byte[] aes128IV)
        {
            byte[] otherBytes = SerializeFileMetadata();
            var header = new LANSyncHeader(sandboxContext, aes128IV,
                    LANSyncHeader.MsgCode.GET_FILE_SUCCESS, flags, otherBytes);
            return header.Serialize();
        }

        public string Hash { get { return _metadataEntity.hash; } }

        public long Size { get { return _metadataEntity.size; } }

        /// <summary>
        /// With opt-in serialization, only the two fields marked [JsonProperty] appear in the JSON,
        /// under the names hash and size.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private class FileMetadataEntity
        {
            [JsonProperty]
            public string hash;

            [JsonProperty]
            public long size;

            /// <summary>
            /// The parameterless constructor lets the JSON deserializer create the entity before it
            /// fills the fields.
            /// </summary>
            public FileMetadataEntity()
            {
            }

            public FileMetadataEntity(string hash, long size)
            {
                this.hash = hash;
                this.size = size;
            }
        }
    }
}
