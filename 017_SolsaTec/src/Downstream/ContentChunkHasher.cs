/*
 * Splits a file into variable-length chunks whose ends are chosen by a boundary detector, and
 * records a SHA-256 digest and byte length for each chunk. Append2 reads the file in buffers and
 * walks each byte while keeping a running chunk length. Bytes that belong to a chunk that is still
 * open are fed to the shared sha256 through HashPartial. FinishChunk finalizes the digest, adds
 * the block record and resets both the hasher and the detector.
 */
namespace Downstream
{
    /// <summary>
    /// Block splitter with rolling hash support.
    /// </summary>
    internal class ContentChunkHasher : DigestBuilder
    {
        private readonly int maxChunkSize;

        private readonly int minChunkSize;

        /// <summary>
        /// The detector is consulted only for bytes inside the min/max window, and it is reset
        /// after every chunk.
        /// </summary>
        private readonly IBoundaryDetector boundaryDetector;

        public ContentChunkHasher(string path,
                                  IBoundaryDetector boundaryDetector,
                                  int maxChunkSize, int minChunkSize)
            : base(path)
        {
            this.boundaryDetector = boundaryDetector;
            this.maxChunkSize = maxChunkSize;
            this.minChunkSize = minChunkSize;
            // The fields are assigned before validation, but a non-positive size still throws
            // before the object can be used.
            if (maxChunkSize <= 0)
            {
                throw new System.ArgumentException(
                    maxChunkSize + StringPool.GetString(160845));
            }

            if (minChunkSize <= 0)
            {
                throw new System.ArgumentException(
                    minChunkSize + StringPool.GetString(160845));
            }
        }

        public override void Append2()
        {
            if (IsFinished)
            {
                throw new System.InvalidOperationException(
                        StringPool.GetString(160563));
            }

            // 重置状态
            sha256.Initialize();
            var buffer = new byte[BufferSize];
            int read;
            long chunkLength = 0;
            using (var stream = Pri.LongPath.File.OpenRead(sourceName))
            {
                while ((read =
                        stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    var chunkStart = 0;
                    for (var i = 0;
                         i < read;
                         i++)
                    {
                        chunkLength++;
                        // A cut is allowed only once a chunk is longer than minChunkSize. With min
                        // 2 and max 5, bytes 1 and 2 are never tested, bytes 3 and 4 may end the
                        // chunk, and byte 5 forces a cut, so chunk lengths run from 3 to 5.
                        if (chunkLength > minChunkSize &&
                            chunkLength < maxChunkSize)
                        {
                            if (boundaryDetector.IsBoundary(buffer[
                                    i]))
                            {
                                FinishChunk(buffer,
                                         chunkStart,
                                         i - chunkStart + 1,
                                         chunkLength);
                                chunkLength = 0;
                                chunkStart = i + 1;
                            }
                        }
                        else if (chunkLength >= maxChunkSize)
                        {
                            FinishChunk(buffer,
                                     chunkStart,
                                     i - chunkStart + 1,
                                     chunkLength);
                            chunkLength = 0;
                            chunkStart = i + 1;
                        }
                    }

                    // The bytes after the last cut in this buffer start the next chunk; they are
                    // hashed now because the buffer is overwritten by the next read.
                    if (chunkStart < read)
                    {
                        //说明还有没用过的数据
                        HashPartial(buffer, chunkStart,
                                 read - chunkStart);
                    }
                }

                if (chunkLength > 0) // 文件已经读完了，我们覆盖前面假写的数据
                {
                    // All remaining bytes were already fed by HashPartial, so an empty final input
                    // closes the last chunk with its real length.
                    FinishChunk(new byte[0], 0, 0, chunkLength);
                }

                finished = true;
                Finish();
            }
        }

        private void HashPartial(byte[] data, int offset,
                                 int count)
        {
            // 假装hash这部分数据
            var processed = sha256.TransformBlock(data, offset,
                                    count, null,
                                    0);
        }

        /// <summary>
        /// The digest is read before Initialize resets the hasher; length is the chunk's full
        /// length across buffers, not count.
        /// </summary>
        private void FinishChunk(byte[] data, int offset,
                                 int count, long length)
        {
            // 处理剩余buffer
            var finalBlock = sha256.TransformFinalBlock(data, offset,
                                                      count);
            var hash = sha256.Hash;
            sha256.Initialize(); // 重置状态
            blocks.Add(new BlockRecord(hash, length));
            boundaryDetector.Reset();
        }

        /// <summary>
        /// Exposes the configured minimum chunk length.
        /// </summary>
        internal int MinChunkSize => minChunkSize;
    }
}
