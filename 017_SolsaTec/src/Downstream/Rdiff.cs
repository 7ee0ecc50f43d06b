using System;
using System.IO;
using System.Security.Cryptography;

namespace Rdiff
{
    // The in-house rdiff library the client names (signatures of local files as delta anchors,
    // applying server deltas to a base file). Formats follow rdiff: big-endian integers, a 4-byte
    // magic, then the blocks (signature) or the command stream (delta).

    public enum StrongSumAlgorithm
    {
        MD4,
        Md5
    }

    public class RdiffException : Exception
    {
        public RdiffException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Writes the signature of a stream: per block of <c>blockLength</c> bytes its rolling weak sum
    /// and the first <c>strongSumLength</c> bytes of its strong hash.
    /// </summary>
    public class RdiffSignatureBuilder
    {
        public const uint Md4SignatureMagic = 0x72730136;
        public const uint Md5SignatureMagic = 0x72730156;

        private readonly int blockLength;
        private readonly int strongSumLength;
        private readonly StrongSumAlgorithm algorithm;

        public RdiffSignatureBuilder(int blockLength, int strongSumLength, StrongSumAlgorithm algorithm)
        {
            if (blockLength <= 0) throw new ArgumentOutOfRangeException(nameof(blockLength));
            if (strongSumLength <= 0 || strongSumLength > 16) throw new ArgumentOutOfRangeException(nameof(strongSumLength));
            this.blockLength = blockLength;
            this.strongSumLength = strongSumLength;
            this.algorithm = algorithm;
        }

        /// <summary>Writes the signature of <paramref name="source"/> (from its start) to <paramref name="signaturePath"/>; returns the CRC32 of the signature file.</summary>
        public long Build(Stream source, string signaturePath)
        {
            source.Seek(0, SeekOrigin.Begin);
            using (var output = new FileStream(signaturePath, FileMode.Create, FileAccess.Write))
            using (var crcStream = new Crc32Stream(output))
            {
                WriteUInt32(crcStream, algorithm == StrongSumAlgorithm.MD4 ? Md4SignatureMagic : Md5SignatureMagic);
                WriteUInt32(crcStream, (uint)blockLength);
                WriteUInt32(crcStream, (uint)strongSumLength);
                var block = new byte[blockLength];
                int read;
                while ((read = ReadFully(source, block)) > 0)
                {
                    WriteUInt32(crcStream, RollingSum.Compute(block, 0, read));
                    byte[] strong = StrongSum(block, read);
                    crcStream.Write(strong, 0, strongSumLength);
                }
                return crcStream.Crc;
            }
        }

        private byte[] StrongSum(byte[] data, int length)
        {
            if (algorithm == StrongSumAlgorithm.MD4)
            {
                return Md4.Compute(data, 0, length);
            }
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data, 0, length);
            }
        }

