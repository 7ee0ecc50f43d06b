using System.IO;
using System.Security.Cryptography;

namespace SolsaTec.LANSync
{
    public enum NSCryptoStreamMode
    {
        Read = CryptoStreamMode.Read,
        Write = CryptoStreamMode.Write
    }

    /// <summary>
    /// The AES stream of a LAN transfer: decrypts what is read from (or encrypts what is written to)
    /// the peer connection with the sandbox's LAN key and the request's IV.
    /// </summary>
    public class NSCryptoStream : CryptoStream
    {
        public NSCryptoStream(Stream stream, ICryptoTransform transform, NSCryptoStreamMode mode)
            : base(stream, transform, (CryptoStreamMode)mode)
        {
        }
    }
}
