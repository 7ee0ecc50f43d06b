using System;
using SyvoNor.Utils;

namespace Downstream
{
    // Fixed-size circular byte buffer
    internal class CircularByteBuffer
    {

        private int writeIndex = 0;
        private int readIndex = 0;
        private int byteCount = 0;

        private readonly int blockSize;

        private readonly byte[] buffer;

        public CircularByteBuffer(int blockSize)
        {
            buffer = new byte[blockSize];
            this.blockSize = blockSize;
        }

        public void Reset()
        {
            writeIndex = 0;
            readIndex = 0;
            byteCount = 0;
        }

        public void Write(byte value)
        {
            buffer[writeIndex++] = value;
            writeIndex %= blockSize;
            // At most blockSize unread bytes may be held at once.
            if (++byteCount > blockSize)
            {
                throw new ApplicationException("Too many bytes were written into block" +
                    " - writeIndex = " + writeIndex.ToString() +
                    " - readIndex = " + readIndex.ToString() +
                    " - byteCount = " + byteCount.ToString() +
                    " - blockSize = " + blockSize.ToString());
            }
        }

        public byte Read()
        {
            byte b = buffer[readIndex++];
            readIndex %= blockSize;
            if (--byteCount < 0)
            {
                throw new ApplicationException("Attempted to read past end of block" +
                    " - writeIndex = " + writeIndex.ToString() +
                    " - readIndex = " + readIndex.ToString() +
                    " - byteCount = " + byteCount.ToString() +
                    " - blockSize = " + blockSize.ToString());
            }
            return b;
        }

        public bool IsFull()
        {
            return (blockSize == byteCount);
        }
    }

    /// <summary>
    /// Detects chunk boundaries using a rolling hash.
    /// </summary>
    internal class BoundaryDetector : BoundaryDetectorBase
    {
        private readonly IRollingHasher hasher;

        private readonly int windowSize;

        private int bytesSeen;

        private ulong mask;

        public BoundaryDetector(IRollingHasher hasher,
            ulong mask, int windowSize)
        {
            this.hasher = hasher;
            this.mask = mask;
            this.windowSize = windowSize;
        }

        /// <summary>
        /// Feeds the next byte into the rolling hash.
        /// </summary>
        /// <param name="value">The next byte to be added to the hash.</param>
        /// <returns>Returns true when the masked bits of the hash are all zero</returns>
        public bool IsBoundary(byte value)
        {
            bool isBoundary = false;

            hasher.Update(value);

            // No boundary is reported until windowSize bytes have been fed since the last reset,
            // so the tested hash always spans a full window.
            if (++bytesSeen >= windowSize)
            {
                // With n mask bits and evenly spread hash values, about one position in 2^n
                // matches; for 13 bits, roughly one in 8192.
                isBoundary = ((hasher.GetHash() & mask) == 0);
            }

            return isBoundary;
        }

        /// <summary>
        /// Resets the hash and sets a new mask.
        /// </summary>
        /// <param name="mask">The bits of the hash that must be zero at a boundary.</param>
        public void Reset(ulong mask)
        {
            // The hasher's reset also empties its byte window, so hash and window start together.
            hasher.Reset();
            bytesSeen = 0;
            this.mask = mask;
        }

        public void Reset()
        {
            Reset(mask);
        }
    }

    /// <summary>
    /// Factory class to avoid direct reference to implementation.
    /// </summary>
    internal class BoundaryDetectorFactory
    {

        /// <summary>
        /// The number of bytes covered by the rolling window.
        /// </summary>
        public const int WindowSize = 48;

        /// <summary>
        /// The polynomial used by the rolling hash.
        /// </summary>
        private const ulong DefaultPolynomial = 13851130947503302UL;

        #region Member Variables

        /// <summary>
        /// ThreadStatic gives each thread its own detector, null on first use there. Create hands
        /// back that same object every time, resetting it, so a caller on the same thread must be
        /// done with the previous one.
        /// </summary>
        [ThreadStatic]
        private static BoundaryDetectorBase cachedDetector;

        #endregion

        #region Constructors

