using log4net;

namespace Core {
    /// <summary>
    /// Holds the service's connection to the filter driver and switches the driver on.
    /// </summary>
    internal class DriverHost {
        private static readonly ILog log = LogManager.GetLogger(typeof(DriverHost));

        internal static DriverHost Current { get; private set; }

        internal FilterDriverClient Client { get; private set; }

        public void Start() {
            Client = new FilterDriverClient();
            Current = this;
            EnableDriver();
        }

        /// <summary>
        /// Connects again after a fault and sends the Enabled mode; returns whether it is connected.
        /// </summary>
        internal bool EnableDriver() {
            if (!Client.IsConnected) {
                Client.Connect();
            }
            if (!Client.IsConnected) {
                log.Warn("Filter driver not connected.");
                return false;
            }
            Client.ExecuteCommand(new DriverCommand(AccessMode.Enabled));
            return true;
        }
    }
}
