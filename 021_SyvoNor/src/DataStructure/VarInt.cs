namespace SyvoNor.DataStructure
{
    /// <summary>
    /// Unsigned LEB128 varints: 7 bits per byte, low groups first, high bit set on all but the
    /// last byte. Negative ints take 5 bytes (their 32-bit pattern).
    /// </summary>
    public static class VarInt
    {
        public static int VarIntSize(int value)
        {
            uint v = (uint)value;
            int size = 1;
            while (v >= 0x80)
            {
                v >>= 7;
                size++;
            }
            return size;
        }

        /// <summary>
        /// Writes the value at offset; returns the offset after it.
        /// </summary>
        public static int PutVarInt(int value, byte[] buffer, int offset)
        {
            uint v = (uint)value;
            while (v >= 0x80)
            {
                buffer[offset++] = (byte)(v | 0x80);
                v >>= 7;
            }
            buffer[offset++] = (byte)v;
            return offset;
        }

        /// <summary>
        /// Reads the varint at offset into result[index]; returns the offset after it.
        /// </summary>
        public static int GetVarInt(byte[] buffer, int offset, int[] result, int index)
        {
            uint value = 0;
            int shift = 0;
            byte b;
            do
            {
                Utils.Preconditions.CheckArgument(offset < buffer.Length && shift <= 28, "Malformed varint");
                b = buffer[offset++];
                value |= (uint)(b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            result[index] = (int)value;
            return offset;
        }

        /// <summary>
        /// Skips the varint at offset; returns the offset after it.
        /// </summary>
        public static int GetVarInt(byte[] buffer, int offset)
        {
            return GetVarInt(buffer, offset, new int[1], 0);
        }
    }
}
