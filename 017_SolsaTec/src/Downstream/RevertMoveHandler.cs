/*
 * Moves a directory from the command's source path to its destination path, but only when the
 * destination is free and the source is an existing directory. Both an occupied destination and a
 * missing source directory end with just a debug log. Failures while creating the destination's
 * parent or while moving are logged as warnings and not rethrown, so callers never see them.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Placeholder;
using SyvoNor.Utils;
using Pri.LongPath;
using System;

namespace Downstream
{
    class RevertMoveHandler : SyncHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RevertMoveHandler));

        public void HandleUpstreamCommand(UpstreamCommand command)
        {
            // Any command other than UpstreamRevertMoveCommand makes CheckArgument throw before
            // the cast below.
            Preconditions.CheckArgument(command is UpstreamRevertMoveCommand, StringPool.GetString(136254));
            UpstreamRevertMoveCommand upstreamRevertMoveCommand = (UpstreamRevertMoveCommand)command;
            RenleniaPath path = upstreamRevertMoveCommand.SrcPath;
            RenleniaPath destPath = upstreamRevertMoveCommand.DestPath;
            string srcAbsolutePath = path.ToAbsolutePath();
            var dstAbsolutePath = destPath.ToAbsolutePath();
            // A file or directory already at the destination blocks the move, so nothing is
            // overwritten.
            if (File.Exists(dstAbsolutePath) || Directory.Exists(dstAbsolutePath))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(StringPool.GetString(136295), destPath, path));
                }
            }
            else if (!Directory.Exists(srcAbsolutePath))
            {
                // This branch is also taken when the source is a plain file, so only directories
                // are moved by this handler.
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(StringPool.GetString(136431), destPath, path));
                }
            }
            else
            {
                // The root cannot be a move destination, and CheckState throws if it is.
                Preconditions.CheckState(!destPath.IsRoot, StringPool.GetString(136573));
                try
                {
                    EnsureParentDirectory(destPath);
                }
                catch (Exception ex)
                {
                    // If the parent cannot be created, the handler gives up before attempting the
                    // move.
                    Log.Warn(string.Format(StringPool.GetString(136616), destPath, path, destPath), ex);
                    return;
                }

                try
                {
                    IOUtils.MoveDirectory(srcAbsolutePath, dstAbsolutePath);
                    Log.Info(string.Format(StringPool.GetString(136800), destPath, path));
                }
                catch (Exception ex)
                {
                    // A failed move is only warned about, and the source directory stays where the
                    // move left it.
                    Log.Warn(string.Format(StringPool.GetString(136879), destPath, path), ex);
                }
            }
        }
    }
}
