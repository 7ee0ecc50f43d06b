/*
 * Produces growing, jittered retry delays in milliseconds, capped near a maximum. GetNextTimer
 * advances the shared currentTime under a lock, GetNextBackoffDuration wraps it as a TimeSpan and
 * ResetTimer restarts growth from the minimum.
 */
using System;
using Downstream;

namespace SolsaTec.Connection
{
    public class ConnectionRetryTimer
    {
        public const int MAX_TIME = 45 * 1000;
        public const int MIN_TIME = 1 * 1000;
        public const int MAX_RANDOM_INTERVAL = 1000 * 8;

        private readonly int maxTime;
        private readonly int minTime;
        private readonly int maxRandomInterval;

        private int currentTime;
        private readonly Random random = new Random();

        public ConnectionRetryTimer() : this(MAX_TIME, MIN_TIME, MAX_RANDOM_INTERVAL)
        {
        }

        public ConnectionRetryTimer(
            int maxTime, int minTime, int maxRandomInterval)
        {
            // With maxRandomInterval above zero and below maxTime, the cap step's maxTime minus a
            // random draw always stays positive.
            SyvoNor.Utils.Preconditions.CheckArgument(minTime < maxTime, StringPool.GetString(201734));

            SyvoNor.Utils.Preconditions.CheckArgument(maxRandomInterval < maxTime, StringPool.GetString(201799));

            SyvoNor.Utils.Preconditions.CheckArgument(minTime > 0, StringPool.GetString(201878));

            SyvoNor.Utils.Preconditions.CheckArgument(maxRandomInterval > 0, StringPool.GetString(201935));

            this.maxTime = maxTime;
            this.minTime = minTime;
            this.maxRandomInterval = maxRandomInterval;
            currentTime = minTime;
        }

        public int GetNextTimer()
        {
            lock (this)
            {
                // Each step grows by 20% plus jitter, and by at least one. With defaults from
                // 1000: 1000*12/10 = 1200, and a draw of 500 gives 1700.
                var next = Math.Max(currentTime + 1,
                        currentTime * 12 / 10 + random.Next(maxRandomInterval));

                if (next >= maxTime)
                {
                    // Past the cap the delay is redrawn just below it; with defaults it lands
                    // between 37001 and 45000.
                    next = maxTime - random.Next(maxRandomInterval);
                }

                next = Math.Max(minTime, next);
                currentTime = next;
                return next;
            }
        }

        public TimeSpan GetNextBackoffDuration()
        {
            return TimeSpan.FromMilliseconds(GetNextTimer());
        }

        public void ResetTimer()
        {
            lock (this)
            {
                currentTime = minTime;
            }
        }
    }
}
