namespace SyvoNor.Utils
{
    /// <summary>
    /// Big-endian (network order) encoding of integers, bit setting and byte-range comparison.
    /// </summary>
    public static class BinaryNumberUtils
    {
        public static byte[] ToBigEndianBytes(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static byte[] ToBigEndianBytes(long value)
        {
            var bytes = new byte[8];
            for (int i = 7; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }
            return bytes;
        }

        public static int BigEndianBytesToInt32(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }

        public static long BigEndianBytesToInt64(byte[] bytes)
        {
            long value = 0;
            for (int i = 0; i < 8; i++)
            {
                value = (value << 8) | bytes[i];
            }
            return value;
        }

        public static ulong setBitAt(ulong value, int index)
        {
            return value | (1UL << index);
        }

        /// <summary>
        /// Compares length bytes of a from aOffset with b from bOffset: negative, zero or positive
        /// as a's range sorts before, equal to or after b's (bytes unsigned).
        /// </summary>
        public static int CompareBytes(byte[] a, int aOffset, byte[] b, int bOffset, int length)
        {
            for (int i = 0; i < length; i++)
            {
                int diff = a[aOffset + i] - b[bOffset + i];
                if (diff != 0)
                {
                    return diff;
                }
            }
            return 0;
        }
    }
}
