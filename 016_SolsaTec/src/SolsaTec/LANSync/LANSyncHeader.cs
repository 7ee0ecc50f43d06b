/*
 * Builds and parses the header that starts each LANSync message. Serialize encrypts an inner block
 * of version 0, message code, flags and payload with the sandbox's AES-128 key and the given IV.
 * It then writes an outer frame in the clear: total length, channel id, IV, an HMAC-SHA256 of the
 * ciphertext, and the ciphertext itself. ParseAndCheckHeader reverses this: it reads the
 * length-bounded frame, finds the sandbox by channel id, verifies the HMAC with that sandbox's
 * key, and only then decrypts and splits the inner fields. The header-part classes supply the
 * payload bytes.
 */
using Renlenia.Common.Helpers;
using App.Resources;
using Newtonsoft.Json;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.IO;
using System.Linq;
using log4net;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// LANSync header is at the beginning of each LANSync message between peers.
    /// </summary>
    /// <remarks>N.B.: This class is immutable.</remarks>
    public class LANSyncHeader
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(LANSyncHeader));
        /// <summary>
        /// Caps the frame length read from the stream, so the channel id, IV, HMAC and ciphertext
        /// together must fit in 4096 bytes.
        /// </summary>
        private const int MAX_METADATA_LEN = 4096;

        // Bitmask of flags.
        public const int FLAG_DISABLE_DATA_CRYPT = 0b1;

        /// <summary>
        /// The code is written as a 4-byte big-endian int inside the encrypted block, and parsing
        /// casts the int it reads straight back to this type.
        /// </summary>
        public enum MsgCode : byte
        {
            GET_FILE = 1,
            GET_FILE_SUCCESS = 2,

            NO_SUCH_FILE = 3,

            BUSY = 4,
            // Replies of ListDirExecutor; their numbers are not in the source (assumed: the free
            // values between BUSY and GET_EVENT_ID).
            LIST_DIR_SUCCESS = 6,
            LIST_DIR_NOT_FOUND = 7,
            GET_EVENT_ID = 8,
        }

        /// <summary>
        /// Written as the first 4 bytes of the encrypted block; the parser accepts only 0 in that
        /// position.
        /// </summary>
        private const int metadataLength = 0;

        private readonly NSSandboxContext _sandboxContext;
        private readonly byte[] _aes128IV;
        private readonly MsgCode _code;
        private readonly byte[] _msgBytes;
        private readonly byte _flags;

        /// <summary>
        /// Builds a header with an empty payload.
        /// </summary>
        public LANSyncHeader(NSSandboxContext sandboxContext,
                byte[] aes128IV, MsgCode code, byte flags)
            : this(sandboxContext, aes128IV, code, flags, new byte[0])
        {
        }
        public LANSyncHeader(NSSandboxContext sandboxContext, 
                byte[] aes128IV, MsgCode code, byte flags, byte[] msgBytes)
        {
            _sandboxContext = sandboxContext;
            _aes128IV = aes128IV;
            _code = code;
            _msgBytes = msgBytes;
            _flags = flags;
        }

        public NSSandboxContext SandboxContext { get { return _sandboxContext; } }
        public byte[] Aes128IV { get { return _aes128IV; } }
        public MsgCode Code { get { return _code; } }
        public byte[] MsgBytes { get { return _msgBytes; } }
        public byte Flags { get { return _flags; } }

        /// <summary>
        /// Tests bit 0 of the flags byte; for example, flags 0b101 give true and 0b100 give false.
        /// </summary>
        public bool IsDataCryptDisabled()
        {
            return (Flags & FLAG_DISABLE_DATA_CRYPT) != 0;
        }

        /// <summary>
        /// Serialize to bytes to send to remote peer.
        /// </summary>
        /// <returns>The serialized LANSync header.</returns>
        public byte[] Serialize()
        {
            // LANSync header
            var stream = new MemoryStream();
            // Version
            byte[] metaDataLength = BinaryNumberUtils.ToBigEndianBytes(metadataLength);
            // The inner block is 4 version bytes, 4 code bytes, 1 flags byte and the payload; with
            // an empty payload, 9 bytes go to encryption.
            stream.Write(metaDataLength, 0, metaDataLength.Length);

            // MsgCode
            byte[] codeBytes = BinaryNumberUtils.ToBigEndianBytes((int)Code);
            stream.Write(codeBytes, 0, codeBytes.Length);

            // Flags
            stream.WriteByte(Flags);

            // An empty payload adds no bytes, so the parser then yields an empty payload array.
            if (MsgBytes.Length > 0)
            {
                stream.Write(MsgBytes, 0, MsgBytes.Length);
            }
            // Encrypts with the sandbox key and this header's IV; the IV is written in the clear
            // below so that the receiver can decrypt.
            byte[] encrypted = CipherUtils.AES128Encrypt(stream.ToArray(),
                    SandboxContext.LANSyncAES128Key, Aes128IV);

            // split off sandboxId to ensure every allowed host can at least parse
            // sandboxId from its header
            stream = new MemoryStream();

            // The channel id is left outside the encryption so that the receiver can find the
            // sandbox, and with it the keys, before it decrypts anything.
            byte[] sandboxIdBytes = StringUtils.StringToUTF8Bytes(
                        SandboxContext.GetChannelIdOrThrow());
            // The leading length covers everything after it: the 4-byte id length, the id, the IV,
            // the 32-byte HMAC and the ciphertext; a 5-byte id, 16-byte IV and 32-byte ciphertext
            // give 4+5+16+32+32 = 89.
            byte[] sandboxIdLength = BinaryNumberUtils.ToBigEndianBytes(4 +
                        sandboxIdBytes.Length + Aes128IV.Length + 32 +
                        encrypted.Length);
            stream.Write(sandboxIdLength, 0, sandboxIdLength.Length);

            byte[] sandboxIdByteLength = BinaryNumberUtils.ToBigEndianBytes(
                        sandboxIdBytes.Length);
            stream.Write(sandboxIdByteLength, 0, sandboxIdByteLength.Length);
            stream.Write(sandboxIdBytes, 0, sandboxIdBytes.Length);

            // Aes128IV
            stream.Write(Aes128IV, 0, Aes128IV.Length);

            // compute hmac of the encrypted part as the hash code
            byte[] hashCode = HashAlgorithms.CalculateHMACSHA256(
                        SandboxContext.LANSyncHMAC256Key, 
                        encrypted);
            // An HMAC-SHA256 is 32 bytes, which matches the fixed 32-byte field the parser reads.
            stream.Write(hashCode, 0, hashCode.Length);

            // encrypted data
            stream.Write(encrypted, 0, encrypted.Length);

            // The first 4 bytes are the frame length that ReadAndCheckSerializedHeader consumes;
            // the parsed fields start after them.
            return stream.ToArray();
        }

        /// <summary>
        /// Read a LANSync header from the stream, check its HMAC code and decrypt it.
        /// </summary>
        /// <exception cref="LANSyncPeerMisbehavingException">if the header is corrupted</exception>
        public static LANSyncHeader ParseAndCheckHeader(Stream stream)
        {
            // The returned array excludes the 4-byte frame length, so offset 0 is the channel id
            // length.
            byte[] serialized = ReadAndCheckSerializedHeader(stream);

            // parse sandboxId contained in header
            int offset = 0;
            int sandboxIdLength = BinaryNumberUtils.BigEndianBytesToInt32(
                        serialized, 0);
            offset += 4;
            // Rejects a channel id length that runs past the end of the frame.
            if (offset + sandboxIdLength > serialized.Length)
            {
                throw new LANSyncPeerMisbehavingException(
                        StringTable.DecodeString(48862) + serialized.Length +
                        StringTable.DecodeString(48945) + sandboxIdLength);
            }

            string sandboxId;
            try
            {
                sandboxId = StringUtils.UTF8BytesToString(
                            serialized, offset, sandboxIdLength);
            }
            catch (Exception e)
            {
                // Decoding errors are rewrapped so that callers handle one exception type for any
                // malformed header.
                throw new LANSyncPeerMisbehavingException("Corrupted header. Failed to parse sandboxId.", e);
            }

            // An unknown channel id is rejected, since without its sandbox there are no keys to
            // verify or decrypt with.
            NSSandboxContext sandboxContext = 
                SandboxRegistry.Instance.FindContextByChannelId(sandboxId);
            if (sandboxContext == null)
            {
                throw new LANSyncPeerMisbehavingException(
                        "channelId doesn't exist on current host: " + sandboxId);
            }

            offset += sandboxIdLength;
            // The IV is read as a fixed 16 bytes, so the frame must hold at least 16 more bytes
            // after the channel id.
            if (offset + 16 > serialized.Length)
            {
                throw new LANSyncPeerMisbehavingException(String.Format(
                            "Metadata length is {0}, but offset is already at {1}",
                            serialized.Length, offset));
            }

            byte[] aesIV = new byte[16];
            Array.Copy(serialized, offset, aesIV, 0, 16);
            offset += 16;

            // At least one ciphertext byte must follow the 32-byte HMAC field, or the frame is
            // rejected.
            if (offset + 32 >= serialized.Length)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Corrupted LANSync header, no hmac field found");
            }

            // check HMAC code
            byte[] hash = HashAlgorithms.CalculateHMACSHA256(
                        sandboxContext.LANSyncHMAC256Key, serialized,
                        offset + 32, serialized.Length - 32 - offset);
            // The HMAC covers everything after its own 32-byte field, which is the ciphertext
            // Serialize signed; decryption runs only when the HMAC matches.
            if (BinaryNumberUtils.CompareBytes(serialized, offset, hash, 0, 32) != 0)
            {
                throw new LANSyncPeerMisbehavingException("Bad HMAC code");
            }

            offset += 32;

            // desserialize metadata
            byte[] metadata;
            try
            {
                metadata = CipherUtils.AES128Decrypt(serialized, offset,
                        serialized.Length - offset,
                        sandboxContext.LANSyncAES128Key, aesIV);
            }
            catch (Exception e)
            {
                // Any decryption failure is reported as a misbehaving peer, with the original
                // exception kept as the inner cause.
                throw new LANSyncPeerMisbehavingException(
                        "Fail to decrypt due to bad AES key", e);
            }

            // Offsets restart at 0 inside the decrypted block.
            offset = 0;

            if (offset + 4 > metadata.Length)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Corrupted header. Not enough bytes for Version field");
            }
            int version = BinaryNumberUtils.BigEndianBytesToInt32(metadata,
                    offset);
            // Only version 0, the value Serialize writes, is accepted.
            if (version != 0)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Unsupported MsgCode version");
            }
            offset += 4;

            if (offset + 4 > metadata.Length)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Corrupted header. No enough bytes for MsgCode");
            }
            int code = BinaryNumberUtils.BigEndianBytesToInt32(metadata,
                    offset);
            offset += 4;

            if (offset + 1 > metadata.Length)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Corrupted header. No enough bytes for Flags");
            }
            // The flags byte follows the 4-byte version and the 4-byte code, so the payload starts
            // at offset 9.
            byte flags = metadata[offset++];

            // Everything after the 9 fixed bytes is payload; for example, a 43-byte decrypted
            // block yields a 34-byte payload.
            var otherBytes = new byte[metadata.Length - offset];
            if (otherBytes.Length > 0)
            {
                Array.Copy(metadata, offset, otherBytes, 0, otherBytes.Length);
            }
            // The code is cast without a range check, so an unlisted value yields a MsgCode that
            // has no name.
            return new LANSyncHeader(sandboxContext, aesIV, (MsgCode)code,
                    flags, otherBytes);
        }

        #region Some utils functions
        /// <summary>
        /// Reads the 4-byte frame length, requires it to be between 1 and 4096, and then reads
        /// exactly that many bytes; a stream that ends early at either step throws.
        /// </summary>
        private static byte[] ReadAndCheckSerializedHeader(Stream stream)
        {
            byte[] metaDataLength = new byte[4];
            int read = IOUtils.TryReadFully(stream, metaDataLength, 0, 4);
            if (read < 4)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Fail to read metadata length");
            }
            int metaLength = BinaryNumberUtils.BigEndianBytesToInt32(
                        metaDataLength, 0);
            if (metaLength <= 0 || metaLength > MAX_METADATA_LEN)
            {
                throw new LANSyncPeerMisbehavingException(
                        "Invalid LANSync metadata byte: " + metaLength);
            }

            metaDataLength = new byte[metaLength];
            read = IOUtils.TryReadFully(stream, metaDataLength);
            if (read < metaDataLength.Length)
            {
                throw new LANSyncPeerMisbehavingException(String.Format(
                            "Metadata length is {0}, but only {1} is read from stream",
                            metaLength, read));
            }

            return metaDataLength;
        }
        #endregion
    }
}
