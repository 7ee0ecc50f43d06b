using System;
using System.Linq;
using System.ServiceProcess;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Windows service checks (installed, start type).
    /// </summary>
    public static class ServiceUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceUtils));

        public const string MaintenanceServiceName = "RenleniaMaintenanceService";

        public static bool IsServiceExist(string serviceName)
        {
            try
            {
                return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                Log.Info("Cannot list the services", e);
                return false;
            }
        }

        /// <summary>
        /// True when the service exists and is not disabled.
        /// </summary>
        public static bool IsServiceEnabled(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    return controller.StartType != ServiceStartMode.Disabled;
                }
            }
            catch (Exception e)
            {
                Log.Info("Cannot read service " + serviceName, e);
                return false;
            }
        }
    }
}
