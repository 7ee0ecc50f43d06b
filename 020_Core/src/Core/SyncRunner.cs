using System;
using System.Threading;
using log4net;

namespace Core {
    /// <summary>
    /// Keeps the driver connection of <see cref="DriverHost.Current"/> alive: checks it at a fixed
    /// interval and connects again when the client faulted.
    /// </summary>
    internal class SyncRunner {
        private static readonly ILog log = LogManager.GetLogger(typeof(SyncRunner));

        internal static TimeSpan Interval = TimeSpan.FromSeconds(30);

        private static Timer timer;

        public void Run() {
            timer = new Timer(_ => Check(), null, Interval, Interval);
        }

        internal void Check() {
            var host = DriverHost.Current;
            if (host == null || host.Client.IsConnected) {
                return;
            }
            try {
                host.EnableDriver();
            } catch (Exception e) {
                log.Warn("Reconnect to the filter driver failed.", e);
            }
        }
    }
}
