/*
 * Measures upload and download rates in bytes per second. On each timer tick it reads the
 * session's running byte counters and divides each counter's growth by the interval length. Start
 * and Stop are reference counted: the first Start turns the timer on and the last Stop turns it
 * off. The counters and speeds are guarded by syncRoot, which the timer callback, the property
 * getters, Start and Stop all share.
 */
using System;
using System.Timers;

namespace Downstream
{
internal class SpeedMeter
{
    private readonly System.Timers.Timer timer;
    private readonly int intervalMillis;
    private long uploadSpeed;
    private long downloadSpeed;
    private long lastDownstreamBytes;
    private long lastUpstreamBytes;
    private int startCount;
    private readonly object syncRoot = new object();

    public SpeedMeter(int intervalMillis)
    {
        // Intervals shorter than 500 ms are refused.
        if (intervalMillis < 500)
            throw new ArgumentException(StringPool.GetString(198732) + intervalMillis.ToString());
        this.timer = new System.Timers.Timer((double) intervalMillis);
        this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerElapsed);
        this.intervalMillis = intervalMillis;
    }

    private void OnTimerElapsed(
      object sender,
      ElapsedEventArgs e)
    {
        lock (this.syncRoot)
        {
            long downstreamByteCounter = UserSession.GetInstance().DownstreamByteCounter;
            long upstreamByteCounter = UserSession.GetInstance().UpstreamByteCounter;
            // Each delta is the growth since the previous tick or since the last re-baseline in
            // Stop.
            long downloadedBytes = downstreamByteCounter - this.lastDownstreamBytes;
            long uploadedBytes = upstreamByteCounter - this.lastUpstreamBytes;
            this.lastDownstreamBytes = downstreamByteCounter;
            this.lastUpstreamBytes = upstreamByteCounter;
            // Scales the delta to a per-second rate: 1,000,000 bytes over a 500 ms interval gives
            // 1,000,000 * 1000 / 500 = 2,000,000 bytes per second.
            long downloadRate = downloadedBytes * 1000L / (long) this.intervalMillis;
            long uploadRate = uploadedBytes * 1000L / (long) this.intervalMillis;
            // A counter that went backwards gives a negative rate, which is reported as zero.
            this.downloadSpeed = downloadRate > 0L ? downloadRate : 0L;
            this.uploadSpeed = uploadRate > 0L ? uploadRate : 0L;
        }
    }

    public long UploadSpeed
    {
        get
        {
            // Read under the same lock the timer callback writes under.
            lock (this.syncRoot)
            {
                return this.uploadSpeed;
            }
        }
    }

    public long DownloadSpeed
    {
        get
        {
            lock (this.syncRoot)
            {
                return this.downloadSpeed;
            }
        }
    }

    public void Start()
    {
        lock (this.syncRoot)
        {
            SyvoNor.Utils.Preconditions.CheckState(this.startCount >= 0);
            if (this.startCount++ > 0)
                return;
            this.timer.Enabled = true;
        }
    }

    public void Stop()
    {
        lock (this.syncRoot)
        {
            SyvoNor.Utils.Preconditions.CheckState(this.startCount > 0, StringPool.GetString(198669));
            if (--this.startCount > 0)
                return;
            this.timer.Enabled = false;
            // On the last Stop the speeds drop to zero and the baselines move to the current
            // counters. Bytes moved while stopped therefore don't count toward the first interval
            // after the next Start.
            this.uploadSpeed = 0L;
            this.downloadSpeed = 0L;
            this.lastDownstreamBytes = UserSession.GetInstance().DownstreamByteCounter;
            this.lastUpstreamBytes = UserSession.GetInstance().UpstreamByteCounter;
        }
    }

    public void Dispose()
    {
        lock (this.syncRoot)
        {
            this.timer.Dispose();
        }
        GC.SuppressFinalize(this);
    }
}
}
