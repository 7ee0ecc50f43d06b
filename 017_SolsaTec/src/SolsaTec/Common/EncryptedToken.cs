/*
 * Turns a string into a machine-bound JSON token and back. Encrypt AES-encrypts the UTF-8 text and
 * stores a BCrypt hash of the plaintext beside it. Decrypt reverses this and rejects a token whose
 * decrypted text fails the hash check. IsValid runs the same steps but answers false instead of
 * throwing. All three derive the key the same way in CalculateCipherKey, so a token made on one
 * machine only opens where the SMBIOS UUID reads the same.
 */
using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EncryptedToken
    {
        /// <summary>
        /// Private, so outside code cannot build a token directly.
        /// </summary>
        private EncryptedToken() { }

        private const string EmbedAes128Key = "<EMBEDDED_AES128_KEY>";
        private static readonly ILog Log = LogManager.GetLogger(typeof(EncryptedToken));

        [JsonProperty("checkSum")]
        public string CheckSum { get; private set; }

        [JsonProperty("cipherText")]
        public byte[] CipherText { get; private set; }

        /// <summary>
        /// Any failure inside the try, including a checksum mismatch, is rethrown as FatalException
        /// carrying the whole input text. The null-or-empty check sits before the try and is not
        /// wrapped.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(cipherText), "入参不应为 null");
            try
            {
                var encryptedToken = JsonConvert.DeserializeObject<EncryptedToken>(cipherText);
                var key = CalculateCipherKey();
                // The 16-byte derived key is passed in both key positions of the AES call,
                // matching Encrypt.
                var plainText = StringUtils.UTF8BytesToString(CipherUtils.AES128Decrypt(encryptedToken.CipherText, key, key));
                if (!BCrypt.CheckPassword(plainText, encryptedToken.CheckSum))
                {
                    throw new FatalException("密文校验失败，不一致");
                }

                return plainText;
            }
            catch (Exception e)
            {
                throw new FatalException("解密失败: " + cipherText + ", 可能就是字面量: ", e);
            }
        }

        public static string Encrypt(string plainText)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(plainText), "入参不应为 null");
            try
            {
                var key = CalculateCipherKey();
                var cipherBytes = CipherUtils.AES128Encrypt(StringUtils.StringToUTF8Bytes(plainText), key, key);
                // A fresh salt on each call means encrypting the same text twice gives different
                // checkSum values; BCrypt.CheckPassword still accepts both.
                var checkSum = BCrypt.HashPassword(plainText, BCrypt.GenerateSalt());
                var cipherText = JsonConvert.SerializeObject(new EncryptedToken
                {
                    CheckSum = checkSum,
                    CipherText = cipherBytes,
                });

                return cipherText;
            }
            catch (Exception e)
            {
                throw new FatalException("加密失败", e);
            }
        }

        public static bool IsValid(string cipherText)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(cipherText), "入参不应为 null");
            try
            {
                var encryptedToken = JsonUtils.DeserializeObject<EncryptedToken>(cipherText);
                var key = CalculateCipherKey();
                var plainText = StringUtils.UTF8BytesToString(
                    CipherUtils.AES128Decrypt(encryptedToken.CipherText, key, key));
                return BCrypt.CheckPassword(plainText, encryptedToken.CheckSum);
            }
            catch (Exception ex)
            {
                // Every failure, whether bad JSON, a wrong key or a hash mismatch, is logged and
                // reported as false.
                Log.Warn("IsValid() returned false", ex);
                return false;
            }
        }

        /// <summary>
        /// The constant plus the UUID is hashed with SHA-256 into 32 bytes, and the first 16 become
        /// the AES-128 key; the state check guards that the hash gave at least 16 bytes.
        /// </summary>
        private static byte[] CalculateCipherKey()
        {
            var bytes = HashAlgorithms.CalculateSha256(StringUtils.StringToUTF8Bytes(EmbedAes128Key + DeviceUtils.GetSmBiosUuid()));
            Preconditions.CheckState(bytes.Length >= 16);
            return bytes.Take(16).ToArray();
        }
    }
}
