/*
 * Restores an item whose deletion is being reverted, but only when cloud files are enabled, the
 * object store still holds its record and nothing exists at its local path. It creates the parent
 * directory and then a directory or file placeholder from that record. File placeholders carry the
 * stored creation and modification times. Once the placeholder is made, it records an upstream
 * PermissionDenied sync error for the path.
 */
using log4net;
using Renlenia.Common.Exceptions;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Context;
using SolsaTec.Placeholder;
using SolsaTec.Placeholder.Creators;
using SyvoNor.Utils;
using Pri.LongPath;
using System;

namespace Downstream
{
    class RevertDeleteHandler : SyncHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RevertDeleteHandler));

        public void HandleUpstreamCommand(UpstreamCommand command)
        {
            var revertDeleteCommand = command as UpstreamRevertDeleteCommand;
            if (revertDeleteCommand == null)
            {
                // Only UpstreamRevertDeleteCommand is accepted, and any other command type is
                // fatal.
                throw new FatalException(string.Format(StringPool.GetString(136038), command));
            }

            if (!CloudFileUtils.IsCloudFileEnabled)
            {
                return;
            }

            RenleniaPath path = revertDeleteCommand.RenleniaPath;
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format(StringPool.GetString(136157), path));
            }

            RenleniaObject @object = RenleniaObjectDAO.GetObject(path);
            if (@object == null)
            {
                return;
            }

            // If something already exists on disk, there is nothing to restore, and no sync error
            // is recorded either.
            if (IOUtils.Exists(path.ToAbsolutePath()))
            {
                return;
            }

            // The parent directory must exist before a placeholder can be created inside it.
            EnsureParentDirectory(@object.NsPath);
            DownstreamObjectCommand downstreamCommand = RewriteToPlaceholderTask.GenerateDownstreamObjCmdFromNsObj(@object);
            // Objects recorded as unpopulated are recreated so that their content is fetched on
            // demand.
            downstreamCommand.PopulateOnDemand = @object.Unpopulated;
            if (@object.Dir)
            {
                bool f = CloudFilePlaceholderCreateTask.Create(downstreamCommand);
            }
            else
            {
                // Positive tick counts become UTC DateTime values, and zero or negative counts
                // become null. For example, CreateTime 0 gives a null creation time, while a
                // ModifiedTime of 638000000000000000 gives a UTC DateTime built from those ticks.
                DateTime? createTime = ((@object.CreateTime > 0) ? new DateTime?(new DateTime(@object.CreateTime, DateTimeKind.Utc)) : ((DateTime?)null));
                DateTime? modifiedTime = ((@object.ModifiedTime > 0) ? new DateTime?(new DateTime(@object.ModifiedTime, DateTimeKind.Utc)) : ((DateTime?)null));
                bool f = CloudFilePlaceholderCreateTask.Create(downstreamCommand, createTime, modifiedTime);
            }

            // This is reached only after the placeholder-creation branch, so every restored path
            // leaves a sync error entry.
            SyncErrorManager.Instance.RecordSyncError(path, SyncErrorReason.PermissionDenied, SyncErrorType.Upstream);
        }
    }
}
