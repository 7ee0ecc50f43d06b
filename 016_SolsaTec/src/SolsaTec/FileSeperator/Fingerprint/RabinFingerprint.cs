/*
 * Computes a Rabin fingerprint byte by byte: the bytes pushed since the last Reset, read as a
 * polynomial over GF(2), reduced modulo an irreducible polynomial of degree 8 to 63. A 256-entry
 * table built in the constructor lets each PushByte reduce with one shift, lookup, XOR and mask.
 */
using System;

namespace SolsaTec.FileSeperator.Fingerprint
{
    /// <summary>
    /// Implements the RabinFingerprint based on 
    /// http://en.wikipedia.org/wiki/Rabin_fingerprint
    /// </summary>
    class RabinFingerprint : IFingerprint
    {        
        protected Polynomial irreduciblePolynomial;

        private int shift;
        protected ulong fingerprint;

        private ulong[] pushTable;
        private readonly ulong mask;

        /// <param name="p">p(x)不可约多项式</param>
        /// <exception cref="ArgumentOutOfRangeException">The exception is thrown when the 
        /// parameter's degree is not (8&lt;= degree &lt;=63)</exception>
        internal RabinFingerprint(Polynomial p)
        {
            //限制必须大于8的原因是便于表示shift;由于多项式次数会存在degree == 64的情况
            //所以必须保证 degree <= 63
            if (p.Degree > 63 || p.Degree < 8)
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("The degree of the" +
                        "irreducible polynomial is {0} which should no less " +
                        "than 8 and no more than 63", p.Degree));
            }

            this.irreduciblePolynomial = p;
            // shift is where the top byte of a degree-bit value starts, and a degree below 8 would
            // make it negative. Degree 53 gives shift 45 and a mask of the low 53 bits.
            this.shift = (int)(p.Degree) - 8;
            this.fingerprint = 0;

            this.pushTable = new ulong[256];
            this.PrecomputePushTable();

            this.mask = UInt64.MaxValue;
            this.mask >>= (64 - (int)(p.Degree));
        }

        /// <summary>
        /// 计算push表
        /// </summary>
        private void PrecomputePushTable()
        {
            for (ulong i = 0; i < 256; ++i)
            {                
                Polynomial temp = new Polynomial(i); 
                temp = temp.ShiftLeft(irreduciblePolynomial.Degree);
                temp = temp.Mod(irreduciblePolynomial);
                // Entry i is i(x)·x^degree mod p, the remainder that stands in for byte i once it
                // is shifted past the top.
                pushTable[i] = temp.ToULong();
            }
        }

        /// <summary>
        /// 将一个字节加入到fingerprint中
        /// </summary>
        /// <param name="b"></param>
        public virtual void PushByte(byte b)
        {            
            // The top byte is read before shifting. After the shift its raw bits sit at positions
            // degree and above; the XOR adds their reduced value and the mask clears them.
            int tableIndex = (int)((fingerprint >> shift) & 0xffUL);
            //
            //  fingerprint        b
            // 0000 1111 1010 0101 1101 0110
            //

            //mask保证结果是 (64 - irreduciblePolynomial.Degree)个0后跟着
//            irreduciblePolynomial.Degree个1
            ulong _fingerprint = (((fingerprint << 8) | ((ulong)b & 0xff)) ^ pushTable[tableIndex]);
            fingerprint = _fingerprint & mask;
        }

        /// <summary>
        /// 获得fingerprint
        /// </summary>
        /// <returns>指纹</returns>
        public ulong GetFingerprint()
        {
            return fingerprint;
        }

        /// <summary>
        /// 重置fingerprint
        /// </summary>
        public virtual void Reset()
        {
            // The table and mask depend only on the polynomial, so only the running value is
            // cleared.
            this.fingerprint = 0;
        }
    }
}
