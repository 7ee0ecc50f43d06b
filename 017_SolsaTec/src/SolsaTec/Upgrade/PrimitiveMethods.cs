/*
 * Shared upgrade helpers. One part decides whether the current user gets the experimental channel.
 * The other installs a package: it downloads the package, checks its signature with an external
 * verifier, then launches the updater through the maintenance service with a UAC fallback.
 * InstallUpdate chains these steps and stops at the first failure. The two download helpers, one
 * built on WebClient and one on a libcurl-based request, throw on failure instead of returning a
 * status.
 */
using Downstream;
using log4net;
using SolsaTec.Common;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Upgrade
{
    public static partial class PrimitiveMethods
    {
        #region Internal Users

        private const string SIGN_VERIFY_EXE = "SignVerify.exe";

        /// <summary>
        /// A username that ends with any of these suffixes, compared ordinally, counts as an
        /// internal user.
        /// </summary>
        private static readonly string[] s_internalUsers = { "天元", "灵境" };
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(PrimitiveMethods));

        /// <summary>
        /// Returns true for an experimental configuration before touching the session, but only
        /// when includeExperimentalUser is set. Returns false when no session is initialized.
        /// Otherwise it checks the suffix of the logged-in username.
        /// </summary>
        public static bool IsInternalUser(bool includeExperimentalUser = true)
        {
            bool experimentalUser = includeExperimentalUser & NsConfig.Instance.IsExperimental;
            if (experimentalUser)
            {
                return true;
            }

            if (!UserSession.IsInited)
            {
                return false;
            }

            string userName = UserSession.GetWebService().UserName;

            return s_internalUsers.Any(ch => userName.EndsWith(ch, StringComparison.Ordinal));
        }

        /// <summary>
        /// Internal users always get the experimental channel. Everyone else is placed in a bucket
        /// from -99 to 99 by taking a hash of the username and experimental version modulo 100,
        /// then its absolute value. Because the modulo comes first, Abs cannot overflow. For
        /// example, a hash of -1234 gives -34 and then 34, which passes when ExperimentalPercentage
        /// is above 34. A percentage of 0 admits no one; 100 admits everyone.
        /// </summary>
        public static bool IsExperimentalEnabled(LatestVersionInfo verInfo)
        {
            if (IsInternalUser())
            {
                return true;
            }

            if (!UserSession.IsInited)
            {
                return false;
            }

            // we use a more complex way for 'random', hash based algorithm, try our best
            return Math.Abs(CombineHashCodes(UserSession.GetWebService().UserName, verInfo.ExperimentalVersion) % 100)
                < verInfo.ExperimentalPercentage;
        }

        #endregion

        /// <summary>
        /// Returns false at once when the updater file is missing. Otherwise it downloads, verifies
        /// and launches. A package that fails verification or launch is deleted. On success the
        /// package is kept, because its path is handed to the updater.
        /// </summary>
        public static bool InstallUpdate(string upgradePkgFile, string upgradeUrl, string updater)
        {
            if (string.IsNullOrEmpty(updater) || !File.Exists(updater))
            {
                s_logger.Warn("Can't update, updater file: \"" + (updater ?? string.Empty) + "\" doesn't exist");
                return false;
            }

            s_logger.Info("Start to upgrade from url: " + upgradeUrl);
            // 1. Download the Upgrade Pack
            if (DownloadUpgradeFile(upgradeUrl, upgradePkgFile))
            {
                // 2. Check the sig of Upgrade Pack
                if (CheckUpgradePackSig(upgradePkgFile))
                {
                    // 3. Start updater
                    if (StartUpdate(updater, upgradePkgFile))
                    {
                        // 4. Return true
                        return true;
                    }
                }
                IOUtils.DeleteFileQuietly(upgradePkgFile);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Any network or file error surfaces as an exception. The User-Agent header is set only
        /// for a non-blank value.
        /// </summary>
        public static void NetFxDownloadFile(string downloadUrl, string downloadTargetFile, string userAgent = "")
        {
            using (var c = new WebClient())
            {
                if (! string.IsNullOrWhiteSpace(userAgent))
                {
                    c.Headers[HttpRequestHeader.UserAgent] = userAgent;
                }
                c.DownloadFile(downloadUrl, downloadTargetFile);
            }
        }

        /// <summary>
        /// Applies the proxy resolver's header to the request. Any status other than 200 is thrown
        /// as an error. The body is streamed into the target file, which is created or overwritten.
        /// </summary>
        public static void LibCurlDownloadFile(string downloadUrl, string downloadTargetFile, string userAgent = "")
        {
            var webRequest = (Renlenia.LibCurl.Http.HttpWebRequest)Renlenia.LibCurl.Http.WebRequest.Create(downloadUrl);
            webRequest.Method = "GET";
            ProxyResolver.Instance.ApplyResolveHeader(webRequest);
            if (! string.IsNullOrWhiteSpace(userAgent))
            {
                webRequest.UserAgent = userAgent;
            }
            using (var response = (Renlenia.LibCurl.Http.HttpWebResponse)webRequest.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"Failed has an error code: {response.StatusCode}");
                }
                using (var inputStream = response.GetResponseStream())
                using (var outputStream = File.Create(downloadTargetFile))
                {
                    inputStream.CopyTo(outputStream);
                }
            }
        }

        /// <summary>
        /// Runs the verifier from the install directory in a hidden window, passing the quoted
        /// package path, and blocks until it exits. Only exit code 0 counts as valid; a process
        /// that never starts counts as a failure.
        /// </summary>
        public static bool CheckUpgradePackSig(string upgradePkgFile)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("Start to check signature: ");
            }
            var psi = new ProcessStartInfo(Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, SIGN_VERIFY_EXE),
                "\"" + upgradePkgFile + "\"");
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            bool success = false;
            using (var p = Process.Start(psi))
            {
                if (p != null)
                {
                    p.WaitForExit();
                    success = p.ExitCode == 0;
                }
            }
            if (!success)
            {
                s_logger.Warn("Failed to check sig of upgrade pack.");
            }
            else
            {
                s_logger.Info("Successfully verified signature.");
            }
            return success;
        }

        /// <summary>
        /// Paths are quoted so that spaces stay inside single arguments. The fallback action shows
        /// the upgrade notice and waits six seconds so the UAC prompt does not cover it, but only
        /// when the process is not already running as administrator.
        /// </summary>
        public static bool StartUpdate(string updater, string upgradePkgFile)
        {
            var pkgFileArg = "\"" + upgradePkgFile + "\"";
            var configDirArg = "\"" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\"";
            var args = new[] { "--force", "-u", updater, pkgFileArg, configDirArg };

            Action preActionWhenUacFallback = () =>
            {
                if (!BasicUtils.IsRunAsAdmin())
                {
                    // Failed to call maintenance service,
                    // So start updater with UAC dialog as fallback,
                    // Notify the user (To restart Renlenia), using balloon tip notification
                    PrimitiveMethods.ShowUpgradeNotify();
                    // Sleep 6 seconds to aviod warning text covered by UAC dialog
                    Thread.Sleep(6000);
                }
            };

            return ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(updater, args,
                preWorkingDir: string.Join(StringPool.GetString(2350), new[] { pkgFileArg, configDirArg }),
                preActionWhenUacFallback: preActionWhenUacFallback);
        }

        /// <summary>
        /// Shows nothing when the shell reports that notifications are not appropriate.
        /// </summary>
        public static void ShowUpgradeNotify()
        {
            if (ShellHelper.IsOkToSendUserNotification())
            {
                RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Info,
                    StringResources.NOTIFYICON_BALLONTIP_TITLE_TO_BE_UPGRADED,
                    StringResources.NOTIFYICON_BALLONTIP_TEXT_TO_BE_UPGRADED);
            }
        }

        /// <summary>
        /// A 17/37 multiplicative hash combination. A null argument contributes 0 instead of
        /// throwing.
        /// </summary>
        private static int CombineHashCodes<T1, T2>(T1 first, T2 second)
        {
            int hash = 17 * 37;
            hash = (hash + (first == null ? 0 : first.GetHashCode())) * 37;
            return hash + (second == null ? 0 : second.GetHashCode());
        }
    }
}
