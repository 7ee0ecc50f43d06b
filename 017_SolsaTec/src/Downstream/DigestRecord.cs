/*
 * Packs a 32-byte hash and a length into one fixed 40-byte record, which is then hashed or
 * Base64-encoded. BlockRecord and ContentDigest add nothing; they only tell a single block's
 * record apart from the whole content's.
 */
namespace Downstream
{
    using SyvoNor.Utils;
    using System;

    internal class DigestRecord
    {
        internal const int RecordSize = 40;

        private readonly byte[] record;
        private readonly byte[] hash;
        private readonly long length;

        public DigestRecord(byte[] hash, long length)
        {
            // A hash of any length other than 32 bytes throws ArgumentException, which keeps the
            // record layout fixed.
            if (hash.Length != 32)
            {
                throw new ArgumentException(StringPool.GetString(160435));
            }

            this.hash = hash;
            this.length = length;
            record = new byte[RecordSize];
            Buffer.BlockCopy(hash, 0, record, 0, hash.Length);
            // Bytes 32 to 39 hold the length in big-endian order, so a length of 1 ends the record
            // with seven zero bytes followed by 01.
            Buffer.BlockCopy(BinaryNumberUtils.ToBigEndianBytes(length), 0, record, hash.Length, 8);
        }

        public long Length
        {
            get { return length; }
        }

        public string HashBase64
        {
            get { return StringUtils.BytesToBase64String(hash); }
        }

        public byte[] Record
        {
            get { return record; }
        }

        public string RecordBase64
        {
            get { return StringUtils.BytesToBase64String(record); }
        }

        public string RecordUrlSafeBase64
        {
            get { return StringUtils.BytesToURLSafeBase64String(record); }
        }
    }

    internal class BlockRecord : DigestRecord
    {
        public BlockRecord(byte[] hash, long length) : base(hash, length)
        {
        }
    }

    internal class ContentDigest : DigestRecord
    {
        public ContentDigest(byte[] hash, long length) : base(hash, length)
        {
        }
    }
}
