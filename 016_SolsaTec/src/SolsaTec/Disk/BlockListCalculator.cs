using App.Resources;
using System;
using System.Collections.Generic;
using System.IO;

namespace SolsaTec.Disk
{
    /// <summary>
    /// Block list of a file under the names the older upload and download processors use: the
    /// file's blocks (BlockName) and the block list's own name (BlockListName), whose hash is the
    /// file hash. The work is done by App.Resources.ContentHasher, the same calculation under its
    /// newer names (BlockDigest records: 32-byte hash and 8-byte big-endian size).
    /// </summary>
    class BlockListCalculator
    {
        private readonly ContentHasher hasher;

        private BlockListCalculator(ContentHasher hasher)
        {
            this.hasher = hasher;
        }

        public static BlockListCalculator GetCalculator(FileStream fs)
        {
            return new BlockListCalculator(ContentHasher.Create(fs));
        }

        public void Calculate()
        {
            hasher.ProcessStream();
        }

        public BlockListName BlockListName
        {
            get { return new BlockListName(HashOf(hasher.Digest), hasher.Digest.Size); }
        }

        public List<BlockName> BlockLists
        {
            get { return hasher.Chunks.ConvertAll(chunk => new BlockName(HashOf(chunk), chunk.Size)); }
        }

        public string BlockListEntity
        {
            get { return hasher.ChunkUrlSafeList; }
        }

        private static byte[] HashOf(BlockDigest digest)
        {
            byte[] hash = new byte[ContentHasher.HashLength];
            Buffer.BlockCopy(digest.Record, 0, hash, 0, hash.Length);
            return hash;
        }
    }
}
