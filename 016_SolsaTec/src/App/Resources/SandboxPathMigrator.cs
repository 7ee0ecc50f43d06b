/*
 * Moves a sandbox's local root to a new folder on a background worker. The old tree is copied into
 * the new root first, and only after the copy succeeds is the stored path switched and the
 * registry reloaded. DoMigrateSandboxPath sets migrationTarget before the recursive CopyDir, which
 * reads it so it does not descend into a new root nested in the old one. Copy failures are
 * rethrown up the recursion, so they abort the migration before the stored path changes.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using Pri.LongPath;
using System;
using System.ComponentModel;

namespace App.Resources
{
    class SandboxPathMigrator
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(SolsaTec.GUI.SyncFolderMngForm));
        /// <summary>
        /// Normalized full path of the new root, with trailing separators removed; CopyDir compares
        /// subfolders against it, so it must be assigned before CopyDir runs.
        /// </summary>
        private string migrationTarget;
        /// <summary>
        /// Has the BackgroundWorker DoWork signature; e.Argument must be a
        /// SandboxPathMigrationParam, or the cast throws and the catch below only logs it.
        /// </summary>
        public void DoMigrateSandboxPath(object sender, DoWorkEventArgs e)
        {
            try
            {
                var o = (WatchDogNotifier.SandboxPathMigrationParam)e.Argument;
                NSSandbox sandbox = o.Sandbox;
                var newRootDir = o.NewRootDir;
                var origRootDir = sandbox.LocalAbsPath;

                // This is an ordinal, case-sensitive comparison of the raw strings, so C:\Data and
                // C:\Data\ are not equal and such a pair still goes through the copy.
                if (origRootDir.Equals(newRootDir))
                {
                    return;
                }

                if (log.IsInfoEnabled)
                {
                    log.Info("正在迁移Sandbox " + origRootDir + " to " + newRootDir);
                }
                // Copy content of old dir to the new folder first, then switch to new
                // folder.
                if (!Directory.Exists(newRootDir))
                {
                    Directory.CreateDirectory(newRootDir);
                }

                // Trimming both separator kinds makes C:\Data\New\ and C:\Data\New equal when
                // CopyDir compares them.
                migrationTarget = Path.GetFullPath(newRootDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                CopyDir(origRootDir, newRootDir);
                // This is reached only if CopyDir returned without throwing.
                NSSandboxDAO.MigrateSandboxPath(sandbox, newRootDir);

                SandboxRegistry.ReloadIfCreated();
            }
            catch (System.Exception ex)
            {
                // The exception is not rethrown, so the worker ends without an error, and the
                // sandbox keeps its old recorded path.
                log.Error("迁移Sandbox失败", ex);
            }
        }
        private void CopyDir(string sourcePath, string destinationPath)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("CopyDir: copy {0} to {1}", sourcePath, destinationPath);
            }

            //检查destinationPath是否已经是文件，如是，则直接跳过
            if (File.Exists(destinationPath))
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("目标目录{0}已经存在, 跳过", destinationPath);
                }
                // Returning normally means this entry counts as handled, and the migration goes
                // on.
                return;
            }

            try
            {
                if (Directory.Exists(sourcePath))
                {
                    // CreateDirectory does nothing if the folder already exists, so copying into a
                    // non-empty new root is allowed; only clashing files stop the run.
                    var dirInfo = Directory.CreateDirectory(destinationPath);

                    // Subfolders are handled before files, and each entry recurses into CopyDir,
                    // whose own checks decide whether it is a folder or a file.
                    foreach (string directory in Directory.GetDirectories(sourcePath))
                    {
                        var sourceAttr = File.GetAttributes(directory);
                        //跳过所有reparse point
                        if (SyvoNor.Utils.NTFSUtils.IsReparsePoint(sourceAttr))
                        {
                            continue;
                        }
                        // A new root inside the old one is not copied into itself.
                        if (string.Equals(Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), migrationTarget, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        string directoryName = Path.GetFileName(directory);
                        CopyDir(directory, Path.Combine(destinationPath, directoryName));
                    }

                    foreach (string file in Directory.GetFiles(sourcePath))
                    {
                        string fileName = Path.GetFileName(file);
                        CopyDir(file, Path.Combine(destinationPath, fileName));
                    }
                }
                else if (File.Exists(sourcePath))
                {// 永远确保已有文件的安全，绝不拷贝覆盖目的文件夹里的文件
                    if (Directory.Exists(destinationPath))
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("目标 {0} 为文件夹, 跳过", destinationPath);
                        }
                        return;
                    }

                    // The timestamp is read before copying so the copy keeps the source's
                    // modification time rather than the time of the copy.
                    var lastWriteTimeUTC = File.GetLastWriteTimeUtc(sourcePath);
                    try
                    {
                        // The two-argument File.Copy throws IOException when the destination
                        // exists, so existing files are never overwritten. A file that cannot be
                        // copied (in use, no access) ends the migration, so the stored path is not
                        // switched to a folder that lacks it.
                        File.Copy(sourcePath, destinationPath);
                        File.SetLastWriteTimeUtc(destinationPath, lastWriteTimeUTC);
                    }
                    catch (System.IO.IOException ex)
                    {
                        log.Info("文件" + sourcePath + " 无法复制至 " + destinationPath + "，文件可能正在被使用。", ex);
                        // This rethrow is caught by the outer catch of this same call, which logs
                        // again and rethrows to the caller.
                        throw;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Info("文件" + sourcePath + " 无法复制至 " + destinationPath + "，没有写权限。", ex);
                        throw;
                    }
                }
                else
                {
                    // A path that is neither a folder nor a file, for example one removed after
                    // its parent was listed, is skipped without failing.
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("{0}未知文件类型? 跳过", sourcePath);
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                // A failure here ends the whole migration: it reaches DoMigrateSandboxPath, which
                // leaves the sandbox on its old path rather than switch to a partial copy.
                log.InfoFormat("无法拷贝文件夹 {0} 到 {1}", sourcePath, destinationPath, ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                log.InfoFormat("无法拷贝文件夹 {0} 到 {1}", sourcePath, destinationPath, ex);
                throw;
            }
        }
    }
}
