/*
 * Frames a GET_EVENT_ID request or response body for a LANSync header and parses it back. The held
 * entity is written as UTF-8 JSON behind a 4-byte big-endian length and passed as the header
 * payload with flags 0. On receipt, the shared Desserialize validates the prefix and returns the
 * JSON text, which DeserializeRequest or DeserializeResponse binds to its type. The caller must
 * pick the parse method that fits the direction of the message, because the payload does not
 * record which body it holds.
 */
using SolsaTec.Context;
using SyvoNor.Utils;
using System;

namespace SolsaTec.LANSync
{
    public class GetEventIdHeaderPart
    {
        private readonly EventIdMetaDataEntity _metadataEntity;

        public GetEventIdHeaderPart(EventIdMetaDataEntity metadataEntity)
        {
            _metadataEntity = metadataEntity;
        }

        private static String Desserialize(byte[] otherBytes)
        {
            int offset = 0;
            // With offset 0, this check is the same as requiring at least 4 bytes for the length
            // prefix.
            if (offset + 4 > otherBytes.Length)
            {
                throw new LANSyncPeerMisbehavingException(string.Format(
                            "Insufficient bytes for metadata length. Total length: {0} Current offset: {1}",
                            otherBytes.Length, offset));
            }

            int len = BinaryNumberUtils.BigEndianBytesToInt32(otherBytes, offset);
            offset += 4;
            // The declared length must end exactly at the end of the array, so extra or missing
            // bytes are rejected; for example, a 12-byte array passes only with len 8.
            if (offset + len != otherBytes.Length)
            {
                throw new LANSyncPeerMisbehavingException(string.Format(
                            "Invalid metadata length. {0}, totalLength: {1}", len,
                            otherBytes.Length));
            }

            return StringUtils.UTF8BytesToString(otherBytes, offset, len);
        }

        public static EventIdRequestMetaData DeserializeRequest(
                byte[] otherBytes)
        {
            return JsonUtils.DeserializeObject<EventIdRequestMetaData>(Desserialize(otherBytes));
        }

        public static EventIdResponseMetaData DeserializeResponse(
                byte[] otherBytes)
        {
            return JsonUtils.DeserializeObject<EventIdResponseMetaData>(
                        Desserialize(otherBytes));
        }

        /// <summary>
        /// The output layout is the same one Desserialize expects: a 4-byte big-endian length
        /// followed by the UTF-8 JSON.
        /// </summary>
        private byte[] Serialize()
        {
            byte[] metadata = StringUtils.StringToUTF8Bytes(
                        JsonUtils.SerializeObject(_metadataEntity));
            byte[] serialized = new byte[4 + metadata.Length];
            BinaryNumberUtils.ToBigEndianBytes(metadata.Length).CopyTo(
                        serialized, 0);
            metadata.CopyTo(serialized, 4);
            return serialized;
        }

        public byte[] SerializeAsLANSyncHeader(NSSandboxContext sandboxContext,
                byte[] aes128IV)
        {
            byte[] otherBytes = Serialize();
            var header = new LANSyncHeader(sandboxContext, aes128IV, 
                    LANSyncHeader.MsgCode.GET_EVENT_ID, 0, otherBytes);
            return header.Serialize();
        }
    }
}
