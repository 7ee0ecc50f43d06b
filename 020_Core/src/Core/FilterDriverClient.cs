using System;
using DriverClientLibrary;
using log4net;

namespace Core {
    /// <summary>
    /// Client of the AccessValidator minifilter's communication port.
    /// </summary>
    internal class FilterDriverClient : DriverClientBase {
        internal const string FilterName = "AccessValidator";
        internal const string PortName = "\\AccessValidatorPort";

        private static readonly ILog log = LogManager.GetLogger(typeof(FilterDriverClient));

        public FilterDriverClient() : base(FilterName, PortName) {
        }

        public bool IsConnected {
            get { return State == ConnectionState.Connected; }
        }

        /// <summary>
        /// Loads the filter driver; a failure (not installed, no rights) is logged and returned.
        /// </summary>
        public static bool TryLoadFilterDriver() {
            try {
                FltmcManager.Instance.LoadFilter(FilterName);
                return true;
            } catch (Exception e) {
                log.Warn("Load filter driver " + FilterName + " failed.", e);
                return false;
            }
        }

        protected override object NotificationsHandler(IDriverNotification driverNotification) {
            log.DebugFormat("Driver notification {0}, {1} bytes", driverNotification.Type, driverNotification.DataLength);
            return null;
        }
    }
}