        public BoundaryDetectorFactory()
        {
        }
        #endregion

        /// <summary>
        /// Returns the boundary detector of the current thread, reset with a new mask.
        /// </summary>
        /// <param name="maskBits">The number of low bits of the hash that must be zero at a boundary.</param>
        /// <returns></returns>
        public static BoundaryDetectorBase Create(int maskBits)
        {

            if (maskBits <= 0)
            {
                throw new ArgumentException(maskBits.ToString() +
                    " is not a valid value for BoundaryDetectorFactory.Create");
            }

            // For example, maskBits 13 gives 0x1FFF, the low 13 bits.
            ulong mask = (1UL << maskBits) - 1;

            if (cachedDetector == null)
            {
                cachedDetector = new BoundaryDetector(
                    new WindowedRollingHasher(
                    new Gf2Polynomial(DefaultPolynomial), WindowSize),
                    mask, WindowSize);
            }
            else
            {
                cachedDetector.Reset(mask);
            }

            return cachedDetector;
        }
    }

    /// <summary>
    /// A polynomial over GF(2), kept as the exponents of its nonzero terms
    /// in descending order.
    /// </summary>
    internal class Gf2Polynomial
    {
        private readonly System.Collections.Generic.List<uint> exponents;

        /// <summary>
        /// Builds the list of the indexes of the 1 bits of the value.
        /// </summary>
        public Gf2Polynomial(ulong value)
        {
            exponents = new System.Collections.Generic.List<uint>(64);

            // All longs have 64 bits; we need the indexes of the 1 bits.
            for (int i = 0; i < 64; i++)
            {
                // Bits are tested from bit 63 down, so exponents come out in descending order;
                // Degree relies on that by reading the first entry.
                if (((value << i) & 0x8000000000000000u) == 0x8000000000000000u)
                {
                    exponents.Add((uint)(63 - i)); // Start at the left-most bit in the value.
                }
            }
        }

        /// <summary>
        /// Sets the internal list to the passed in list value.
        /// </summary>
        /// <param name="exponents"></param>
        private Gf2Polynomial(System.Collections.Generic.List<uint> exponents)
        {
            if (exponents == null)
            {
                throw new ArgumentNullException("bitsToUse cannot be noll.");
            }

            this.exponents = exponents;
        }

        /// <summary>
        /// Sorting with this keeps the list descending after SymmetricDifference merges two lists.
        /// </summary>
        private static readonly System.Collections.Generic.IComparer<uint> Comparer = new DescendingComparer();

        /// <summary>
        /// Multiplies by x^distance: adds the distance to every exponent.
        /// </summary>
        public Gf2Polynomial ShiftBy(uint distance)
        {
            System.Collections.Generic.List<uint> exponents = new System.Collections.Generic.List<uint>(this.exponents.Count);

            foreach (uint v in this.exponents)
            {
                // Adding the same distance to every exponent keeps the descending order.
                exponents.Add(v + distance);
            }

            return new Gf2Polynomial(exponents);
        }

        /// <summary>
        /// Xor's the values: keeps the exponents present in exactly one of the two polynomials.
        /// </summary>
        /// <param name="other"></param>
        public Gf2Polynomial SymmetricDifference(Gf2Polynomial other)
        {
            System.Collections.Generic.List<uint> li = GetExponents();
            System.Collections.Generic.List<uint> l2 = other.GetExponents();

            // Exponents present in both cancel, since in GF(2) x^k + x^k = 0; each copy keeps only
            // what the other lacks.
            CollectionsUtils.RemoveAll(li, other.exponents);
            CollectionsUtils.RemoveAll(l2, exponents);

            li.AddRange(l2);
            li.Sort(Comparer);

            return new Gf2Polynomial(li);
        }

