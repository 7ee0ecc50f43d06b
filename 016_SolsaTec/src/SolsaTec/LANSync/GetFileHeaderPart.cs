/*
 * Describes the file a peer asks for in a GET_FILE message: its hash and size, plus an original
 * hash and size. The entity travels as length-prefixed UTF-8 JSON in the header payload.
 * Deserialize validates the 4-byte big-endian prefix and rebuilds the part, and
 * SerializeAsLANSyncHeader wraps Serialize's output in an encrypted header with flags 0.
 * HasDifferentOriginalMetadata reports whether an original pair was sent and differs from the
 * current pair.
 */
using SolsaTec.Context;
using SyvoNor.Utils;
using System;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// GetFileHeaderPart is serialized as json embedded in LANSyncHeader's "other bytes" array.
    /// </summary>
    public class GetFileHeaderPart
    {
        private readonly FileMetadataEntity _metadataEntity;

        public GetFileHeaderPart(string hash, long size, string origHash,
                long origSize)
            : this(new FileMetadataEntity(hash, size, origHash, origSize))
        {
        }

        private GetFileHeaderPart(FileMetadataEntity metadataEntity)
        {
            _metadataEntity = metadataEntity;
        }


        /// <summary>
        /// Desserialize GetFileHeaderPart from otherBytes.
        /// </summary>
        /// <exception cref="LANSyncPeerMisbehavingException">if otherBytes is corrupted</exception>
        public static GetFileHeaderPart Deserialize(byte[] otherBytes)
        {
            int offset = 0;
            // With offset 0, this requires at least 4 bytes for the length prefix before any read.
            if (offset + 4 > otherBytes.Length)
            {
                throw new LANSyncPeerMisbehavingException(string.Format(
                            "Insufficient bytes for metadata length. Total length: {0} Current offset: {1}",
                            otherBytes.Length, offset));
            }

            int len = BinaryNumberUtils.BigEndianBytesToInt32(otherBytes, offset);
            offset += 4;
            // The declared length must end exactly at the last byte; for example, a 20-byte array
            // passes only with len 16.
            if (offset + len != otherBytes.Length)
            {
                throw new LANSyncPeerMisbehavingException(string.Format(
                            "Invalid metadata length. {0}, totalLength: {1}", len,
                            otherBytes.Length));
            }

             // Only the validated slice after the prefix is decoded as UTF-8 and parsed as JSON
             // into the entity.
             return new GetFileHeaderPart(JsonUtils.DeserializeObject<FileMetadataEntity>(StringUtils.UTF8BytesToString(
                        otherBytes, offset, len)));
        }

        public byte[] Serialize()
        {
            byte[] metadata = StringUtils.StringToUTF8Bytes(
                        JsonUtils.SerializeObject(_metadataEntity));
            // Layout: [4-byte big-endian JSON length][UTF-8 JSON]; for example, 50 bytes of JSON
            // give a 54-byte payload.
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
               byte[] aes128IV)
        {
            byte[] otherBytes = Serialize();
            var header = new LANSyncHeader(sandboxContext, aes128IV, 
                    LANSyncHeader.MsgCode.GET_FILE, 0, otherBytes);
            return header.Serialize();
        }


        public string Hash { get { return _metadataEntity.Hash; } }

        public long Size { get { return _metadataEntity.Size; }}

        public bool HasDifferentOriginalMetadata
        {
            get
            {
                // A null or empty original hash counts as no original metadata, so the result is
                // false whatever OrigSize holds.
                if (!String.IsNullOrEmpty(_metadataEntity.OrigHash))
                {
                    // The hash comparison is ordinal and case-sensitive; hash "a" with size 10
                    // against original "a" with size 12 gives true because the sizes differ, and
                    // identical pairs give false.
                    return !_metadataEntity.OrigHash.Equals(_metadataEntity.Hash) 
                        || _metadataEntity.OrigSize != _metadataEntity.Size;
                }
                return false;
            }
        }

        public String OrigHash { get { return _metadataEntity.OrigHash; } }

        public long OrigSize { get { return _metadataEntity.OrigSize; } }
    }
}
