using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Starting helper programs: through the maintenance service (which runs them with rights the
    /// client lacks) and, where that fails, elevated through UAC.
    /// </summary>
    public static class ProcessUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProcessUtils));

        // How long the maintenance service's command-line front end may take to hand a job over.
        private const int MAINTENANCE_TIMEOUT_MS = 60 * 1000;

        public static bool StartProcessAndHandleException(ProcessStartInfo startInfo)
        {
            return StartProcessAndHandleException(startInfo, false);
        }

        /// <summary>
        /// Starts a process (and waits for it to end when asked); a failure to start is logged and
        /// returns false.
        /// </summary>
        public static bool StartProcessAndHandleException(ProcessStartInfo startInfo, bool waitForExit)
        {
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    if (waitForExit)
                    {
                        process?.WaitForExit();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to start " + startInfo.FileName, e);
                return false;
            }
        }

        /// <summary>
        /// Runs the maintenance service's program with the arguments; true when it exited with 0.
        /// </summary>
        public static bool TryStartProcessWithMaintenanceService(string maintenanceExePath, string[] args)
        {
            try
            {
                var startInfo = new ProcessStartInfo(maintenanceExePath, string.Join(" ", args ?? new string[0]))
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (process == null || !process.WaitForExit(MAINTENANCE_TIMEOUT_MS))
                    {
                        return false;
                    }
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Log.Warn("Maintenance service failed to start " + string.Join(" ", args ?? new string[0]), e);
                return false;
            }
        }

        /// <summary>
        /// Asks the maintenance service first; when it cannot, runs exePath with preWorkingDir as
        /// its command line, elevated ("runas"), after preActionWhenUacFallback (e.g. a notice
        /// that explains the prompt).
        /// </summary>
        public static bool StartProcessFromMaintenanceServiceWithUacFallback(string exePath, string[] args, string preWorkingDir,
            Action preActionWhenUacFallback = null)
        {
            if (TryStartProcessWithMaintenanceService(exePath, args))
            {
                return true;
            }
            preActionWhenUacFallback?.Invoke();
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(exePath, preWorkingDir ?? string.Empty)
                {
                    UseShellExecute = true,
                    Verb = "runas"
                }))
                {
                    return process != null;
                }
            }
            catch (Win32Exception e)
            {
                // ERROR_CANCELLED: the user declined the prompt.
                Log.Warn("Elevated start of " + exePath + " failed or was declined", e);
                return false;
            }
        }
    }
}