        /// <summary>
        /// Returns the remainder of this polynomial divided by the passed in polynomial.
        /// </summary>
        /// <param name="other"></param>
        public Gf2Polynomial Modulo(Gf2Polynomial other)
        {
            uint lng1 = this.Degree;
            uint lng2 = other.Degree;

            // Every step builds a new polynomial, so this one is left unchanged.
            Gf2Polynomial MyPower2 = new Gf2Polynomial(this.GetExponents());

            // When this degree is lower than the divisor's, the copy is already the remainder.
            if (lng1 >= lng2)
            {
                // power counts down to 0; decrementing past 0 wraps the uint to 0xffffffff and
                // ends the loop. Each step clears the term x^(power+lng2), so the result ends up
                // with degree below lng2.
                for (uint power = lng1 - lng2; power != 0xffffffff; power -= 1)
                {
                    if (MyPower2.Contains(power + lng2))
                    {
                        Gf2Polynomial Power2 = other.ShiftBy(power);
                        MyPower2 = MyPower2.SymmetricDifference(Power2);
                    }
                }
            }

            return MyPower2;
        }

        /// <summary>
        /// Returns a copy of our internal list.
        /// </summary>
        public System.Collections.Generic.List<uint> GetExponents()
        {
            return new System.Collections.Generic.List<uint>(exponents);
        }

        /// <summary>
        /// Does our internal list contain the index.
        /// </summary>
        public bool Contains(uint index)
        {
            return exponents.Contains(index);
        }

        /// <summary>
        /// Turns our internal list back into a ulong.
        /// </summary>
        public ulong ToBitValue()
        {
            ulong ret = 0;

            foreach (uint index in exponents)
            {
                ret = SyvoNor.Utils.BinaryNumberUtils.setBitAt(ret, (int)index);
            }

            return ret;
        }

        /// <summary>
        /// Debug
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (uint i in exponents)
            {
                sb.Append("[" + i.ToString() + "], ");
            }

            if (exponents.Count > 0)
            {
                sb.Remove(sb.Length - 3, 3);
            }

            if (sb.Length == 0)
            {
                return "[]";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the index of the MSB in the internal list.
        /// </summary>
        public uint Degree
        {
            get
            {
                // The empty (zero) polynomial reports degree 0, the same as the constant 1.
                if (exponents.Count > 0)
                {
                    return exponents[0];
                }

                return 0;
            }
        }

        /// <summary>
        /// Comparer used to sort our internal list.
        /// </summary>
        private class DescendingComparer : System.Collections.Generic.IComparer<uint>
        {
            public int Compare(uint x, uint y)
            {
                return -1 * x.CompareTo(y);
            }
        }
    }

    /// <summary>
    /// Table based rolling hash over all bytes fed in, reduced by the
    /// polynomial.
    /// </summary>
    internal class RollingHasher : IRollingHasher
    {

        #region Member Variables

        /// <summary>
        /// Bits representation of the polynomial we'll use.
        /// </summary>
        protected Gf2Polynomial polynomial;

        /// <summary>
        /// The current hash value.
        /// </summary>
        protected ulong hash;

        /// <summary>
        /// For each byte of the 2^8 possibilities, we map the XOR path using our current
        /// polynomial options.
        /// </summary>
        private ulong[] table;

        /// <summary>
        /// The shift that brings the top byte of the hash down to the lowest byte.
        /// </summary>
        private int shift;

        /// <summary>
        /// Mask that keeps the hash within the degree of the polynomial.
        /// </summary>
        private readonly ulong hashMask;

        #endregion

        #region Constructors

        /// <summary>
        /// Just pass in the desired polynomial.
        /// </summary>
        /// <param name="polynomial">The polynomial to be used.</param>
        internal RollingHasher(Gf2Polynomial polynomial)
        {
            // Degree must be at least 8 so shift is not negative, and at most 63 so hashMask's
            // shift count stays positive.
            if (polynomial.Degree > 63 || polynomial.Degree < 8)
            {
                throw new ArgumentOutOfRangeException("polynomial must in the range [8,63]" +
                    string.Format("\nYou passed in a polynomial of {0} bits",
                    polynomial.Degree));
            }

            this.polynomial = polynomial;

            // For degree 40, shift is 32: bits 32..39, the byte about to pass the degree, move to
            // the lowest byte.
            shift = (int)polynomial.Degree - 8;
            hash = 0;
            table = new ulong[256];
            BuildTable(); // Maps the values for our table

            hashMask = ulong.MaxValue;
            // For degree 40, this keeps the 40 low bits, bits 0..39.
            hashMask >>= (64 - (int)polynomial.Degree);
        }

