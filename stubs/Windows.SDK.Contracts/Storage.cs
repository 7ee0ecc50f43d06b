// Stand-in for Windows.Storage (folders of the local file system) and Windows.Storage.Streams.IBuffer.
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    public interface IStorageFolder
    {
        string Path { get; }
    }

    public sealed class StorageFolder : IStorageFolder
    {
        private StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('\\', '/'));

        /// <exception cref="FileNotFoundException">The folder does not exist (from the operation's result).</exception>
        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return new TaskAsyncOperation<StorageFolder>(Task.Run(() =>
            {
                if (!Directory.Exists(path))
                {
                    throw new FileNotFoundException("The folder does not exist.", path);
                }

                return new StorageFolder(System.IO.Path.GetFullPath(path));
            }));
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }

        uint Length { get; set; }
    }

    /// <summary>A buffer over a byte array.</summary>
    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
            Length = (uint)bytes.Length;
        }

        internal byte[] Bytes { get; }

        public uint Capacity => (uint)Bytes.Length;

        public uint Length { get; set; }
    }
}

namespace Windows.Security.Cryptography
{
    using System;
    using System.Text;
    using Windows.Storage.Streams;

    public enum BinaryStringEncoding
    {
        Utf8 = 0,
        Utf16LE = 1,
        Utf16BE = 2
    }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            return new ByteBuffer(GetEncoding(encoding).GetBytes(value));
        }

        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer)
        {
            var bytes = ((ByteBuffer)buffer).Bytes;
            return GetEncoding(encoding).GetString(bytes, 0, (int)buffer.Length);
        }

        private static Encoding GetEncoding(BinaryStringEncoding encoding)
        {
            switch (encoding)
            {
                case BinaryStringEncoding.Utf8:
                    return new UTF8Encoding(false);
                case BinaryStringEncoding.Utf16LE:
                    return new UnicodeEncoding(false, false);
                case BinaryStringEncoding.Utf16BE:
                    return new UnicodeEncoding(true, false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(encoding));
            }
        }
    }
}
