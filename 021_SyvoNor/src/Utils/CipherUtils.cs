using System.Security.Cryptography;

namespace SyvoNor.Utils
{
    /// <summary>
    /// AES-128 in CBC mode with PKCS7 padding, as LAN sync and the stored token use it: a 16-byte
    /// key and a 16-byte IV per message.
    /// </summary>
    public static class CipherUtils
    {
        private const int AES128_BYTES = 16;

        private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

        public static byte[] GenerateAES128IV()
        {
            var iv = new byte[AES128_BYTES];
            lock (Random)
            {
                Random.GetBytes(iv);
            }
            return iv;
        }

        public static ICryptoTransform CreateAES128Transform(byte[] key, byte[] iv, bool forEncryption)
        {
            Preconditions.CheckArgument(key != null && key.Length == AES128_BYTES, "AES-128 needs a 16-byte key");
            Preconditions.CheckArgument(iv != null && iv.Length == AES128_BYTES, "AES-128 needs a 16-byte IV");
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                return forEncryption ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
            }
        }

        public static byte[] AES128Encrypt(byte[] plain, byte[] key, byte[] iv)
        {
            using (ICryptoTransform transform = CreateAES128Transform(key, iv, true))
            {
                return transform.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        public static byte[] AES128Decrypt(byte[] cipher, byte[] key, byte[] iv)
        {
            return AES128Decrypt(cipher, 0, cipher.Length, key, iv);
        }

        /// <summary>
        /// Decrypts count bytes from offset; a wrong key or damaged data raises
        /// CryptographicException (bad padding).
        /// </summary>
        public static byte[] AES128Decrypt(byte[] cipher, int offset, int count, byte[] key, byte[] iv)
        {
            using (ICryptoTransform transform = CreateAES128Transform(key, iv, false))
            {
                return transform.TransformFinalBlock(cipher, offset, count);
            }
        }
    }
}
