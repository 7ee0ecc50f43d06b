/*
 * Turns an embedded data stream into a byte array, following a small header that says whether the
 * payload is DES-encrypted, deflate-compressed, both, or neither. Results are assembled in two
 * static memory streams reused across calls, which is why the normal entry point holds a shared
 * lock while reading. ReadResource calls DecryptLocked and falls back to an unlocked read only if
 * taking the lock raises a host protection error. When the header carries an all-zero key, the DES
 * key is taken from the executing assembly's public key token.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

#nullable disable
namespace App
{
  internal class StreamDecryptor
  {
    private static readonly object syncRoot;
    private static readonly int decryptCapacity;
    private static readonly int inflateCapacity;
    private static readonly MemoryStream decryptBuffer;
    private static readonly MemoryStream inflateBuffer;
    private static readonly byte seed;

    static StreamDecryptor()
    {
      // int.MaxValue and int.MinValue act as markers for capacities that were never set.
      StreamDecryptor.decryptBuffer = (MemoryStream) null;
      StreamDecryptor.inflateBuffer = (MemoryStream) null;
      StreamDecryptor.decryptCapacity = int.MaxValue;
      StreamDecryptor.inflateCapacity = int.MinValue;
      StreamDecryptor.decryptBuffer = new MemoryStream(0);
      StreamDecryptor.inflateBuffer = new MemoryStream(0);
      StreamDecryptor.syncRoot = new object();
    }

    private static string GetSimpleName(Assembly assembly)
    {
      string fullName = assembly.FullName;
      // Keeps the text before the first comma of the full name; a name with no comma is returned
      // whole.
      int length = fullName.IndexOf(',');
      if (length >= 0)
        fullName = fullName.Substring(0, length);
      return fullName;
    }

    private static byte[] GetPublicKeyToken(Assembly assembly)
    {
      try
      {
        string fullName = assembly.FullName;
        int num = fullName.IndexOf("PublicKeyToken=");
        if (num < 0)
        {
          num = fullName.IndexOf("publickeytoken=");
        }
        if (num < 0)
          return (byte[]) null;
        // Skips the 15 characters of the "PublicKeyToken=" marker to reach the token's hex text.
        int startIndex = num + 15;
        // A token text that starts with either of these two character codes yields no token.
        if ((int) fullName[startIndex] == 110 || (int) fullName[startIndex] == 78)
          return (byte[]) null;
        // Sixteen hex characters are parsed into a long, and its bytes are reversed so that the
        // array follows the text order of the hex digits on a little-endian machine; any parse
        // failure falls to the empty catch and returns null.
        string s = fullName.Substring(startIndex, 16);
        long int64 = long.Parse(s, NumberStyles.HexNumber);
        byte[] bytes = BitConverter.GetBytes(int64);
        Array.Reverse((Array) bytes);
        return bytes;
      }
      catch
      {
      }
      return (byte[]) null;
    }

    internal static byte[] DecryptLocked(Stream stream)
    {
      byte[] obj;
      object obj1;
      // Serialises use of the static buffers that ReadStream writes into.
      Monitor.Enter(obj1 = StreamDecryptor.syncRoot);
      try
      {
        obj = StreamDecryptor.ReadStream(97L, stream);
      }
      finally
      {
        Monitor.Exit(obj1);
      }
      return obj;
    }

    internal static byte[] ReadResource(
      long seed,
      Stream stream)
    {
      try
      {
        return StreamDecryptor.DecryptLocked(stream);
      }
      catch (HostProtectionException ex)
      {
        return StreamDecryptor.ReadStream(97L, stream);
      }
    }

    internal static byte[] ReadStream(
      long seed,
      Stream stream)
    {
      Stream stream1 = stream;
      MemoryStream memoryStream1 = (MemoryStream) null;
      // Skips three header bytes before the flag byte.
      for (int index = 1; index < 4; ++index)
      {
        int num = stream.ReadByte();
      }
      ushort num1 = (ushort) stream.ReadByte();
      // The flag byte is inverted before its bits are tested: a byte of 0xF5 becomes 0xFF0A, which
      // has both bit 2 (decrypt) and bit 8 (inflate) set, while 0xFF becomes 0xFF00, so the rest
      // is returned as raw bytes.
      ushort num2 = (ushort) ~num1;
      if (((int) num2 & 2) != 0)
      {
        DESCryptoServiceProvider cryptoServiceProvider = new DESCryptoServiceProvider();
        byte[] buffer1 = new byte[8];
        // After the flag come an 8-byte IV and then an 8-byte key.
        int num3 = stream.Read(buffer1, 0, 8);
        cryptoServiceProvider.IV = buffer1;
        byte[] buffer2 = new byte[8];
        int num4 = stream.Read(buffer2, 0, 8);
        bool flag = true;
        foreach (byte num5 in buffer2)
        {
          if ((int) num5 != 0)
          {
            flag = false;
            break;
          }
        }
        if (flag)
          buffer2 = StreamDecryptor.GetPublicKeyToken(Assembly.GetExecutingAssembly());
        cryptoServiceProvider.Key = buffer2;
        if (StreamDecryptor.decryptBuffer == null)
        {
          if (StreamDecryptor.decryptCapacity == int.MaxValue)
            StreamDecryptor.decryptBuffer.Capacity = (int) stream.Length;
          else
            StreamDecryptor.decryptBuffer.Capacity = StreamDecryptor.decryptCapacity;
        }
        // Output is written from the start of the shared buffer on each call.
        StreamDecryptor.decryptBuffer.Position = 0L;
        using (ICryptoTransform decryptor = cryptoServiceProvider.CreateDecryptor())
        {
          int inputBlockSize = decryptor.InputBlockSize;
          int outputBlockSize = decryptor.OutputBlockSize;
          byte[] inputBuffer = new byte[decryptor.InputBlockSize];
          byte[] outputBuffer = new byte[decryptor.OutputBlockSize];
          int num6;
          // Whole blocks are transformed while more than one block of input remains, leaving the
          // last block for TransformFinalBlock, which handles the final block's padding.
          for (num6 = (int) stream.Position; (long) (num6 + inputBlockSize) < stream.Length; num6 += inputBlockSize)
          {
            int num7 = stream.Read(inputBuffer, 0, inputBlockSize);
            int count = decryptor.TransformBlock(inputBuffer, 0, inputBlockSize, outputBuffer, 0);
            StreamDecryptor.decryptBuffer.Write(outputBuffer, 0, count);
          }
          int num8 = stream.Read(inputBuffer, 0, (int) stream.Length - num6);
          byte[] buffer3 = decryptor.TransformFinalBlock(inputBuffer, 0, (int) stream.Length - num6);
          StreamDecryptor.decryptBuffer.Write(buffer3, 0, buffer3.Length);
          MemoryStream memoryStream2 = StreamDecryptor.decryptBuffer;
          // Inflation then reads the decrypted bytes instead of the original stream.
          stream1 = (Stream) memoryStream2;
          memoryStream2.Position = 0L;
          memoryStream1 = StreamDecryptor.decryptBuffer;
        }
      }
      if (((int) num2 & 8) != 0)
      {
        if (StreamDecryptor.inflateBuffer == null)
        {
          if (StreamDecryptor.inflateCapacity == int.MinValue)
            StreamDecryptor.inflateBuffer.Capacity = (int) stream1.Length * 2;
          else
            StreamDecryptor.inflateBuffer.Capacity = StreamDecryptor.inflateCapacity;
        }
        StreamDecryptor.inflateBuffer.Position = 0L;
        // Decompresses either the decrypted buffer or the original stream after the header,
        // depending on whether decryption ran.
        DeflateStream deflateStream = new DeflateStream(stream1, CompressionMode.Decompress);
        int length1 = 1000;
        byte[] buffer = new byte[length1];
        int length2;
        do
        {
          length2 = deflateStream.Read(buffer, 0, length1);
          if (length2 > 0)
            StreamDecryptor.inflateBuffer.Write(buffer, 0, length2);
        }
        while (length2 >= length1);
        memoryStream1 = StreamDecryptor.inflateBuffer;
      }
      // If neither flag bit is set, the bytes after the header are copied out as they are.
      if (memoryStream1 != null)
        return memoryStream1.ToArray();
      byte[] buffer4 = new byte[stream.Length - stream.Position];
      int num9 = stream.Read(buffer4, 0, buffer4.Length);
      return buffer4;
    }
  }
}
