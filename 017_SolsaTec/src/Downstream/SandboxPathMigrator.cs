/*
 * Moves a sandbox's root folder to a new location. Migrate checks that the paths differ and that
 * the target volume has room, then copies the tree with the recursive ReplicateFSStructure. After
 * the copy it stores the new path through NSSandboxDAO, reloads the sandbox registry and disposes
 * of the old folder. ReplicateFSStructure reports back to Migrate through the shared _isRename
 * field, clearing it when a destination is already a file so that the old folder is kept. Migrate
 * logs failures and returns false instead of throwing.
 */
using System;
using SyvoNor.Utils;
using SolsaTec.DAO;
using SolsaTec.Common;
using Pri.LongPath;
using System.IO;
using System.Linq;

namespace Downstream
{
    /// <summary>
    /// 沙盒根目录移动任务。
    /// </summary>
    internal class SandboxPathMigrator
    {
        /// <summary>
        /// Starts true and is only ever set to false, by ReplicateFSStructure. Once false it stays
        /// so for later Migrate calls on the same instance, and the original folder is then left in
        /// place.
        /// </summary>
        private bool _isRename = true;

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SandboxPathMigrator));
        /// <summary>
        /// 执行沙盒根目录移动任务。
        /// </summary>
        /// <param name="param"></param>
        /// <returns>成功与否。</returns>
        public bool Migrate(WatchDogCommands.SandboxPathMigrationParam param)
        {
            try
            {
                var sandbox = param.Sandbox;
                var newRootDir = param.NewRootDir;
                var origDir = sandbox.LocalAbsPath;

                // string.Equals is an ordinal, case-sensitive comparison, so paths differing only
                // in letter case or a trailing separator count as different and go on to a full
                // copy.
                if (origDir.Equals(newRootDir))
                {
                    _logger.Info(I18N.SandboxPathUnchangedAbort);
                    return true;
                }

                _logger.Info($"{nameof(SandboxPathMigrator)}: orig: {origDir}, to: {newRootDir}");

                // The emptiness check below enumerates this directory, so it must exist;
                // CreateDirectory leaves an existing directory as it is.
                Pri.LongPath.DirectoryInfo newRootDirectory = Pri.LongPath.Directory.CreateDirectory(newRootDir);

                try
                {
                    var sandboxSize = DirectoryUtils.CalculateDirSize(origDir, DirectoryUtils.FilterOption.None);
                    var freeSpace = DirectoryUtils.GetAvailableSpace(newRootDir);
                    // Free space must strictly exceed the sandbox size: with 10 GB free and a 10
                    // GB sandbox, the migration is refused.
                    if (freeSpace <= sandboxSize)
                    {
                        _logger.Info(I18N.NotEnoughSpaceForMigration);
                        return false;
                    }
                }
                catch (IOException ex)
                {
                    _logger.Warn($"{nameof(I18N.NotEnoughSpaceForMigration)}: Failed to calculate directory size: {origDir}", ex);
                    return false;
                }

                // Records whether the target already held entries, so that a failed copy deletes
                // the target only when it was empty before this migration.
                var isDirExists = false;

                if (Pri.LongPath.Directory.EnumerateFileSystemEntries(newRootDir).Any())
                {
                    _logger.Info($"{nameof(newRootDir)}: {newRootDir} 已存在，且包含文件, orig: {origDir}, to: {newRootDir}");
                    isDirExists = true;
                }

                // The copy runs before the stored path is changed, so a failed copy leaves the
                // database pointing at the untouched original.
                if (!ReplicateFSStructure(origDir, newRootDir))
                {
                    _logger.Info($"拷贝文件失败: {origDir}, {newRootDir}");
                    if (!isDirExists)
                    {
                        IOUtils.DeleteDirectoryQuietly(new Pri.LongPath.DirectoryInfo(newRootDir));
                    }
                    return false;
                }

                _logger.Info($"拷贝文件成功: {origDir}, {newRootDir}");

                // The new path is recorded only after every entry was copied, and the registry is
                // reloaded after that.
                NSSandboxDAO.MigrateSandboxPath(sandbox, newRootDir);

                SandboxRegistry.SandboxRegistry.ReloadIfCreated();
                
                // The old folder is handled last, after the new location is already recorded.
                if (_isRename)
                {
                    _logger.Info($"Rename origin directory at: {origDir}");
                    IOUtils.TryRecycleDirAndFallbackToRename(origDir);
                }
                else
                {
                    _logger.Info($"Skip deleting origin directory: {origDir} because _isRename == false");
                }

                return true;
            }
            catch (Exception e)
            {
                // Any other exception, including one from the DAO or the registry, also becomes
                // false; steps already done are not undone here.
                _logger.Error(e);
                return false;
            }
        }


        /// <summary>
        /// https://stackoverflow.com/questions/3822690
        /// </summary>
        /// <param name="srcDirectory"></param>
        /// <param name="dstDirectory"></param>
        private bool ReplicateFSStructure(string srcDirectory, string dstDirectory)
        {
            // Works on both kinds of path. For a directory it creates the target, then recurses
            // into each subfolder and then each file; for a file it copies that one file. The
            // first failing child makes the whole copy return false, and entries already copied
            // stay in place.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug($"Copy from {srcDirectory} to {dstDirectory}");
            }

            // A destination that is already a file counts as success without copying. It also
            // clears _isRename, so Migrate keeps the original folder.
            if (Pri.LongPath.File.Exists(dstDirectory))
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug($"Fail to copy: {dstDirectory} is an existing file");
                }

                _isRename = false;
                return true;
            }

            try
            {
                if (Pri.LongPath.Directory.Exists(srcDirectory))
                {
                    var originDirInfo = Pri.LongPath.Directory.CreateDirectory(dstDirectory);

                    foreach (string dirFullPath in Pri.LongPath.Directory.EnumerateDirectories(srcDirectory))
                    {
                        var orig = dirFullPath;
                        // Directories that are reparse points with a target, such as junctions or
                        // symbolic links, are skipped, so linked trees are neither followed nor
                        // duplicated.
                        if (NTFSUtils.IsReparsePointWithTarget(new Pri.LongPath.DirectoryInfo(orig)))
                        {
                            continue;
                        }
                        var dirName = Pri.LongPath.Path.GetFileName(orig);
                        if (!ReplicateFSStructure(orig, Pri.LongPath.Path.Combine(dstDirectory, dirName)))
                        {
                            return false;
                        }
                    }

                    foreach (string fileFullPath in Pri.LongPath.Directory.EnumerateFiles(srcDirectory))
                    {
                        var orig = fileFullPath;
                        var fileName = Pri.LongPath.Path.GetFileName(orig);
                        if (!ReplicateFSStructure(orig, Pri.LongPath.Path.Combine(dstDirectory, fileName)))
                        {
                            return false;
                        }
                    }
                }
                else if (Pri.LongPath.File.Exists(srcDirectory))
                {
                    // A file cannot be copied over a directory of the same name, and this fails
                    // the whole copy.
                    if (Pri.LongPath.Directory.Exists(dstDirectory))
                    {
                        if (_logger.IsDebugEnabled)
                        {
                            _logger.Debug($"{dstDirectory} is an existing directory");
                        }

                        return false;
                    }

                    // The time is read before copying so that the copy keeps the source's
                    // modification time rather than the time of copying.
                    var lastWriteTimeUtc = Pri.LongPath.File.GetLastWriteTimeUtc(srcDirectory);
                    try
                    {
                        // Without an overwrite flag the copy throws on an existing target file,
                        // which the catch below turns into false.
                        Pri.LongPath.File.Copy(srcDirectory, dstDirectory);
                        Pri.LongPath.File.SetLastWriteTimeUtc(dstDirectory, lastWriteTimeUtc);
                    }
                    catch (IOException e)
                    {
                        _logger.Warn($"Fail to copy {srcDirectory} to {dstDirectory}", e);
                        return false;
                    }
                }
                else
                {
                    // A source that no longer exists, or is neither a file nor a directory, fails
                    // the copy.
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug($"{srcDirectory} is not a file or directory");
                    }

                    return false;
                }

                return true;
            }
            catch (IOException e)
            {
                // Only IOException is caught here. Other exceptions propagate up to Migrate's
                // general catch.
                _logger.Warn($"Fail to copy {srcDirectory} to {dstDirectory}", e);
                return false;
            }
        }
    }
}