        /// <summary>
        /// Map the values for our table
        /// </summary>
        private void BuildTable()
        {
            for (ulong value = 0; value < 256; value++)
            {
                Gf2Polynomial MyPower2 = new Gf2Polynomial(value);

                // table[b] is b·x^degree mod P, the reduction of byte b once it has been shifted
                // past the degree.
                MyPower2 = MyPower2.ShiftBy(polynomial.Degree);
                MyPower2 = MyPower2.Modulo(polynomial);

                table[value] = MyPower2.ToBitValue();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Incorporate a single byte into the hash.
        /// </summary>
        /// <param name="value">
        /// A byte to inlude in the next hash evaluation
        /// </param>
        public virtual void Update(byte value)
        {
            // The index is taken before the shift: it is the top byte that the left shift pushes
            // out of the masked range.
            int index = (int)((hash >> shift) & 0xff);

            // Shifts the new byte in, folds the displaced top byte back in through its reduction
            // and masks off the higher bits, giving (hash·x^8 + value) mod P.
            hash =
                (((hash << 8) | (ulong)(value & 0xff)) ^ table[index]) & hashMask;
        }

        /// <summary>
        /// Retrieve the value of the computed hash code.
        /// </summary>
        public ulong GetHash()
        {
            return hash;
        }

        /// <summary>
        /// Whenever we start hashing again, this method resets so that we are ready to start
        /// all over.
        /// </summary>
        public virtual void Reset()
        {
            hash = 0;
        }

        #endregion
    }

    /// <summary>
    /// Rolling hash over a fixed number of bytes: the contribution of a byte
    /// that leaves the window is removed from the hash.
    /// </summary>
    internal class WindowedRollingHasher : RollingHasher
    {

        #region Member Variables

        private int windowSize;
        private CircularByteBuffer window;
        private ulong[] removalTable;

        #endregion

        #region Constructors

        /// <summary>
        /// Must be given the number of bytes the window spans.
        /// </summary>
        internal WindowedRollingHasher(Gf2Polynomial polynomial, int windowSize) : base(polynomial)
        {
            this.windowSize = windowSize;
            // One slot larger than the window: the byte that becomes full on the (windowSize+1)th
            // write is the one just leaving the window.
            window = new CircularByteBuffer(windowSize + 1);
            removalTable = new ulong[256];
            BuildRemovalTable();
        }

        private void BuildRemovalTable()
        {
            for (ulong value = 0; value < 256; value++)
            {
                Gf2Polynomial MyPower2 = new Gf2Polynomial(value);

                // A byte leaves after windowSize further shifts of 8 bits; for windowSize 48 that
                // is x^384.
                MyPower2 = MyPower2.ShiftBy((uint)(windowSize * 8));
                MyPower2 = MyPower2.Modulo(polynomial);

                removalTable[value]
                    = MyPower2.ToBitValue();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the hash for a single byte. The byte is queued; once
        /// the queue is full, the oldest byte is taken out of the queue and
        /// removed from the hash.
        /// </summary>
        /// <param name="value">
        /// A byte to include in the hash value.
        /// </param>
        public override void Update(byte value)
        {
            // The base update comes first, so the oldest byte has been shifted exactly windowSize
            // times when it is removed.
            base.Update(value);

            this.window.Write(value);
            if (window.IsFull())
            {
                RemoveOldestByte();
            }
        }

        private void RemoveOldestByte()
        {
            byte shiftRemainderIndex = window.Read();
            // Reduction mod P is linear and addition in GF(2) is XOR, so XOR-ing the byte's
            // shifted remainder takes it out of the hash.
            hash ^= removalTable[shiftRemainderIndex & 0xff];
        }

        /// <summary>
        /// Resets the queued bytes and the hash.
        /// </summary>
        public override void Reset()
        {
            // Window and hash must be cleared together, or later removals would subtract bytes the
            // hash never held.
            window.Reset();
            base.Reset();
        }
        #endregion
    }
}
