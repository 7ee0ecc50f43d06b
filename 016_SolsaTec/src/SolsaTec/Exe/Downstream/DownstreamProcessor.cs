/*
 * Removes local disk items during downstream sync and keeps local data aside, rather than deleting
 * it, when it may hold changes. Subclasses call TryToDeleteOrRenameDiskItem, which checks whether
 * the path is a file or a directory on disk and whether the recorded object is a file or a
 * directory, then routes to DeleteOrRenameFile or DeleteOrRenameDirectory, or moves the item
 * aside. Files that no longer match their recorded object are renamed to a content-conflict path,
 * and a balloon offers a resolution dialog. Directories that cannot be deleted are moved into a
 * conflicts folder under the user home directory, with a readme stating the reason. If that move
 * fails, the GUI is asked to pause sync and an IOException reaches the caller.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.GUI;
using SolsaTec.GUI.ConflictProcess;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;
using System;
using System.IO;
using System.Windows.Forms;
using File = Pri.LongPath.File;
using Directory = Pri.LongPath.Directory;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Exe.Downstream
{
    public abstract class DownstreamProcessor
    {
        private static ILog logger = LogManager.GetLogger(typeof(DownstreamProcessor));

        /// <summary>
        /// Throws through Preconditions when the object is null or describes a directory; otherwise
        /// returns whether the file on disk still matches the recorded object.
        /// </summary>
        public static bool IsFileSameAsDB(RenleniaObject renleniaObject)
        {
            RenleniaObject oldObject = Preconditions.CheckNotNull(renleniaObject, "DownstreamProcessor.IsFileSameAsDB: renleniaObject can't be null");
            Preconditions.CheckArgument(!renleniaObject.Dir, "DownstreamProcessor.IsFileSameAsDB: renleniaObject must be a file");

            return renleniaObject.IsSameWithOnDiskFile();
        }

        /// <summary>
        /// Deletes the file only when oldObject is a file record whose on-disk content still
        /// matches; any other case, including a null oldObject, renames the file to a conflict path
        /// and returns that path. Returns null when the file was deleted or was already absent.
        /// </summary>
        protected RenleniaPath DeleteOrRenameFile(RenleniaPath path, RenleniaObject oldObject)
        {
            string localAbsolutePath = path.ToAbsolutePath();

            // A non-null recorded object must describe the very path being deleted; otherwise
            // Preconditions throws before the disk is touched.
            Preconditions.CheckArgument((oldObject == null || oldObject.NsPath.Equals(path)));
            if (logger.IsDebugEnabled) logger.Debug("DownstreamProcessor.DeleteOrRenameFile: deleting... " + path);
            try
            {
                bool deletedOrRenamed = false;
                // With no record, or with a directory record, no comparison is made and
                // deletedOrRenamed stays false, so the file falls through to the conflict rename.
                if (oldObject != null && !oldObject.Dir)
                {
                    if (IsFileSameAsDB(oldObject))
                    {
                        if (logger.IsDebugEnabled) logger.Debug("DownstreamProcessor.DeleteOrRenameFile: renleniaObject exists and his equals with renleniaFile" + path);
                        File.Delete(localAbsolutePath);
                        logger.Info("DownstreamProcessor.DeleteOrRenameFile: file deleted " + localAbsolutePath);
                        deletedOrRenamed = true;
                    }
                }

                //除了前面的原因，都代表本地文件被修改了。

                if (!deletedOrRenamed)
                {
                    logger.Info("DownstreamProcessor.DeleteOrRenameFile: Deleting file failed because of local changes," +
                        " renaming the local file into a conflict file. Path:" + path + ", For safety consideration, will enter into exception checking loop!");
                    // When the file has vanished, the rename throws a plain IOException rather
                    // than FileNotFoundException, so the handlers below do not catch it and it
                    // reaches the caller.
                    return RenameFileToConflictFileAndAlert(path);
                }
            }
            catch (FileNotFoundException)
            {
                // A file that is already gone counts as deleted, and the method returns null.
                if (logger.IsInfoEnabled) logger.Info("DownstreamProcessor.DeleteOrRenameFile: " + path + " was already deleted, this may because of" +
                    " users' manual deletion or some exceptions because of other sync process");
            }
            catch (DirectoryNotFoundException)
            {
                if (logger.IsInfoEnabled) logger.Info("DownstreamProcessor.DeleteOrRenameFile: " + path + " was already deleted, this may because of" +
                    " users' manual deletion or some exceptions because of other sync process");
            }

            return null;
        }

        /// <summary>
        /// Reports NoWriteAccess when the sandbox context's capabilities for the path lack write
        /// capability; otherwise reports the generic CantDelete.
        /// </summary>
        private DeleteErrorReason GetDeleteErrorReason(NSSandbox sandbox, RenleniaPath path)
        {
            if (!SandboxACL.HasWriteCap(SandboxRegistry.Instance.GetContext(sandbox).GetPathCaps(path)))
            {
                return DeleteErrorReason.NoWriteAccess;
            }
            return DeleteErrorReason.CantDelete;
        }

        /// <summary>
        /// Empties and removes a directory depth-first and returns true if it is gone or was
        /// removed. Only files judged garbage by IsGarbageFSObject are deleted; any other regular
        /// file counts as a failure. Reparse points are skipped and left in place.
        /// </summary>
        private bool TryToDeleteDirectoryRecursively(RenleniaPath directoryPath, out DeleteErrorReason reason)
        {
            // The default assigns the out parameter on every return path, including the early
            // return for a directory that no longer exists.
            reason = DeleteErrorReason.CantDelete;

            if (!Directory.Exists(directoryPath.ToAbsolutePath()))   //已经不存在的话
            {
                return true;
            }

            bool success = true;
            foreach (string file in Directory.GetFiles(directoryPath.ToAbsolutePath()))
            {
                if (!NTFSUtils.IsReparsePoint(File.GetAttributes(file)))
                {
                    //因为链接文件不会阻塞目标文件的io操作，所以这里不删除链接文件。
                    NSSandbox currentSandbox = SandboxRegistry.Instance.GetContextByPath(file).Name;
                    RenleniaPath currentPath = RenleniaPath.FromAbsolutePath(currentSandbox, file);

                    if (RenleniaPathHelper.IsGarbageFSObject(currentPath))
                    {
                        File.Delete(currentPath.ToAbsolutePath());
                        logger.Info("DownstreamProcessor.TryToDeleteDirectoryRecursively: file deleted " + currentPath.ToAbsolutePath());
                        continue;
                    }

                    // Each failure overwrites reason, so the returned value describes the last
                    // failing item scanned, and subdirectories are scanned after files.
                    reason = GetDeleteErrorReason(currentSandbox, currentPath);

                    logger.Info("DownstreamProcessor.TryToDeleteDirectoryRecursively: file deletion failed " + currentPath + "'s parents:" + directoryPath);

                    // Scanning continues after a failure, so garbage files elsewhere in the tree
                    // are still removed.
                    success = false;
                }
            }

            foreach (string directory in Directory.GetDirectories(directoryPath.ToAbsolutePath()))
            {
                if (!NTFSUtils.IsReparsePoint(File.GetAttributes(directory)))
                {
                    NSSandbox currentSandbox = SandboxRegistry.Instance.GetContextByPath(directory).Name;
                    RenleniaPath currentPath = RenleniaPath.FromAbsolutePath(currentSandbox, directory);

                    // The reason coming back from the recursive call is replaced by one computed
                    // for the child directory itself.
                    if (!TryToDeleteDirectoryRecursively(currentPath, out reason))
                    {
                        reason = GetDeleteErrorReason(currentSandbox, currentPath);

                        logger.Info("DownstreamProcessor.TryToDeleteDirectoryRecursively: directory deletion failed " + currentPath);

                        success = false;
                    }
                }
            }

            try
            {
                // Succeeds only if the loops above left the directory empty.
                Directory.Delete(directoryPath.ToAbsolutePath());
                logger.Info("DownstreamProcessor.TryToDeleteDirectoryRecursively: directory deleted " + directoryPath.ToAbsolutePath());
            }
            catch (DirectoryNotFoundException)
            {
                ///已经被删除掉了，继续
            }
            catch (IOException e)
            {
                logger.Info("DownstreamProcessor.TryToDeleteDirectoryRecursively: can't delete directory " + directoryPath.ToAbsolutePath(), e);

                // Only a too-long path marks failure here. Other IOExceptions are logged and leave
                // success as the loops set it. For example, a directory holding only a skipped
                // reparse point still returns true.
                if (e is PathTooLongException)
                {
                    reason = DeleteErrorReason.PathTooLong;
                    success = false;
                }
                    
            }

            return success;
        }

        /// <summary>
        /// First tries a plain Directory.Delete, which removes only an empty directory. On an
        /// IOException it falls back to the recursive cleanup and, if that fails, moves the
        /// directory into the conflicts folder. If the move also fails, sync is paused and the
        /// original exception is rethrown.
        /// </summary>
        protected void DeleteOrRenameDirectory(RenleniaPath path)
        {
            logger.DebugFormat("DownstreamProcessor.DeleteOrRenameDirectory: deleting... {0}", path);
            try
            {
                logger.DebugFormat("DownstreamProcessor.DeleteOrRenameDirectory: directory {0} deleted by regular delete method", path);
                Directory.Delete(path.ToAbsolutePath());
                
                logger.Info("DownstreamProcessor.DeleteOrRenameDirectory: directory deleted " + path.ToAbsolutePath());
            }
            catch (DirectoryNotFoundException e)
            {
                logger.Debug("DownstreamProcessor.DeleteOrRenameDirectory: " + path + " was already deleted, this may because of" +
                    " users' manual deletion or some exceptions because of other sync process", e);
            }
            catch (IOException e)
            {
                logger.Info("DownstreamProcessor.DeleteOrRenameDirectory: unknown IO exception when deleting directory", e);
                // A too-long path goes straight to the conflicts folder. After a successful move,
                // execution still reaches the recursive attempt below, which returns true at once
                // because the directory no longer exists.
                if (e is PathTooLongException)
                {
                    if (!CreateConflictFolderAndWriteMessage(path.ToAbsolutePath(), DeleteErrorReason.PathTooLong))
                    {
                        RenleniaGUI.Instance.AsyncPauseSyncAndShowSyncExceptionForm(path.ToAbsolutePath(), DeleteErrorReason.PathTooLong);
                        // A bare throw rethrows the caught exception with its original stack
                        // trace.
                        throw;
                    }
                }

                DeleteErrorReason reason;

                // If the recursive cleanup succeeds, the method returns normally and nothing is
                // moved.
                if (!TryToDeleteDirectoryRecursively(path, out reason))
                {
                    if (!CreateConflictFolderAndWriteMessage(path.ToAbsolutePath(), reason))
                    {
                        RenleniaGUI.Instance.AsyncPauseSyncAndShowSyncExceptionForm(path.ToAbsolutePath(), reason);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a reason to its localized readme text; any value not listed yields an empty string.
        /// </summary>
        private string GetConfictMessage(DeleteErrorReason reason)
        {
            switch (reason)
            {
                case DeleteErrorReason.CantDelete:
                    return LocalizedResources.CONFLICTS_MSG_CANT_DELETE;
                case DeleteErrorReason.NoWriteAccess:
                    return LocalizedResources.CONFLICTS_MSG_NO_WRITE_ACCESS;
                case DeleteErrorReason.PathTooLong:
                    return LocalizedResources.CONFLICTS_MSG_LONG_PATH;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Moves the whole directory at sourcePath into the conflicts folder, writes a readme
        /// inside it giving the original path and the reason, and shows a balloon whose click opens
        /// that readme. Any exception is logged and gives false; work already done, such as
        /// creating the conflicts folder or moving the directory, is not undone.
        /// </summary>
        private bool CreateConflictFolderAndWriteMessage(string sourcePath, DeleteErrorReason reason)
        {
            string conflictsFolder = Path.Combine(DirectoryUtils.PATH_USER_HOME_DIR, LocalizedResources.RENLENIA_CONFLICTS_DIR_NAME);

            try
            {
                if (!Directory.Exists(conflictsFolder))
                    Directory.CreateDirectory(conflictsFolder);

                string srcName = Path.GetFileName(sourcePath);
                string dstPath = Path.Combine(conflictsFolder, srcName);

                // Only existing directories are checked for a clash; GetUniqueNewFolderPath
                // supplies a free name so that an earlier conflict folder with the same name is
                // kept.
                if (Directory.Exists(dstPath))  //重名的话
                {
                    dstPath = DirectoryUtils.GetUniqueNewFolderPath(dstPath);
                }

                logger.Info("DownstreamProcessor.CreateConflictFolderAndWriteMessage: moving conflict folder " + sourcePath + " to " + dstPath);
                IOUtils.MoveDirectory(sourcePath, dstPath);

                // 写报告
                string readMePath = Path.Combine(dstPath, LocalizedResources.RENLENIA_CONFLICTS_README_FILE_NAME);
                // The readme is written after the move, so it sits inside the moved folder. The
                // template receives the original path first and the reason text second.
                using (StreamWriter writer = new StreamWriter(readMePath))
                {
                    string conflictResason = GetConfictMessage(reason);
                    string message = string.Format(LocalizedResources.RENLENIA_CONFLICTS_README_FILE_TEMPLATE, sourcePath, conflictResason);
                    writer.WriteLine(message);
                }

                RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Warning, LocalizedResources.FOUND_CONFLICT, LocalizedResources.CONFLICT_FOUND_AND_PROCESSED_AUTOMATICALLY,
                    (o, e) => ShellHelper.OpenFileInExplorer(readMePath)
                    );

                return true;
            }
            catch (Exception ex)
            {
                logger.Info("DownstreamProcessor.CreateConflictFolderAndWriteMessage: error processing unknownexception", ex);
                return false;
            }
        }

        /// <summary>
        /// Renames an existing file to a content-conflict path that ToConflictPath builds from the
        /// session's PendingSetting string, then shows a balloon whose click opens a dialog for the
        /// file. Returns the conflict path, and throws IOException if the file does not exist.
        /// </summary>
        private RenleniaPath RenameFileToConflictFileAndAlert(RenleniaPath path)
        {
            logger.Info("DownstreamProcessor.RenameFileToConflictFileAndAlert: renaming " + path + " to a conflict file");

            string localAbsolutePath = path.ToAbsolutePath();

            if (!File.Exists(localAbsolutePath))
            {
                throw new IOException("DownstreamProcessor.RenameFileToConflictFileAndAlert: " + path + " doesn't exists. Can't rename it, normally this should't happened."
                    + " Sync process will be terminated");
            }

            string datetime = SyncSession.GetInstance().PendingSetting;
            RenleniaPath conflictPath = RenleniaPathHelper.ToConflictPath(path, RenleniaPathHelper.EConflictType.CONTENT_CONFLICT,
                datetime);

            File.Move(localAbsolutePath, conflictPath.ToAbsolutePath());

            const ToolTipIcon tipIcon = ToolTipIcon.Warning;
            string tipTitle = LocalizedResources.FOUND_CONFLICT;
            string tipText = LocalizedResources.BALLOON_CONFLICT_MSG;
            // The entry and the dialog are keyed by the original path, not by the conflict path.
            ConflictFileEntry entry = new ConflictFileEntry(localAbsolutePath);
            RenleniaGUI.Instance.AsyncShowBalloonMsg(tipIcon, tipTitle, tipText,
                    (o, e) =>
                    {
                        SingleConflictFileProcessDialog dialog =
                                new SingleConflictFileProcessDialog(new System.Collections.Generic.KeyValuePair<string, ConflictFileEntry>(
                                    localAbsolutePath, entry), true
                                    );
                        dialog.Show();
                    }
           );
            return conflictPath;
        }

        /// <summary>
        /// Returns the conflict path when a file was renamed aside; returns null when a file was
        /// deleted, a directory was handled, or nothing existed at the path.
        /// </summary>
        protected RenleniaPath TryToDeleteOrRenameDiskItem(RenleniaObject oldObject, RenleniaPath path)
        {
            if (logger.IsDebugEnabled) 
                logger.Debug("DownstreamProcessor.TryToDeleteOrRenameDiskItem: trying to delete... " + path);

            string localAbsolutePath = path.ToAbsolutePath();
            bool directoryExists = Directory.Exists(localAbsolutePath);
            bool fileExists = File.Exists(localAbsolutePath);

            RenleniaPath conflictPath = null;
            // A directory on disk is deleted normally only when the record also describes a
            // directory; otherwise it is moved to the conflicts folder.
            if (directoryExists && !fileExists)
            {
                if (oldObject != null && oldObject.Dir)
                {
                    DeleteOrRenameDirectory(path);
                }
                else
                {
                    ///有可能目录里有的文件是以前的「文件」的NsObject，所以这里不要直接
                    ///rename
                    if (!CreateConflictFolderAndWriteMessage(path.ToAbsolutePath(), DeleteErrorReason.CantDelete))
                    {
                        RenleniaGUI.Instance.AsyncPauseSyncAndShowSyncExceptionForm(path.ToAbsolutePath(), DeleteErrorReason.CantDelete);
                        // Thrown only after the GUI has been asked to pause sync, so the caller
                        // stops this operation.
                        throw new IOException("DownstreamProcessor.TryToDeleteOrRenameDiskItem: can't delete directory");
                    }
                }
            }
            else if (fileExists && !directoryExists)
            {
                if (oldObject != null && !oldObject.Dir)  //oldObject 不是目录
                {
                    conflictPath = DeleteOrRenameFile(path, oldObject);
                }
                else
                {
                    ///这个路径下没有nsobject记录但确实代表了一个不是目录的文件，一个可能的原因
                    ///是「nsobject文件夹 -> 文件」，这时直接删除这个文件不会产生丢失风险
                    if (EvroTorPlaceholder.IsPlaceholder(localAbsolutePath))
                    {
                        IOUtils.DeleteFileQuietly(localAbsolutePath);
                        return null;
                    }

                    conflictPath = RenameFileToConflictFileAndAlert(path);
                }
            }
            else if (!directoryExists && !fileExists)
            {
                //目标文件已经被删除掉了，所以直接忽略这次删除操作。
            }
            else
            {
                // This branch is reached only when both a file and a directory exist at the same
                // path, and that case is reported as an IOException.
                if (directoryExists && fileExists)
                    throw new IOException("DownstreamProcessor.TryToDeleteOrRenameDiskItem: something wrong, I can't call it as a file or directory !");
            }

            return conflictPath;
        }
    }
}
