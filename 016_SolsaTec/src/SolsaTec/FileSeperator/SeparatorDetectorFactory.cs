/*
 * Hands out a separator detector built on a windowed Rabin fingerprint over 48 bytes. Each thread
 * builds its own detector on the first call and resets it with a new mask on later calls.
 */
using System;
using SolsaTec.FileSeperator.Fingerprint;
namespace SolsaTec.FileSeperator
{
    class SeparatorDetectorFactory
    {
        /// <summary>
        /// windows of length n-bytes
        /// </summary>
        public const int WINDOW_SIZE = 48;

        private const ulong IRREDUCIBLE_POLYNOMIAL = 13851130947503302UL;

        /// <summary>
        /// Per-thread storage, so a second GetInstance call on the same thread resets the detector
        /// that earlier callers on that thread still hold.
        /// </summary>
        [ThreadStatic]
        private static ISeparatorDetector instance;

        public static ISeparatorDetector GetInstance(int numberOfZero)
        {
            if(numberOfZero<=0)
                throw new ArgumentException(numberOfZero+" is less than 1");

            // Sets the low numberOfZero bits. For example, 13 gives (1 << 13) - 1 = 8191.
            ulong bitMask = (1UL << numberOfZero) - 1;

            if (instance == null)
            {
                Polynomial polynomial = new Polynomial(IRREDUCIBLE_POLYNOMIAL);
                IFingerprint fingerprint = new RabinFingerprintWindowed(polynomial, WINDOW_SIZE);
                instance = new RabinFingerprintDetector(fingerprint, bitMask, WINDOW_SIZE);
            }
            else
            {
                instance.Reset(bitMask);
            }
            return instance;
        }
    }
}
