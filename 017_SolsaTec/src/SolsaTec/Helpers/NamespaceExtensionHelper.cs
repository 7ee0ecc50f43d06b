/*
 * Checks whether a shell namespace extension is registered by looking for a key under
 * HKEY_CLASSES_ROOT, and changes its state by passing a resource-defined flag to a maintenance
 * executable in the install directory. Install and toggle run on the caller's thread and first
 * consult that registry check, while uninstall runs the same check and launch on a thread-pool
 * task. A registry read error counts as "installed".
 */
using System;
using System.Threading.Tasks;
using log4net;
using Microsoft.Win32;
using Renlenia.LibCurl;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Helpers
{
    public static class NamespaceExtensionHelper
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(NamespaceExtensionHelper));

        /// <summary>
        /// The task is kept only in a local and never awaited, so the caller returns at once and
        /// learns nothing about whether the uninstall ran or failed.
        /// </summary>
        public static void UninstallNamespaceExtAsync()
        {
            var task = Task.Run(() =>
            {
                if (!IsNamespaceExtInstalled())
                {
                    return;
                }

                InstallNamespaceExtCore(NetFrameworkResources.uninstall_namespace_ext);
            });
        }

        /// <summary>
        /// Returns false without launching anything when the extension is already registered; force
        /// only picks which flag is sent and does not skip that check.
        /// </summary>
        public static bool InstallNamespaceExt(bool force)
        {
            if (IsNamespaceExtInstalled())
            {
                return false;
            }

            string flag = force ? NetFrameworkResources.force_install_namespace_ext
                                : NetFrameworkResources.install_namespace_ext;
            return InstallNamespaceExtCore(flag);
        }

        /// <summary>
        /// Toggle where the client shows up in Windows Explorer's navigation area(placed top or not).
        /// </summary>
        public static bool ToggleNamespaceLocation()
        {
            // Toggling needs an existing registration, so an unregistered extension yields false
            // without starting the maintenance process.
            if (!IsNamespaceExtInstalled())
            {
                return false;
            }

            return InstallNamespaceExtCore(NetFrameworkResources.toggle_namespace_location);
        }

        /// <summary>
        /// 安装或者卸载namespace extension
        /// <para>install namespace extensionm or uninstall namespace extension</para>
        /// </summary>
        /// <param name="references">
        /// /i：安装 - install
        /// /u：卸载 - uninstall
        /// </param>
        private static bool InstallNamespaceExtCore(string references)
        {
            string maintenance = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, NetFrameworkResources.MAINTENANCE_EXE_NAME);
            string[] startArgs = {
                NetFrameworkResources.PARAM_START_PROCESS,
                NetFrameworkResources.PARAM_NOT_USE_TOKEN,
                maintenance,
                references
            };
            // The flag travels twice: as the last start argument and as a separate parameter. The
            // bool returned is whatever the process helper reports.
            return ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(maintenance, startArgs, references);
        }

        public static bool IsNamespaceExtInstalled()
        {
            try
            {
                // Presence of the key alone decides the result; OpenSubKey returns null for a
                // missing key.
                using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(NetFrameworkResources.NAMESPACE_EXT_HANDLER))
                {
                    return rk != null;
                }
            }
            catch (Exception e)
            {
                s_logger.Warn(NetFrameworkResources.warn_failed_to_check_namespace_ext_install_status, e);
                // Reporting true on error makes InstallNamespaceExt return false, while uninstall
                // and toggle still go ahead.
                return true;
            }
        }
    }
}
