/*
 * Decides whether the client's dependencies are in place by running a chain of checks. The chain
 * covers the Windows services, per-user resource folders copied from beside the running
 * executable, an integrity configuration file and the order of shell icon overlays.
 * IsDependantsAllRight runs the checks in a fixed order and stops at the first one that returns
 * false. Broken services and overlays are handed to helper executables started as separate
 * processes. Several checks show message boxes, forms or balloon tips, so the chain talks to the
 * user while it runs.
 */
using App.Resources;
using log4net;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using SolsaTec.GUI;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Helpers {
    public class IntegrityDetectionHelper {
        private static readonly ILog LOGGER = LogManager.GetLogger(StringTable.DecodeString(75202));
        private const string RENLENIA = "Renlenia";

        private const string SERVICE = "service";
        private const string NTFS_WATCHER_EXE = "NTFSWatcher.exe";

        private const string MAINTENANCE_SERVICE_EXE = "MaintenanceService.exe";

        private const string RENLENIA_MAINTENANCE = "RenleniaMaintenance";

        private const string RENLENIA_USN = "RenleniaUSN";
        private const string POST_UPDATER_EXE = "PostUpdater.exe";

        private const string RESTORE_SERVICE_FLAG = "--RESTORE_SERVICE";

        private const string WEB_URL_COLLECT_BOX = "https://www.vendor.example/s/downloads";
        private const string ONE_DRIVE = "OneDrive";
        private const string ICONS_DIR = "icons";
        private const string VISUALIZATION_DIR = "visualization";
        public const string WebUrlOverlayLimits = "http://help.vendor.example/?p=2243";
        /// <summary>
        /// Folder of the running executable; every fallback copy and every file CheckafterCMD
        /// requires is resolved against it.
        /// </summary>
        private static readonly string WorkingDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        /// <summary>
        /// Machine-wide program data folder plus RENLENIA; the service executables are looked up in
        /// a subfolder of it.
        /// </summary>
        private static readonly string RenleniaCommonAppDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), RENLENIA);

        /// <summary>
        /// Maps each service name to the executable it runs. CheckRenleniaServices walks this map,
        /// so a service added here is checked for its file, its installation and whether it is
        /// enabled.
        /// </summary>
        private static readonly Dictionary<string, string> RENLENIA_SERVICE_EXE = new Dictionary<string, string> {
            { RENLENIA_MAINTENANCE, MAINTENANCE_SERVICE_EXE },
            { RENLENIA_USN, NTFS_WATCHER_EXE }
        };

        /// <summary>
        /// 进阶模式的判断条件由下面几项确定
        /// </summary>
        /// <returns><c>true</c>,if dependants all right was ised,<c>false</c> otherwise.</returns>
        public static bool IsDependantsAllRight() {
            // Services are checked first, then configuration files and icons (&& skips the icon
            // check when the configuration copy fails), then the integrity file, and the overlay
            // check's result becomes the overall answer. CheckIconOverlayResources returns false
            // when automatic overlay prompting is off, so in that case this returns false even
            // when every file and service passes.
            if (CheckRenleniaServices()) {
                if (CheckConfigurationFiles() && CheckIconResources()) {
                    if (CheckIntegrityFile()) {
                        return CheckIconOverlayResources();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 检查配置文件是否存在，当配置文件不存在的时候返回false
        /// </summary>
        /// <returns><c>true</c>, if integrity file was ised, <c>false</c> otherwise.</returns>
        private static bool CheckIntegrityFile() {
            // The same decoded file name is used for the target under the shared app data folder
            // and for the fallback source beside the executable.
            string renleniaAppData = Path.Combine(
                SyvoNor.Utils.DirectoryUtils.RENLENIA_COMM_APP_DIR,
                StringTable.DecodeString(73887)
            );
            string integralityPath = Path.Combine(
                renleniaAppData,
                StringTable.DecodeString(73904)
            );

            // Created first so that File.Copy below has an existing destination folder.
            if (!Directory.Exists(renleniaAppData))
                Directory.CreateDirectory(renleniaAppData);

            // An existing file is never overwritten; only a missing one triggers the copy.
            if (!File.Exists(integralityPath)) {
                string integralityAppPath = Path.Combine(
                    WorkingDirectory,
                    StringTable.DecodeString(73904)
                );

                // Silent repair from the installed default is preferred; the user is told the
                // installation is incomplete only when that default is missing too.
                if (File.Exists(integralityAppPath)) {
                    File.Copy(integralityAppPath, integralityPath);
                    LOGGER.Info("copy default Integrity Configuration from " + integralityAppPath + " to user Appdata.");
                } else if (MessageBox.Show(
                            LocalizedResources.RENLENIA_FILE_NOT_COMPLETE,
                            LocalizedResources.RENLENIA,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning
                        ) == DialogResult.OK) {
                    // Opening the download page and returning false stops IsDependantsAllRight
                    // before the overlay check. If the dialog returns anything other than OK,
                    // control falls through and the method returns true.
                    WebLinks.OpenUrl(WEB_URL_COLLECT_BOX);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 检查服务是否都是正常的，如果服务的文件不存在、服务未安装或未启用，
        /// 就需要进行自动修复.
        /// </summary>
        /// <returns><c>true</c>, if renlenia services was checked, <c>false</c> otherwise.</returns>
        public static bool CheckRenleniaServices() {
            string ntfsWatcherDir = Path.Combine(RenleniaCommonAppDataDir, StringTable.DecodeString(74079));
            bool isNtfsWatcherServicesAbnormal = false;
            // For each service the executable, the installation and the enabled state are checked.
            // The flag only goes from false to true, so the loop ends at the first failing service
            // and later entries are not inspected.
            foreach (KeyValuePair<string, string> kvp in RENLENIA_SERVICE_EXE) {
                string serviceExePath = Path.Combine(ntfsWatcherDir, kvp.Value);
                string serviceName = kvp.Key;

                // exe文件不存在
                if (!File.Exists(serviceExePath))
                    isNtfsWatcherServicesAbnormal = true;
                // 服务没安装
                if (!ServiceUtils.IsServiceExist(serviceName))
                    isNtfsWatcherServicesAbnormal = true;

                // 服务未开启
                if (!ServiceUtils.IsServiceEnabled(serviceName))
                    isNtfsWatcherServicesAbnormal = true;

                // 只要有一个服务异常 则跳出循环
                if (isNtfsWatcherServicesAbnormal) break;
            }

            // True when every service passed; otherwise the result of the repair attempt, which is
            // also true when the user declines it.
            return isNtfsWatcherServicesAbnormal ? TryAutoFixRenleniaServices() : true;
        }

        /// <summary>
        /// 检查基本文件是否完整,防止错误修复
        /// </summary>
        /// <returns><c>true</c>, if renlenia files accuracy was checked, <c>false</c> otherwise.</returns>
        private static bool CheckafterCMD()
        {
            // 文件是否完整
            string[] relativePathes = new string[] { StringTable.DecodeString(60481), NTFS_WATCHER_EXE, MAINTENANCE_SERVICE_EXE };
            // Checks the file named by string 60481 (the program TryAutoFixRenleniaServices
            // launches) and both service executables beside the running executable. The first
            // missing one is logged and makes the result false.
            foreach (string relativePath in relativePathes)
            {
                string path = Path.Combine(WorkingDirectory, relativePath);
                if (!File.Exists(path))
                {
                    LOGGER.Warn(path + " not exist.");
                    return false;
                }
            }

            // 文件在Program File 下存在.
            return true;
        }

        /// <summary>
        /// 自动修复服务异常
        /// </summary>
        /// <returns><c>true</c>, if auto fix renlenia services was tryed, <c>false</c> otherwise.</returns>
        private static bool TryAutoFixRenleniaServices() {
            // The repair program comes from WorkingDirectory, the same folder that CheckafterCMD
            // verifies.
            string postUpdaterExePath = Path.Combine(WorkingDirectory, StringTable.DecodeString(60481));
            if (MessageBox.Show(
                LocalizedResources.DEPEND_SERVICE_ABNORMAL,
                LocalizedResources.RENLENIA,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            ) == DialogResult.Yes) {
                LOGGER.Info("user allow fix renlenia services, it will not disturb the normal sync.");
                // The repair is not launched when the files it needs beside the executable are
                // missing; the incomplete-installation dialog is shown instead.
                if (CheckafterCMD()) {
                    // Started hidden with fixed decoded arguments; this method looks at nothing
                    // about the repair beyond whether the start call reported success.
                    bool isRunSuccess = ProcessUtils.StartProcessAndHandleException(new ProcessStartInfo() {
                        Arguments = StringTable.DecodeString(74248),
                        FileName = postUpdaterExePath,
                        WindowStyle = ProcessWindowStyle.Hidden
                    });
                    if (!isRunSuccess) {
                        LOGGER.Warn(StringTable.DecodeString(74283) + postUpdaterExePath + StringTable.DecodeString(74332));
                        return false;
                    }

                    // True here means the repair process was started.
                    return true;
                } else {
                    if (MessageBox.Show(
                        LocalizedResources.RENLENIA_FILE_NOT_COMPLETE,
                        LocalizedResources.RENLENIA,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    ) == DialogResult.OK) {
                        WebLinks.OpenUrl(WEB_URL_COLLECT_BOX);
                        return false;
                    }
                }
            }

            // Reached when the user answers No, or when the incomplete-files dialog returns other
            // than OK. The method logs and returns true so the remaining checks still run.
            LOGGER.Warn(StringTable.DecodeString(74381));
            return true;
        }

        /// <summary>
        /// 检查用户图标是否位于最顶层.
        /// </summary>
        /// <returns><c>true</c>, if icon overlay resources was checked, <c>false</c> otherwise.</returns>
        private static bool CheckIconOverlayResources() {
            // With automatic prompting disabled in the registry, overlays are left untouched and
            // false is returned, which also makes IsDependantsAllRight false.
            if (!RegistryUtils.ShouldAutoShowFixOverlayPrompt()) {
                LOGGER.Info(StringTable.DecodeString(74506));
                return false;
            }

            // Repair runs only when the overlays are not already on top; otherwise the method
            // returns true straight away.
            if (!RegistryUtils.IsRenleniaOverlaysOnTop()) {
                // 置顶图标
                TryFixIconOverlay();

                // 判断冲突程序是否开机自启
                bool isDropboxStartOnBoot = RegistryUtils.IsAppStartOnBoot(ONE_DRIVE);

                // 布局之后存在冲突软件仍然存在异常则告警.
                if (!RegistryUtils.IsRenleniaOverlaysOnTop()) {
                    // 列出残存程序
                    string appName = isDropboxStartOnBoot ? ONE_DRIVE : string.Empty;

                    // 需要自动显示提示框的时候.
                    if (RegistryUtils.ShouldAutoShowFixOverlayPrompt()) {
                        new FixOverlayForm(appName).Show();
                    }
                } else {
                    // 提示关闭可能存在的冲突应用程序
                    if (isDropboxStartOnBoot)
                        MainFormBridge.Call("AsyncShowBalloonMsg", ToolTipIcon.Info, string.Empty,
                            String.Format(LocalizedResources.WOULD_YOU_LIKE_TO_DISABLE_APP_AUTOSTART, ONE_DRIVE),
                            (EventHandler)delegate (object sender, EventArgs e) {
                                DisableOtherAppOnBoot(ONE_DRIVE);
                            }
                        );
                }
            }
            // True whenever prompting is enabled, whether or not the overlay repair worked.
            return true;
        }

        /// <summary>
        /// 禁用其他程序的开机自启
        /// </summary>
        public static void DisableOtherAppOnBoot(string appName) {
            // Null or empty returns before touching the registry or showing anything.
            if (string.IsNullOrEmpty(appName)) {
                return;
            }

            // Localized success or failure text, reused in the log line and in the balloon.
            string result = RegistryUtils.DisableAppStartOnBoot(appName) ? LocalizedResources.SUCCESS_TEXT : LocalizedResources.FAILED_TEXT;

            LOGGER.Info(StringTable.DecodeString(74707) + appName + ' ' + result + ".");
            LOGGER.Info(StringTable.DecodeString(74707) + appName + ' ' + result + ".");

            // DISABLING_APP_AUTOSTART is formatted with the app name, then a space and the success
            // or failure text are appended.
            string text = String.Format(LocalizedResources.DISABLING_APP_AUTOSTART, appName) + ' ' + result;
            // Clicking the balloon opens a web page whose address comes from the string table.
            MainFormBridge.Call("AsyncShowBalloonMsg", ToolTipIcon.Info, string.Empty,
                text,
                (EventHandler)delegate (object sender, EventArgs e) {
                    WebLinks.OpenUrl(StringTable.DecodeString(85334));
                }
            );
        }

        /// <summary>
        /// 给图标置顶.
        /// </summary>
        public static void TryFixIconOverlay() {
            // Built from the install directory and the same decoded file name that the service
            // repair launches.
            string maintenanceServiceExePath = Path.Combine(
                SyvoNor.Utils.DirectoryUtils.RENLENIA_INSTALL_DIR,
                StringTable.DecodeString(60481)
            );
            string parameter = RESTORE_SERVICE_FLAG;
            // Arguments, in order: "--REPAIR", a decoded value, this executable's own path and
            // RESTORE_SERVICE_FLAG; the flag is also passed separately as the helper's third
            // parameter.
            string[] args = new string[] { "--REPAIR", StringTable.DecodeString(60512), maintenanceServiceExePath, parameter };
            ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(maintenanceServiceExePath, args, parameter);
        }

        /// <summary>
        /// 检查icons文件夹是否存在，以下目录检查并非冗余：依赖文件绝对有必要.
        /// 1、本次打开检查icons文件夹，不存在则复制
        /// </summary>
        /// <returns><c>true</c>, if sufficient resources was checked, <c>false</c> otherwise.</returns>
        private static bool CheckIconResources() {
            string iconDir = Path.Combine(SyvoNor.Utils.DirectoryUtils.APPDATA_RENLENIA_DIR, ICONS_DIR);
            // One decoded marker file stands for the whole folder; when it exists nothing is
            // copied, even if other icon files are missing.
            if (File.Exists(Path.Combine(iconDir, StringTable.DecodeString(74778)))) {
                return true;
            }
            string sourceIconDir = Path.Combine(WorkingDirectory, ICONS_DIR);
            try {
                // Copies the whole icons folder from beside the executable; any exception is
                // logged at Info level and reported as false.
                IOUtils.RecursiveDirectoryCopy(sourceIconDir, iconDir);
                return true;
            } catch (Exception e) {
                LOGGER.Info("error happens when icons copy resources", e);
                return false;
            }
        }

        /// <summary>
        /// 检查可视化资源是否足够.
        /// </summary>
        /// <returns><c>true</c>, if sufficient resources was checked, <c>false</c> otherwise.</returns>
        private static bool CheckConfigurationFiles() {
            // 1、本次打开检查可视化文件，不存在则复制
            string visualizationDir = Path.Combine(SyvoNor.Utils.DirectoryUtils.APPDATA_RENLENIA_DIR, VISUALIZATION_DIR);
            // All four JSON files must exist for the copy to be skipped.
            string scheduleJSONPath = Path.Combine(visualizationDir, StringTable.DecodeString(74947));
            string specialFoldersJSONPath = Path.Combine(visualizationDir, StringTable.DecodeString(74972));
            string utilJSONPath = Path.Combine(visualizationDir, StringTable.DecodeString(75025));
            string otherJSONPath = Path.Combine(visualizationDir, StringTable.DecodeString(75070));

            if (File.Exists(scheduleJSONPath) && File.Exists(specialFoldersJSONPath)
                && File.Exists(utilJSONPath) && File.Exists(otherJSONPath)) {
                return true;
            }

            string sourceVisualizationDir = Path.Combine(WorkingDirectory, VISUALIZATION_DIR);
            try {
                // Any single missing file causes the whole folder to be copied, with the same
                // exception handling as the icon copy.
                IOUtils.RecursiveDirectoryCopy(sourceVisualizationDir, visualizationDir);
                return true;
            } catch (Exception e) {
                LOGGER.Info(StringTable.DecodeString(75111), e);
                return false;
            }
        }
    }
}
