using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Rdiff
{
    /// <summary>
    /// Builds an rdiff delta of a new file against the signature of its basis (the signature file
    /// RdiffSignatureBuilder wrote), in the command stream RdiffPatch applies: magic, then COPY of
    /// matched basis blocks and LITERAL runs of new bytes, then END.
    /// </summary>
    public class RdiffDelta
    {
        private readonly long signatureCrc32;

        private readonly int bufferSize;

        private readonly bool verbose;

        /// <param name="signatureCrc32">CRC32 of the signature file as recorded when it was built;
        /// a signature file that no longer matches it is refused.</param>
        /// <param name="bufferSize">Read buffer size for the signature file.</param>
        public RdiffDelta(long signatureCrc32, int bufferSize, bool verbose)
        {
            this.signatureCrc32 = signatureCrc32;
            this.bufferSize = bufferSize;
            this.verbose = verbose;
        }

        public void Build(string signaturePath, Stream newFile, string deltaPath)
        {
            int blockLength;
            int strongSumLength;
            bool md4;
            Dictionary<uint, List<KeyValuePair<long, byte[]>>> blocks = ReadSignature(signaturePath, out blockLength, out strongSumLength, out md4);

            newFile.Seek(0, SeekOrigin.Begin);
            byte[] data = new byte[newFile.Length];
            if (RdiffSignatureBuilder.ReadFully(newFile, data) != data.Length)
            {
                throw new RdiffException("the new file changed while its delta was built");
            }

            using (var output = new FileStream(deltaPath, FileMode.Create, FileAccess.Write))
            {
                RdiffSignatureBuilder.WriteUInt32(output, RdiffPatch.DeltaMagic);
                long literalStart = 0;
                long pos = 0;
                while (pos + blockLength <= data.Length)
                {
                    long match = FindBlock(blocks, data, pos, blockLength, strongSumLength, md4);
                    if (match < 0)
                    {
                        pos++;
                        continue;
                    }
                    WriteLiteral(output, data, literalStart, pos - literalStart);
                    WriteCopy(output, match * blockLength, blockLength);
                    pos += blockLength;
                    literalStart = pos;
                }
                WriteLiteral(output, data, literalStart, data.Length - literalStart);
                output.WriteByte(0);
            }
        }

        private Dictionary<uint, List<KeyValuePair<long, byte[]>>> ReadSignature(string signaturePath, out int blockLength, out int strongSumLength, out bool md4)
        {
            byte[] signature;
            using (var input = new FileStream(signaturePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize))
            {
                signature = new byte[input.Length];
                RdiffSignatureBuilder.ReadFully(input, signature);
            }
            using (var crc = new Crc32Stream(Stream.Null))
            {
                crc.Write(signature, 0, signature.Length);
                if (crc.Crc != signatureCrc32)
                {
                    throw new RdiffException("signature file " + signaturePath + " does not match its recorded CRC32");
                }
            }
            if (signature.Length < 12)
            {
                throw new RdiffException("truncated signature " + signaturePath);
            }
            uint magic = ReadUInt32(signature, 0);
            if (magic != RdiffSignatureBuilder.Md4SignatureMagic && magic != RdiffSignatureBuilder.Md5SignatureMagic)
            {
                throw new RdiffException("not an rdiff signature: " + signaturePath);
            }
            md4 = magic == RdiffSignatureBuilder.Md4SignatureMagic;
            blockLength = (int)ReadUInt32(signature, 4);
            strongSumLength = (int)ReadUInt32(signature, 8);
            var blocks = new Dictionary<uint, List<KeyValuePair<long, byte[]>>>();
            long index = 0;
            for (int offset = 12; offset + 4 + strongSumLength <= signature.Length; offset += 4 + strongSumLength, index++)
            {
                uint weak = ReadUInt32(signature, offset);
                byte[] strong = new byte[strongSumLength];
                Buffer.BlockCopy(signature, offset + 4, strong, 0, strongSumLength);
                List<KeyValuePair<long, byte[]>> list;
                if (!blocks.TryGetValue(weak, out list))
                {
                    blocks[weak] = list = new List<KeyValuePair<long, byte[]>>();
                }
                list.Add(new KeyValuePair<long, byte[]>(index, strong));
            }
            if (verbose)
            {
                Console.Error.WriteLine("rdiff: {0} basis blocks of {1} bytes", index, blockLength);
            }
            return blocks;
        }

        private static long FindBlock(Dictionary<uint, List<KeyValuePair<long, byte[]>>> blocks, byte[] data, long pos, int blockLength, int strongSumLength, bool md4)
        {
            List<KeyValuePair<long, byte[]>> candidates;
            if (!blocks.TryGetValue(RollingSum.Compute(data, (int)pos, blockLength), out candidates))
            {
                return -1;
            }
            byte[] strong;
            if (md4)
            {
                strong = Md4.Compute(data, (int)pos, blockLength);
            }
            else
            {
                using (var md5 = MD5.Create())
                {
                    strong = md5.ComputeHash(data, (int)pos, blockLength);
                }
            }
            foreach (KeyValuePair<long, byte[]> candidate in candidates)
            {
                bool same = true;
                for (int i = 0; i < strongSumLength && same; i++)
                {
                    same = candidate.Value[i] == strong[i];
                }
                if (same)
                {
                    return candidate.Key;
                }
            }
            return -1;
        }

        private static void WriteLiteral(Stream output, byte[] data, long start, long length)
        {
            if (length <= 0)
            {
                return;
            }
            output.WriteByte(0x44);
            WriteInt(output, (ulong)length, 8);
            output.Write(data, (int)start, (int)length);
        }

        private static void WriteCopy(Stream output, long start, long length)
        {
            // 0x45 + 4 * startSizeIndex + lengthSizeIndex, with 8-byte start and length.
            output.WriteByte(0x45 + 4 * 3 + 3);
            WriteInt(output, (ulong)start, 8);
            WriteInt(output, (ulong)length, 8);
        }

        private static void WriteInt(Stream output, ulong value, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--)
            {
                output.WriteByte((byte)(value >> (8 * i)));
            }
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