        internal static int ReadFully(Stream s, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = s.Read(buffer, total, buffer.Length - total);
                if (n <= 0) break;
                total += n;
            }
            return total;
        }

        internal static void WriteUInt32(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }
    }

    /// <summary>
    /// Applies an rdiff delta (magic 0x72730236, then LITERAL and COPY commands up to END) to a
    /// base file, writing the result to a new file.
    /// </summary>
    public class RdiffPatch
    {
        public const uint DeltaMagic = 0x72730236;

        private readonly bool verbose;

        public RdiffPatch(bool verbose)
        {
            this.verbose = verbose;
        }

        public void Apply(string baseFile, string deltaFile, string outputFile)
        {
            using (var basis = new FileStream(baseFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var delta = new FileStream(deltaFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                if (ReadInt(delta, 4) != DeltaMagic)
                {
                    throw new RdiffException("not an rdiff delta: " + deltaFile);
                }
                var buffer = new byte[64 * 1024];
                while (true)
                {
                    int cmd = delta.ReadByte();
                    if (cmd < 0) throw new RdiffException("delta ends without END command");
                    if (cmd == 0) break;
                    if (cmd >= 0x01 && cmd <= 0x40)
                    {
                        Copy(delta, output, cmd, buffer);
                    }
                    else if (cmd >= 0x41 && cmd <= 0x44)
                    {
                        long len = (long)ReadInt(delta, 1 << (cmd - 0x41));
                        Copy(delta, output, len, buffer);
                    }
                    else if (cmd >= 0x45 && cmd <= 0x54)
                    {
                        int k = cmd - 0x45;
                        long start = (long)ReadInt(delta, 1 << (k / 4));
                        long len = (long)ReadInt(delta, 1 << (k % 4));
                        basis.Seek(start, SeekOrigin.Begin);
                        Copy(basis, output, len, buffer);
                    }
                    else
                    {
                        throw new RdiffException("unknown delta command " + cmd);
                    }
                }
            }
        }

        private static void Copy(Stream from, Stream to, long length, byte[] buffer)
        {
            while (length > 0)
            {
                int n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                if (n <= 0) throw new RdiffException("delta refers past the end of its data");
                to.Write(buffer, 0, n);
                length -= n;
            }
        }

        private static ulong ReadInt(Stream s, int bytes)
        {
            ulong v = 0;
            for (int i = 0; i < bytes; i++)
            {
                int b = s.ReadByte();
                if (b < 0) throw new RdiffException("truncated delta");
                v = (v << 8) | (uint)b;
            }
            return v;
        }
    }

    /// <summary>MD5 as a HashAlgorithm the callers can create directly.</summary>
    public sealed class MD5Managed : HashAlgorithm
    {
        private readonly MD5 md5 = MD5.Create();

        public MD5Managed()
        {
            HashSizeValue = 128;
        }

        public override void Initialize()
        {
            md5.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            md5.TransformFinalBlock(new byte[0], 0, 0);
            return md5.Hash;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) md5.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>rsync's rolling weak checksum (characters offset by 31).</summary>
    internal static class RollingSum
    {
        private const int CharOffset = 31;

        public static uint Compute(byte[] data, int offset, int count)
        {
            uint s1 = 0, s2 = 0;
            for (int i = 0; i < count; i++)
            {
                s1 += (uint)(data[offset + i] + CharOffset);
                s2 += s1;
            }
            return ((s2 & 0xffff) << 16) | (s1 & 0xffff);
        }
    }

    /// <summary>MD4 (RFC 1320), the strong sum of the older signature format.</summary>
    internal static class Md4
    {
        public static byte[] Compute(byte[] data, int offset, int count)
        {
            uint a = 0x67452301, b = 0xefcdab89, c = 0x98badcfe, d = 0x10325476;
            long bitLength = (long)count * 8;
            int padded = ((count + 8) / 64 + 1) * 64;
            var msg = new byte[padded];
            Buffer.BlockCopy(data, offset, msg, 0, count);
            msg[count] = 0x80;
            for (int i = 0; i < 8; i++) msg[padded - 8 + i] = (byte)(bitLength >> (8 * i));
            var x = new uint[16];
            for (int blk = 0; blk < padded; blk += 64)
            {
                for (int i = 0; i < 16; i++) x[i] = BitConverter.ToUInt32(msg, blk + i * 4);
                uint aa = a, bb = b, cc = c, dd = d;
                int[] s1 = { 3, 7, 11, 19 };
                for (int i = 0; i < 16; i++)
                {
                    uint f = (b & c) | (~b & d);
                    uint t = Rotl(a + f + x[i], s1[i % 4]);
                    a = d; d = c; c = b; b = t;
                }
                int[] s2 = { 3, 5, 9, 13 };
                for (int i = 0; i < 16; i++)
                {
                    int k = (i % 4) * 4 + i / 4;
                    uint g = (b & c) | (b & d) | (c & d);
                    uint t = Rotl(a + g + x[k] + 0x5a827999, s2[i % 4]);
                    a = d; d = c; c = b; b = t;
                }
                int[] s3 = { 3, 9, 11, 15 };
                int[] order = { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };
                for (int i = 0; i < 16; i++)
                {
                    uint h = b ^ c ^ d;
                    uint t = Rotl(a + h + x[order[i]] + 0x6ed9eba1, s3[i % 4]);
                    a = d; d = c; c = b; b = t;
                }
                a += aa; b += bb; c += cc; d += dd;
            }
            var result = new byte[16];
            Buffer.BlockCopy(BitConverter.GetBytes(a), 0, result, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(b), 0, result, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(c), 0, result, 8, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(d), 0, result, 12, 4);
            return result;
        }

        private static uint Rotl(uint v, int s) => (v << s) | (v >> (32 - s));
    }

    /// <summary>Passes writes through and keeps the CRC32 (IEEE) of what was written.</summary>
    internal sealed class Crc32Stream : Stream
    {
        private static readonly uint[] Table = BuildTable();
        private readonly Stream inner;
        private uint crc = 0xffffffff;

        public Crc32Stream(Stream inner)
        {
            this.inner = inner;
        }

        public long Crc => (long)(crc ^ 0xffffffff);

        private static uint[] BuildTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++) crc = Table[(crc ^ buffer[offset + i]) & 0xff] ^ (crc >> 8);
            inner.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            Write(new[] { value }, 0, 1);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => throw new NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
