/*
 * Computes MD5 digests of streams and SHA-256 and HMAC-SHA256 digests of byte arrays through
 * static helpers. Each call creates its own hash object, so calls share no state, and the stream
 * helper puts the stream back where it found it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Rdiff;

namespace SolsaTec.Helpers
{
    public class HashAlgorithms
    {
        public const int SHA256_DIGEST_LEN = 32;
        public const int MD5_DIGEST_LEN = 16;

        public HashAlgorithms()
        {
        }

        /// <summary>
        /// Hashes from the current position to the end in 8 KB chunks, then restores the position
        /// even when hashing throws. An empty remainder throws ArgumentException instead of
        /// returning the digest of zero bytes.
        /// </summary>
        public static byte[] GetMd5Digest(Stream stream)
        {
            var originPosition = stream.Position;
            var streamLen = 0L;
            try
            {
                int len;
                var buffer = new byte[1024 * 8];
                HashAlgorithm md5;
                md5 = new MD5Managed();
                while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    md5.TransformBlock(buffer, 0, len, null, 0);
                    streamLen += len;
                }
                if (streamLen == 0)
                {
                    throw new ArgumentException("File is empty");
                }
                md5.TransformFinalBlock(new byte[0], 0, 0);
                return md5.Hash;
            }
            finally
            {
                stream.Position = originPosition;
            }
        }

        public static byte[] CalculateHMACSHA256(byte[] key, byte[] data, int offset, int len)
        {
            var hmacsha256 = new HMACSHA256(key);
            try
            {
                return hmacsha256.ComputeHash(data, offset, len);
            }
            finally
            {
                hmacsha256?.Dispose();
            }
        }

        public static byte[] CalculateHMACSHA256(byte[] key, byte[] data)
        {
            // Hashes the whole array; a null data fails on data.Length before the key is used.
            return CalculateHMACSHA256(key, data, 0, data.Length);
        }

        public static byte[] CalculateSha256(byte[] data)
        {
            var sha256 = SHA256.Create();
            try
            {
                return sha256.ComputeHash(data);
            }
            finally
            {
                sha256?.Dispose();
            }
        }
    }
}
