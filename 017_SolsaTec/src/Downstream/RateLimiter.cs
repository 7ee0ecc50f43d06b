/*
 * Token-bucket throttle for byte transfers. A timer adds tokens every 200 ms, and Consume waits
 * until tokens exist and then grants up to the amount asked for. Refills, returns and consumption
 * all run under syncRoot, and PulseAll wakes waiting consumers after each refill. Start and Stop
 * are reference counted, so the refill timer runs only while some caller has started it. A rate
 * too low to earn one token per interval makes the limiter unlimited: then no timer exists and
 * calls return at once.
 */
using System;
using System.Threading;
using System.Timers;

namespace Downstream
{
internal class RateLimiter
{
    private const long IntervalMillis = 200L;

    private const long Unlimited = 9223372036854775807L;

    private const int BurstIntervals = 2;

    private readonly System.Timers.Timer timer;

    private readonly long capacity;

    private readonly long tokensPerInterval;

    private readonly long bytesPerSecond;

    private long availableTokens;

    private int startCount;

    private readonly object syncRoot = new object();

    public RateLimiter(long bytesPerSecond)
    {
        this.bytesPerSecond = bytesPerSecond;
        // Example: 1000 bytes/s gives 1000 * 200 / 1000 = 200 tokens per refill. Any rate under 5
        // bytes/s rounds down to 0.
        this.tokensPerInterval = this.bytesPerSecond * RateLimiter.IntervalMillis / 1000L;
        // Zero tokens per interval selects the long.MaxValue sentinel that IsUnlimited tests.
        // Otherwise the bucket holds two intervals' worth, which is 400 in the 1000 bytes/s
        // example. A negative rate gives a negative capacity and fails the check below.
        this.capacity = this.tokensPerInterval == 0L ? RateLimiter.Unlimited : this.tokensPerInterval * RateLimiter.BurstIntervals;
        SyvoNor.Utils.Preconditions.CheckArgument(this.capacity > 0L);
        this.availableTokens = this.capacity;
        if (this.IsUnlimited())
        {
            // Start and Stop return early when unlimited, so this null timer is never touched.
            this.timer = null;
        }
        else
        {
            this.timer = new System.Timers.Timer((double) RateLimiter.IntervalMillis);
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerElapsed);
        }
    }

    public long BytesPerSecond
    {
        get
        {
            return this.bytesPerSecond;
        }
    }

    private void AddTokens(long tokens)
    {
        if (this.IsUnlimited() || tokens == 0L)
            return;
        lock (this.syncRoot)
        {
            SyvoNor.Utils.Preconditions.CheckState(this.availableTokens >= 0L);
            // Clamped so refills and returned tokens never push the bucket past capacity.
            this.availableTokens = Math.Min(this.capacity, this.availableTokens + tokens);
            Monitor.PulseAll(this.syncRoot);
        }
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        lock (this.syncRoot)
        {
            this.AddTokens(this.tokensPerInterval);
        }
    }

    public bool IsUnlimited()
    {
        return this.capacity == RateLimiter.Unlimited;
    }

    public long Consume(long bytes)
    {
        if (this.IsUnlimited() || bytes == 0L)
            return bytes;
        lock (this.syncRoot)
        {
            // Blocks only while the bucket is empty. It then grants what is there, up to the
            // request: Consume(500) with 400 tokens returns 400 and leaves 0, so callers must loop
            // for the rest.
            while (this.availableTokens == 0L)
                Monitor.Wait(this.syncRoot);
            long before = this.availableTokens;
            this.availableTokens = Math.Max(0L, this.availableTokens - bytes);
            return before - this.availableTokens;
        }
    }

    public void ReturnTokens(long bytes)
    {
        this.AddTokens(bytes);
    }

    public void Start()
    {
        if (this.IsUnlimited())
            return;
        lock (this.syncRoot)
        {
            SyvoNor.Utils.Preconditions.CheckState(this.startCount >= 0);
            // Only the first Start enables the timer; later ones just raise the count.
            if (this.startCount++ > 0)
                return;
            this.timer.Enabled = true;
        }
    }

    public void Stop()
    {
        if (this.IsUnlimited())
            return;
        lock (this.syncRoot)
        {
            SyvoNor.Utils.Preconditions.CheckState(this.startCount > 0);
            // The timer stops only once the Stop calls match the Starts. A Stop with no matching
            // Start fails the state check.
            if (--this.startCount > 0)
                return;
            this.timer.Enabled = false;
        }
    }
}
}
