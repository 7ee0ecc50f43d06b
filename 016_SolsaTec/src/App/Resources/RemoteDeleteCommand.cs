/*
 * Deletes an object on the remote side after checking local state, permissions and locks. Execute
 * is the entry point. For a directory, it first walks the child records and deletes each child
 * whose local file is already gone, and it stops entirely at the first child still present
 * locally. Only then is the object itself passed to DeleteRemoteFile. That method checks
 * capabilities, releases this machine's own lock if there is one, and removes the object on the
 * server along with its record.
 */
using System.IO;

using log4net;

using SolsaTec.DAO;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Extensions;
using SolsaTec.Shared;
using SyvoNor.Utils;

namespace App.Resources
{
    class RemoteDeleteCommand
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RemoteDeleteCommand));

        public virtual void Execute(RenleniaObject nsObject)
        {
            RenleniaPath nsPath = nsObject.NsPath;
            if (log.IsDebugEnabled)
            {
                log.Debug("DoCommand :" + nsPath);
            }
            if (nsObject.Dir)
            {
                foreach (RenleniaObject entry in RenleniaObjectDAO.GetSubRenleniaObjects(nsPath))
                {
                    if (!IOUtils.Exists(entry.NsPath.ToAbsolutePath()))
                    {
                        log.Info(string.Concat(string.Format("Trying to delete {0}, but victim {1} does not exist, therefore not our problem any longer.", nsPath, entry.NsPath), " Error: {0}"));
                        DeleteRemoteFile(entry);
                        continue;
                    }
                    log.Warn(string.Format("Trying to delete {0}, but victim {1} exists locally, therefore our work in preconditions failed.", nsPath, entry.NsPath));
                    // A child still on disk aborts the whole command, so neither the remaining
                    // children nor the directory itself are deleted.
                    return;
                }
            }
            DeleteRemoteFile(nsObject);
        }

        private void DeleteRemoteFile(RenleniaObject nsObject)
        {
            RenleniaPath nsPath = nsObject.NsPath;
            NSSandboxContext ctx = SandboxRegistry.Instance.GetContext(nsPath.Sandbox);
            // A missing permission ends with a warning rather than an exception, so the remote
            // object stays and the caller returns normally.
            if (nsObject.Dir && !(ctx.CanDeleteDirectoryRecursively(nsPath)))
            {
                log.Warn(string.Format("DoOperation: Not enough permissions to delete directory on remote '{0}'.", nsPath) + " Skipping remote deletion to not resync everything down. Remote still exists. You can not read tree? " + SyncSession.GetInstance().ApiEndpoint);
                return;
            }
            if (!(nsObject.Dir) && !(SandboxACL.HasReadWriteCap(ctx.GetPathCaps(nsPath))))
            {
                log.Warn(string.Format("DoOperation: Not enough permissions for '{0}', i have don't have READWRITE.", nsPath) + " Skipping remote deletion to not resync file down. Remote still exists. You can not read perms? " + SyncSession.GetInstance().ApiEndpoint);
                return;
            }
            LockInfo lockInfo = ctx.GetLockInfo(nsPath);
            if (lockInfo != null)
            {
                // A lock held by another machine aborts with IOException. An own lock is released
                // on the server and then in the context, using the returned order stamp, before
                // the delete calls run.
                if (!(lockInfo.IsLockedByThisMachine()))
                {
                    throw new IOException("Cannot delete remote object due to lock present " + lockInfo);
                }
                SolsaTec.Connection.ServerLockResult entry = Downstream.ApiEndpoints.UpdateFileLock(nsPath, false, false);
                ctx.UpstreamUnlock(nsPath, entry.OperationOrderStamp);
            }
            AccountApi.DeleteObject(nsObject);
            AccountApi.NSObjectsDelete(nsObject);
        }
    }
}
