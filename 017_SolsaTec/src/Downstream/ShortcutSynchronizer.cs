/*
 * Replaces a sync shortcut file with a server-side copy of the object it points to, then deletes
 * the shortcut. ProcessFileChange checks that the command is a FileChange for a shortcut path,
 * then calls HandleUpstreamCreateSandboxShortcut. That method reads the shortcut, resolves its
 * sandbox and source object, checks read permission, derives a save path next to the shortcut, and
 * asks ApiEndpoints.CopyObject to copy the recorded version there. Each failed check logs and
 * returns without copying. The shortcut is removed after any normal return, including those early
 * skips.
 */
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Downstream
{
    /// <summary>
    /// Turns an uploaded sync shortcut into a copy of the file it points to.
    /// </summary>
    class ShortcutSynchronizer : SyncHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ShortcutSynchronizer));

        public void ProcessFileChange(UpstreamCommand command)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format(
                    StringPool.GetString(132069),
                    command.RenleniaPath));
            }
            // Both checks throw for a wrong command type or a non-shortcut path, so nothing is
            // read or removed in those cases.
            Preconditions.CheckArgument(command.Type == UpstreamCommandType.FileChange, StringPool.GetString(132126));
            Preconditions.CheckArgument(EvroTorShortcut.IsShortcut(command.RenleniaPath), StringPool.GetString(132169), command.RenleniaPath);

            var abso = command.RenleniaPath;
            HandleUpstreamCreateSandboxShortcut(abso);
            // This runs only if the handler returns normally. If the handler rethrows a
            // RequestException, the shortcut stays on disk.
            EvroTorShortcut.Remove(abso.ToAbsolutePath(), true);
        }

        /// <summary>
        /// Derives the copy's name by dropping the shortcut's own extension. For example,
        /// "C:\d\name.cpp foo.x" becomes base "C:\d\name.cpp foo" with extension ".cpp foo". The
        /// space splits this into ".cpp" and " foo", giving "C:\d\name foo.cpp".
        /// </summary>
        private string GetSaveFullPath(string shortcutFullPath, RenleniaPath sourcePath)
        {
            var folder = Path.GetDirectoryName(shortcutFullPath);
            var fileNameWithotuExt = folder + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(shortcutFullPath);
            var ext = Path.GetExtension(fileNameWithotuExt);
            // An extension without a space, such as ".cpp", is kept as is.
            if (!string.IsNullOrEmpty(ext))
            {
                var idx = ext.IndexOf(' ');
                if (idx != -1)
                {
                    var filenameWithoutExt = fileNameWithotuExt.Substring(0, fileNameWithotuExt.Length - ext.Length);
                    // name.cpp foo  => name foo.cpp
                    var trailing = ext.Substring(idx);
                    ext = ext.Substring(0, idx);
                    fileNameWithotuExt = filenameWithoutExt + trailing + ext;
                }
            }
            else
            {
                // If the remaining name has no extension, for example "C:\d\report" from
                // "C:\d\report.x", the source object's extension is appended.
                ext = sourcePath.GetExtension();
                fileNameWithotuExt += ext;
            }
            return fileNameWithotuExt;
        }

        private void HandleUpstreamCreateSandboxShortcut(RenleniaPath shortcutPath)
        {
            var absolutePath = shortcutPath.ToAbsolutePath();
            var shortcutInfo = EvroTorShortcut.Read(absolutePath);
            if (shortcutInfo == null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(StringPool.GetString(132218) + absolutePath);
                }
                return;
            }
            // The sandbox is resolved from the id stored inside the shortcut, not from the sandbox
            // of the shortcut's own path.
            var sandbox = SandboxRegistry.SandboxRegistry.Instance.GetSandbox(shortcutInfo.SandboxId.ID);
            if (sandbox == null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format(StringPool.GetString(132259), shortcutInfo.SandboxId.ID));
                }
                return;
            }
            var command = shortcutInfo.ToCommand(sandbox.Name);

            var sourcePath = command.RenleniaPath;
            var o = RenleniaObjectDAO.GetObject(sourcePath);
            if (o == null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format(StringPool.GetString(132328), sourcePath));
                }
                return;
            }
            // The read capability is checked against the source path within the shortcut's
            // sandbox. Without it, a warning is logged and no copy is made.
            if (!SandboxACL.HasReadCap(sandbox.GetPathCaps(sourcePath)))
            {
                logger.Warn(string.Format(StringPool.GetString(132383), sandbox.Name, shortcutPath));
                return;

            }
            var saveFullPath = GetSaveFullPath(absolutePath, sourcePath);
            // An existing file at the target name is never overwritten. The method returns and the
            // caller still deletes the shortcut.
            if (File.Exists(saveFullPath))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(saveFullPath + StringPool.GetString(132496));
                }
                return;
            }
            try
            {
                // The save path is built in the sandbox of the shortcut's own path, so it can
                // match sourcePath only when both resolve to the same location.
                var savePath = RenleniaPath.FromAbsolutePath(shortcutPath.Sandbox, saveFullPath);
                if (savePath.Equals(sourcePath))
                {
                    //If the shortcut is saved in the database, the file may be deleted when the database is reset, causing the 
                    //file to be downloaded repeatedly
                    logger.Info(StringPool.GetString(132581)
                            + string.Format(StringPool.GetString(132680), savePath, sourcePath, shortcutPath));
                    return;
                }
                // Parent folders are created first so the copy has a local directory to land in.
                ItemLocker.EnsureDirectoryExists(savePath, true);
                var result = ApiEndpoints.CopyObject(savePath,
                    sourcePath,
                    command.Version);
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format(StringPool.GetString(132781), sourcePath, shortcutPath));
                }
            }
            catch (RequestException e)
            {
                // Only this error code propagates to ProcessFileChange. Any other request failure
                // is logged as a warning and swallowed, so the shortcut is still removed.
                if (e.ErrorCode.Equals(StringPool.GetString(51651)))
                {
                    throw;
                }
                logger.Warn(StringPool.GetString(132826) + sourcePath + StringPool.GetString(74786) + shortcutPath, e);

            }
        }
    }
}
