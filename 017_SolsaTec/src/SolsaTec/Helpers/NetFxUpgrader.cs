/*
 * Fetches a .NET Framework installer from a web site root, verifies it against a fixed SHA-1
 * digest and starts it through the maintenance executable. The constructor builds the download URL
 * and maps it to its digest. DownloadAndInstall picks the URL and cache path for the target, then
 * either checks a cached copy in the app temp folder or downloads a fresh one, and only a verified
 * file reaches LaunchInstaller. Only FX_46_2 has upgrade info, and errors are logged instead of
 * thrown.
 */
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using Downstream;
using log4net;
using Renlenia.LibCurl;
using SolsaTec.GUI;
using static SolsaTec.GUI.TaskbarNotifierMgr;
using SolsaTec.Upgrade;
using SyvoNor.Utils;

namespace SolsaTec.Helpers
{
    public class NetFxUpgrader
    {
        private const string NET_FX_46_2_INSTALLER_EXE_NAME =
            "NDP462-KB3151800-x86-x64-AllOS-ENU.exe";

        private const string NET_FX_46_2_INSTALLER_SHA1SUM =
            "a70f856bda33d45ad0a8ad035f73092441715431";

        /// <summary>
        /// Filled with the site root and the exe name, so root R gives
        /// R/static/exe/installer/NDP462-KB3151800-x86-x64-AllOS-ENU.exe.
        /// </summary>
        private const string INSTALLER_DOWNLOAD_URL_FORMAT =
            "{0}/static/exe/installer/{1}";

        /// <summary>
        /// Keyed by download URL so the expected digest can be looked up from the chosen URL; the
        /// constructor adds one entry.
        /// </summary>
        private readonly Dictionary<string, string> m_url2SHA1Sums;
        private readonly string m_netFx462InstallerDownloadUrl;

        public NetFxUpgrader(string webSiteRoot)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(webSiteRoot), NetFrameworkResources.utils_web_site_root_is_null_or_empty);
            m_netFx462InstallerDownloadUrl = string.Format(
                INSTALLER_DOWNLOAD_URL_FORMAT, webSiteRoot, NET_FX_46_2_INSTALLER_EXE_NAME);

