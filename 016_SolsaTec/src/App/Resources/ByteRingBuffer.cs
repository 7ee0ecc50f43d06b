#pragma warning disable 1591

namespace App.Resources {
    using System;


    /// <summary>
    /// A fixed-capacity FIFO of bytes. Capacity must be positive, because with zero the first Write
    /// or Read fails on the index.
    /// </summary>
    internal class ByteRingBuffer {

        private int writeIndex; // index of next byte to be written
        private int readIndex; // index of next byte to be read
        /// <summary>
        /// count is what tells full from empty, since readIndex equals writeIndex in both cases.
        /// </summary>
        private int count; // number of bytes in buffer
        private readonly int capacity;
        private readonly byte[] buffer;

        /// Create an empty buffer.
        public ByteRingBuffer(int capacity) {
            buffer = new byte[capacity];
            this.capacity = capacity;
        }

        /// Remove all data from the buffer.
        public void Reset() {
            writeIndex = 0;
            readIndex = 0;
            count = 0;
        }

        /// <summary>
        /// Write a byte to the buffer.  The caller is responsible for
        /// making sure that there is room for the byte by checking IsFull.
        /// </summary>
        /// <exception cref="System.ApplicationException">If there is no room in the buffer</exception>
        public void Write(byte value) {
            buffer[writeIndex++] = value;
            // Wraps to the start. With capacity 4, writing at index 3 leaves writeIndex at 0.
            writeIndex %= capacity;
            // The overflow is detected only after the byte is stored, so callers must check IsFull
            // first.
            if (++count > capacity) {
                var message = string.Concat(StringTable.DecodeString(78878),
                  writeIndex, StringTable.DecodeString(78925),
                  readIndex, StringTable.DecodeString(78942),
                  count, StringTable.DecodeString(78959), capacity);
                throw new ApplicationException(message);
            }
        }

        /// <summary>
        /// Read a byte from the buffer.  The caller is responsible for making
        /// sure there is a byte to be read.
        /// </summary>
        /// <exception cref="System.ApplicationException">If there is nothing to read in the buffer</exception>
        public byte Read() {
            byte value = buffer[readIndex++];
            readIndex %= capacity;
            // Underflow is detected only after the slot is read and readIndex advanced, so callers
            // must know the buffer is not empty.
            if (--count < 0) {
                var message = string.Concat(StringTable.DecodeString(78982),
                  writeIndex, StringTable.DecodeString(78925),
                  readIndex, StringTable.DecodeString(78942),
                  count, StringTable.DecodeString(78959), capacity);
                throw new ApplicationException(message);
            }
            return value;
        }

        /// Check if the buffer is full.
        public bool IsFull() {
            return capacity == count;
        }
    }
}
#pragma warning restore 1591
