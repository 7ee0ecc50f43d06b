using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// The AccessValidator file-system minifilter: installing it from its INF, its service's
    /// start type and state.
    /// </summary>
    public static class DriverUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DriverUtils));

        private const string DRIVER_SERVICE_NAME = "AccessValidator";
        private const string DRIVER_INF_NAME = "AccessValidator.inf";

        public static string DriverDirPath => Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, "driver");

        private static string DefaultInfPath => Path.Combine(DriverDirPath, BasicUtils.Is64BitOperatingSystem ? "x64" : "x86", DRIVER_INF_NAME);

        public static bool IsDriverInstalled()
        {
            return ServiceUtils.IsServiceExist(DRIVER_SERVICE_NAME);
        }

        /// <summary>
        /// Installs the driver through its INF's DefaultInstall section.
        /// </summary>
        public static bool InstallDriver()
        {
            return RunInfSection(DefaultInfPath, "DefaultInstall") && IsDriverInstalled();
        }

        public static bool UninstallDriver()
        {
            return UninstallDriver(DefaultInfPath);
        }

        public static bool UninstallDriver(string infPath)
        {
            return RunInfSection(infPath, "DefaultUninstall");
        }

        public static bool EnableDriverService()
        {
            return EnableDriverService(null);
        }

        /// <summary>
        /// Sets the driver service to start automatically and starts it; onNotAdmin runs when the
        /// change needs rights the client lacks.
        /// </summary>
        public static bool EnableDriverService(Action onNotAdmin)
        {
            return SetStartTypeAndState("auto", true, onNotAdmin);
        }

        public static bool DisableDriverService()
        {
            return SetStartTypeAndState("disabled", false, null);
        }

        /// <summary>
        /// Starts the driver service when it is installed but stopped; onNotAdmin runs when that
        /// fails for lack of rights.
        /// </summary>
        public static void CheckAndStartDriverService(Action onNotAdmin)
        {
            try
            {
                using (var controller = new ServiceController(DRIVER_SERVICE_NAME))
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to start the driver service", e);
                if (!BasicUtils.IsRunAsAdmin())
                {
                    onNotAdmin?.Invoke();
                }
            }
        }

        private static bool SetStartTypeAndState(string startType, bool running, Action onNotAdmin)
        {
            bool ok = RunTool("sc.exe", "config " + DRIVER_SERVICE_NAME + " start= " + startType)
                      && RunTool("sc.exe", (running ? "start " : "stop ") + DRIVER_SERVICE_NAME);
            if (!ok && !BasicUtils.IsRunAsAdmin())
            {
                onNotAdmin?.Invoke();
            }
            return ok;
        }

        private static bool RunInfSection(string infPath, string section)
        {
            if (!File.Exists(infPath))
            {
                Log.Warn("Driver INF is missing: " + infPath);
                return false;
            }
            return RunTool("rundll32.exe", "setupapi.dll,InstallHinfSection " + section + " 132 " + infPath);
        }

        private static bool RunTool(string fileName, string arguments)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Log.Warn(fileName + " " + arguments + " failed", e);
                return false;
            }
        }
    }
}
