/*
 * Splits a file stream into chunks and hashes each chunk with SHA-256. It then builds a whole-file
 * digest by hashing the chunk records one after another. Each record is 40 bytes: the 32-byte
 * chunk hash plus 8 bytes for the chunk size. ContentHasher owns the shared state (the chunk list,
 * one reused SHA256 instance and the finished flag). ProcessStream must run once before Chunks,
 * Digest or ChunkUrlSafeList can be read. FixedBlockHasher cuts at a fixed length, while
 * BoundaryHasher cuts where its IFlagWriter accepts a byte within the min/max window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using SyvoNor.Utils;
namespace App.Resources
{
	/// <summary>
	/// Record layout is hash in bytes 0-31 followed by the size bytes from
	/// BinaryNumberUtils.ToBigEndianBytes in bytes 32-39.
	/// </summary>
	internal class BlockDigest
	{
		internal const int RecordLength = 40;

		private readonly byte[] record;

		private readonly byte[] hash;

		private readonly long size;

		public BlockDigest(byte[] hash, long size)
		{
			// Anything but 32 bytes is rejected, so hash plus 8 size bytes always fill the 40-byte
			// record exactly.
			if (hash.Length != 32)
			{
				throw new ArgumentException(StringTable.DecodeString(155416));
			}
			this.hash = hash;
			this.size = size;
			record = new byte[RecordLength];
			Buffer.BlockCopy(hash, 0, record, 0, hash.Length);
			Buffer.BlockCopy(BinaryNumberUtils.ToBigEndianBytes(size), 0, record, hash.Length, 8);
		}

		public long Size
		{
			get
			{
				return size;
			}
		}

		public string HashBase64
		{
			get
			{
				return StringUtils.BytesToBase64String(hash);
			}
		}

		public byte[] Record
		{
			get
			{
				return record;
			}
		}

		public string RecordBase64
		{
			get
			{
				return StringUtils.BytesToBase64String(record);
			}
		}

		public string RecordUrlSafeBase64
		{
			get
			{
				return StringUtils.BytesToURLSafeBase64String(record);
			}
		}
	}
	internal class ChunkDigest : BlockDigest
	{
		public ChunkDigest(byte[] hash, long size)
			: base(hash, size)
		{
		}
	}
	internal class FileDigest : BlockDigest
	{
		public FileDigest(byte[] hash, long size)
			: base(hash, size)
		{
		}
	}
	internal abstract class ContentHasher
	{
		/// SHA256 value length
		public const int HashLength = 32;

		/// The length of the chunk used for computing content file's SHA256
		protected const int ReadBufferSize = 4096;

		/// The length of a simple shard used for the chunked algorithm
		public const int DefaultBlockSize = 4194304;

		/// The CDCShard's minimum legal length
		internal const int MinBlockSize = 2097152;

		/// The CDCShard's maximum legal length
		internal const int MaxBlockSize = 4194304;

		protected bool finished;

		protected readonly List<ChunkDigest> chunks = new List<ChunkDigest>();

		protected readonly SHA256 sha256 = new SHA256Managed();

		protected readonly Stream stream;

		protected FileDigest fileDigest;

		public ContentHasher(FileStream stream)
		{
			this.stream = stream;
		}

		public static ContentHasher Create(FileStream stream)
		{
			return new FixedBlockHasher(stream, DefaultBlockSize);
		}

		protected void FinishDigest()
		{
			// The file hash is SHA-256 over the chunk records in order, so two chunks hash 80
			// bytes; the size is the sum of the chunk sizes.
			sha256.Initialize();
			if (chunks.Count > 0)
			{
				long totalSize = 0L;
				for (int i = 0; i < chunks.Count; i++)
				{
					// Only the last record uses TransformFinalBlock, which completes the hash so
					// sha256.Hash can be read.
					if (i != chunks.Count - 1)
					{
						sha256.TransformBlock(chunks[i].Record, 0, 40, null, 0);
					}
					else
					{
						sha256.TransformFinalBlock(chunks[i].Record, 0, 40);
					}
					totalSize += chunks[i].Size;
				}
				fileDigest = new FileDigest(sha256.Hash, totalSize);
			}
			else
			{
				// With no chunks, the digest is a zeroed 32-byte hash and size 0.
				fileDigest = new FileDigest(new byte[HashLength], 0L);
			}
		}

		public abstract void ProcessStream();

		public bool IsFinished
		{
			get
			{
				return finished;
			}
		}

		public List<ChunkDigest> Chunks
		{
			get
			{
				// Each result accessor throws until ProcessStream has set finished.
				if (!finished)
				{
					throw new InvalidOperationException(StringTable.DecodeString(155473));
				}
				return chunks;
			}
		}

		public FileDigest Digest
		{
			get
			{
				if (!finished)
				{
					throw new InvalidOperationException(StringTable.DecodeString(155473));
				}
				return fileDigest;
			}
		}

		public string ChunkUrlSafeList
		{
			get
			{
				if (!finished)
				{
					throw new InvalidOperationException(StringTable.DecodeString(155473));
				}
				string result = null;
				// Returns null when there are no chunks; otherwise every record is followed by the
				// separator string, including the last one.
				if (chunks.Count > 0)
				{
					System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(256);
					foreach (ChunkDigest chunk in chunks)
					{
						stringBuilder.Append(chunk.RecordUrlSafeBase64).Append(StringTable.DecodeString(109507));
					}
					result = stringBuilder.ToString();
				}
				return result;
			}
		}
	}
	internal class FixedBlockHasher : ContentHasher
	{
		private readonly int blockSize;

		public FixedBlockHasher(FileStream stream, int blockSize)
			: base(stream)
		{
			if (blockSize <= 0)
			{
				throw new ArgumentException(blockSize + StringTable.DecodeString(155599));
			}
			this.blockSize = blockSize;
		}

		public override void ProcessStream()
		{
			if (IsFinished)
			{
				throw new InvalidOperationException(StringTable.DecodeString(155544));
			}
			sha256.Initialize();
			byte[] buffer = new byte[ReadBufferSize];
			int bytesInBlock = 0;
			int bytesRead = 0;
			// The read length is capped at the bytes left in the current block, so a read never
			// crosses a block boundary. A 4194304-byte block takes exactly 1024 reads of 4096
			// bytes.
			while ((bytesRead = stream.Read(buffer, 0, Math.Min(buffer.Length, blockSize - bytesInBlock))) > 0)
			{
				bytesInBlock += bytesRead;
				if (bytesInBlock < blockSize)
				{
					sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
					continue;
				}
				// The read that completes the block is the final input to that chunk's hash; the
				// hasher is then reset for the next block.
				sha256.TransformFinalBlock(buffer, 0, bytesRead);
				chunks.Add(new ChunkDigest(sha256.Hash, blockSize));
				sha256.Initialize();
				bytesInBlock = 0;
			}
			if (bytesInBlock > 0)
			{
				// The bytes of a partial last block were already fed in by TransformBlock, so an
				// empty final call only closes the hash; the chunk size is the bytes actually
				// read.
				sha256.TransformFinalBlock(buffer, 0, 0);
				chunks.Add(new ChunkDigest(sha256.Hash, bytesInBlock));
			}
			finished = true;
			FinishDigest();
		}
	}
	internal class BoundaryHasher : ContentHasher
	{
		private readonly int maxSize;

		private readonly int minSize;

		private readonly IFlagWriter flagWriter;

		/// <summary>
		/// There are no checks on how minSize relates to maxSize; each is only required to be
		/// positive.
		/// </summary>
		public BoundaryHasher(FileStream stream, IFlagWriter flagWriter, int maxSize, int minSize)
			: base(stream)
		{
			this.flagWriter = flagWriter;
			this.maxSize = maxSize;
			this.minSize = minSize;
			if (maxSize <= 0)
			{
				throw new ArgumentException(maxSize + StringTable.DecodeString(155626));
			}
			if (minSize <= 0)
			{
				throw new ArgumentException(minSize + StringTable.DecodeString(155626));
			}
		}

		public override void ProcessStream()
		{
			if (IsFinished)
			{
				throw new InvalidOperationException(StringTable.DecodeString(155544));
			}
			sha256.Initialize();
			byte[] buffer = new byte[ReadBufferSize];
			int bytesRead = 0;
			long chunkSize = 0L;
			while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
			{
				int chunkStart = 0;
				// chunkSize counts bytes of the current chunk across reads. With minSize 2097152,
				// byte 2097153 is the first one offered to TrySetFlag. Reaching maxSize forces a
				// cut regardless of the flag writer.
				for (int i = 0; i < bytesRead; i++)
				{
					chunkSize += 1L;
					if (chunkSize > minSize && chunkSize < maxSize)
					{
						if (flagWriter.TrySetFlag(buffer[i]))
						{
							FinishChunk(buffer, chunkStart, i - chunkStart + 1, chunkSize);
							chunkSize = 0L;
							chunkStart = i + 1;
						}
					}
					else if (chunkSize >= maxSize)
					{
						FinishChunk(buffer, chunkStart, i - chunkStart + 1, chunkSize);
						chunkSize = 0L;
						chunkStart = i + 1;
					}
				}
				// The unclosed tail of this buffer feeds the running hash, so one chunk can span
				// several reads.
				if (chunkStart < bytesRead)
				{
					AppendToChunk(buffer, chunkStart, bytesRead - chunkStart);
				}
			}
			// A chunk still open at end of stream is closed with an empty final block.
			if (chunkSize > 0L)
			{
				FinishChunk(new byte[0], 0, 0, chunkSize);
			}
			finished = true;
			FinishDigest();
		}

		private void AppendToChunk(byte[] buffer, int offset, int count)
		{
			sha256.TransformBlock(buffer, offset, count, null, 0);
		}

		/// <summary>
		/// Finishing reads the hash before resetting the hasher, then calls flagWriter.Flush once
		/// per chunk.
		/// </summary>
		private void FinishChunk(byte[] buffer, int offset, int count, long size)
		{
			sha256.TransformFinalBlock(buffer, offset, count);
			byte[] hash = sha256.Hash;
			sha256.Initialize();
			chunks.Add(new ChunkDigest(hash, size));
			flagWriter.Flush();
		}

		internal int MinSize
		{
			get
			{
				return minSize;
			}
		}
	}
}
