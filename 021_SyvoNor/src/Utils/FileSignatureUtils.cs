using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// The updater's package steps: test and unpack a signed update package, and the moves that
    /// put its folders in place.
    /// An update package is a .NET assembly (its version is the update's version) that embeds
    /// the resource "Updater.publish.pem", a PEM text of three blocks:
    /// "PUBLIC KEY" (the publisher's RSA key, X.509 SubjectPublicKeyInfo), "UPDATE" (the payload,
    /// a zip archive) and "SIGNATURE" (RSASSA-PSS with SHA-1 and MGF1-SHA-1 over the payload).
    /// </summary>
    public static class FileSignatureUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FileSignatureUtils));

        public const string PACKAGE_RESOURCE_NAME = "Updater.publish.pem";

        private const int SHA1_LENGTH = 20;

        public static bool TryDeleteDirectory(string path)
        {
            return IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(path));
        }

        /// <summary>
        /// Test-unpacks the package: every entry of its payload must unpack and match its CRC-32;
        /// nothing is written.
        /// </summary>
        public static bool UnzipTo(string packagePath)
        {
            try
            {
                using (var stream = Assembly.LoadFile(Path.GetFullPath(packagePath)).GetManifestResourceStream(PACKAGE_RESOURCE_NAME))
                {
                    return ReadZip(ReadPemBlocks(stream)["UPDATE"]).Count > 0;
                }
            }
            catch (Exception e)
            {
                Log.Warn("Unzip test failed: " + packagePath, e);
                return false;
            }
        }

        /// <summary>
        /// Checks the payload's signature with the publisher key of the package resource and, only
        /// when it holds, unpacks the payload into targetDir (emptied first).
        /// </summary>
        public static bool VerifyByRSASHA1PSS(Stream pem, string targetDir)
        {
            try
            {
                var blocks = ReadPemBlocks(pem);
                var payload = blocks["UPDATE"];
                if (!VerifyPss(blocks["PUBLIC KEY"], payload, blocks["SIGNATURE"]))
                {
                    Log.Warn("Signature of the update payload does not match");
                    return false;
                }

                TryDeleteDirectory(targetDir);
                Directory.CreateDirectory(targetDir);
                foreach (var entry in ReadZip(payload))
                {
                    var dest = Path.Combine(targetDir, entry.Key.Replace('/', Path.DirectorySeparatorChar));
                    if (entry.Key.EndsWith("/"))
                    {
                        Directory.CreateDirectory(dest);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.WriteAllBytes(dest, entry.Value);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Verifying the update package failed", e);
                return false;
            }
        }

        /// <summary>Moves a folder to a new place; the target must not exist yet.</summary>
        public static bool MoveDirectory(string source, string target)
        {
            try
            {
                IOUtils.MoveDirectory(source, target);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Move " + source + " to " + target + " failed", e);
                return false;
            }
        }

        /// <summary>
        /// Moves a file, or the content of a folder into target (merged; existing files replaced),
        /// and removes the emptied source.
        /// </summary>
        public static bool Mv(string source, string target)
        {
            try
            {
                if (File.Exists(source))
                {
                    IOUtils.MoveFile(source, target, true);
                    return true;
                }
                Directory.CreateDirectory(target);
                foreach (var entry in Directory.GetFileSystemEntries(source))
                {
                    var dest = Path.Combine(target, Path.GetFileName(entry));
                    if (Directory.Exists(entry) && Directory.Exists(dest))
                    {
                        if (!Mv(entry, dest)) return false;
                    }
                    else if (Directory.Exists(entry))
                    {
                        Directory.Move(entry, dest);
                    }
                    else
                    {
                        IOUtils.MoveFile(entry, dest, true);
                    }
                }
                Directory.Delete(source, true);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Mv " + source + " to " + target + " failed", e);
                return false;
            }
        }

        /// <summary>Copies a file or a folder tree onto target, replacing what is there.</summary>
        public static bool CopyDirectory(string source, string target)
        {
            try
            {
                if (File.Exists(source))
                {
                    File.Copy(source, target, true);
                }
                else
                {
                    IOUtils.CopyDirectory(source, target);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Copy " + source + " to " + target + " failed", e);
                return false;
            }
        }

        // The entries of a zip archive (stored or deflated) by name, each checked against its CRC-32.
        private static List<KeyValuePair<string, byte[]>> ReadZip(byte[] zip)
        {
            var eocd = zip.Length - 22;
            while (eocd >= 0 && BitConverter.ToUInt32(zip, eocd) != 0x06054B50) eocd--;
            if (eocd < 0)
            {
                throw new InvalidDataException("no zip end record");
            }

            var entries = new List<KeyValuePair<string, byte[]>>();
            var pos = (int)BitConverter.ToUInt32(zip, eocd + 16);
            for (int i = 0, count = BitConverter.ToUInt16(zip, eocd + 10); i < count; i++)
            {
                if (BitConverter.ToUInt32(zip, pos) != 0x02014B50)
                {
                    throw new InvalidDataException("bad zip directory entry");
                }
                var method = BitConverter.ToUInt16(zip, pos + 10);
                var crc = BitConverter.ToUInt32(zip, pos + 16);
                var compressedSize = (int)BitConverter.ToUInt32(zip, pos + 20);
                var size = (int)BitConverter.ToUInt32(zip, pos + 24);
                var nameLength = BitConverter.ToUInt16(zip, pos + 28);
                var name = Encoding.UTF8.GetString(zip, pos + 46, nameLength);
                var local = (int)BitConverter.ToUInt32(zip, pos + 42);
                pos += 46 + nameLength + BitConverter.ToUInt16(zip, pos + 30) + BitConverter.ToUInt16(zip, pos + 32);

                var dataStart = local + 30 + BitConverter.ToUInt16(zip, local + 26) + BitConverter.ToUInt16(zip, local + 28);
                var data = new byte[size];
                if (method == 0)
                {
                    Buffer.BlockCopy(zip, dataStart, data, 0, size);
                }
                else if (method == 8)
                {
                    using (var inflater = new DeflateStream(new MemoryStream(zip, dataStart, compressedSize), CompressionMode.Decompress))
                    {
                        if (IOUtils.TryReadFully(inflater, data) != size) throw new InvalidDataException("short zip entry " + name);
                    }
                }
                else
                {
                    throw new InvalidDataException("unsupported zip method " + method);
                }
                if (Crc32(data) != crc)
                {
                    throw new InvalidDataException("CRC mismatch in " + name);
                }
                entries.Add(new KeyValuePair<string, byte[]>(name, data));
            }
            return entries;
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }

        private static Dictionary<string, byte[]> ReadPemBlocks(Stream pem)
        {
            var blocks = new Dictionary<string, byte[]>();
            string label = null;
            var body = new StringBuilder();
            using (var reader = new StreamReader(pem, Encoding.ASCII))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith("-----BEGIN ") && line.EndsWith("-----"))
                    {
                        label = line.Substring(11, line.Length - 16);
                        body.Clear();
                    }
                    else if (label != null && line == "-----END " + label + "-----")
                    {
                        blocks[label] = Convert.FromBase64String(body.ToString());
                        label = null;
                    }
                    else if (label != null)
                    {
                        body.Append(line);
                    }
                }
            }
            return blocks;
        }

        // EMSA-PSS verification (RFC 8017 9.1.2) with SHA-1; the salt length is read from the encoding.
        private static bool VerifyPss(byte[] subjectPublicKeyInfo, byte[] message, byte[] signature)
        {
            BigInteger modulus, exponent;
            ReadRsaPublicKey(subjectPublicKeyInfo, out modulus, out exponent);
            var k = (int)((BitLength(modulus) + 7) / 8);
            var s = FromBigEndian(signature);
            if (signature.Length != k || s >= modulus)
            {
                return false;
            }

            var emBits = BitLength(modulus) - 1;
            var emLen = (int)((emBits + 7) / 8);
            var em = ToBigEndian(BigInteger.ModPow(s, exponent, modulus), k);
            if (emLen < k)
            {
                if (em[0] != 0) return false;
                em = em.Skip(1).ToArray();
            }
            if (emLen < SHA1_LENGTH + 2 || em[emLen - 1] != 0xBC)
            {
                return false;
            }

            var dbLen = emLen - SHA1_LENGTH - 1;
            var h = em.Skip(dbLen).Take(SHA1_LENGTH).ToArray();
            var zeroBits = 8 * emLen - (int)emBits;
            var topMask = (byte)(0xFF >> zeroBits);
            if ((em[0] & ~topMask) != 0)
            {
                return false;
            }

            var db = Mgf1(h, dbLen);
            for (var i = 0; i < dbLen; i++) db[i] ^= em[i];
            db[0] &= topMask;
            var sep = 0;
            while (sep < dbLen && db[sep] == 0) sep++;
            if (sep == dbLen || db[sep] != 0x01)
            {
                return false;
            }

            using (var sha1 = SHA1.Create())
            {
                var mHash = sha1.ComputeHash(message);
                var mPrime = new byte[8].Concat(mHash).Concat(db.Skip(sep + 1)).ToArray();
                return sha1.ComputeHash(mPrime).SequenceEqual(h);
            }
        }

        private static byte[] Mgf1(byte[] seed, int length)
        {
            var mask = new List<byte>(length + SHA1_LENGTH);
            using (var sha1 = SHA1.Create())
            {
                for (uint counter = 0; mask.Count < length; counter++)
                {
                    var c = new[] { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
                    mask.AddRange(sha1.ComputeHash(seed.Concat(c).ToArray()));
                }
            }
            return mask.Take(length).ToArray();
        }

        // SubjectPublicKeyInfo ::= SEQUENCE { AlgorithmIdentifier, BIT STRING { RSAPublicKey ::= SEQUENCE { n, e } } }
        private static void ReadRsaPublicKey(byte[] der, out BigInteger modulus, out BigInteger exponent)
        {
            var pos = 0;
            ReadTag(der, ref pos, 0x30);
            var algorithmLength = ReadTag(der, ref pos, 0x30);
            pos += algorithmLength;
            ReadTag(der, ref pos, 0x03);
            pos++; // unused bits
            ReadTag(der, ref pos, 0x30);
            var nLength = ReadTag(der, ref pos, 0x02);
            modulus = FromBigEndian(der.Skip(pos).Take(nLength).ToArray());
            pos += nLength;
            var eLength = ReadTag(der, ref pos, 0x02);
            exponent = FromBigEndian(der.Skip(pos).Take(eLength).ToArray());
        }

        private static int ReadTag(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
            {
                throw new CryptographicException("Unexpected DER tag in the public key");
            }
            int length = der[pos++];
            if (length > 0x80)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++) length = (length << 8) | der[pos++];
            }
            return length;
        }

        private static BigInteger FromBigEndian(byte[] bytes)
        {
            return new BigInteger(bytes.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] ToBigEndian(BigInteger value, int length)
        {
            var bytes = value.ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            return new byte[length - bytes.Length].Concat(bytes).ToArray();
        }

        private static long BitLength(BigInteger value)
        {
            long bits = 0;
            for (; value > 0; value >>= 1) bits++;
            return bits;
        }
    }
}
