/*
 * Computes a rolling Rabin fingerprint over only the most recent bytes of a stream. Each pushed
 * byte first updates the base fingerprint and is queued; once the queue reports full, the oldest
 * byte is dequeued and its contribution is XORed out using a table built once in the constructor.
 * Reset clears the queue before resetting the base fingerprint, so both start empty together.
 */
using System;

namespace SolsaTec.FileSeperator.Fingerprint
{
    class RabinFingerprintWindowed : RabinFingerprint
    {
        private int bytesPerWindow;
        private CircularByteQueue byteWindow;
        private UInt64[] popTable;

        // p degree >= 8
        internal RabinFingerprintWindowed(Polynomial p, int bytesPerWindow):
            base (p)
        {
            this.bytesPerWindow = bytesPerWindow;
            // One slot more than the window: a byte is popped only after the window plus the new
            // byte are queued, so the popped byte has exactly bytesPerWindow bytes after it.
            this.byteWindow = new CircularByteQueue(bytesPerWindow+1);
            this.popTable = new UInt64[256];
            this.PrecomputePopTable();
        }

        //store popTable[x] = x*t^(8*bytesPerWindow) mod p
        private void PrecomputePopTable()
        {
            for (UInt64 i = 0; i < 256; i++)
            {
                Polynomial p = new Polynomial(i);
                // Shifting by 8 * bytesPerWindow bits multiplies by t^(8*bytesPerWindow); with a
                // window of 4, byte i is shifted 32 bits, the weight a byte carries after four
                // more bytes have been pushed behind it.
                p = p.ShiftLeft((uint)(this.bytesPerWindow * 8));
                p = p.Mod(irreduciblePolynomial);
                this.popTable[i] = p.ToULong();
            }
        }

        override public void PushByte(Byte b)
        {
            base.PushByte(b);

            this.byteWindow.Enqueue(b);
            if (this.byteWindow.IsFull())
            { // pop leftmost byte
                PopByte();
            }
        }

        private void PopByte()
        { // pop leftmost byte:fingerprint(s[i+1..n]) xor popTable[s[i]]
            Byte b = this.byteWindow.Dequeue();
            // In GF(2) addition and subtraction are both XOR, so this cancels the departing byte's
            // term and leaves the fingerprint of the remaining bytes.
            this.fingerprint ^= this.popTable[b & 0xff];
        }

        override public void Reset()
        {
            this.byteWindow.Clear();
            base.Reset();
        }
    }
}
