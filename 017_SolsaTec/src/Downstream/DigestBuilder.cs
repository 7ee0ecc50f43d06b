/*
 * Builds a content digest out of per-block hashes. Each block contributes a 40-byte record, and
 * Finish runs SHA-256 over those records in order, giving one ContentDigest that carries the
 * summed length. Create returns a BlockHasher that uses DefaultChunkSize. Blocks, Digest and
 * BlockHashes throw InvalidOperationException until finished is set, so they can only be read
 * after the builder is complete.
 */
namespace Downstream
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;

    internal abstract class DigestBuilder
    {
        public const int HashLength = 32;
        protected const int BufferSize = 4096;
        /// <summary>
        /// 4194304 bytes is 4 MiB, the same as LargeChunkSize; SmallChunkSize is half of that.
        /// </summary>
        public const int DefaultChunkSize = 4194304;
        internal const int SmallChunkSize = 2097152;
        internal const int LargeChunkSize = 4194304;

        protected bool finished;
        protected readonly string sourceName;
        protected ContentDigest digest;

        public abstract void Append2();

        protected readonly List<BlockRecord> blocks = new List<BlockRecord>();
        protected readonly SHA256 sha256 = new SHA256CryptoServiceProvider();

        public DigestBuilder(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public static DigestBuilder Create(string sourceName)
        {
            return new BlockHasher(sourceName, DefaultChunkSize);
        }

        protected void Finish()
        {
            // Resets the shared SHA-256 instance so that any earlier use of it does not carry into
            // this digest.
            sha256.Initialize();
            if (blocks.Count == 0)
            {
                // With no blocks, the digest is HashLength zero bytes with length 0, and nothing
                // is hashed.
                digest = new ContentDigest(new byte[HashLength], 0L);
                return;
            }

            long totalLength = 0L;
            var lastIndex = blocks.Count - 1;
            for (var i = 0; i < blocks.Count; i++)
            {
                var record = blocks[i].Record;
                // Every record except the last goes through TransformBlock, and the last goes
                // through TransformFinalBlock, which fills sha256.Hash. For example, blocks of 4
                // MiB and 1 MiB hash 80 bytes of records and give a total length of 5242880.
                if (i < lastIndex)
                {
                    sha256.TransformBlock(record, 0, DigestRecord.RecordSize, null, 0);
                }
                else
                {
                    sha256.TransformFinalBlock(record, 0, DigestRecord.RecordSize);
                }
                totalLength += blocks[i].Length;
            }

            digest = new ContentDigest(sha256.Hash, totalLength);
        }

        public bool IsFinished
        {
            get { return finished; }
        }

        public List<BlockRecord> Blocks
        {
            get
            {
                if (!finished)
                {
                    throw new InvalidOperationException(StringPool.GetString(160492));
                }
                return blocks;
            }
        }

        public ContentDigest Digest
        {
            get
            {
                if (!finished)
                {
                    throw new InvalidOperationException(StringPool.GetString(160492));
                }
                return digest;
            }
        }

        public string BlockHashes
        {
            get
            {
                if (!finished)
                {
                    throw new InvalidOperationException(StringPool.GetString(160492));
                }

                // Stays null when there are no blocks. Otherwise each record's URL-safe Base64 is
                // followed by the pooled separator, including after the last record.
                string hashes = null;
                if (blocks.Count > 0)
                {
                    var builder = new StringBuilder(256);
                    foreach (var block in blocks)
                    {
                        builder.Append(block.RecordUrlSafeBase64).Append(StringPool.GetString(48926));
                    }
                    hashes = builder.ToString();
                }
                return hashes;
            }
        }
    }
}
