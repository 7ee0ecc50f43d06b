/*
 * Launches the updater executable from the install directory and checks whether the package is
 * installed for the current user with a version matching the running assembly. Both methods catch
 * every exception and log a warning, so a failure means no launch or a false result rather than a
 * throw. The package lookup repeats the publisher id and package name as literals equal to
 * CURRENT_PUBLISHER_ID and PACKAGE_NAME, so the constants and the lookup must change together.
 */
using log4net;
using SyvoNor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Windows.Management.Deployment;

namespace Renlenia.Common.Helpers
{
    public static class MsixPackageHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MsixPackageHelper));
        public const string MSIXUPDATER_EXE_NAME = "MsixUpdater.exe";
        public const string FAMILY_NAME = "Renlenia.Sync.DesktopClient_8cbew8s75sr8g";
        public const string PACKAGE_NAME = "Renlenia.Sync.DesktopClient";
        public const string CURRENT_PUBLISHER_ID = "8cbew8s75sr8g";
        public static readonly string[] OldPublisherIds = { "cr3jypbfj528g", "7szwkgbsg48dw" };
        
        /// <summary>
        /// Launches MsixUpdater.exe
        /// </summary>
        public static void UpdatePackage()
        {
            try
            {
                // If the updater file is absent, nothing is launched and nothing is logged.
                var updaterPath = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, MSIXUPDATER_EXE_NAME);
                if (File.Exists(updaterPath))
                {
                    // The using block only disposes the Process object. The updater keeps running,
                    // and this method returns without waiting for it to exit.
                    using (var p = Process.Start(new ProcessStartInfo
                    {
                        FileName = updaterPath,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = "-u-wait -g",
                    }))
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn("launching msix updater failed", ex);
            }
        }

        /// <summary>
        /// Check if the current package has been installed (个人版)
        /// </summary>
        /// <returns>True if the current package has been installed for this user</returns>
        public static bool IsCurrentPackageInstalled()
        {
            try {
                // An empty user SID asks the deployment API for the current user's packages.
                // FirstOrDefault yields null when no package matches both publisher and name.
                var package = new PackageManager().FindPackagesForUser("").FirstOrDefault(
                    (c) => "8cbew8s75sr8g" == c.Id.PublisherId
                    && "Renlenia.Sync.DesktopClient" == c.Id.Name);

                var id = package?.Id;
                // This is the version of the assembly holding this code, not of the package.
                Version versionInPackage = Assembly.GetExecutingAssembly().GetName().Version;
                if (id != null)
                {
                    bool isCurrentLatest = versionInPackage == new Version(
                        id.Version.Major, id.Version.Minor, id.Version.Build, id.Version.Revision);
                    if(isCurrentLatest)
                    {
                        logger.InfoFormat("current package is installed, version {0}", versionInPackage);
                        return true;
                    }
                    logger.InfoFormat("older or newer packages have been installed, found {0} vs executing {1}",
                                      id.Version, versionInPackage);
                }
                else
                {
                    logger.Info("package not found, seems not being installed or not activated yet");
                }
            }
            catch (Exception ex)
            {
                logger.Warn("failed to determine if a package has been installed, either not a MSIX package or not activated yet", ex);
            }

            // Reached on a version mismatch, a missing package or any exception.
            return false;
        }
    }
}
