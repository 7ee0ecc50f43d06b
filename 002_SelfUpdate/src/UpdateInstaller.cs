/*
 * Applies a downloaded update package to an installed desktop app, run with two arguments: the
 * package path and a data root that gets a Renlenia subfolder. Main takes a single-instance lock
 * through a flag file, then unpacks the package and checks it with MaintenanceService.exe. It then
 * repoints older app-* folders, checks the package signature, and moves the extracted parts into
 * place. Last, it parks leftovers as .bak files or in temp folders. TryUnzip sets the static
 * newVersion and Main sets dataFolder, and ExtractUpdate and RunInstaller read both, so TryUnzip
 * must run before ExtractUpdate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using log4net;
using SyvoNor.Utils;
using IOUtils = SyvoNor.Utils.IOUtils;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;

namespace SelfUpdate
{
    internal class UpdateInstaller
    {
        /// <summary>
        /// Folder names combined with the install, data and extraction roots to build every path
        /// below.
        /// </summary>
        private const string renleniaDir = "Renlenia";
        private const string appDir = "app";
        private const string serviceDir = "service";
        private const string shellExtDir = "shellext";
        private const string delDir = "del";
        private const string iconsDir = "icons";
        private const string updateDir = "update";
        private const string tmpDir = "tmp";
        private const string binDir = "bin";

        private const string serviceExeName = "MaintenanceService.exe";
        private const string signVerifyExeName = "SignVerify.exe";
        private const string ntfsWatcherExeName = "NTFSWatcher.exe";
        private const string updateZipName = "UpdateResource.update.zip";
        private const string shellExtDllName = "RenleniaShell.dll";
        private const string explorerExeConfigName = "explorer.exe.config";

        private const string POST_UPDATE = "--POST_UPDATE";
        /// <summary>
        /// dataFolder is the second argument plus "Renlenia". newVersion is the first three version
        /// parts, e.g. "2.4.1", and stays null until TryUnzip runs.
        /// </summary>
        private static string dataFolder;
        private static string newVersion;

        private static readonly ILog logger = LogManager.GetLogger("Updater");
        /// <summary>
        /// gAppDir is the running executable's folder, and gInstallDir is its parent, which holds
        /// the app-* version folders.
        /// </summary>
        private static readonly string gAppDir = Path.GetDirectoryName(Application.ExecutablePath);
        private static readonly string gInstallDir = Directory.GetParent(gAppDir).FullName;
        private static readonly string gDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), renleniaDir);
        private static readonly string gFlagFilePath = Path.Combine(gDataDir, "updater.flag");

        private static void Main(string[] cmdargs)
        {
            // Checked before the length test, because reading Length on a null array would throw.
            if (cmdargs == null)
            {
                logger.Error("invalid command");
                return;
            }

            var argsLog = new StringBuilder().Append("AutoUpdate Process Start, args:");
            string exeName;
            foreach (var arg in cmdargs)
            {
                argsLog.Append(Environment.NewLine);
                argsLog.Append(arg);
            }

            logger.Info(argsLog.ToString());
            // Both the package path and the data root are required; extra arguments are only
            // logged.
            if (cmdargs.Length < 2)
            {
                logger.Error("invalid command, missing arguments");
                return;
            }

            // read args
            exeName = cmdargs[0]?.Trim('"').TrimEnd(Path.DirectorySeparatorChar);
            // Quotes and one trailing separator are trimmed before combining, e.g. "C:\Data\"
            // becomes C:\Data\Renlenia.
            dataFolder = Path.Combine(cmdargs[1]?.Trim('"').TrimEnd(Path.DirectorySeparatorChar), renleniaDir);

            if (string.IsNullOrEmpty(exeName) || !File.Exists(exeName))
            {
                logger.Error("RenleniaDesktop(" + exeName + ") doesn't exist");
                return;
            }

            logger.Info("update to use app:" + exeName);

            try
            {
                // The flag file is opened below with DeleteOnClose and held open for the whole
                // update. A second updater finds it in use and exits, and the file disappears when
                // the handle is disposed.
                if (IOUtils.IsFileInUse(gFlagFilePath))
                {
                    logger.Info("Updater is already running!");
                    return;
                }

                // Create the flag file
                using (File.Create(gFlagFilePath, 1, FileOptions.DeleteOnClose))
                {
                    // This local shadows the appDir constant and resolves to the install folder's
                    // app subfolder.
                    var appDir = Path.Combine(gInstallDir, "app");

                    var newAppTempDir = Path.Combine(appDir, tmpDir);
                    // This path serves both as the signature-check target in TryUnzip and as the
                    // extraction folder handed to ExtractUpdate, and the finally block below
                    // deletes it.
                    var newAppLauncher = Path.Combine(appDir, "RenleniaDesktop.exe");

                    var dataTempDir = Path.Combine(gDataDir, tmpDir);

                    // Clears temp folders filled by CleanOut or PostUpgrade in an earlier run.
                    FileSignatureUtils.TryDeleteDirectory(newAppTempDir);
                    FileSignatureUtils.TryDeleteDirectory(dataTempDir);
                    // A failed unpack or check returns here, before any installed folder has been
                    // touched.
                    if (!_Check(exeName))
                    {
                        logger.Warn("verify failed");
                        return;
                    }

                    logger.Info("verify succeed");

                    PostUpgrade(newAppTempDir);

                    // start unzip zip from update to app tmp.
                    if (!TryUnzip(exeName, newAppLauncher))
                    {
                        logger.Error("unzip package failed");
                        return;
                    }

                    try
                    {
                        ExtractUpdate(newAppLauncher, gInstallDir);
                    }
                    finally
                    {
                        // Runs even when a copy task throws, so a half-consumed extraction folder
                        // is not left behind.
                        FileSignatureUtils.TryDeleteDirectory(newAppLauncher);
                    }

                    Move(exeName, newAppTempDir, dataTempDir);

                    logger.Info("exit now");
                }
            }
            catch (Exception e)
            {
                // After an exception the using block has already been left, so the flag file is
                // released for the next run.
                logger.Error("unknown", e);
            }
        }

        /// <summary>
        /// Renames the package to .bak, then sweeps .bak files and del folders out of four
        /// locations into the two temp folders. Main deletes those temp folders at its next start,
        /// so parked files are removed one run later.
        /// </summary>
        private static void Move(string zip, string newAppTempDir, string dataTempDir)
        {
            try
            {
                File.Move(zip, zip + ".bak");

                CleanOut(gDataDir, dataTempDir);
                CleanOut(gInstallDir, newAppTempDir);
                CleanOut(Path.Combine(gDataDir, appDir, updateDir), dataTempDir);
                CleanOut(Path.Combine(gDataDir, appDir, tmpDir), dataTempDir);
            }
            catch (Exception e)
            {
                logger.Error("Move", e);
            }
        }

        /// <summary>
        /// Nothing is unzipped here. The package is loaded as an assembly to read its version, and
        /// newTempDir is checked with RSA-SHA1-PSS against the public key stored in the
        /// "Updater.publish.pem" resource.
        /// </summary>
        private static bool TryUnzip(string zippath, string newTempDir)
        {
            var asm = Assembly.LoadFile(zippath);
            newVersion = asm.GetName().Version.ToString(3);
            bool verifystatus;
            using (var stream = asm.GetManifestResourceStream("Updater.publish.pem"))
            {
                verifystatus = FileSignatureUtils.VerifyByRSASHA1PSS(stream, newTempDir);
            }

            if (verifystatus)
            {
                logger.Debug("----------Verify ok. file:" + newTempDir);
            }

            return verifystatus;
        }

        /// <summary>
        /// Returns false when the package is missing or FileSignatureUtils.UnzipTo fails. Otherwise
        /// the result is the MaintenanceService.exe check of the package path.
        /// </summary>
        private static bool _Check(string zippath)
        {
            if (!File.Exists(zippath))
            {
                logger.Warn("invalid zip to unzip");
                return false;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Start unzip from: ${zippath}");
            }

            if (!FileSignatureUtils.UnzipTo(zippath))
            {
                logger.Warn($"unzip from ${zippath} failed, check zip file and x64/zip.exe!");
                return false;
            }

            return VerifyWithMaintenanceService(zippath);
        }

        /// <summary>
        /// Each task resolves its source inside extractedDir and its target as TargetDirectory plus
        /// TargetName. A missing source is skipped, and a failed operation throws, which stops the
        /// remaining tasks and the installer run. With newVersion "2.4.1", bin is moved to
        /// installDir\app-2.4.1.
        /// </summary>
        private static void ExtractUpdate(string extractedDir, string installDir)
        {
            CreateTempDir(extractedDir);
            var tasks = new List<CopyTask>();
            var versionDirName = "app-" + newVersion;
            tasks.Add(new CopyTask(binDir, installDir, versionDirName, FileSignatureUtils.MoveDirectory));
            tasks.Add(new CopyTask(Path.Combine(appDir, tmpDir), gDataDir, Path.Combine(appDir, tmpDir), FileSignatureUtils.Mv));
            // An empty target name makes the target installDir itself, so the launcher contents
            // land directly in the install folder.
            tasks.Add(new CopyTask("launcher", installDir, string.Empty, FileSignatureUtils.Mv));
            tasks.Add(new CopyTask(Path.Combine(appDir, updateDir), gDataDir, Path.Combine(appDir, updateDir), FileSignatureUtils.Mv));
            tasks.Add(new CopyTask(iconsDir, dataFolder, iconsDir, FileSignatureUtils.Mv));
            // Environment.SystemDirectory is the System32 folder, so its parent is the Windows
            // folder where this config is copied.
            tasks.Add(new CopyTask(explorerExeConfigName, Path.GetDirectoryName(Environment.SystemDirectory), explorerExeConfigName, FileSignatureUtils.CopyDirectory));

            foreach (var task in tasks)
            {
                var source = Path.Combine(extractedDir, task.SourceName);
                var target = Path.Combine(task.TargetDirectory, task.TargetName);
                if (!Directory.Exists(source) && !File.Exists(source))
                {
                    logger.Debug(task.SourceName + " not found, skip");
                    continue;
                }

                if (!task.CopyOperation(source, target))
                {
                    throw new IOException("copy failed: " + target);
                }
            }

            // Runs only after every task has succeeded.
            RunInstaller(Path.Combine(installDir, versionDirName));
            ReleaseQtApp();
        }

        /// <summary>
        /// The post-update program is skipped when it is missing or fails the check. It runs hidden
        /// with --POST_UPDATE and the quoted data folder, and the updater waits for it. A non-zero
        /// exit code is only logged.
        /// </summary>
        private static void RunInstaller(string versionDir)
        {
            var installer = Path.Combine(versionDir, serviceExeName);
            if (!File.Exists(installer))
            {
                logger.Warn("post update program not found in " + versionDir);
                return;
            }

            if (!VerifyWithMaintenanceService(installer))
            {
                logger.Warn("verify post update program failed");
                return;
            }

            var ps = Process.Start(new ProcessStartInfo(installer)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = POST_UPDATE + " \"" + dataFolder + "\""
            });
            using (ps)
            {
                // Process.Start can return null when no new process is started, and disposing a
                // null using variable is allowed.
                if (ps == null) return;
                ps.WaitForExit();
                if (ps.ExitCode != 0)
                {
                    logger.Warn("post update exit code: " + ps.ExitCode);
                }
            }
        }

        /// <summary>
        /// The platform enum is lower-cased, e.g. X64 becomes "x64". That platform's subfolder of
        /// the extraction folder is then moved up into the extraction folder itself, so the task
        /// sources resolve directly.
        /// </summary>
        private static void CreateTempDir(string newTempDir)
        {
            // get platform string
            var platform = WinPlatformUtils.GetPlatform().ToString().ToLower();
            logger.Info($"Detect current system platform ${platform}");

            // move archive dir to tmp dir
            FileSignatureUtils.Mv(Path.Combine(newTempDir, platform), newTempDir);
        }

        /// <summary>
        /// Only top-level entries are scanned. Folders whose full path ends in "del" and files
        /// ending in ".bak" (case-insensitive) are moved under random names, so repeated names
        /// never collide in safePath.
        /// </summary>
        private static void CleanOut(string curentDir, string safePath)
        {
            if (!Directory.Exists(curentDir))
            {
                return;
            }

            // safePath is created even when nothing ends up being moved.
            Directory.CreateDirectory(safePath);
            foreach (var file in Directory.EnumerateFileSystemEntries(curentDir, "*.*"))
            {
                //delete dir
                if (Directory.Exists(file)) //dir
                {
                    if (file.EndsWith(delDir, StringComparison.OrdinalIgnoreCase))
                    {
                        Directory.Move(file, Path.Combine(safePath, Path.GetRandomFileName()));
                        continue;
                    }
                }

                if (File.Exists(file)) //files
                {
                    if (file.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                    {
                        File.Move(file, Path.Combine(safePath, Path.GetRandomFileName()));
                    }
                }
            }
        }

        /// <summary>
        /// The MaintenanceService.exe beside the running updater does the check, not the one in the
        /// new package. A missing program or a failed start returns false, and only exit code 0
        /// counts as success.
        /// </summary>
        private static bool VerifyWithMaintenanceService(string tmpPath)
        {
            var maintainanceservice = Path.Combine(gAppDir, "MaintenanceService.exe");
            if (!File.Exists(maintainanceservice))
            {
                return false;
            }

            var ps = Process.Start(new ProcessStartInfo(maintainanceservice,
                    "\"" + tmpPath + "\"")
                { WindowStyle = ProcessWindowStyle.Hidden });
            if (ps == null) return false;
            ps.WaitForExit();
            var succeed = ps.ExitCode == 0;
            ps.Close();
            return succeed;
        }

        /// <summary>
        /// An exception counts as not NTFS, which makes PostUpgrade skip all junction work.
        /// </summary>
        private static bool IsOnNtfsPartition(string curDir)
        {
            try
            {
                return DirectoryUtils.IsOnNTFSPartition(curDir, true, true);
            }
            catch (Exception exc)
            {
                logger.Error("link check exception", exc);
            }

            return false;
        }

        /// <summary>
        /// Every install app-* folder except the running one is handled in turn. A folder that is
        /// not already a reparse point with a target is first moved into newAppTempDir. A junction
        /// to gAppDir is then created at that path. An error on one folder is logged and the loop
        /// continues.
        /// </summary>
        private static void PostUpgrade(string newAppTempDir)
        {
            logger.Info("Start post upgrade");
            if (!IsOnNtfsPartition(gInstallDir)) return;

            Directory.CreateDirectory(newAppTempDir);
            foreach (var file in Directory.EnumerateDirectories(gInstallDir, "app-*"))
            {
                // Compares full paths, so a match needs the enumerated path and the executable's
                // folder to be spelled the same, ignoring case.
                if (!String.Equals(file, gAppDir, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        if (!NTFSUtils.IsReparsePointWithTarget(new DirectoryInfo(file)))
                        {
                            logger.Info($"file({file}) marked as \"ReparsePoint, Target\",move to {newAppTempDir}");
                            Directory.Move(file, Path.Combine(newAppTempDir, Path.GetRandomFileName()));
                        }

                        logger.Info($"create link for {file} to {gAppDir}");
                        JunctionPointUtils.Create(file, gAppDir, true);
                    }
                    catch (Exception e)
                    {
                        logger.Info($"File:{file}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Renames file.lnk in the running app folder to file.lnk.bak. A failure, such as the link
        /// being absent, is only logged.
        /// </summary>
        private static void ReleaseQtApp()
        {
            var qtextension = Path.Combine(gAppDir, "file.lnk");
            try
            {
                File.Move(qtextension, qtextension + ".bak");
            }
            catch (Exception e)
            {
                logger.Warn($"can't rename qt extension file {qtextension}", e);
            }
        }

        /// <summary>
        /// Describes one placement step: a name relative to the extraction folder, a target folder
        /// and name, and the operation that performs the move or copy.
        /// </summary>
        private struct CopyTask
        {
            public readonly string SourceName;
            public readonly string TargetDirectory;
            public readonly string TargetName;
            public readonly FileCopyOperation CopyOperation;

            public CopyTask(string sourceName, string targetDirectory, string targetName, FileCopyOperation copyOperation)
            {
                SourceName = sourceName;
                TargetDirectory = targetDirectory;
                TargetName = targetName;
                CopyOperation = copyOperation;
            }
        }

        /// <summary>
        /// Returns false on failure, which ExtractUpdate turns into an IOException naming the
        /// target.
        /// </summary>
        private delegate bool FileCopyOperation(string src, string dest);
    }
}