            m_url2SHA1Sums = new Dictionary<string, string>
            {
                {
                    m_netFx462InstallerDownloadUrl,
                    NET_FX_46_2_INSTALLER_SHA1SUM
                }
            };
        }

        private static readonly ILog s_logger = LogManager.GetLogger(typeof(NetFxUpgrader));

        /// <summary>
        /// Static, so every instance uses the same cache location, and a verified installer stays
        /// there between calls.
        /// </summary>
        private static readonly string s_netFx462InstallerTempPath =
            Path.Combine(UserDataPathHelper.PATH_APP_TEMP, NET_FX_46_2_INSTALLER_EXE_NAME);

        public void DownloadAndInstall(NetFxUpgradeTarget upgradeTarget)
        {
            try
            {
                string localPath = "";
                string downloadUrl = "";
                if (upgradeTarget == NetFxUpgradeTarget.FX_46_2)
                {
                    localPath = s_netFx462InstallerTempPath;
                    downloadUrl = m_netFx462InstallerDownloadUrl;
                }

                // Any target other than FX_46_2 leaves both strings empty and ends here after a
                // warning.
                if (string.IsNullOrEmpty(downloadUrl) || string.IsNullOrEmpty(localPath))
                {
                    s_logger.Warn(NetFrameworkResources.utils_fx_upgrader_error_no_upgrade_info);
                    return;
                }

                var expectedSha1Sum = m_url2SHA1Sums[downloadUrl];
                if (File.Exists(localPath))
                {
                    var insallerFileName = Path.GetFileNameWithoutExtension(localPath);
                    // A cached file with the wrong digest is deleted and the call returns without
                    // downloading, so only the next call fetches a fresh copy.
                    if (!IsSha1SumMatch(localPath, expectedSha1Sum))
                    {
                        s_logger.Warn(
                            string.Format(NetFrameworkResources.utils_fx_upgrader_download_integrity_check_failed,
                                upgradeTarget));
                        IOUtils.DeleteFileQuietly(localPath);
                        return;
                    }
                    else
                    {
                        // Matches processes by the installer's file name without extension. A
                        // running match stops a second launch, while a verified cached file with
                        // no match falls through and is launched again.
                        var running = Process.GetProcessesByName(insallerFileName).Any();
                        if (running)
                        {
                            s_logger.Info(string.Format(NetFrameworkResources.utils_fx_upgrader_upgrade_already_started, upgradeTarget));
                            return;
                        }
                    }
                }
                else
                {
                    // Downloading to a new temp name first means a partial or corrupt file never
                    // sits at the cached path.
                    string tempFile = UserDataPathHelper.GetNewTempFileName();

                    // With the proxy resolver enabled the libcurl download is used, otherwise the
                    // .NET one.
                    if (ProxyResolver.Instance.IsEnabled)
                    {
                        PrimitiveMethods.LibCurlDownloadFile(downloadUrl, tempFile);
                    }
                    else
                    {
                        PrimitiveMethods.NetFxDownloadFile(downloadUrl, tempFile);
                    }

                    if (IsSha1SumMatch(tempFile, expectedSha1Sum))
                    {
                        File.Move(tempFile, localPath);
                    }
                    else
                    {
                        s_logger.Warn(
                            string.Format(NetFrameworkResources.utils_fx_upgrader_download_integrity_check_failed,
                                upgradeTarget));
                        IOUtils.DeleteFileQuietly(tempFile);
                        return;
                    }
                }

                LaunchInstaller(localPath, upgradeTarget);
            }
            catch (Exception e)
            {
                // Download, hashing, move and lookup errors all end here as a warning, and nothing
                // propagates to the caller.
                s_logger.Warn(string.Format(NetFrameworkResources.utils_fx_upgrader_failed_to_upgrade, upgradeTarget), e);
            }
        }

        private static void LaunchInstaller(string installer, NetFxUpgradeTarget upgradeTarget)
        {
            s_logger.Info(string.Format(NetFrameworkResources.utils_fx_upgrader_launch_installer_for, upgradeTarget));
            try
            {
                var maintenance = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR,
                    NetFrameworkResources.MAINTENANCE_EXE_NAME);
                string[] startArgs = {
                    NetFrameworkResources.PARAM_START_PROCESS,
                    NetFrameworkResources.PARAM_NOT_USE_TOKEN,
                    maintenance,
                    NetFrameworkResources.PARAM_RUN_AS_USER,
                    "\"" +installer +"\""
                };

                // When the maintenance service cannot start the installer, a notification carrying
                // the installer path is queued for the UI.
                if (!ProcessUtils.TryStartProcessWithMaintenanceService(maintenance, startArgs))
                {
                    RenleniaInteractor.Ui.AsyncShowNotifyMsg(new NotifyMsg(
                    NotifyMsg.MsgKind.UPGRADE_NETFX, installer));

                }
            }
            catch (Exception e)
            {
                s_logger.Warn(
                    string.Format(NetFrameworkResources.utils_fx_upgrader_failed_to_launch_installer_for,
                        upgradeTarget), e);
            }
        }

        private bool IsSha1SumMatch(string localPath, string sha1)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(localPath), NetFrameworkResources.utils_local_path_null_or_empty);
            Preconditions.CheckArgument(!string.IsNullOrEmpty(sha1), NetFrameworkResources.utils_sha1_null_or_empty);
            var localSha1 = ComputeSha1CheckSum(localPath);
            // A null from ComputeSha1CheckSum (missing file or read failure) makes Equals return
            // false, so the file is treated as mismatched.
            return sha1.Equals(localSha1, StringComparison.OrdinalIgnoreCase);
        }

        private string ComputeSha1CheckSum(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    using (var fs = File.OpenRead(filePath))
                    {
                        // BitConverter yields dash-separated uppercase pairs such as "A7-0F";
                        // removing dashes and lowercasing gives the 40-character form used by the
                        // constant.
                        return BitConverter.ToString(sha1.ComputeHash(fs)).Replace(@"-", string.Empty).ToLowerInvariant();
                    }
                }
            }
            catch (Exception e)
            {
                // Read or hash failures are logged at Info level and reported as null.
                s_logger.Info(NetFrameworkResources.utils_canntot_compute_sha1_for + filePath, e);
            }

            return null;
        }
    }
}
