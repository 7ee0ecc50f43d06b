/*
 * Builds a fixed 40-byte name for a block or block list from a 32-byte SHA-256 digest followed by
 * the block size, and exposes it raw and as Base64 text. BlockName and BlockListName only give the
 * shared layout distinct types.
 */
using SyvoNor.Utils;
using System;

namespace SolsaTec.Disk
{
    class AbstractBlockName
    {
        internal const int BLOCK_NAME_SIZE = 40; // 32 bytes for the SHA256 digest and 8 bytes for the length of the block
        private readonly byte[] name;
        private readonly byte[] sha256Hash;
        private readonly long size;

        public AbstractBlockName(byte[] sha256Hash, long size)
        {
            // A null hash throws NullReferenceException here; any length but 32 is rejected.
            if (sha256Hash.Length != 32)
            {
                throw new ArgumentException("The hash is not SHA256 hash?");
            }
            // The caller's hash array is kept, not copied, and NameBytes hands out the internal
            // name array itself.
            this.sha256Hash = sha256Hash;
            this.size = size;
            //generate block name
            name = new byte[BLOCK_NAME_SIZE];
            //copy sha hash
            Buffer.BlockCopy(sha256Hash, 0, name, 0, sha256Hash.Length);
            //copy length
            byte[] lengthBytes = BinaryNumberUtils.ToBigEndianBytes(size);
            // The size fills bytes 32 to 39, most significant first: a size of 1 gives seven zero
            // bytes, then 01.
            Buffer.BlockCopy(lengthBytes, 0, name, sha256Hash.Length, sizeof(Int64));
        }

        #region getter & setter

        public long Size
        {
            get { return size;}
        }

        public string SHA256HashBase64
        {
            get { return StringUtils.BytesToBase64String(sha256Hash); }
        }

        public byte[] NameBytes
        {
            get { return name; }
        }

        public string NameBase64
        {
            get { return StringUtils.BytesToBase64String(name); }
        }

        public string NameURLSafeBase64
        {
            get { return StringUtils.BytesToURLSafeBase64String(name); }
        }

        #endregion
    }

    class BlockName : AbstractBlockName
    {
        public BlockName(byte[] sha256Hash, long size)
            : base(sha256Hash, size)
        {
        }
    }

    class BlockListName : AbstractBlockName
    {
        public BlockListName(byte[] sha256Hash, long size)
            : base(sha256Hash, size)
        {
        }
    }
}
