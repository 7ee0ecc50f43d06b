/*
 * Moves a directory from a command's source path to its destination path to undo an earlier move.
 * It quits without moving in three cases: something already exists at the destination, the source
 * is not an existing directory, or the destination's parent cannot be created. Each of these is
 * logged only at debug level. An error from the move itself is logged as a warning and not
 * rethrown.
 */
using log4net;
using Renlenia.Common;
using SyvoNor.Utils;
using SolsaTec.Context;
using System;
using Pri.LongPath;
using Directory = Pri.LongPath.Directory;

namespace SolsaTec.Exe.Upstream
{
    public class UpstreamRevertMoveProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (UpstreamRevertMoveProcessor));

    
        public void Process(UpstreamCommand upstreamCmd)
        {
            // The cast below depends on this check; any other command type fails here.
            Preconditions.CheckArgument(upstreamCmd is UpstreamRevertMoveCommand,
                "should be UpstreamRevertMoveCommand");

            var revertMoveCmd = (UpstreamRevertMoveCommand) upstreamCmd;

            var src = revertMoveCmd.SrcPath;
            var dest = revertMoveCmd.DestPath;
            var srcAbsPath = src.ToAbsolutePath();
            var destAbsPath = dest.ToAbsolutePath();

            // Both files and directories are checked, so an existing entry at dest is left in
            // place.
            if (File.Exists(destAbsPath) || Directory.Exists(destAbsPath))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Something already exists at dest:{0}, did source:{1} change?", dest, src));
                }
                return;
            }

            // A file at src also ends processing here, because only a directory can be moved.
            if (!Directory.Exists(srcAbsPath))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Source doesn't exist, did dest:{0} or source:{1} change?", dest, src));
                }
                return;
            }

            // GetParent is used next, so dest must not be the root.
            Preconditions.CheckState(!dest.IsRoot, "dest is root??");

            var parentAbsPath = dest.GetParent().ToAbsolutePath();
            // The parent is created first so the move has an existing directory to land in.
            if (!Directory.Exists(parentAbsPath))
            {
                try
                {
                    Directory.CreateDirectory(parentAbsPath);
                }
                catch (Exception e)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Can't create dest parent dir dest:{0}, did source:{1} change?", dest, src), e);
                    }
                    return;
                }
            }

            try
            {
                IOUtils.MoveDirectory(srcAbsPath, destAbsPath);
                Logger.Info(string.Format("Successfully revert move from dest:{0} to src:{1}", dest, src));
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Failed to revert previous move on steady state, dest:{0}, src:{1}", dest, src), ex);
            }
        }
    }
}
