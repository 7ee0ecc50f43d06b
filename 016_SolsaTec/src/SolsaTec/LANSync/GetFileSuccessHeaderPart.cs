/*
 * Carries a file's hash and size in the extra bytes of a GET_FILE_SUCCESS LAN sync message.
 * Serialize writes a 4-byte big-endian length followed by the UTF-8 JSON of the metadata, and
 * Deserialize checks that exact layout before parsing it back. SerializeAsLANSyncHeader wraps
 * those bytes in a LANSyncHeader for sending.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SyvoNor.Utils;
using SolsaTec.Context;
namespace SolsaTec.LANSync
{
    class GetFileSuccessHeaderPart
    {
        #region Serialization
        /*
         * byte[0~3]: length of following json metadata string in bytes (4 bytes, big endian format)
         * byte[4~4+length-1]: json metadata string (in utf-8)
         */
        [JsonObject(MemberSerialization.OptIn)]
        private class FileMetadataEntity
        {
            [JsonProperty]
            public String hash;
            [JsonProperty]
            public long size;

            /// <summary>
            /// Parameterless constructor available to the JSON deserializer.
            /// </summary>
            public FileMetadataEntity() { }

            public FileMetadataEntity(String hash, long size)
            {
                this.hash = hash;
                this.size = size;
            }
        }
        private FileMetadataEntity metadataEntity;

        public GetFileSuccessHeaderPart(String hash, long size):this(new FileMetadataEntity(hash,size))
        {
        }

        private GetFileSuccessHeaderPart(FileMetadataEntity metadataEntity)
        {
            this.metadataEntity = metadataEntity;
        }

        public static GetFileSuccessHeaderPart Deserialize(byte[] otherBytes)
        {
            // Fewer than 4 bytes cannot even hold the length prefix.
            if (otherBytes.Length < 4)
            {
                throw new LANSyncPeerMisbehavingException(
                    "'other bytes' part too short for get file success part: " + otherBytes.Length);
            }

            int jsonMetadataStrLength =
                BinaryNumberUtils.BigEndianBytesToInt32(otherBytes, 0);
            // The length must account for every remaining byte: a length of 10 requires exactly 14
            // bytes. With at least 4 bytes present, a negative or overflowing length never
            // matches.
            if (4 + jsonMetadataStrLength != otherBytes.Length)
                throw new LANSyncPeerMisbehavingException(String.Format("metadata string length is {0}, " +
                        "while 'other bytes' part length is {1}",jsonMetadataStrLength, otherBytes.Length));

            String jsonMetadataStr = StringUtils.UTF8BytesToString(otherBytes,
                4, jsonMetadataStrLength);
            FileMetadataEntity entity 
                = JsonUtils.DeserializeObject<FileMetadataEntity>(jsonMetadataStr);

            return new GetFileSuccessHeaderPart(entity);
        }
        public byte[] Serialize()
        {
            byte[] jsonMetadataBytes = StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(metadataEntity));
            byte[] otherBytes= new byte[4 + jsonMetadataBytes.Length];
            // The prefix counts UTF-8 bytes, not characters, matching what Deserialize reads.
            BinaryNumberUtils.ToBigEndianBytes(jsonMetadataBytes.Length).CopyTo(otherBytes, 0);
            jsonMetadataBytes.CopyTo(otherBytes, 4);
            return otherBytes;
        }

        public byte[] SerializeAsLANSyncHeader(NSSandboxContext sandboxContext, byte flags, byte[] aes128IV)
        {
            byte[] otherBytes = Serialize();

            // The serialized metadata becomes the payload of the header, together with the sandbox
            // context, IV and flags.
            LANSyncHeader lanSyncHeader = new LANSyncHeader(sandboxContext,aes128IV, LANSyncHeader.MsgCode.GET_FILE_SUCCESS, flags,otherBytes);
            return lanSyncHeader.Serialize();
        }



        public String Hash { get { return metadataEntity.hash; } }
        public long Size { get { return metadataEntity.size; } }
        #endregion Serialization

    }
}
