/*
 * Checks at run time that the application's dependencies are in place, and offers repairs through
 * user dialogs. IsDependentsAllRight runs three checks in order: the two services with their
 * executables, the per-user icon folder, and a shared icon folder. If the service check fails, the
 * user is asked before MaintenanceService.exe runs from the install directory with a restore flag;
 * if the repair files are missing, the download page is offered instead. A missing icon folder is
 * copied from the install directory. A separate entry point relaunches the maintenance executable
 * with an elevation verb when overlay icons cannot be shown, then offers to turn off autostart or
 * opens a fix dialog.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows;
using log4net;
using Renlenia.LibCurl;
using Downstream;
using SolsaTec.GUI;
using SolsaTec.GUI.RenleniaInteractor.Ui;
using Pri.LongPath;
using Exception = System.Exception;
using Path = Pri.LongPath.Path;
using Application = System.Windows.Forms.Application;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;
using System.Diagnostics;
using SyvoNor;
using SyvoNor.Utils;
using System.Linq;
using System;
using Renlenia.Common;

namespace SolsaTec.Helpers
{
    public class IntegrityDetectionHelper
    {
        private const string RENLENIA = "Renlenia";
        private static readonly ILog LOG = LogManager.GetLogger("IntegrityDetectionHelper");

        /// <summary>
        ///     kernel service name
        /// </summary>
        private const string SERVICE_KEY = "service";

        /// <summary>
        ///     executable name of cloudFilter
        /// </summary>
        private const string RenleniaNTFSWatcher = "NTFSWatcher.exe";

        /// <summary>
        ///     executable name of maintenanceService
        /// </summary>
        private const string MaintenanceService = "MaintenanceService.exe";

        /// <summary>
        ///     kernel service name
        /// </summary>
        private const string WatcherService = "RenleniaMaintenance";

        /// <summary>
        ///     filter service name
        /// </summary>
        private const string CloudFilterService = "RenleniaUSN";

        /// <summary>
        ///     executable name of PostUpdater
        /// </summary>
        private const string PostUpdater = "PostUpdater.exe";

        /// <summary>
        ///     参数-重新启动服务
        /// </summary>
        private const string RESTORE_SERVICE = "--RESTORE_SERVICE";

        /// <summary>
        ///     修复 单文件及目录数超过限制的相关问题
        /// </summary>
        public const string WebUrlOverlayLimits = "http://help.vendor.example/?p=2243";

        /// <summary>
        /// 下载链接
        /// </summary>
        private const string SoftStoreUrl = "https://www.vendor.example/s/downloads";



        private const string OneDrive = "OneDrive";
        private const string Icons = "icons";

        /// <summary>
        /// 参数-重新安装并启动云过滤驱动
        /// </summary>
        private const string RESTORE_CLDFLT_SERVICE = "--RESTORE_CLDFLT_SERVICE";
        /// <summary>
        /// Directory of the running executable, captured once when the type initializes. The repair
        /// executables and the source icons folder are looked up here rather than under
        /// DirectoryUtils paths.
        /// </summary>
        private static readonly string currentVersionInstallPath = Path.GetDirectoryName(Application.ExecutablePath);

        /// <summary>
        /// Folder under the machine-wide application data directory where CheckRenleniaServices
        /// expects the installed service executables.
        /// </summary>
        private static readonly string MaintenanceServicePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),ServiceUtils.MaintenanceServiceName);

        /// <summary>
        /// Maps each service name (key) to the executable (value) that must exist in
        /// MaintenanceServicePath for that service to count as intact.
        /// </summary>
        private static readonly Dictionary<string, string> serviceFileDict = new Dictionary<string, string>
        {
            { "RenleniaMaintenance", "PostUpdater.exe" },
            { "RenleniaUSN", "NTFSWatcher.exe" }
        };

        #region 依赖项完整性检测

      

        /// <summary>
        ///     依赖项检测
        ///     1.check service is existed
        ///     2.check executables is existed
        ///     3.check service is disabled
        /// </summary>
        public static bool IsDependentsAllRight()
        {
            // The && short-circuits, so when the service check returns false the icon checks are
            // skipped; CheckOneDrive runs only after both earlier checks pass.
            if (CheckRenleniaServices() && CheckRenleniaIcons())
            {
                return CheckOneDrive();
            }

            return false;
        }
        #region 图标
        private static bool CheckOneDrive()
        {

            // Both folders sit under the shared app directory; the parent is created first so the
            // later copy has a place to land.
            var commLocalAppDir = Path.Combine(DirectoryUtils.RENLENIA_COMM_APP_DIR, OneDrive);
            var localAnpDir = Path.Combine(commLocalAppDir, Icons);
            if (!Directory.Exists(commLocalAppDir))
            {
                DirectoryInfo dir = Directory.CreateDirectory(commLocalAppDir);
            }
            // Only the existence of the icons folder is tested; an existing but incomplete folder
            // is left as it is.
            if (!Directory.Exists(localAnpDir))
            {
                //复制文件过去
                //原路径
                var currentIconDir = Path.Combine(currentVersionInstallPath, Icons);
                if (Directory.Exists(currentIconDir))
                {
                    // The predicate passed here returns false for every file pair.
                    IOUtils.RecursiveDirectoryCopy(currentIconDir, localAnpDir, (srcFile, dstFile) => false);
                    LOG.Info("复制到" + currentIconDir + "已完成");
                }
                else
                {
                    //检查时不存在,去下载
                    if (WpfController.ShowMessageBox(StringResources.RENLENIA_FILE_NOT_COMPLETE, StringResources.RENLENIA,
                                                     MessageBoxButton.OKCancel, MessageLevel.Info, false) == MessageBoxResult.OK)
                    {
                        // Only the OK branch returns false; if the user cancels, execution falls
                        // through and the method still reports success.
                        WebUrlHelper.OpenWebSiteUrl(SoftStoreUrl);
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion
        /// <summary>
        ///     服务检查
        ///     1.检查是否存在
        ///     2.检查相关文件是否存在
        ///     3.检查其是否启用
        /// </summary>
        public static bool CheckRenleniaServices()
        {
            var maintenanceServicePath = MaintenanceServicePath;
            var retCode = false;
            // Each entry is checked for a missing executable, a missing service and a disabled
            // service. The first entry failing any of these ends the loop, so later entries are
            // not inspected once repair is needed.
            foreach (var item in serviceFileDict)
            {
                var serviceExeFilePath = Path.Combine(maintenanceServicePath, item.Value);
                //service key name
                var serviceName = item.Key;

                if (!File.Exists(serviceExeFilePath))
                {
                    retCode = true;
                }

                if (!ServiceUtils.IsServiceExist(serviceName))
                {
                    retCode = true;
                }

                if (!ServiceUtils.IsServiceEnabled(serviceName))
                {
                    retCode = true;
                }
                
                if (retCode)
                {
                    break;
                }
            }

            // Example: if PostUpdater.exe is absent from MaintenanceServicePath, retCode becomes
            // true and the result depends entirely on the user's answers in ProcessMissedServices.
            if (retCode)
            {
                return ProcessMissedServices();
            }

            return true;
        }

        /// <summary>
        ///     修复过滤引擎
        /// </summary>
        private static bool ProcessMissedServices()
        {
            // The repair tool is taken from the current install directory, not from
            // MaintenanceServicePath where the check looked.
            var servicePath = Path.Combine(currentVersionInstallPath, MaintenanceService);
            // Answering No skips all repair and drops to the final log line, returning true so
            // startup proceeds despite the reported problem.
            if (WpfController.ShowMessageBox(StringResources.DEPEND_SERVICE_ABNORMAL, StringResources.RENLENIA, MessageBoxButton.YesNo,
                                             MessageLevel.Info, false) == MessageBoxResult.Yes)
            {
                LOG.Info("RESET RenleniaEngine");
                // Repair is attempted only when all three executables exist in the install
                // directory; otherwise the user is offered the download page instead.
                if (CheckMissedExecutable())
                {
                    var startInfo = new ProcessStartInfo
                    {
                        Arguments = RESTORE_SERVICE,
                        FileName = servicePath,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = true
                    };
                    try
                    {
                        using (var p = Process.Start(startInfo))
                        {
                            if (p != null)
                            {
                                // Blocks the calling thread until the restore process ends; an
                                // exit code of 0 is the only success result.
                                p.WaitForExit();
                                if (p.ExitCode == 0)
                                {
                                    return true;
                                }
                            }
                          
                            // Reached for a nonzero exit code or when Process.Start returned null;
                            // in the null case the logged exit code is empty.
                            LOG.Error(string.Format("failed to execute file {0} with arguments {1}, exit code [{2}]",
                                                    startInfo.FileName, startInfo.Arguments, p == null ? null : (int?)p.ExitCode));
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while starting or waiting on the process, such as a
                        // missing file, is logged and reported as false.
                        LOG.Warn("Error occurred while executing " + startInfo.FileName + " with argument"
                                                    + startInfo.Arguments + "\t", e);
                        return false;
                    }
                }

                // Same download prompt as in CheckOneDrive: OK opens the page and returns false,
                // while Cancel falls through to return true.
                if (WpfController.ShowMessageBox(StringResources.RENLENIA_FILE_NOT_COMPLETE, StringResources.RENLENIA,
                                                 MessageBoxButton.OKCancel, MessageLevel.Info, false) == MessageBoxResult.OK)
                {
                    WebUrlHelper.OpenWebSiteUrl(SoftStoreUrl);
                    return false;
                }
            }

            LOG.Warn("ignore error status");
            return true;
        }

        /// <summary>
        /// 检查当前安装目录下的必要文件是否存在
        /// </summary>
        private static bool CheckMissedExecutable()
        {
            //定义缺失的文件==检查文件是否存在
            foreach (var fileName in new string[] { MaintenanceService, RenleniaNTFSWatcher, PostUpdater })
            {
                // Returns false at the first missing file and logs its full path; for example, if
                // NTFSWatcher.exe is absent, PostUpdater.exe is never checked.
                var serviceFilePath = Path.Combine(currentVersionInstallPath, fileName);
                if (!File.Exists(serviceFilePath))
                {
                    LOG.Warn(serviceFilePath + " not found.");
                    return false;
                }
            }

            return true;
        }


        public static bool RestoreCloudFilterService()
        {
            LOG.Info("call [RestoreCloudFilterService]");
            var commandPath = Path.Combine(currentVersionInstallPath, MaintenanceService);

            // The verb requests elevation; the maintenance executable's own path is passed as the
            // second argument, after the cloud-filter restore flag.
            const string verb = "runas";
            var arguments = new string[] { RESTORE_CLDFLT_SERVICE, commandPath };
            // The launch helper's result becomes this method's result; a false result is logged
            // with the command path.
            if (!ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(commandPath, arguments, verb))
            {
                LOG.Warn(@"Error occurred while re-installing Renlenia Maintenance Service:" + commandPath);
                return false;
            }

            return true;
           
        }
        #endregion

        public static bool CheckRenleniaOverlaysInFirstPosition()
        {

            // When the prompt is turned off, nothing is checked or repaired and false is returned;
            // every other path returns true.
            if (!RegistryUtils.ShouldAutoShowFixOverlayPrompt())
            {
                LOG.Info("bypass {CheckRenleniaOverlaysInFirstPosition}");
                return false;
            }

            // If overlays can already be displayed, the whole block is skipped.
            if (!RegistryUtils.CanRenleniaOverlaysBeDisplayed())
            {
                TryFixIconOverlay();
                // Autostart status is read after the repair launch and before the second overlay
                // check, and it feeds both branches below.
                var canAppStartOnBoot = RegistryUtils.IsAppStartOnBoot(RENLENIA);
                if (RegistryUtils.CanRenleniaOverlaysBeDisplayed())
                {
                    // Offers to disable the RENLENIA autostart entry through a clickable
                    // notification, but only when the repair made overlays displayable and that
                    // entry is enabled.
                    if (canAppStartOnBoot)
                    {
                        RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Info,
                                                                "",
                                                                string.Format(StringResources
                                                                .WOULD_YOU_LIKE_TO_DISABLE_APP_AUTOSTART, RENLENIA), () => DisableOtherAppStartOnBoot(RENLENIA));
                    }

                  
                }
                else
                {
                    // An empty name tells the dialog there is no autostart entry to offer. The
                    // prompt setting is read again so that a change made meanwhile is respected.
                    var allowBootName = canAppStartOnBoot ? RENLENIA : "";
                    if(RegistryUtils.ShouldAutoShowFixOverlayPrompt())
                        WpfController.BeginInvokeOnUiThread(() =>
                                WpfController.ShowFixOverlayDialog(allowBootName));
                }
               
            }
            return true;
        }

        public static void DisableOtherAppStartOnBoot(string appName)
        {
            // A null or empty name does nothing, so no registry change or notification happens.
            if (string.IsNullOrEmpty(appName))
            {
                return;
            }
            // The boolean from the registry call picks the localized success or failure text,
            // which is both logged and shown.
            var result = RegistryUtils.DisableAppStartOnBoot(appName) ? StringResources.SUCCESS_TEXT : StringResources.FAILED_TEXT;
            LOG.Info("DisableOtherAppStartOnBoot:" + appName + "\n\n" + result);
            LOG.Info("DisableOtherAppStartOnBoot:" + appName + "\n\n" + result);
            string tipTex = string.Format(StringResources.DISABLING_APP_AUTOSTART, appName) + ("\n\n") + result;
            // Clicking the notification opens the help page about overlay limits.
            RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Info,
                                                            "",
                                                            tipTex,
                                                            () => WebUrlHelper.OpenWebSiteUrl(WebUrlOverlayLimits));
        }

        /// <summary>
        /// 尝试启动icon
        /// </summary>
        public static void TryFixIconOverlay() {

            // Unlike RestoreCloudFilterService, this resolves the executable from
            // DirectoryUtils.RENLENIA_INSTALL_DIR rather than the running executable's folder, and
            // the launch result is discarded.
            var commandPath = Path.Combine(SyvoNor.Utils.DirectoryUtils.RENLENIA_INSTALL_DIR, MaintenanceService);

            const string verb = "runas";
            var arguments = new string[] { RESTORE_SERVICE, commandPath };
            ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(commandPath, arguments, verb);
        }
        private static bool CheckRenleniaIcons() {
            // The per-user icon folder is passed as srcplace and the installed icons folder as
            // dstplace, so files flow from dstplace into srcplace.
            var AppdataIconDirPath = System.IO.Path.Combine(DirectoryUtils.APPDATA_RENLENIA_DIR, Icons);
            var currentIconDir = System.IO.Path.Combine(currentVersionInstallPath, Icons);
            return CopyIconDirIfNeeded(AppdataIconDirPath, currentIconDir);
        }
        /// <summary>
        /// 只覆盖公治路径里的图标,保护downolad这种用户路径
        /// </summary>
        private static bool CopyIconDirIfNeeded(string srcplace, string dstplace)
        {
            // True only when dstFile exists and its last write time is the same as or later than
            // srcFile's; a missing dstFile gives false.
            bool IsDstFilenameOldThanSrcFile(string srcFile, string dstFile)
            {
                if (File.Exists(dstFile))
                    return File.GetLastWriteTime(dstFile) >= File.GetLastWriteTime(srcFile);
                else return false;
            }

            try
            {
                // Maps each installed .png path into the per-user folder by string replacement,
                // and copies only if at least one mapped file is missing. For example, installed
                // a.png and b.png with only a.png present trigger a recursive copy of the whole
                // folder, while a complete set of older files triggers none.
                if (Pri.LongPath.Directory.EnumerateFiles(dstplace, "*.png", System.IO.SearchOption.AllDirectories)
                        .Select(path => path.Replace(dstplace, srcplace))
                        .Any(path => !Pri.LongPath.File.Exists(path)))
                {
                    IOUtils.RecursiveDirectoryCopy(dstplace, srcplace, IsDstFilenameOldThanSrcFile);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failure to enumerate the installed folder, is logged
                // at info level and turns into false, which makes IsDependentsAllRight return
                // false.
                LOG.Info($"{nameof(CopyIconDirIfNeeded)}:failed:{srcplace}", e);
                return false;
            }

            return true;
        }
    }
}
