/*
 * Applies downstream deletions and renames to the local disk while keeping local data that would
 * otherwise be lost. TryToDeleteOrRenameDiskItem checks whether the path is a file or a directory
 * and dispatches. A file whose content matches its database record is deleted; any other file is
 * renamed to a conflict path and the user is notified. A directory is deleted directly, or emptied
 * recursively when not empty, and moved whole into a conflicts folder under the user's home
 * directory when something inside must be kept; if that move fails, sync is paused, an exception
 * dialog is queued and the exception propagates.
 */
#nullable enable
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Downstream;
using static Downstream.StringResources;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Exe.Downstream;

public abstract class DownstreamProcessor
{
    /// <summary>
    /// Debug calls are guarded by IsDebugEnabled so their message strings are only built when debug
    /// logging is on.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DownstreamProcessor));

    /// <summary>
    /// Both Preconditions checks throw before any comparison, so callers must pass a non-null file
    /// record; DeleteOrRenameFile checks Dir before calling.
    /// </summary>
    public static bool IsFileSameAsDB(RenleniaObject renleniaObject)
    {
        var objectInDB = Preconditions.CheckNotNull(renleniaObject, $"{nameof(renleniaObject)}不能为null");
        Preconditions.CheckArgument(!renleniaObject.Dir, $"{nameof(renleniaObject)}不能为目录类型");
        return renleniaObject.IsSameWithOnDiskFile();
    }

    /// <summary>
    /// Returns the conflict path when the local file was moved aside, and null when it was deleted
    /// or was already missing.
    /// </summary>
    protected RenleniaPath? DeleteOrRenameFile(RenleniaPath path, RenleniaObject? oldObject)
    {
        var filePath = path.ToAbsolutePath();
        // A record describing a different path throws here, before anything on disk is touched.
        Preconditions.CheckArgument(oldObject == null || oldObject.NsPath.Equals(path));
        if (Logger.IsDebugEnabled)
        {
            Logger.Debug("正在处理下行的文件删除/更名:" + path);
        }

        try
        {
            var finished = false;
            // With no record, or a record of a directory, finished stays false and the file is
            // moved to conflict unconditionally.
            if (oldObject != null && !oldObject.Dir)
            {
                //本地文件已经存在的情况下,如果文件内容与DB中相同,则可以安全地删除
                if (IsFileSameAsDB(oldObject))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Deleting File:" + path);
                    }

                    File.Delete(filePath);
                    Logger.Info("文件<" + filePath + ">已被删除");
                    finished = true;
                }
            }

