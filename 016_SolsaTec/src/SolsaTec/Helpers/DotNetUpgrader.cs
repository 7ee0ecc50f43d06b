/*
 * Downloads a .NET installer or the KB2468871 update from the configured site into the app temp
 * folder, checks it against a fixed MD5 and launches it. The constructor builds one URL per
 * installer from the site root and maps each URL to its expected hash. DownloadAndInstall picks
 * the URL and save path for the target, reuses an already saved file or downloads a new one, and
 * passes a verified file to InstallDotNet. CheckSum and Md5 back both branches, and a file that
 * fails the check is deleted and not run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using log4net;
using SyvoNor.Utils;
using SolsaTec.GUI;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Linq;
using Pri.LongPath;

namespace SolsaTec.Helpers
{
    public class DotNetUpgrader
    {
        private readonly static ILog log = LogManager.GetLogger(typeof(DotNetUpgrader));

        /// <summary>
        /// These static paths read constants declared further down; const values are fixed at
        /// compile time, so declaration order does not matter here.
        /// </summary>
        private readonly static string NET40_FILE_SAVE_PATH =
            Path.Combine(UserDataPathHelper.PATH_APP_TEMP, NET40_FILE_NAME);

        private readonly static string KB2468871_X86_FILE_SAVE_PATH =
            Path.Combine(UserDataPathHelper.PATH_APP_TEMP, KB2468871_X86_FILE_NAME);

        private readonly static string KB2468871_X64_FILE_SAVE_PATH =
            Path.Combine(UserDataPathHelper.PATH_APP_TEMP, KB2468871_X64_FILE_NAME);

        private readonly static string NET462_FILE_SAVE_PATH =
            Path.Combine(UserDataPathHelper.PATH_APP_TEMP, NET462_FILE_NAME);


        private const string NET40_FILE_NAME = "dotNetFx40_Full_x86_x64.exe";

        private const string KB2468871_X86_FILE_NAME = "NDP40-KB2468871-v2-x86.exe";

        private const string KB2468871_X64_FILE_NAME = "NDP40-KB2468871-v2-x64.exe";

        private const string NET462_FILE_NAME = "NDP462-KB3151800-x86-x64-AllOS-ENU.exe";


        /// <summary>
        /// The expected hashes are lowercase hex without separators, the same shape Md5 produces,
        /// because CheckSum compares them with case-sensitive Equals.
        /// </summary>
        private const string NET40_FILE_MD5 = "251743dfd3fda414570524bac9e55381";

        private const string KB2468871_X86_FILE_MD5 = "89c68b30d4029d665174c5d647115cae";

        private const string KB2468871_X64_FILE_MD5 = "1c9aa6daf3dcbffd1b07c70382223a19";

        private const string NET462_FILE_MD5 = "9a5d647ee710af2b1aede329c40bbe1a";

        /// <summary>
        /// Maps each download URL to its expected MD5, so the hash is looked up by whichever URL
        /// DownloadAndInstall chose.
        /// </summary>
        private readonly Dictionary<string, string> fileMd5;

        private readonly string NET40_DOWNLOADING_URL;

        private readonly string KB2468871_X86_DOWNLOADING_URL;

        private readonly string KB2468871_X64_DOWNLOADING_URL;

        private readonly string NET462_DOWNLOADING_URL ;

        /// <summary>
        /// For a root R this gives R/static/exe/installer/dotNetFx40_Full_x86_x64.exe, for example.
        /// </summary>
        private const string DOWNLOADING_URL_FORMAT = "{0}/static/exe/installer/{1}";

        public DotNetUpgrader(string webSiteRoot)
        {
            // An empty root would produce URLs starting with "/static", so it is rejected up
            // front.
            Preconditions.CheckArgument(!String.IsNullOrEmpty(webSiteRoot));

            this.NET40_DOWNLOADING_URL =
                String.Format(DOWNLOADING_URL_FORMAT, webSiteRoot, NET40_FILE_NAME);

            this.KB2468871_X86_DOWNLOADING_URL =
                String.Format(DOWNLOADING_URL_FORMAT, webSiteRoot, KB2468871_X86_FILE_NAME);

            this.KB2468871_X64_DOWNLOADING_URL =
                String.Format(DOWNLOADING_URL_FORMAT, webSiteRoot, KB2468871_X64_FILE_NAME);

            this.NET462_DOWNLOADING_URL =
                String.Format(DOWNLOADING_URL_FORMAT, webSiteRoot, NET462_FILE_NAME);

            this.fileMd5 = new Dictionary<string, string>();

            // Add throws on duplicate keys; the four file names differ, so the four URLs are
            // distinct.
            this.fileMd5.Add(NET40_DOWNLOADING_URL, NET40_FILE_MD5);
            this.fileMd5.Add(KB2468871_X86_DOWNLOADING_URL, KB2468871_X86_FILE_MD5);
            this.fileMd5.Add(KB2468871_X64_DOWNLOADING_URL, KB2468871_X64_FILE_MD5);
            this.fileMd5.Add(NET462_DOWNLOADING_URL, NET462_FILE_MD5);
        }

        public void DownloadAndInstall(DotNetUpgradeTarget upgradeTarget) {
            // Any failure in download, verification or launch is caught below and only logged, so
            // callers never see an exception.
            try {
                using (WebClient client = new WebClient()) {
                    string savedPath = "";
                    string downloadingUrl = "";
                    switch (upgradeTarget) {
                    case DotNetUpgradeTarget.NET40:
                        savedPath = NET40_FILE_SAVE_PATH;
                        downloadingUrl = NET40_DOWNLOADING_URL;
                        break;
                    case DotNetUpgradeTarget.KB2468871:
                        // KB2468871 comes in two builds, so the OS bitness picks both the URL and
                        // the matching save path, which keeps the hash lookup consistent.
                        bool is_x64 = BasicUtils.Is64BitOperatingSystem;
                        downloadingUrl =
                            is_x64 ?
                            KB2468871_X64_DOWNLOADING_URL :
                            KB2468871_X86_DOWNLOADING_URL;

                        savedPath =
                            is_x64 ?
                            KB2468871_X64_FILE_SAVE_PATH :
                            KB2468871_X86_FILE_SAVE_PATH;

                        break;
                    case DotNetUpgradeTarget.NET462:
                        savedPath = NET462_FILE_SAVE_PATH;
                        downloadingUrl = NET462_DOWNLOADING_URL;
                        break;
                    }

                    // An enum value the switch does not handle leaves both strings empty, so the
                    // method returns here instead of indexing fileMd5 with an empty key.
                    if (String.IsNullOrEmpty(downloadingUrl) ||
                        String.IsNullOrEmpty(savedPath)) {
                        log.Warn("Unknown dotnet upgrade target, just return");

                        return;
                    }

                    string md5 = fileMd5[downloadingUrl];

                    // A file left by an earlier call is reused without downloading, but only after
                    // it is verified again.
                    if (File.Exists(savedPath)) {
                        string processName = Path.GetFileNameWithoutExtension(savedPath);

                        // A cached file that fails the check is deleted, so the next call
                        // downloads a new copy.
                        if (!CheckSum(savedPath, md5)) {
                            log.Warn(String.Format("The file for {0} fail checksum, will not install.",
                                upgradeTarget));
                            IOUtils.DeleteFileQuietly(savedPath);
                            return;
                        } else if (Process
                                .GetProcessesByName(processName)
                                .Any()) {
                            // The process name is the file name without extension, for example
                            // NDP462-KB3151800-x86-x64-AllOS-ENU; if a process with that name
                            // exists, no second instance is started.
                            log.Info(String.Format("Process for dotnet {0} is already running, " +
                                    "just return.",
                                upgradeTarget));
                            return;
                        }
                    } else {
                        // The download goes to a separate temp name and is moved only after it
                        // passes the check, so savedPath only ever holds a verified file.
                        string tempDownloadingFile = UserDataPathHelper.GetNewTempFileName();
                        client.DownloadFile(new Uri(downloadingUrl), tempDownloadingFile);

                        if (CheckSum(tempDownloadingFile, md5)) {
                            File.Move(tempDownloadingFile, savedPath);
                        } else {
                            log.Warn(String.Format("The file for {0} fail checksum, will not install.",
                                upgradeTarget));
                            IOUtils.DeleteFileQuietly(tempDownloadingFile);
                            return;
                        }
                    }

                    InstallDotNet(savedPath, upgradeTarget);
                }
            } catch (Exception e) {
                log.Warn(String.Format("Fail to download & install {0}", upgradeTarget), e);
            }
        }

        /// <summary>
        /// Tries the launch routes in order: first the maintenance service under the install
        /// directory, then a direct quiet run on XP or Windows Server 2003, and otherwise a dialog
        /// raised on the main form.
        /// </summary>
        private static void InstallDotNet(string exeFilePath, DotNetUpgradeTarget upgradeTarget) {
            log.Info(String.Format("Try To Install {0}", upgradeTarget));
            try {
                string maintenanceServiceDir = 
                    Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, "MaintenanceService");

                // The installer path is wrapped in quotes so that spaces in the temp path stay
                // within one argument after the /t: switch.
                var args = new[] {
                    "/install",
                    "/silent",
                    maintenanceServiceDir,
                    "/t:",
                    "\"" + exeFilePath + "\""
                };

                if (!ProcessUtils.TryStartProcessWithMaintenanceService(maintenanceServiceDir, args)) {
                    if (BasicUtils.IsXpOrWin2K3) {
                        // The installer is started with its quiet and no-restart switches, and the
                        // code does not wait for it to finish.
                        Process.Start(exeFilePath, "-q -norestart");
                    } else {
                        // A named call into the main form, which receives the target and the file
                        // path to show the upgrade dialog.
                        MainFormBridge.Call("AsyncShowDotNetUpgradeDialog", upgradeTarget,
                            exeFilePath);
                    }
                }
            }
            catch (Exception e) {
                log.Warn(String.Format("Fail to start process for {0}.", upgradeTarget), e);
            }
        }

        /// <summary>
        /// Returns false when the hash could not be computed, because Md5 then returns null and
        /// Equals(null) is false.
        /// </summary>
        private bool CheckSum(string file, string expectedMd5) {
            Preconditions.CheckArgument(!String.IsNullOrEmpty(file), "file is null");
            Preconditions.CheckArgument(!String.IsNullOrEmpty(expectedMd5), 
                "expectedMd5 is null or empty");

            string md5 = Md5(file);

            return expectedMd5.Equals(md5);
        }

        private string Md5(string file) {
            if (!File.Exists(file)) return null;

            try {
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(file)) {
                    // BitConverter gives dash-separated uppercase pairs such as 0A-1B. Removing
                    // the dashes and lowering the case turns that into 0a1b, the same format as
                    // the stored constants.
                    return BitConverter
                        .ToString(md5.ComputeHash(stream))
                        .Replace("-", "")
                        .ToLowerInvariant();
                }
            } catch (Exception e) {
                // Read errors are logged and turned into a null result, which CheckSum treats as a
                // mismatch.
                log.Info("Fail to caculate md5 for: " + file, e);
            }

            return null;
        }
    }
}
