/*
 * Computes MD5, SHA-256 and HMAC-SHA256 digests of byte arrays and streams, and turns the MD5 of
 * UTF-8 text into a hex string. The string helper goes through the stream digest, so it shares
 * that method's rejection of empty input and its restoring of the stream position.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Renlenia.Common.Properties;
using Rdiff;

namespace Renlenia.Common.Helpers
{
  public class HashAlgorithms
  {
    public const int SHA256_DIGEST_LEN = 32;
    public const int MD5_DIGEST_LEN = 16;

    public static byte[] GetMd5Digest(Stream stream)
    {
      // Hashing starts at the current position, not at zero. The finally block puts the position
      // back even when the empty check throws, so the stream must be seekable.
      var originalPos = stream.Position;
      long len = 0;
      try
      {
        var buffer = new byte[8192];
        var md5 = new MD5Managed();
        int bytesRead;
        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
          md5.TransformBlock(buffer, 0, bytesRead, null, 0);
          len += bytesRead;
        }
        // A stream with no bytes left throws here instead of returning the MD5 of empty data.
        if (len == 0) throw new ArgumentException(Resources.EmptyData);
        md5.TransformFinalBlock(buffer, 0, 0);

        return md5.Hash;
      }
      finally
      {
        stream.Position = originalPos;
      }
    }

    public static byte[] CalculateHMACSHA256(byte[] key, byte[] data, int offset, int len)
    {
      using(var hmac = new HMACSHA256(key))
      {
        return hmac.ComputeHash(data, offset, len);
      }
    }

    public static byte[] CalculateHMACSHA256(byte[] key, byte[] data)
    {
      return CalculateHMACSHA256(key, data, 0, data.Length);
    }

    public static byte[] CalculateSha256(byte[] data)
    {
      using (var sha256 = new SHA256CryptoServiceProvider())
      {
        return sha256.ComputeHash(data);
      }
    }

    public static byte[] CalculateMd5(byte[] data)
    {
      using (var md5 = new MD5Managed())
      {
        return md5.ComputeHash(data);
      }
    }

    public static string CalculateMd5HashString(string input)
    {
      // Null and empty input come back unchanged, because GetMd5Digest would throw on zero bytes.
      if (string.IsNullOrEmpty(input)) return input;

      byte[] hashBytes;
      using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(input)))
      {
        hashBytes = GetMd5Digest(ms);
      }

      var sb = new StringBuilder();
      // Each byte becomes two uppercase hex digits, so 16 digest bytes give a 32-character string.
      foreach (var t in hashBytes) sb.Append(t.ToString("X2"));
      return sb.ToString();
    }
  }
}
