using System;
using log4net;

namespace SolsaTec.DAO
{
    internal static class LogExtensions
    {
        /// <summary>
        /// Builds and logs the message only when debug logging is on.
        /// </summary>
        public static void IfDebug(this ILog log, Func<string> message)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(message());
            }
        }
    }
}
