/*
 * Samples SyncSession's running UploadedBytes and DownloadedBytes totals on a timer every period
 * milliseconds and turns each interval's growth into bytes per second. Start and Stop are
 * reference counted: only the first Start enables the timer, and only the matching last Stop
 * disables it. That last Stop also zeroes both rates and resets the baselines to the current
 * totals, so bytes moved while stopped never appear in a later sample. The timer callback runs on
 * another thread, so all state is read and written under lockHandle.
 */
using System;
using System.Threading;
using SyvoNor.Utils;

namespace App.Resources
{
    internal class TransferSpeedMeter
    {
        /**
         * The timer to track the rates every period.
         */
        private readonly System.Timers.Timer timer;
        /**
         * The period for timer counting in milliseconds.
         */
        private readonly int period;

        /*
         * The calculated rates.
         */
        private long bandwidth = 0;
        /// <summary>
        /// Calculated from the DownloadedBytes growth and returned by WriteRate, while bandwidth
        /// comes from UploadedBytes and is returned by ReadRate.
        /// </summary>
        private long averageBandwidth = 0;
        /// <summary>
        /// lastProgress and lastTotal hold the totals from the previous sample, and each interval's
        /// growth is measured from them.
        /// </summary>
        private long lastProgress = 0;
        private long lastTotal = 0;
        private int refCounter = 0;
        private readonly object lockHandle = new object();

        /**
         * @param period The tracking interval in milliseconds.
         */
        public TransferSpeedMeter(int period)
        {
            // Periods below 500 ms are rejected.
            if (period < 500)
            {
                throw new System.ArgumentException("Bandwidth monitor: period too low => " + period);
            }

            timer = new System.Timers.Timer(period);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerElapsed);
            this.period = period;
        }
        /**
         * Callback for timer monitoring.
         */
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (lockHandle)
            {
                long currentProgress = SyncSession.GetInstance().UploadedBytes;
                long currentTotal = SyncSession.GetInstance().DownloadedBytes;

                long changedBytes = currentProgress - lastProgress;
                long changedTotalBytes = currentTotal - lastTotal;

                lastProgress = currentProgress;
                lastTotal = currentTotal;

                // Integer math in bytes per second: for example, 1,000,000 bytes over a 2000 ms
                // period gives 1,000,000 * 1000 / 2000 = 500,000. A total that went down clamps to
                // 0 just below.
                long bandwidth = changedBytes * 1000 / period;
                long averageBandwidth = changedTotalBytes * 1000 / period;

                this.bandwidth = bandwidth > 0 ? bandwidth : 0;
                this.averageBandwidth = averageBandwidth > 0 ? averageBandwidth : 0;
               
            }
        }

        /**
         * Get the write rate in bytes per seconds.
         */
        public long WriteRate
        {
            get
            {
                lock (lockHandle)
                {
                    return averageBandwidth;
                }
            }
        }

        /**
         * Get the read rate in bytes per seconds.
         */
        public long ReadRate
        {
            get
            {
                lock (lockHandle)
                {
                    return bandwidth;
                }
            }
        }

        /**
         * Start the monitoring.
         */
        public void Start()
        {
            lock (lockHandle)
            {
                Preconditions.CheckState(refCounter >= 0);

                // The postfix increment tests the old count, so only the 0 to 1 transition enables
                // the timer.
                if (refCounter++ > 0)
                {
                    return;
                }

                timer.Enabled = true;
            }
        }

        /**
         * Stop the monitoring and reset the statistics.
         *
         */
        public void Stop()
        {
            lock (lockHandle)
            {
                // A Stop with no matching Start fails this state check.
                Preconditions.CheckState(refCounter > 0, "Stop without matching Start", new object[0]);

                if (--refCounter > 0)
                {
                    return;
                }

                timer.Enabled = false;
                bandwidth = 0;
                averageBandwidth = 0;
                // New baselines, so that after a restart the first interval counts only bytes
                // moved after it.
                lastProgress = SyncSession.GetInstance().UploadedBytes;
                lastTotal = SyncSession.GetInstance().DownloadedBytes;
            }
        }

        public void Shutdown()
        {
            lock (lockHandle)
            {
                // Disposing happens under the lock, so it cannot interleave with a running sample.
                timer.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
