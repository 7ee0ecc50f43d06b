/*
 * Undoes a move by moving the directory at the command's source path to its destination path. It
 * does nothing when the destination already exists as a file or directory, or when the source
 * directory is missing. A missing destination parent is created first, and failures there or in
 * the move are logged rather than thrown.
 */
using System;
using Pri.LongPath;
using SolsaTec.Context;
using SyvoNor.Utils;
namespace SolsaTec.Exe.Upstream
{
    public class UpstreamRevertMoveProcessor
    {
        private static readonly log4net.ILog logger = log4net.LogManager
            .GetLogger(typeof(UpstreamRevertMoveProcessor));

        public void Process(UpstreamCommand upstreamCmd)
        {
            // Only UpstreamRevertMoveCommand is accepted; any other command fails the check.
            Preconditions.CheckArgument(upstreamCmd is UpstreamRevertMoveCommand);
            var revertMoveCmd = (UpstreamRevertMoveCommand)upstreamCmd;
            var srcPath = revertMoveCmd.SrcPath;
            var destPath = revertMoveCmd.DestPath;

            var srcAbsolutePath = srcPath.ToAbsolutePath();
            var destAbsolutePath = destPath.ToAbsolutePath();

            if (File.Exists(destAbsolutePath) || Directory.Exists(destAbsolutePath))
            {
                // Nothing to do if the destination has been created back.
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(String.Format("Destination {0} exist, won't revert move from {1}", destPath,
                        srcPath));
                }
                return;
            }
            // Only a directory source is handled, so a file at the source path also ends here.
            if (!Directory.Exists(srcAbsolutePath))
            {
                // Nothing to move if the source doesn't exist.
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(String.Format("Source {1} doesn't exist, won't move to {0}", destPath,
                        srcPath));
                }
                return;
            }
            // This check runs only after both early exits, so a root destination still returns
            // quietly when either of them applies.
            Preconditions.CheckState(!destPath.IsRoot, "Root folder can't be moved");
            var destParentAbsolutePath = destPath.GetParent().ToAbsolutePath();
            if (!Directory.Exists(destParentAbsolutePath))
            {
                // We need to create the parent folder first when move.
                try
                {
                    // If the parent cannot be created, the move is abandoned and the failure is
                    // logged only at debug level.
                    Directory.CreateDirectory(destParentAbsolutePath);
                }
                catch (Exception e)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(
                            String.Format("Can not create destination parent directories for {0}, revert move from {1}",
                                destPath, srcPath), e);
                    }
                    return;
                }
            }
            try
            {
                // Any exception from the move is logged as a warning and not rethrown.
                IOUtils.MoveDirectory(srcAbsolutePath, destAbsolutePath);
                logger.Info(String.Format("Performed revert move from {0} to {1}", destPath, srcPath));
            }
            catch (Exception e)
            {
                logger.Warn(String.Format("Failed to performe revert move from {0} to {1}", destPath, srcPath), e);
            }
        }
    }
}
