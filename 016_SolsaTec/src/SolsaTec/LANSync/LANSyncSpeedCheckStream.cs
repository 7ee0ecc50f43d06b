/*
 * Wraps another stream and fails transfers that run too slowly. Each read or write is timed, and
 * the bytes moved and milliseconds spent are added to running totals. Roughly once per second of
 * accumulated I/O time, the average rate is compared with a minimum, and
 * LANSyncSpeedBelowLimitException is thrown when the rate falls below it. All other members pass
 * straight through to the wrapped stream, and disposing the wrapper disposes the wrapped stream.
 */
using log4net;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SolsaTec.LANSync
{
    public class LANSyncSpeedCheckStream : Stream
    {
        /// <summary>
        /// Minimum average rate in bytes per second; a value of zero or less can never trigger the
        /// exception.
        /// </summary>
        private readonly long mLimitBytesPerSecond;
        private readonly Stream mStream;
        private long mByteCount;
        /// <summary>
        /// Counts only the time spent inside inner Read or Write calls, so pauses between calls by
        /// the caller do not lower the measured rate.
        /// </summary>
        private long mTimeCount;
        /// <summary>
        /// Value of mTimeCount when the rate was last evaluated, used to space evaluations about
        /// 1000 ms of I/O time apart.
        /// </summary>
        private long mLastCheck;
        private bool disposed;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(LANSyncSpeedCheckStream));

        public LANSyncSpeedCheckStream(Stream stream, long limitBytesPerSecond)
        {
            mStream = stream;
            mLimitBytesPerSecond = limitBytesPerSecond;
        }

        /// <summary>
        /// Worked example: after 1500 ms of accumulated I/O and 600000 bytes, time is 1 by integer
        /// division and speed is 600000 B/s, so a limit of 1000000 throws. Truncating to whole
        /// seconds means 1999 ms still counts as 1 s, and calls shorter than a millisecond add
        /// nothing to mTimeCount.
        /// </summary>
        private void checkSpeed(DateTime start, DateTime end, int byteRead)
        {
            mByteCount += byteRead;
            TimeSpan delta = end - start;
            mTimeCount += (long)delta.TotalMilliseconds;
            if (mTimeCount - mLastCheck < 1000)
            {
                return;
            }
            mLastCheck = mTimeCount;

            long time = mTimeCount / 1000;
            // Prevents division by zero; once the 1000 ms gap has been reached, time is always at
            // least 1.
            if (time > 0)
            {
                long speed = mByteCount / time;
                if (speed < mLimitBytesPerSecond)
                {
                    throw new LANSyncSpeedBelowLimitException("Speed check failed, " +
                        speed + "B/s < " + mLimitBytesPerSecond);
                }
            }
        }

        public override bool CanRead
        {
            get { return mStream.CanRead; }
        }

        public override bool CanSeek
        {
            get
            {
                return mStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get { return mStream.CanWrite; }
        }

        [ComVisible(false)]
        public override bool CanTimeout
        {
            get
            {
                return mStream.CanTimeout;
            }
        }

        [ComVisible(false)]
        public override int ReadTimeout
        {
            get
            {
                return mStream.ReadTimeout;
            }
            set
            {
                mStream.ReadTimeout = value;
            }
        }

        [ComVisible(false)]
        public override int WriteTimeout
        {
            get
            {
                return mStream.WriteTimeout;
            }
            set
            {
                mStream.WriteTimeout = value;
            }
        }

        public override void Flush()
        {
            mStream.Flush();
        }

        public override long Length
        {
            get
            {
                return mStream.Length;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return mStream.Seek(offset, origin);
        }

        public override void SetLength(long length)
        {
            mStream.SetLength(length);
        }

        public override long Position
        {
            get
            {
                return mStream.Position;
            }
            set
            {
                mStream.Position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            DateTime start = DateTime.Now;
            int ret = mStream.Read(buffer, offset, count);
            // A zero-byte read at end of stream skips the check, so reaching the end is not
            // counted as a slow transfer.
            if (ret > 0)
            {
                DateTime end = DateTime.Now;
                checkSpeed(start, end, ret);
            }
            return ret;
        }

        public override int ReadByte()
        {
            DateTime start = DateTime.Now;
            int ret = mStream.ReadByte();
            if (ret != -1)
            {
                DateTime end = DateTime.Now;
                checkSpeed(start, end, 1);
            }
            return ret;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            DateTime start = DateTime.Now;
            mStream.Write(buffer, offset, count);
            DateTime end = DateTime.Now;
            // Write returns nothing, so the requested count is taken as the number of bytes moved.
            checkSpeed(start, end, count);
        }

        public override void WriteByte(byte value)
        {
            DateTime start = DateTime.Now;
            mStream.WriteByte(value);
            DateTime end = DateTime.Now;
            checkSpeed(start, end, 1);
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes a repeated Dispose do nothing, so the wrapped stream is disposed
            // once.
            if (disposed) return;
            disposed = true;
            try
            {
                if (disposing)
                {
                    mStream.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return mStream.ToString();
        }

        /// <summary>
        /// Equality and hash code come from the wrapped stream, so the wrapper compares equal to
        /// the stream it wraps.
        /// </summary>
        public override bool Equals(object obj)
        {
            return mStream.Equals(obj);
        }

        public override int GetHashCode()
        {
            return mStream.GetHashCode();
        }
    }
}