            if (!finished)
            {
                //如果本地文件已被修改,则需要将其移动到冲突目录,防止用户数据丢失
                Logger.Info("文件<" + path + ">已被修改或жҹҗе…Ёж–°и·Ҝеҫ„зҡ„ж–Үд»¶е·Із»ҸеӯҳеңЁ,и®ҫзЎ®дҝқе®үе…ЁеҸ–ж¶Ҳдёӯ...");
                // The plain IOException that MoveFileToConflict raises for a missing file is not a
                // FileNotFoundException, so it is not caught below and reaches the caller.
                return MoveFileToConflict(path);
            }
        }
        catch (FileNotFoundException)
        {
            // A missing file or parent directory is treated as already deleted, and null is
            // returned.
            Logger.Info("DeleteFile:don't need to delete file that is already not existed:" + path);
        }
        catch (DirectoryNotFoundException)
        {
            Logger.Info("DeleteFile:don't need to delete file that is already not existed:" + path);
        }

        return null;
    }

    private SyncExceptionType DetermineSyncExceptionType(NSSandbox sandbox, RenleniaPath renleniaPath)
    {
        // Looks up the sandbox's capabilities for this path: NoWriteAccess when write capability
        // is absent, otherwise FileChanged.
        return !SandboxACL.HasWriteCap(SandboxRegistry.Instance.GetSandboxWebProxiesPrefs(sandbox).GetPathCaps(renleniaPath))
            ? SyncExceptionType.NoWriteAccess
            : SyncExceptionType.FileChanged;
    }

    /// <summary>
    /// Returns true when the directory is gone or was absent, false when some entry had to be kept;
    /// errorType then carries the reason.
    /// </summary>
    private bool TryToDeleteDirectoryRecursively(RenleniaPath dirPath, out SyncExceptionType errorType)
    {
        // Only meaningful when false is returned.
        errorType = SyncExceptionType.FileChanged;
        if (!Directory.Exists(dirPath.ToAbsolutePath())) return true;
        var notModified = true;
        foreach (var file in Directory.EnumerateFiles(dirPath.ToAbsolutePath()))
        {
            // Entries for which IsReparsePointWithTarget is true are skipped entirely: neither
            // deleted nor counted as kept.
            if (!NTFSUtils.IsReparsePointWithTarget(new DirectoryInfo(file)))
            {
                // The sandbox is resolved per entry from its absolute path, so the capability
                // check uses that entry's own sandbox.
                var sandbox = SandboxRegistry.Instance.GetSandboxByPath(file).Name;
                var path = RenleniaPath.FromAbsolutePath(sandbox, file);
                // Garbage entries are deleted; any other plain file is kept and marks the
                // directory as modified.
                if (!RenleniaPathHelper.IsGarbageFSObject(path))
                {
                    errorType = DetermineSyncExceptionType(sandbox, path);
                    Logger.Info($"`{path}`target!=null,жүҖеңЁзӣ®еҪ•`{dirPath}`жӢ’з»қиҷҡжӢҹзӣ®еҪ•зҡ„йҖ’еҪ’еҲ йҷӨ");
                    notModified = false;
                }
                else
                {
                    File.Delete(path.ToAbsolutePath());
                    Logger.Info("гҖҗиҷҡжӢҹзӣ®еҪ•гҖ‘еһғеңҫеҜ№иұЎжё…йҷӨдә†:" + path.ToAbsolutePath());
                }
            }
        }

        foreach (var directory in Directory.EnumerateDirectories(dirPath.ToAbsolutePath()))
        {
            if (!NTFSUtils.IsReparsePointWithTarget(new DirectoryInfo(directory)))
            {
                var sandbox = SandboxRegistry.Instance.GetSandboxByPath(directory).Name;
                var path = RenleniaPath.FromAbsolutePath(sandbox, directory);
                // Each recursive call first resets errorType to FileChanged, so the value finally
                // reported reflects the last entry examined, not the first kept one.
                if (!TryToDeleteDirectoryRecursively(path, out errorType))
                {
                    errorType = DetermineSyncExceptionType(sandbox, path);
                    Logger.Info($"{path}targetдёҚдёәз©әе»әз«ӢеңЁзӣ®еҪ•,и®ҫзЎ®дҝқе®үе…ЁеҸ–ж¶Ҳдёӯ");
                    notModified = false;
                }
            }
        }

        try
        {
            // Non-recursive delete; it succeeds only if the loops above removed everything inside.
            Directory.Delete(dirPath.ToAbsolutePath());
            Logger.Info("е·ІеҲ йҷӨ:" + dirPath.ToAbsolutePath());
        }
        catch (DirectoryNotFoundException)
        {
        }
        catch (IOException e)
        {
            Logger.Info("жҖҺд№ҲеҸҲжҠӣеҮәIOй”ҷиҜҜдәҶ,еҰҲзҡ„:" + dirPath.ToAbsolutePath(), e);
            switch (e)
            {
                // PathTooLongException derives from IOException and is matched here so the caller
                // can pick the long-path explanation; other IO errors are only logged and the
                // earlier result stands.
                case PathTooLongException:
                    errorType = SyncExceptionType.PathTooLong;
                    notModified = false;
                    break;
            }
        }

        return notModified;
    }

    /// <summary>
    /// First tries a plain delete, which works only on an empty directory; on failure falls back to
    /// the recursive cleanup, and as a last resort moves the directory into the conflicts folder.
    /// </summary>
    protected void DeleteOrRenameDirectory(RenleniaPath path)
    {
        if (Logger.IsDebugEnabled)
        {
            Logger.Debug($"strict delete directory:{path}");
        }

        try
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"delete directory:path={path}");
            }

            // A non-empty directory throws IOException here and takes the recursive path below.
            Directory.Delete(path.ToAbsolutePath());
            Logger.Info("Directory Deleted:" + path.ToAbsolutePath());
        }
        catch (DirectoryNotFoundException e)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("directory that was to be deleted is already not existed:" + path, e);
            }
        }
        catch (IOException e)
        {
            Logger.Info("д»ҺзӣҙеҪ•еӨұиҙҘ,еҰҲзҡ„,дёҡеҠЎжөҒзЁӢе·Із»Ҹи·‘еҠҝз«Ҝзӣ®еҪ•дҪ дёҚз»ҷжҲ‘еҲ дҪ иҝҳи·ҹжҲ‘жқҘйҳҙзҡ„,жҖҺд№ҲеҶ’жіЎдәҶеҗ§:", e);
            if (e is PathTooLongException)
            {
                if (!TryHandleDirectoryConflictsFromDownstream(path.ToAbsolutePath(), SyncExceptionType.PathTooLong))
                {
                    RenleniaInteractor.Operation.AsyncPauseSyncAndShowSyncExceptionDialog(path.ToAbsolutePath(),
                        SyncExceptionType.PathTooLong);
                    // Rethrows the original exception after the pause and dialog have been queued
                    // asynchronously.
                    throw;
                }
            }

            // Also reached after a successful long-path move; the directory is then gone and this
            // returns true at once.
            if (!TryToDeleteDirectoryRecursively(path, out var errorType))
            {
                if (!TryHandleDirectoryConflictsFromDownstream(path.ToAbsolutePath(), errorType))
                {
                    RenleniaInteractor.Operation.AsyncPauseSyncAndShowSyncExceptionDialog(path.ToAbsolutePath(),
                        errorType);
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Maps the exception type to the explanation written into the conflict README; unknown types
    /// get a fixed English sentence.
    /// </summary>
    private string GetConflictExplanation(SyncExceptionType type)
    {
        switch (type)
        {
            case SyncExceptionType.FileChanged:
                return CONFLICTS_MSG_CANT_DELETE;
            case SyncExceptionType.NoWriteAccess:
                return CONFLICTS_MSG_NO_WRITE_ACCESS;
            case SyncExceptionType.PathTooLong:
                return CONFLICTS_MSG_LONG_PATH;
            default:
                return "Looks like there are something different between your local and the cloud sides";
        }
    }

    private bool TryHandleDirectoryConflictsFromDownstream(string FilePathAbsolute, SyncExceptionType exceptionType)
    {
        // Returns false on any exception, including one raised after the move, when the directory
        // has already left its original place.
        var renleniaConflictsDir = Path.Combine(DirectoryUtils.PATH_USER_HOME_DIR, RENLENIA_CONFLICTS_DIR_NAME);
        try
        {
            if (!Directory.Exists(renleniaConflictsDir))
            {
                var info = Directory.CreateDirectory(renleniaConflictsDir);
            }

            // For a path such as C:\Sync\Docs this yields Docs, so the target is that name inside
            // the conflicts folder.
            var originalDir = Path.GetFileName(FilePathAbsolute);
            var folderPathAfterMove = Path.Combine(renleniaConflictsDir, originalDir);
            // If something already occupies that name, GetUniqueNewFolderPath supplies a different
            // one.
            if (IOUtils.Exists(folderPathAfterMove))
            {
                folderPathAfterMove =
                    DirectoryUtils.GetUniqueNewFolderPath(folderPathAfterMove); //featuring file renaming on collusion
            }

            Logger.Info("Downstream - handling conflicts in directory:" + FilePathAbsolute + ". Move dir to: " +
                        folderPathAfterMove);

            IOUtils.MoveDirectory(FilePathAbsolute, folderPathAfterMove);
            var ReadMePath = Path.Combine(folderPathAfterMove, RENLENIA_CONFLICTS_README_FILE_NAME);
            using (var file = new StreamWriter(ReadMePath))
            {
                var explanation = GetConflictExplanation(exceptionType);
                // The template receives the original absolute path and the explanation as format
                // arguments 0 and 1.
                var final = string.Format(RENLENIA_CONFLICTS_README_FILE_TEMPLATE, FilePathAbsolute, explanation);
                file.WriteLine(final);
            }

            RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Warning, FOUND_CONFLICT,
                CONFLICT_FOUND_AND_PROCESSED_AUTOMATICALLY, () =>
                {
                    // The callback passed to the notification opens the README in the file
                    // explorer.
                    ShellHelper.OpenFileInExplorer(ReadMePath, true);
                });
            return true;
        }
        catch (Exception e)
        {
            Logger.Info("Downstream - Can't move conflict local folder found to conflicts.Error:", e);
            return false;
        }
    }

    protected RenleniaPath? MoveFileToConflict(RenleniaPath path)
    {
        Logger.Info("GeneratingConflict:" + path);
        var filePath = path.ToAbsolutePath(); //file that we are trying to modify during downstream

        // A conflict on a missing file means the caller's state is inconsistent, so this throws
        // rather than returning null.
        if (!File.Exists(filePath))
        {
            throw new IOException(@"下行冲突发生在不存在的文件上. Path:" + path + @"本质依然是应用自身的错误");
        }

        var renleniaName = UserSession.GetUserPreferences().NickName;
        // The conflict name is derived from the original path, the content-conflict type and the
        // user's nickname.
        var conflictFilePath = path.ToConflictPath(
            RenleniaPathHelper.EConflictType.CONTENT_CONFLICT,
            renleniaName
        );

        // After the rename the original path is free.
        File.Move(filePath, conflictFilePath.ToAbsolutePath());

        RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Warning, FOUND_CONFLICT,
            BALLOON_CONFLICT_MSG, () =>
            {
                // The dialog is opened for the original path, not the conflict copy.
                RenleniaInteractor.Ui.WpfController.ShowSingleConflictFileDialog(filePath);
            });
        return conflictFilePath;
    }

    /// <summary>
    /// 实现下行文件或者文件夹的删除/重命名的逻辑,并且在有冲突的情况下保存下冲突
    /// </summary>
    /// <param name="oldObject">数据库中曾记录过的文件对象</param>
    /// <param name="path">此次下行需要被删除或重命名的下行路径</param>
    /// <returns>如果执行删除文件操作,且存在冲突,则返回冲突文件的位置</returns>
    protected RenleniaPath? TryToDeleteOrRenameDiskItem(RenleniaObject? oldObject, RenleniaPath path)
    {
        if (Logger.IsDebugEnabled)
        {
            Logger.Debug("Trying to delete or rename:" + path);
        }

        var filePath = path.ToAbsolutePath();
        // Both existence checks are taken once; the four combinations choose the branch below.
        var directoryExists = Directory.Exists(filePath);
        var fileExists = File.Exists(filePath);
        RenleniaPath? conflictPath = null;

        if (directoryExists && !fileExists) //目录
        {
            // Only a directory recorded as a directory is deleted; an unrecorded one, or one
            // recorded as a file, is moved into the conflicts folder whole.
            if (oldObject != null && oldObject.Dir)
            {
                DeleteOrRenameDirectory(path);
            }
            else
            {
                if (!TryHandleDirectoryConflictsFromDownstream(path.ToAbsolutePath(), SyncExceptionType.FileChanged))
                {
                    RenleniaInteractor.Operation.AsyncPauseSyncAndShowSyncExceptionDialog(path.ToAbsolutePath(),
                        SyncExceptionType.FileChanged);
                    throw new IOException("Down Stream Conflict occured on Directories!(Cannot find renlenia folder to solve)");
                }
            }
        }
        else if (fileExists && !directoryExists) //文件
        {
            if (oldObject != null && !oldObject.Dir)
            {
                // A recorded file goes through the content comparison in DeleteOrRenameFile.
                conflictPath = DeleteOrRenameFile(path, oldObject);
            }
            //占位符下行发生了冲突,删除占位符而不产生冲突
            else if (EvroTorPlaceholder.IsPlaceholder(filePath))
            {
                //如果本地的占位符和下行的文件名完全相同,则删除占位符为下行文件腾出空间
                IOUtils.DeleteFileQuietly(filePath);
                // The placeholder is removed without recording any conflict.
                return null;
            }
            else
            {
                //path在磁盘上存在时,只要其不是一个目录,则无条件生成冲突
                conflictPath = MoveFileToConflict(path);
            }
        }
        else if (!directoryExists && !fileExists)
        {
            //啥都没有,不允许出现这种情况
        }
        else
        {
            //磁盘上既有目录又有文件,绝对不允许出现的错误,这一定是程序自己的Bug
            if (directoryExists && fileExists)
            {
                // The inner check always holds here, since the other three combinations are
                // handled above.
                throw new IOException(@"Local FileSystem Objects is Inconsistent:it is both a dir and a file");
            }
        }

        // Non-null only when a file was moved to a conflict path; directory handling never yields
        // one.
        return conflictPath;
    }

    protected void NotifyPluginAfterExecution(DownstreamObjectCommand command)
    {
        // No context for the command's sandbox means there is no plugin to notify; a context may
        // also have no plugin.
        var sandboxContext = SandboxRegistry.Instance.GetSandboxContext(command.RenleniaPath.Sandbox);
        if (sandboxContext == null)
        {
            return;
        }

        sandboxContext.Plugin?.AfterDownstreamUpdate(command);
    }
}
