using System;
using System.Threading;
using System.Timers;
using SyvoNor.Utils;

namespace App.Resources
{
    /// <summary>
    /// Token bucket that a timer refills every 200 ms; the bucket holds at most two periods of
    /// bandwidth.
    /// </summary>
    internal class RateLimiter
    {
        /*
         * The refill period of the internal timer in milliseconds.
         */
        private const long DefaultMinSleepingForYielding = 200;

        // Marks an unlimited bandwidth.
        private const long DefaultMaxBandwidthUnlimited = long.MaxValue;

        /*
         * The number of periods' worth of bandwidth that can be stored.
         */
        private const int CapacityPeriods = 2;

        private readonly System.Timers.Timer timer;

        /*
         * The bandwidth cap in bytes per second.
         */
        private readonly long maxBandwidthPerSec;

        /*
         * The bandwidth added each timer period.
         */
        private readonly long bandwidthPerPeriod;

        /*
         * The most bandwidth that can be available at once.
         */
        private readonly long maxBandwidthPerPeriod;
        private long availableBandwidthPerPeriod;
        
        /*
         * The reference counter for timer start/stop.
         */
        private int refCounter;

        // A lock for timer operations.
        private readonly object lockHandle = new object();

        /// <summary>
        /// Construct a download/upload throttle with the bandwidth specified by
        /// bandwidthPerSec.
        /// </summary>
        /// <param name="bandwidthPerSec">
        /// The bandwidth cap in terms of bytes per seconds.
        /// </param>
        public RateLimiter(long bandwidthPerSec)
        {
            maxBandwidthPerSec = bandwidthPerSec;
            // Bytes per period. Example: 10,000 B/s gives 2,000 per 200 ms and a cap of 4,000. A
            // rate below 5 B/s gives 0 and counts as unlimited.
            bandwidthPerPeriod = maxBandwidthPerSec * DefaultMinSleepingForYielding / 1000;

            maxBandwidthPerPeriod = bandwidthPerPeriod != 0
                ? bandwidthPerPeriod * CapacityPeriods
                : DefaultMaxBandwidthUnlimited;

            // A negative rate gives a negative cap and fails here.
            Preconditions.CheckArgument(maxBandwidthPerPeriod > 0);
            availableBandwidthPerPeriod = maxBandwidthPerPeriod;

            // Unlimited limiters have no timer, so every later method returns early before it
            // touches the timer.
            if (IsUnlimited())
            {
                timer = null;
                return;
            }

            timer = new System.Timers.Timer(DefaultMinSleepingForYielding);
            timer.Elapsed += new ElapsedEventHandler(MaxBandwidthTimerExpired);
        }

        /// <summary>
        /// Adds the specified amount to the available bandwidth, up to the cap,
        /// and wakes up waiting threads.
        /// </summary>
        /// <param name="bandwidth"></param>
        private void FillAvailableBandwidth(long bandwidth)
        {
            // A refill of zero does nothing, so waiting threads are not woken for no reason.
            if (IsUnlimited() || bandwidth == 0L)
            {
                return;
            }

            lock (lockHandle)
            {
                Preconditions.CheckState(availableBandwidthPerPeriod >= 0);
                // The cap stops an idle period from storing more than two periods of tokens.
                availableBandwidthPerPeriod = Math.Min(maxBandwidthPerPeriod, availableBandwidthPerPeriod + bandwidth);
                Monitor.PulseAll(lockHandle);
            }
        }

        // Callback function is invoked when timer expires.
        private void MaxBandwidthTimerExpired(object sender, ElapsedEventArgs e)
        {
            // The lock is re-entrant, so the nested lock in FillAvailableBandwidth does not
            // deadlock.
            lock (lockHandle)
            {
                FillAvailableBandwidth(bandwidthPerPeriod);
            }
        }

        /// <summary>
        /// Returns whether the throttle is unlimited.
        /// </summary>
        /// <returns>
        /// True if the throttle is unlimited, false otherwise.
        /// </returns>
        public bool IsUnlimited()
        {
            return maxBandwidthPerPeriod == DefaultMaxBandwidthUnlimited;
        }

        /// <summary>
        /// Claim bandwidth according to the size of the bandwidth desired. Waits
        /// while no bandwidth is available.
        /// </summary>
        /// <param name="desiredBandwidth">Specified bandwidth size.</param>
        /// <returns>
        /// The actually granted bandwidth, which may be less than desired.
        /// </returns>
        public long Acquire(long desiredBandwidth)
        {
            // A request for zero returns at once and never blocks.
            if (IsUnlimited() || desiredBandwidth == 0L)
            {
                return desiredBandwidth;
            }

            lock (lockHandle)
            {
                // Loop rather than a single wait, because PulseAll wakes every waiter and another
                // thread may take the tokens first.
                while (availableBandwidthPerPeriod == 0L)
                {
                    Monitor.Wait(lockHandle);
                }

                long available = availableBandwidthPerPeriod;
                availableBandwidthPerPeriod = Math.Max(0L, availableBandwidthPerPeriod - desiredBandwidth);
                // Grants min(desired, available). Example: 3,000 available and 5,000 desired
                // grants 3,000 and leaves 0.
                return available - availableBandwidthPerPeriod;
            }
        }

        /// <summary>
        /// Gives back bandwidth that was claimed but not used.
        /// </summary>
        /// <param name="bandwidth"></param>
        public void Release(long bandwidth)
        {
            FillAvailableBandwidth(bandwidth);
        }

        /// <summary>
        /// Start the internal timer to re-fill the available bandwidth per timer
        /// period.
        /// </summary>
        public void Start()
        {
            if (IsUnlimited())
            {
                return;
            }

            lock (lockHandle)
            {
                Preconditions.CheckState(refCounter >= 0);

                // Reference-counted: only the first Start enables the timer.
                if (refCounter++ > 0)
                {
                    return;
                }

                timer.Enabled = true;
            }

        }

        /// <summary>
        /// Stop the internal timer. The available bandwidth is not altered.
        /// </summary>
        public void Stop()
        {
            if (IsUnlimited())
            {
                return;
            }

            lock (lockHandle)
            {
                // Each Stop must match an earlier Start; the timer stops only when the count
                // reaches zero.
                Preconditions.CheckState(refCounter > 0);
                
                if (--refCounter > 0)
                {
                    return;
                }

                timer.Enabled = false;
            }
        }

        /// <summary>
        /// Returns the bandwidth cap in bytes per second.
        /// </summary>
        public long Rate
        {
            get { return maxBandwidthPerSec; }
        }
    }
}
