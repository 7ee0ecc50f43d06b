/*
 * Runs a background loop that periodically asks the server for the latest versions and installs
 * newer builds of the application and, when present, of the Outlook add-in. Each cycle fetches the
 * version list and picks a release channel from the local .NET state. For each upgrade found, it
 * downloads a package to a temp file, verifies it with SignVerify.exe and runs an updater through
 * the maintenance service. Between cycles the thread waits on an AutoResetEvent for four hours, or
 * four minutes after a lost connection, and Wakeup ends the wait early. BeginCheckForUpgrade must
 * be called once to start the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using SolsaTec.Connection;
using System.Net;
using System.Diagnostics;
using System.Windows.Forms;
using SyvoNor.Utils;
using SolsaTec.Upgrade;
using SolsaTec.Context;
using SolsaTec.GUI;
using Pri.LongPath;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.OutlookAddIn;
using App.Resources;

namespace SolsaTec.Upgrade
{
    public class UpgradeThread
    {
        /// <summary>
        /// Normal wait between cycles; CheckForUpgrade waits four minutes instead after a
        /// RemoteException.
        /// </summary>
        private static readonly TimeSpan SLEEP_INTERVAL = TimeSpan.FromHours(4);
        /// <summary>
        /// Version of the running assembly, used as the starting point when looking for an
        /// application upgrade.
        /// </summary>
        public static readonly Version CURRENT_VERSION =
            Assembly.GetExecutingAssembly().GetName().Version;
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger
             (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Updated only after an add-in install and its registry update both succeed, so a failed
        /// step means the same upgrade is found again on the next cycle.
        /// </summary>
        private Version _installedAddinVersion;

        /// <summary>
        /// Read once in the constructor; an add-in installed later is not checked until the process
        /// restarts.
        /// </summary>
        private readonly bool _outlookAddinInstalled;
        private const string SIGN_VERIFY_EXE_NAME = "SignVerify.exe";

        /// <summary>
        /// Same path for the whole process, since _tempZipFileName is random but fixed once per
        /// process.
        /// </summary>
        private static string TempZipFilePath
        {
            get
            {
                return System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(), _tempZipFileName);
            }
        }

        /// <summary>
        /// Each read calls GetTempFileName, which creates a new empty file in the temp folder. That
        /// name is already rooted, so Path.Combine returns it unchanged and only ".exe" is
        /// appended, giving a different path on every read.
        /// </summary>
        private static string TempExeFilePath
        {
            get
            {
                return System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    System.IO.Path.GetTempFileName() + ".exe");
            }
        }

        private readonly Thread _thread;
        private readonly UpgradeChecker _upgradeChecker;
        private readonly AutoResetEvent _event;
        private readonly string _tempAddinUpdaterPath = AddInHelper.GetAddInUpdaterPath();
        private readonly string _tempUpdaterPath =
            Path.Combine(SyvoNor.Utils.DirectoryUtils.RENLENIA_INSTALL_DIR, BasicRenleniaUtils.UPGRADE_TEMP_FILE_NAME);
        //随机名称
        private static readonly string _tempZipFileName = System.IO.Path.GetRandomFileName() + ".zip";
        /// <summary>
        /// The add-in version is read only when the add-in is registered as installed; otherwise it
        /// stays null and the add-in check is skipped.
        /// </summary>
        public UpgradeThread()
        {
            _outlookAddinInstalled = RegistryUtils.IsOutlookAddinInstalled();
            if (_outlookAddinInstalled)
            {
                _installedAddinVersion = AddInHelper.GetInstalledOutlookAddInVersion();
            }
            _upgradeChecker = new UpgradeChecker();
            // Background thread, so it does not keep the process alive on exit.
            _thread = new Thread(CheckForUpgrade)
            {
                IsBackground = true
            };
            _event = new AutoResetEvent(false);
        }

        /// <summary>
        /// The flag reaches CheckForUpgrade as its object argument; a Thread can be started only
        /// once, so a second call throws ThreadStateException.
        /// </summary>
        public void BeginCheckForUpgrade(bool checkNetFx)
        {
            _thread.Start(checkNetFx);
        }

        /// <summary>
        /// Returns true only when the updater at tempExe exists, the package downloads to tempZip,
        /// SignVerify accepts it, and the updater run reports success. A download failure surfaces
        /// as a ConnectionException rather than false.
        /// </summary>
        private bool FullInstall(string includingVersionInfoUrl, string tempZip, string tempExe)
        {
            if (string.IsNullOrEmpty(tempExe) || !File.Exists(tempExe))
            {
                LOG.Warn("FullInstall中出现没找到安装程序 => " + (tempExe ?? string.Empty) + "，可能服务器返回了一个非法的安装程序名称");
                return false;
            }

            LOG.Info("news has been released, url => " + includingVersionInfoUrl);
            if (DownloadUpgradeFile(includingVersionInfoUrl, tempZip))
            {
                if (InstallUpgrade(tempZip))
                {
                    if (InstallUpgrade(tempExe, tempZip))
                    {
                        return true;
                    }
                }
                // The package is deleted only after a failed verify or install; after success it
                // stays at tempZip.
                IOUtils.DeleteFileQuietly(tempZip);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Installs at most one component per call. On XP or Vista, .NET 4.0 comes first and the
        /// KB2468871 patch is fetched only once 4.0 is present, so the patch waits for a later
        /// call.
        /// </summary>
        private static void CheckDotNetUpgrade()
        {
            DotNetUpgrader upgrader = new DotNetUpgrader(
                WebLinks.GetBaseUrl()
            );
            if (BasicUtils.IsXpOrVisita)
            {
                //.NET FRAMEWORK 4 alongwith the KB2468871 patch
                if (!DotNetVersionUtil.IsNet40OrLaterInstalled())
                {
                    upgrader.DownloadAndInstall(DotNetUpgradeTarget.NET40);
                    return;
                }
                if (!DotNetVersionUtil.IsKB2468871Installed())
                {
                    upgrader.DownloadAndInstall(DotNetUpgradeTarget.KB2468871);
                    return;
                }
            }
            else
            {
                //for win7 and above, just ensuring that .net framework 4.6.2 is installed
                if (!DotNetVersionUtil.IsNet462OrLaterInstalled())
                {
                    upgrader.DownloadAndInstall(DotNetUpgradeTarget.NET462);
                }
            }
        }

        /// <summary>
        /// Anything older than Windows 7 counts as out of date, which makes CheckForUpgrade use the
        /// RELEASE channel there.
        /// </summary>
        private static bool IsDotNetUpToDate()
        {
            if (BasicUtils.IsWin7OrLater)
            {
                return DotNetVersionUtil.IsNet462OrLaterInstalled();
            }
            else
            {
                return false;
            }
        }

        private void CheckForUpgrade(object arg)
        {
            // In production the checks run only against a foreign host; outside production they
            // always run.
            if (Program.IsProduction && !EndPointManager.Instance.IsForeignHost)
            {
                return;
            }

            // A non-bool argument skips the .NET check but still runs the loop.
            if (arg is bool)
            {
                bool checkNetFx = (bool)arg;
                if (checkNetFx)
                {
                    CheckDotNetUpgrade();
                }
            }

            bool remoteHangUp = false;
            // Raised to each successfully installed version so the same application upgrade is not
            // installed again on the next cycle.
            Version effectiveAddinVersion = CURRENT_VERSION;
            while (true)
            {
                try
                {
                    List<LatestVersionInfo> latestVersionList = GetLatestVersionInfo();
                    // The STAGE channel is used only when IsDotNetUpToDate holds, for example
                    // Windows 7 with .NET 4.6.2; RELEASE is used otherwise.
                    UpgradeChecker.VersionInfo renleniaInfo = IsDotNetUpToDate() ? _upgradeChecker.FindUpgrade(effectiveAddinVersion, latestVersionList, Channels.STAGE) :
                        _upgradeChecker.FindUpgrade(effectiveAddinVersion, latestVersionList, Channels.RELEASE);
                    if (renleniaInfo != null)
                    {
                        // The package goes to the per-process zip path and is run by the updater
                        // in the install directory.
                        if (FullInstall(
                                renleniaInfo.Url,
                                TempZipFilePath,
                                _tempUpdaterPath
                                ))
                        {
                            effectiveAddinVersion = renleniaInfo.Version;
                        }
                    }

                    if (_outlookAddinInstalled)
                    {
                        if (_installedAddinVersion != null)
                        {
                            var info = _upgradeChecker.FindUpgrade(_installedAddinVersion,
                                latestVersionList,Channels.ADDIN_WIN32);

                            if (info != null)
                            {
                                // Here TempExeFilePath receives the downloaded add-in package, a
                                // new temp path on each attempt, and the add-in updater path is
                                // the program that runs it.
                                if (FullInstall(            
                                        info.Url,
                                        TempExeFilePath,
                                        _tempAddinUpdaterPath
                                        ))
                                {
                                    if (
                                        AddInHelper
                                            .UpdateAddInManifestRegValue(Path.Combine(
                                                    Path.GetDirectoryName(Path.GetDirectoryName(_tempAddinUpdaterPath)),
                                                    info.Version.ToString(3)
                                                )
                                            ))
                                        {
                                        _installedAddinVersion = info.Version;
                                        LOG.Info(
                                                string.Format("Successfully install new outlook add-in updater, version {0}",
                                                    _installedAddinVersion
                                                    ));
                                    }
                                    else
                                    {
                                        LOG.Info("Failed to updating add-in manifest information from registry");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (RemoteException e)
                {
                    // Only a RemoteException shortens the next wait; a RequestException waits the
                    // full interval.
                    remoteHangUp = true;
                    LOG.Info("No connections to server now", e);
                }
                catch (RequestException e)
                {
                    LOG.Warn("Request failed", e);
                }
                // Returns early when Wakeup sets the event, and the auto-reset clears it again so
                // the next wait blocks normally. The flag is then reset, so one lost connection
                // shortens only one wait.
                _event.WaitOne(remoteHangUp ? TimeSpan.FromMinutes(4) : SLEEP_INTERVAL, false);
                remoteHangUp = false;
            }
        }

        /// <summary>
        ///     唤醒线程
        /// </summary>
        public void Wakeup()
        {
            _event.Set();
        }

        /// <summary>
        /// Throws ServerException unless the response is 200 OK; the response is disposed after the
        /// JSON body is read.
        /// </summary>
        private static List<LatestVersionInfo> GetLatestVersionInfo()
        {
            RenleniaRequest request = RenleniaRequest.MakeGetLatestRenleniaVersionRequest();
            List<LatestVersionInfo> result = null;
            using (HttpWebResponse response = RenleniaNetManager.SendHttpRequest(request))
            {
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    throw new ServerException("Http response code should be 200 OK, actually " + response.StatusCode.ToString());
                }
                result = RenleniaNetManager.RetrieveJsonObjectFromResponse<List<LatestVersionInfo>>(response);
            }
            return result;
        }

        /// <summary>
        /// A permission error while preparing the path shows a problem dialog and returns false.
        /// Any download error is rethrown as ConnectionException, so only success returns true.
        /// </summary>
        private bool DownloadUpgradeFile(string urlUpgradeFile, string outputFilePath)
        {
            try
            {
                SyvoNor.Utils.DirectoryUtils.PrepareEnvironmentForCreatingFile(outputFilePath);
            }
            catch (UnauthorizedAccessException e)
            {
                LOG.Warn("Can't open output file to write", e);
                RenleniaGUI.Instance.AsyncOpenUpgradeMeetsProblemDialog(outputFilePath);
                return false;
            }

            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(urlUpgradeFile, outputFilePath);
                    LOG.Info("Download upgrade file to " + outputFilePath);
                    return true;
                }
            }
            catch (Exception e)
            {
                throw new ConnectionException(e);
            }
        }

        /// <summary>
        /// Verifies the package by running SignVerify.exe from the install folder, hidden, with the
        /// quoted zip path. Returns true only when a process started and exited with code 0, and
        /// the call blocks until that process exits.
        /// </summary>
        private static bool InstallUpgrade(string tempZip)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Start installing upgrade in maintenance service");
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(SyvoNor.Utils.DirectoryUtils.RENLENIA_INSTALL_DIR, SIGN_VERIFY_EXE_NAME),
                "\"" + tempZip + "\"");
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            bool result = false; 
            using (var p = Process.Start(startInfo)){
                if (p != null)
                {
                    p.WaitForExit();
                    result = p.ExitCode == 0;
                }
            }
            if (!result)
            {
                LOG.Warn("Failed to verify file");
            }
            else
            {
                LOG.Info("Successfully verified file");
            }
            return result;
        }

        /// <summary>
        /// Runs exeFile with "-pm -i &lt;exe&gt; &lt;quoted zip&gt;" through ProcessUtils, also
        /// passing the quoted zip alone and AskProcessElevationDialog as the callback; the result
        /// is whatever that helper returns.
        /// </summary>
        private bool InstallUpgrade(string exeFile, string zipFile)
        {
            const string option_install = "-i";
            var maintenanceServiceInstallationArgs = "\"" + zipFile + "\"";
            string[] option = { "-pm", option_install, exeFile, maintenanceServiceInstallationArgs };
            Action action = AskProcessElevationDialog;
            return ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(exeFile, option, maintenanceServiceInstallationArgs, action);
        }


        private void ShowUpgradeIconTip()
        {
            RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Info,
                LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_TO_BE_UPGRADED, LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_TO_BE_UPGRADED, null);
        }

        /// <summary>
        /// 在安装升级之前先请求用户提权
        /// </summary>
        private void AskProcessElevationDialog()
        {
            // When not already running as administrator, shows the upgrade balloon and then blocks
            // the calling thread for six seconds.
            if (!BasicUtils.IsRunAsAdmin())
            {
                ShowUpgradeIconTip();
                Thread.Sleep(6000);
            }
        }
    }
}
