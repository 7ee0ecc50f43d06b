using System.Threading;

namespace SolsaTec.Context {
    /// <summary>
    /// While started, samples the session's byte counters every interval and keeps the upload and
    /// download rates (bytes per second) of the last interval. Paused, both rates are 0.
    /// </summary>
    public class TrafficRateMeter {
        private readonly int intervalMillis;
        private readonly Timer timer;
        private long lastUpstreamBytes;
        private long lastDownstreamBytes;
        private long upstreamRatePerSecond;
        private long downstreamRatePerSecond;

        public TrafficRateMeter(int intervalMillis) {
            this.intervalMillis = intervalMillis;
            this.timer = new Timer(state => Sample());
        }

        public long UpstreamRatePerSecond => Interlocked.Read(ref upstreamRatePerSecond);

        public long DownstreamRatePerSecond => Interlocked.Read(ref downstreamRatePerSecond);

        public void Start() {
            lock (this) {
                var context = RuntimeContext.GetContext();
                lastUpstreamBytes = context.UpstreamByteCounter;
                lastDownstreamBytes = context.DownstreamByteCounter;
                timer.Change(intervalMillis, intervalMillis);
            }
        }

        public void Pause() {
            lock (this) {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                Interlocked.Exchange(ref upstreamRatePerSecond, 0);
                Interlocked.Exchange(ref downstreamRatePerSecond, 0);
            }
        }

        private void Sample() {
            lock (this) {
                var context = RuntimeContext.GetContext();
                long up = context.UpstreamByteCounter;
                long down = context.DownstreamByteCounter;
                Interlocked.Exchange(ref upstreamRatePerSecond, (up - lastUpstreamBytes) * 1000 / intervalMillis);
                Interlocked.Exchange(ref downstreamRatePerSecond, (down - lastDownstreamBytes) * 1000 / intervalMillis);
                lastUpstreamBytes = up;
                lastDownstreamBytes = down;
            }
        }
    }
}
