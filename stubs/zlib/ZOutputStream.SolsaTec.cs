using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

// Stand-in for the zlib.net (ComponentAce) classes the client calls: ZOutputStream writes the
// zlib format (RFC 1950: header, deflate data, Adler-32) through SharpZipLib's deflater, which
// writes the same format when its header is not suppressed.
namespace zlib
{
    /// <summary>Compression levels, as zlib numbers them.</summary>
    public sealed class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
        public const int Z_NO_COMPRESSION = 0;
        public const int Z_BEST_SPEED = 1;
        public const int Z_BEST_COMPRESSION = 9;
    }

    /// <summary>
    /// Compresses what is written to it into the wrapped stream; closing it writes the last
    /// block and the checksum, and closes the wrapped stream.
    /// </summary>
    public class ZOutputStream : DeflaterOutputStream
    {
        public ZOutputStream(Stream output, int level)
            : base(output, new Deflater(level, false))
        {
            IsStreamOwner = true;
        }
    }
}
