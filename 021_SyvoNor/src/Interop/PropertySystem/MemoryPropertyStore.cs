using System;

namespace SyvoNor.Interop.PropertySystem
{
    /// <summary>
    /// A property store kept in its serialized form (the property storage bytes a VT_BLOB
    /// PROPVARIANT carries). Serialize gives the bytes with a 4-byte length prefix, the form
    /// Deserialize takes back.
    /// </summary>
    public sealed class MemoryPropertyStore
    {
        private readonly byte[] payload;

        private MemoryPropertyStore(byte[] payload)
        {
            this.payload = payload;
        }

        /// <summary>
        /// A short description for logs.
        /// </summary>
        public string Trace()
        {
            return "MemoryPropertyStore[" + payload.Length + " bytes]";
        }

        public byte[] Serialize()
        {
            var result = new byte[payload.Length + 4];
            Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, result, 0, 4);
            Buffer.BlockCopy(payload, 0, result, 4, payload.Length);
            return result;
        }

        /// <summary>
        /// Reads a length-prefixed store; with checkLength a prefix that disagrees with the data
        /// is rejected.
        /// </summary>
        public static MemoryPropertyStore Deserialize(byte[] serialized, bool checkLength)
        {
            if (serialized == null || serialized.Length < 4)
            {
                throw new ArgumentException("A serialized property store starts with its 4-byte length.");
            }
            int length = BitConverter.ToInt32(serialized, 0);
            if (checkLength && length != serialized.Length - 4)
            {
                throw new ArgumentException("The property store length " + length + " does not match its data.");
            }
            var payload = new byte[serialized.Length - 4];
            Buffer.BlockCopy(serialized, 4, payload, 0, payload.Length);
            return new MemoryPropertyStore(payload);
        }
    }
}
