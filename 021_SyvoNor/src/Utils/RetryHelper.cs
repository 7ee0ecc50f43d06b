using System;
using System.Threading;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Calls an action until it returns without throwing, waiting between attempts.
    /// </summary>
    public static class RetryHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RetryHelper));

        /// <summary>
        /// The action's result from the first attempt that does not throw; default(T) when every
        /// attempt threw.
        /// </summary>
        public static T RetryWithDelay<T>(Func<T> action, int attempts, TimeSpan delay)
        {
            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                try
                {
                    return action();
                }
                catch (Exception e)
                {
                    Log.Info("Attempt " + attempt + " of " + attempts + " failed", e);
                    if (attempt < attempts)
                    {
                        Thread.Sleep(delay);
                    }
                }
            }
            return default(T);
        }
    }
}
