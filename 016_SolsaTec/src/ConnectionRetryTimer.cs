/*
 * Produces growing, jittered retry delays in milliseconds. Each GetNextTimer result becomes the
 * base for the next call until ResetTimer puts it back to MinTime. Both methods lock the instance
 * around the shared delay and Random.
 */
using System;
using SyvoNor.Utils;

namespace
   SolsaTec.Connection {
    public class ConnectionRetryTimer {
        public const int MAX_TIME = 45000; // 45s
        public const int MIN_TIME = 1000; // 1s
        public const int MAX_RANDOM_INTERVAL = 8000; // 8s

        private readonly int MaxTime;
        private readonly int MinTime;
        private readonly int MaxRandomInterval;
        private int currentTime;
        private readonly Random random;

        public ConnectionRetryTimer() : this(MAX_TIME, MIN_TIME, MAX_RANDOM_INTERVAL)
            { }
        public ConnectionRetryTimer(int maxTime, int minTime, int maxRandomInterval) {
            Preconditions.CheckArgument(minTime < maxTime, "");
            Preconditions.CheckArgument(maxRandomInterval < maxTime, "");
            Preconditions.CheckArgument(minTime > 0, "");
            Preconditions.CheckArgument(maxRandomInterval > 0, "");

            MaxTime = maxTime;
            MinTime = minTime;
            MaxRandomInterval = maxRandomInterval;
            currentTime = minTime;
            random = new Random();
        }

        public int GetNextTimer() {
            lock (this) {
                // Grows the delay by a fifth plus 0 to MaxRandomInterval-1 of jitter, and by at
                // least 1; starting from 1000 with the defaults, this gives 1200 to 9199.
                int tme = Math.Max(currentTime + 1, currentTime * 12/10
                                + random.Next(MaxRandomInterval));
                if (tme >= MaxTime) {
                    // Past the cap, the delay drops to a random value in (MaxTime -
                    // MaxRandomInterval, MaxTime], which is 37001 to 45000 with the defaults; it
                    // stays positive because the constructor requires MaxRandomInterval < MaxTime.
                    tme = MaxTime - random.Next(MaxRandomInterval);
                }
                tme = Math.Max(MinTime, tme);
                currentTime = tme;
                return tme;
            }
        }

        public void ResetTimer() {
            lock (this) {
                currentTime = MinTime;
            }
        }
    }
}
