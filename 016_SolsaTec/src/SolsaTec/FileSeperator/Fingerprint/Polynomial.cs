using SyvoNor.Utils;
using System.Collections.Generic;
using System.Text;
using System;

namespace SolsaTec.FileSeperator.Fingerprint {
    /// <summary>
    /// Polynomial over GF(2) kept as the list of degrees whose coefficient is 1, always in
    /// descending order; an empty list is the zero polynomial.
    /// </summary>
    class Polynomial {
        // Represents the coefficient is 1, 0 means it's irrelevant
        private readonly List<uint> degrees;

        /// <summary>
        /// initialize a polynomial instance that are represented by p in bit sequence
        /// </summary>
        /// <param name="p">the bit sequence representation of the polynomial</param>
        public Polynomial(ulong p) {
            degrees =  new List<uint>(64);
            
            for (int i = 0; i < 64; ++i) {
                // Shifting left by i brings bit 63-i to the top bit, so bits are scanned from
                // highest to lowest and degrees come out descending. For example, p = 0b1011 gives
                // degrees 3, 1, 0.
                if ((p << i & 1UL << 63) == 1UL << 63) {
                    degrees.Add((uint) 63 - (uint) (i));
                }
            }
        }

        /// <summary>
        /// construct a polynomial represented by a list of decreasing degrees
        /// </summary>
        /// <param name="degrees"></param>
        private Polynomial(List<uint> degrees) {
            if (degrees == null) {
                throw new ArgumentNullException("Couldn't create a polynomial with null degrees");
            }
            // The list is kept, not copied, so callers must pass a list they no longer change and
            // that is already sorted descending.
            this.degrees = degrees;
        }

        // Get highest degree of the polynomial
        public uint Degree {
            get {
                // The zero polynomial also reports degree 0, the same as the constant 1; callers
                // cannot tell them apart by Degree alone.
                return degrees.Count > 0 ? degrees[0] : 0;
            }
        }

        /// <summary>
        /// return a new Polynomial that are shifted left by N bits
        /// </summary>
        /// <param name="N">the number of bits to shift</param>
        /// <returns>the new polynomial shifted by N bits</returns>
        public Polynomial ShiftLeft(uint N) {
            List<uint> newDegrees = new List<uint>(this.degrees.Count);
            foreach (uint degree in degrees) {
                // Adding N keeps the descending order, so no sort is needed. A degree near
                // UInt32.MaxValue wraps around silently.
                newDegrees.Add(degree + N);
            }

            return new Polynomial(newDegrees);
        }

        /// <summary>
        /// Do xor operation between two polynomials
        /// </summary>
        /// <param name="that">another xor operand</param>
        /// <returns>the xor of this and another</returns>
        public Polynomial Xor(Polynomial that) {
            // In GF(2), xor keeps the degrees present in exactly one operand. Copies are used so
            // that neither operand's list changes.
            List<uint> x = this.CreateDegreesCopy();
            List<uint> y = that.CreateDegreesCopy();
            CollectionsUtils.RemoveAll<uint>(x, that.degrees);
            CollectionsUtils.RemoveAll<uint>(y, this.degrees);
            x.AddRange(y);
            // The descending order is restored because every other member reads degrees[0] as the
            // highest degree.
            x.Sort(comparator);

            return new Polynomial(x);
        }

        /// <summary>
        /// modular operation between two polynomials
        /// </summary>
        /// <param name="that">x in the operation: this modular x</param>
        /// <returns>the remainder</returns>
        public Polynomial Mod(Polynomial that) {
            uint degreeX = this.Degree;
            uint degreeY = that.Degree;
            // The remainder starts as a copy of this polynomial, so this one is never changed.
            Polynomial remain = new Polynomial(this.CreateDegreesCopy());
            if (degreeX >= degreeY) {
                // i counts down to 0 inclusive; after 0 the decrement wraps to UInt32.MaxValue and
                // ends the loop. A signed counter would not need this guard.
                for (uint i = degreeX - degreeY; i != UInt32.MaxValue; --i) {
                    // This is long division. It clears the highest remaining term at degree i +
                    // degreeY by xoring in the divisor shifted by i. For example, x^3 mod (x^2 +
                    // 1) xors x^3 + x and leaves x.
                    if (remain.HasDegree(i + degreeY)) {
                        Polynomial divisorI = that.ShiftLeft(i);
                        remain = remain.Xor(divisorI);
                    }
                }
            }
            return remain;
        }

        /// <summary>
        /// Create a copy of the collection of the degrees
        /// </summary>
        /// <returns></returns>
        public List<uint> CreateDegreesCopy() {
            List<uint> dst = new List<uint>(this.degrees);
            return dst;
        }

        /// <summary>
        /// Checks if the argument degree represents a meaningful coefficient
        /// </summary>
        /// <param name="degree">the argument degree to check</param>
        /// <returns>true if the item of the given degree is meaningful</returns>
        public bool HasDegree(uint degree) {
            return degrees.Contains(degree);
        }

        /// <summary>
        /// Convert the polynomial to an unsigned long value by regarding the coefficient are stored in a 64 bits integer.
        /// </summary>
        /// <returns>the converted result</returns>
        public ulong ToULong() {
            ulong ret = 0;
            foreach (var degree in degrees) {
                // Only degrees 0 to 63 fit in the result.
                ret = BinaryNumberUtils.setBitAt(ret, (int)degree);
            }

            return ret;
        }

        /// <summary>
        /// Create a string representing the polynomial of x where x is the variable
        /// </summary>
        /// <returns>a polynomial string</returns>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            foreach (var degree in degrees) {
                builder.Append("x^" + degree + " + ");
            }
            if (degrees.Count > 0) {
                // This drops the trailing " + " that follows the last term.
                builder.Remove(builder.Length - 3, 3);
            }
            return builder.Length == 0 ? "0" : builder.ToString();
        }

        /// <summary>
        /// A comparator to Comparator the polynomial's degrees in descending order
        /// </summary>
        private static readonly IComparer<uint> comparator = new ReversedComparator();

        // A comparator to sort a polynomial by its degrees in descending order
        private class ReversedComparator : IComparer<uint> {
            public int Compare(uint x, uint y) {
                // Negating the comparison sorts degrees from highest to lowest.
                return -1 * ((x).CompareTo(y));
            }
        }
    }
}
