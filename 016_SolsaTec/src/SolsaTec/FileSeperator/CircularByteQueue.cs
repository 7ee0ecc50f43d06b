/*
 * Fixed-size byte ring buffer: Enqueue writes at head and Dequeue reads at tail, each index
 * wrapping modulo capacity. The size field counts the bytes held, and an ApplicationException is
 * raised when size passes capacity or drops below zero. IsFull reports when size equals capacity.
 */
using System;

namespace SolsaTec.FileSeperator
{
    internal class CircularByteQueue
    {
        private int head;
        private int tail;
        private int size;
        private readonly int capacity;
        private readonly byte[] bytes;
        public CircularByteQueue(int capacity)
        {
            this.bytes = new byte[capacity];
            this.capacity = capacity;
        }
        /// <summary>
        /// Only the counters are reset; old bytes stay in the array until later Enqueue calls
        /// overwrite them.
        /// </summary>
        public void Clear()
        {
            this.head = 0;
            this.tail = 0;
            this.size = 0;
        }
        public void Enqueue(byte b)
        {
            // The index is used and then advanced, so with capacity 4 and head 3 the byte goes to
            // slot 3 and head becomes 4, then wraps to 0.
            this.bytes[this.head++] = b;
            this.head %= this.capacity;
            if (++this.size > this.capacity)
            {
                throw new ApplicationException("Overflow occurs. head: " + this.head + " tail : " + this.tail + " size : " + this.size + " capacity: " + this.capacity);
            }
        }
        public byte Dequeue()
        {
            byte result = this.bytes[this.tail++];
            this.tail %= this.capacity;
            if (--this.size < 0)
            {
                throw new ApplicationException("Undeflow occurs.  head: " + this.head + " tail : " + this.tail + " size : " + this.size + " capacity: " + this.capacity);
            }
            return result;
        }
        public bool IsFull()
        {
            return this.capacity == this.size;
        }
    }
}
