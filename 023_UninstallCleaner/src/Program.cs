/*
 * Removes what the application leaves behind on the machine after an uninstall. Main runs the
 * steps in a fixed order: it stops the named processes, unloads and uninstalls the filter driver
 * (skipped on Arm64), cleans each user's data, unregisters cloud sync roots and desktop namespace
 * entries where cloud files are supported, and removes toast notification registrations on Windows
 * 10 or later. Each Try or Cleanup helper catches its own exceptions, logs them and returns false,
 * so a failure there does not stop the later steps. The registry helpers walk every user hive
 * loaded under HKEY_USERS.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using DriverClientLibrary;
using log4net;
using Microsoft.Win32;
using SolsaTec.Common;
using Renlenia.StorageProvider;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using Path = Pri.LongPath.Path;

namespace UninstallCleaner
{
    internal class Program
    {
        /// <summary>
        /// Named logger, so every message from this cleanup run lands under the "UninstallCleaner"
        /// logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("UninstallCleaner");

        private static void Main(string[] args)
        {
            Log.Info("Uninstall cleanup started.");

            // Process names are given without the ".exe" extension, as GetProcessesByName expects,
            // and stopping them comes before any driver, file or registry removal below.
            TryKillRunningProcess("renlenia_watchdog");
            TryKillRunningProcess("SolsaTec");
            TryKillRunningProcess("Renlenia.COMLocalServer");
            TryKillRunningProcess("Renlenia.WindowsHook");
            TryKillRunningProcess("SolsaTec.Badge");

            if (!WinPlatformUtils.IsArm64Platform())
            {
                TryUninstallFilterDriver();
            }

            try
            {
                // The loop sits inside a single try, so an exception for one user skips the
                // cleanup of every user path after it.
                foreach (var userDataPath in SignedInUsers.Instance.GetAllUserPaths())
                {
                    UserDataPathHelper.CleanupUserData(userDataPath, false);
                }
            }
            catch (Exception e)
            {
                Log.Error("CleanupUserData failed with exception", e);
            }

            if (CloudFileUtils.IsCloudFileSupported)
            {
                CloudSyncRootService.UnregisterAllRenleniaSyncRoots();

                CleanupDesktopNamespaceRenleniaEntries();
            }

            if (BasicUtils.IsWin10OrGreater)
            {
                CleanupToastNotifictionResources();
            }

            Log.Info("Uninstall cleanup done!");
        }

        private static bool TryUninstallFilterDriver()
        {
            Log.Info("Try uninstall the driver first.");
            try
            {
                // Returns false without unloading anything when the driver is not installed.
                if (!DriverUtils.IsDriverInstalled())
                {
                    return false;
                }

                // The filter is unloaded before its package is uninstalled, so the removal does
                // not target a filter still loaded in the kernel.
                FltmcManager.Instance.UnloadFilter("AccessValidator");

                // The INF path is chosen by the OS bitness; on a 64-bit OS this resolves to
                // DriverDirPath\x64\AccessValidator.inf.
                var driverPath = Path.Combine(DriverUtils.DriverDirPath, BasicUtils.Is64BitOperatingSystem ? "x64\\AccessValidator.inf" : "x86\\AccessValidator.inf");
                DriverUtils.UninstallDriver(driverPath);

                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Uninstall filter driver: AccessValidator failed", e);
                return false;
            }
        }

        private static bool TryKillRunningProcess(string processName)
        {
            try
            {
                // Returns an empty array when nothing matches, so the method then returns true
                // without killing anything.
                var processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    // Kill does not wait for the process to exit, and an exception here stops the
                    // remaining instances of the same name from being killed.
                    process.Kill();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to check and kill running process: {processName}", e);
                return false;
            }
        }

        /// <summary>
        /// Cleanup all renlenia entries in the desktop namespace of every user
        /// </summary>
        /// <returns>Return true if cleanup successfully, otherwise false</returns>
        private static bool CleanupDesktopNamespaceRenleniaEntries()
        {
            try
            {
                // Only hives currently loaded under HKEY_USERS are enumerated.
                foreach (var subKeyName in Registry.Users.GetSubKeyNames())
                {
                    // The "S-1-5-21-" prefix keeps user account SIDs and drops service and system
                    // hives, and the "_Classes" suffix excludes the separately mounted per-user
                    // classes hive, whose CLSIDs are reached through Software\Classes below.
                    if (subKeyName.StartsWith("S-1-5-21-") && !subKeyName.EndsWith("_Classes"))
                    {
                        // All three keys are opened writable because entries are deleted from
                        // each; any of them may be null when the path is absent for that user.
                        using (var registryKey =
                            Registry.Users.OpenSubKey(subKeyName + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Desktop\\NameSpace", true))
                        using (var clsidRegistryKey = Registry.Users.OpenSubKey(subKeyName + "\\Software\\Classes\\CLSID", true))
                        using (var wow64ClsidRegistryKey =
                            Registry.Users.OpenSubKey(subKeyName + "\\Software\\Classes\\WOW6432Node\\CLSID", true))
                        {
                            if (registryKey != null)
                            {
                                // GetSubKeyNames returns a snapshot array, so deleting subkeys
                                // inside this loop does not disturb the enumeration.
                                foreach (var shellNameSpace in registryKey.GetSubKeyNames())
                                {
                                    using (var shellNameSpaceRegistryKey = registryKey.OpenSubKey(shellNameSpace))
                                    {
                                        if (shellNameSpaceRegistryKey == null) continue;

                                        // Reads the key's default value, its display name; a
                                        // missing value becomes an empty string and is skipped.
                                        var displayName = shellNameSpaceRegistryKey.GetValue(string.Empty, string.Empty).ToString();
                                        if (!string.IsNullOrEmpty(displayName)
                                            && displayName.StartsWith("Renlenia-",
                                                StringComparison.Ordinal))
                                        {
                                            // The namespace subkey name is a CLSID, so the same
                                            // name is removed from the namespace, the CLSID key
                                            // and its WOW6432Node counterpart; passing false means
                                            // a missing tree is ignored rather than thrown.
                                            registryKey.DeleteSubKeyTree(shellNameSpace, false);
                                            clsidRegistryKey?.DeleteSubKeyTree(shellNameSpace, false);
                                            wow64ClsidRegistryKey?.DeleteSubKeyTree(shellNameSpace, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to cleanup desktop namespace renlenia entries", e);
                return false;
            }
        }

        private static bool CleanupToastNotifictionResources()
        {
            try
            {
                foreach (var subKeyName in Registry.Users.GetSubKeyNames())
                {
                    if (subKeyName.StartsWith("S-1-5-21-") && !subKeyName.EndsWith("_Classes"))
                    {
                        using (var registryKey =
                            Registry.Users.OpenSubKey(subKeyName + "\\SOFTWARE\\Classes\\AppUserModelId", true))
                        {
                            if (registryKey != null)
                            {
                                foreach (var appUserModelId in registryKey.GetSubKeyNames())
                                {
                                    // Matches any AppUserModelId whose name ends with the
                                    // executable name, whatever prefix it carries.
                                    if (appUserModelId.EndsWith("SolsaTec.exe"))
                                    {
                                        using (var appRegistryKey = registryKey.OpenSubKey(appUserModelId))
                                        {
                                            // CustomActivator holds the CLSID of the COM
                                            // activator, whose CLSID and AppID registrations are
                                            // removed next.
                                            var customActivator = appRegistryKey.GetValue("CustomActivator")?.ToString();

                                            if (!string.IsNullOrEmpty(customActivator))
                                            {
                                                Registry.Users.DeleteSubKeyTree(string.Format("{0}\\SOFTWARE\\Classes\\CLSID\\{1}", subKeyName, customActivator), false);
                                                Registry.Users.DeleteSubKeyTree(string.Format("{0}\\SOFTWARE\\Classes\\AppID\\{1}", subKeyName, customActivator), false);
                                            }

                                            var iconUri = appRegistryKey.GetValue("IconUri", string.Empty).ToString();
                                            if (!string.IsNullOrEmpty(iconUri))
                                            {
                                                // Deletes the folder that holds the icon, not just
                                                // the icon file; for an IconUri of C:\a\b\icon.png
                                                // the folder C:\a\b is removed.
                                                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(Path.GetDirectoryName(iconUri)));
                                            }

                                            // The AppUserModelId key itself goes last, after the
                                            // values it points to have been read and their targets
                                            // removed.
                                            registryKey.DeleteSubKeyTree(appUserModelId, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to cleanup toast notification resources", e);
                return false;
            }
        }
    }
}
