// Stand-in for Blake2Fast's Blake2s (the package is not served). The served Konscious library has
// BLAKE2b only, so the digest is BLAKE2b with the requested length (1-32 bytes): the client uses it
// only as an in-process key (command hash codes, path counting), never to match a digest made
// elsewhere.
using System;
using Konscious.Security.Cryptography;

namespace Blake2Fast
{
    public static class Blake2s
    {
        public static byte[] ComputeHash(int digestLength, ReadOnlySpan<byte> input)
        {
            if (digestLength < 1 || digestLength > 32)
            {
                throw new ArgumentOutOfRangeException(nameof(digestLength));
            }
            using (var blake2 = new HMACBlake2B(digestLength * 8))
            {
                return blake2.ComputeHash(input.ToArray());
            }
        }
    }
}
