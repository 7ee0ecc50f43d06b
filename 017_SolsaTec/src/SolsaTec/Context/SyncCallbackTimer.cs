using System;
using System.Threading;
using log4net;

namespace SolsaTec.Context
{
    /// <summary>
    /// Hard to cancel a not-yet-invoked timer's timeout: https://stackoverflow.com/a/38622551.
    /// It turns out old async timers can invoke the callback nevertheless before resetting it. Let's
    /// enforce sequential execution of callbacks and report the status of each execution to track
    /// how frequently this conundrum occurs.
    /// </summary>
    public sealed class SyncCallbackTimer : IDisposable
    {
        private static readonly ILog Log =
            LogManager.GetLogger(typeof(SyncCallbackTimer));

        private int _isLogTimerExecuting;
        private readonly Timer _timer;

        private readonly TimerCallback _callback;

        /// <summary>
        /// Due time and period are separate. StartNew passes the same value for both, so the first
        /// run happens one full period after start.
        /// </summary>
        public SyncCallbackTimer(TimerCallback callback, double dueTimeMinutes, double periodMinutes)
        {
            _callback = callback;
            _timer = new Timer(
                TimerCallback,
                null,
                TimeSpan.FromMinutes(dueTimeMinutes),
                TimeSpan.FromMinutes(periodMinutes)
            );
        }

        public static SyncCallbackTimer StartNew(Action action, double periodMinutes)
        {
            // The state argument is discarded, and the Action is adapted to the TimerCallback
            // signature.
            return new SyncCallbackTimer(_ => action(), periodMinutes, periodMinutes);
        }

        private void TimerCallback(object _)
        {
            // Only one callback runs at a time. A tick that arrives while the previous one is
            // still executing is dropped, not queued.
            if (Interlocked.CompareExchange(ref _isLogTimerExecuting, 1, 0) == 1)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("TimerCallback skipped");
                }

                return;
            }

            try
            {
                _callback(_);
            }
            finally
            {
                // The flag is reset in finally, so a callback that throws does not block every
                // later tick.
                Interlocked.Exchange(ref _isLogTimerExecuting, 0);
            }
        }

        public void Dispose()
        {
            // Disposing the timer stops new ticks. A callback that has already been dispatched may
            // still run.
            _timer.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
