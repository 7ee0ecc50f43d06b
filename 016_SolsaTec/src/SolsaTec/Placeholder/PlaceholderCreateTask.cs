/*
 * Materializes a downstream object locally as a placeholder. A file object becomes a placeholder
 * file, written to a temp path and moved over the target. A directory object becomes a newly
 * created empty folder. The static Create rejects deleted commands, then builds a task that
 * captures the path, type and placeholder from the command and runs it once. Unmet preconditions
 * return false, while IO and access errors are logged and rethrown to the caller.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.IO;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using FileInfo = Pri.LongPath.FileInfo;

namespace SolsaTec.Placeholder
{
    public class PlaceholderCreateTask
    {
        private static readonly ILog TAG = LogManager.GetLogger(typeof(PlaceholderCreateTask));

        /// <summary>
        /// Deleted commands are rejected here and again by the constructor, so both entry points
        /// refuse them.
        /// </summary>
        public static bool Create(DownstreamObjectCommand cmd)
        {
            Preconditions.CheckState(
                !cmd.Deleted,
                "Placeholder can not be created for deleted object: {0}",
                cmd);
            return new PlaceholderCreateTask(cmd).CreatePlaceholder();
        }

        private readonly RenleniaPath path;
        private readonly ObjectType objType;

        /// <summary>
        /// Built from the command at construction; only the file branch writes it.
        /// </summary>
        private readonly EvroTorPlaceholder placeholder;

        public PlaceholderCreateTask(DownstreamObjectCommand cmd)
        {
            Preconditions.CheckArgument(
                !cmd.Deleted,
                "Creating new placeholder for deleted object is illegal!");
            path = cmd.RenleniaPath;
            objType = cmd.ObjectType;
            placeholder = new EvroTorPlaceholder(cmd);
        }

        private bool CreatePlaceholder()
        {
            var strPath = path.ToAbsolutePath();
            // Overlong paths are skipped with false rather than attempted.
            if (strPath.Length > RenleniaPath.MAX_LONG_PATH_LENGTH) // Path length limit
            {
                TAG.Warn("Path to create placeholder(" +
                         strPath + ") is longer than 32000 bytes, skip it!");
                return false;
            }
            switch (objType)
            {
                case ObjectType.FILE:
                    {
                        var parentDir = new FileInfo(strPath).Directory;
                        // The parent folder must already exist; this task never creates missing
                        // ancestors.
                        if ((parentDir == null) || (!parentDir.Exists))
                        {
                            return false;
                        }
                        // Writing first to a fresh temp name in the app temp folder means the
                        // target is touched only by the final move, so a failed write leaves any
                        // existing file as it was.
                        var tmpPlaceholderPath = Path.Combine(UserDataPathHelper.PATH_APP_TEMP, UserDataPathHelper.GetNewTempFileName());
                        var moved = false;
                        try
                        {
                            var success = placeholder.Write(tmpPlaceholderPath);
                            if (!success)
                            {
                                throw new IOException("Failed to create placeholder at: " + tmpPlaceholderPath);
                            }
                            // moved is set only after the move returns. The finally block
                            // therefore removes the temp file on every path where it was not moved
                            // into place, including exceptions other than the two caught below.
                            IOUtils.MoveFile(tmpPlaceholderPath, strPath, true);
                            moved = true;
                            return true;
                        }
                        catch (IOException ex)
                        {
                            TAG.Warn("Cuaght Exception while create placeholder at:" + strPath, ex);
                            // The rethrow hands the original exception to the caller after logging
                            // the target path.
                            throw;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            TAG.Warn("Cuaght Exception while create placeholder at:" + strPath, ex);
                            throw;
                        }
                        finally
                        {
                            if (!moved)
                            {
                                IOUtils.DeleteFileQuietly(tmpPlaceholderPath);
                            }
                        }
                    }
                case ObjectType.DIRECTORY:
                    {
                        var dir = new DirectoryInfo(strPath);
                        // An existing folder returns false, so nothing is changed when the
                        // directory is already there.
                        if (dir.Exists)
                        {
                            return false;
                        }
                        // Parent is null for a volume root, which cannot be created.
                        if (dir.Parent == null)
                        {
                            return false;
                        }
                        if (!dir.Parent.Exists)
                        {
                            return false;
                        }
                        try
                        {
                            dir.Create();
                            return true;
                        }
                        catch (IOException ex)
                        {
                            TAG.Warn("Can not create new folder: " + strPath, ex);
                            throw;
                        }
                    }
                // Any object type other than file or directory throws.
                default:
                    throw new ArgumentException(
                        string.Format("Illegal renleniaFile type: {0}", objType));
            }
        }
    }
}
