using System;
using System.Threading;
using SyvoNor.Utils;
using System.Timers;
using log4net;

namespace SolsaTec.Context {
    /// <summary>
    /// Token bucket: a timer adds tokenIncStep tokens every 200 ms, up to BURST_SCALE intervals'
    /// worth. Callers take tokens with AllocateTokens before moving bytes.
    /// </summary>
    class TrafficRateLimiter {

        public TrafficRateLimiter(long bytesPerSecond) {
            this.bytesPerSecond = bytesPerSecond;
            // Example: 1000 B/s * 200 / 1000 gives a step of 200 and a capacity of 400. A rate
            // below 5 B/s rounds down to 0 and means no limit.
            tokenIncStep = bytesPerSecond * TIMER_INTERVAL_MILLS / 1000;
            bucketCapacity = tokenIncStep == 0 ? INFINITE_CAPACITY : tokenIncStep * BURST_SCALE;

            // A negative rate gives a negative step and capacity, and this check rejects it.
            Preconditions.CheckArgument(bucketCapacity > 0);
            leftTokens = bucketCapacity;

            if (IsNoLimit()) {
                timer = null;
            } else {
                timer = new System.Timers.Timer(TIMER_INTERVAL_MILLS);
                timer.Elapsed += timer_FillBucket;
            }
        }

        #region Public methods

        /// <summary>
        /// Add tokens to the bucket.
        /// </summary>
        /// <param name="bytes"></param>
        private void AddTokens(long bytes) {
            if (IsNoLimit() || bytes == 0) {
                return;
            }

            lock (innerLock) {
                Preconditions.CheckState(leftTokens >= 0);
                // Capacity caps the bucket, so a long idle time cannot build up more than two
                // intervals of burst.
                leftTokens = Math.Min(bucketCapacity, leftTokens + bytes);
                // Wakes threads blocked in AllocateTokens while the bucket is empty.
                Monitor.PulseAll(innerLock);
            }
        }

        private void timer_FillBucket(object sender, ElapsedEventArgs e) {
            lock (innerLock) {
                AddTokens(tokenIncStep);
            }
        }

        public bool IsNoLimit() {
            return bucketCapacity == INFINITE_CAPACITY;
        }

        /// <summary>
        /// try to get tokens of the specified amount.
        /// may block the current thread if too many tokens are needed
        /// availble token amount is less then the request token count.
        /// </summary>
        /// <param name="bytes">the required number of tokens</param>
        /// <returns>the number of token that don't exceed the rate limit</returns>
        public long AllocateTokens(long bytes) {
            if (IsNoLimit() || bytes == 0) {
                return bytes;
            }

            long avail;
            lock (innerLock) {
                // A thread blocks only when the bucket is fully empty. Any positive balance is
                // handed out, even if it is less than requested.
                while (leftTokens == 0) {
                    Monitor.Wait(innerLock);
                }

                avail = leftTokens;
                leftTokens = Math.Max(0, leftTokens - bytes);
                // This is the granted amount: min(bytes, tokens). For example, with 150 left and
                // 400 requested, 150 is granted and 0 remain.
                long ret = avail - leftTokens;
                return ret;
            }
        }

        /// <summary>
        /// Return number of token to the bucket.
        /// </summary>
        /// <param name="bytes">number of tokens to return.</param>
        public void ReturnTokens(long bytes) {
            AddTokens(bytes);
        }

        public void Start() {
            if (IsNoLimit()) {
                return;
            }

            lock (innerLock) {
                Preconditions.CheckState(refCount >= 0);
                // Reference counted: only the first Start enables the timer, and nested Starts
                // just count.
                if (refCount++ > 0) {
                    return;
                }

                timer.Enabled = true;
            }
        }

        public void Pause() {
            if (IsNoLimit()) {
                return;
            }

            lock (innerLock) {
                Preconditions.CheckState(refCount > 0);
                // Only the Pause matching the last Start stops refilling. An extra Pause fails the
                // state check.
                if (--refCount > 0) {
                    return;
                }

                timer.Enabled = false;
            }
        }
        #endregion

        #region Private fields

        private const long TIMER_INTERVAL_MILLS = 200;

        private const long INFINITE_CAPACITY = Int64.MaxValue;

        private const int BURST_SCALE = 2;

        // Default token incremental interval
        private readonly System.Timers.Timer timer;

        // Max limit of the bucket's capacity, must not exceeds INFINITE_CAPACITY
        private readonly long bucketCapacity;

        // Incremental amount per interval
        private readonly long tokenIncStep;

        private readonly long bytesPerSecond;

        // Tokens left in the bucket
        private long leftTokens;

        // Reference count of whether the filter should add tokens to the bucket.
        private int refCount;

        private readonly Object innerLock = new object();

        #endregion

        public long BytesPerSecond {
            get {
                return bytesPerSecond;
            }
        }
    }
}
