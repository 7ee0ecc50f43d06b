using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using log4net;

namespace Downstream
{
    // <summary>
    // This command interceptor checks whether a non-root command is permitted
    // on its path. If it is not, the command is removed from the command queue,
    // and the returned DiscardContext tells whether the error is recorded as a
    // sync error.
    // </summary>
    internal class UpstreamCommandInterceptor : CommandInterceptor<ICommand>
    {
        /// <summary>
        /// Shared by all instances; used only for debug and info messages about rewritten, reverted
        /// or dropped commands.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UpstreamCommandInterceptor));

        /// <summary>
        /// Returns the command unchanged when its path needs no rewrite, otherwise a clone carrying
        /// the corrected path, so the caller must use the returned command rather than the
        /// argument.
        /// </summary>
        private UpstreamCommand ExamineUpstreamCommand(UpstreamCommand cmd)
        {
            // Shortcut paths skip the object lookup and go straight to ancestor mapping, because
            // their stored object path is not used as the rewrite target.
            RenleniaObject? revert = EvroTorShortcut.IsShortcut(cmd.RenleniaPath)
                                         ? null
                                         : RenleniaObjectDAO.GetObject(cmd.RenleniaPath);
            // The path of the command should be revert due to some move operation.
            if (revert != null)
            {
                // The comparison passes true as its second argument; a known object whose stored
                // path matches needs no clone.
                if (!revert.NsPath.Equals(cmd.RenleniaPath, true))
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(string.Format("Modifying upstream command path from {0} to {1}",
                            cmd.RenleniaPath, revert.NsPath));
                    }

                    return cmd.CloneWithNewPath(revert.NsPath);
                }

                return cmd;
            }

            // With no stored object for the exact path, an ancestor may still have moved, so the
            // path is rebuilt from its mapped ancestors.
            RenleniaPath newPath = RenleniaPathHelper.MapAncestorPath(cmd.RenleniaPath);
            if (!newPath.Equals(cmd.RenleniaPath, true))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Modifying upstream command path from {0} to {1}",
                        cmd.RenleniaPath, newPath));
                }

                return cmd.CloneWithNewPath(newPath);
            }

            return cmd;
        }

        public (ICommand? command, DiscardContext? ctx) Process(ICommand command)
        {
            /**
             * This interceptor, which is in the lowest layer, is
             * supposed to perform the work to make informed decision
             * about command permission status.
             *
             * Whitelist commands indicate that they don't require
             * parent permission to be executed.
             *
             * 1. ROOT GETATTR command is funny and special, and there is
             * no parent for the root command.
             * 2. UNBIND command means that you want to unbind a path, that is
             * disabling or enabling a path. If this requirement is not
             * satisfied, the sync error message "You don't have permission to ..."
             * will follow since those unbinding shortcuts are forbidden to be
             * uploaded.
             */

            if (!(command is UpstreamCommand) && !(command is DownstreamCommand))
            {
                return (command, null);
            }

            // A command whose sandbox is not registered is dropped without a discard context, so
            // it is never recorded as a sync error.
            NSSandboxContext? sandbox =
                SandboxRegistry.SandboxRegistry.Instance.FindNSSandboxContext(command.RenleniaPath.Sandbox);
            if (sandbox == null)
            {
                // A bind command is let through because it can run before its sandbox is
                // registered.
                if (command is DownstreamBindSandboxCommand)
                {
                    return (command, null);
                }

                return (null, null);
            }

            // The root has no parent to check permissions against, so it always passes.
            if (command.RenleniaPath.IsRoot)
            {
                return (command, null);
            }

            if (command is UpstreamCommand cmd)
            {
                // Unbind must pass even on unwritable paths; otherwise disabling a shortcut would
                // surface a permission-denied sync error.
                if (cmd.Type == UpstreamCommandType.Unbind)
                {
                    return (command, null);
                }

                // The rewrite happens before the revert and permission checks so they judge the
                // corrected path.
                cmd = ExamineUpstreamCommand(cmd);
                // Revert commands restore server state, so they run without a write-permission
                // check.
                if (cmd.Type == UpstreamCommandType.RevertMove)
                {
                    return (cmd, null);
                }

                if (cmd.Type == UpstreamCommandType.RevertDelete)
                {
                    return (cmd, null);
                }

                if (!SandboxACL.HasReadWriteCap(sandbox.GetPathCaps(cmd.RenleniaPath)))
                {
                    if (!EvroTorShortcut.IsShortcut(cmd.RenleniaPath))
                    {
                        // On a read-only path a change whose disk content matches the stored
                        // object came from a download, so it is let through rather than dropped.
                        RenleniaObject? n = RenleniaObjectDAO.GetObject(cmd.RenleniaPath);
                        // if the file exists and content is same with current file,
                        // we think it is a download operation (not upload operation actually)
                        if (n != null && !n.Dir && n.IsSameWithOnDiskFile()) {
                            return (cmd, null);
                        }

                        // if cloud files enabled, originate from rollback to anti missing updates,
                        // if not, likely it's externally removed.
                        if (n != null && CloudFileUtils.IsCloudFileEnabled && !IOUtils.Exists(cmd.RenleniaPath.ToAbsolutePath())) {
                            // With cloud files enabled, a known object missing from disk is
                            // restored at the queue head instead of having its deletion uploaded.
                            UpstreamRevertDeleteCommand rc =
                                new UpstreamRevertDeleteCommand(cmd.RenleniaPath,
                                    UpstreamCommandDestination.ExecutionQueueHead);
                            log.Info($"gonna enqueue revert: {rc} of: {cmd}");
                            return (rc, null);
                        }
                    }
                    

                    // A directory moved into this read-only path is moved back to its old location
                    // before the command is dropped.
                    UpstreamRevertMoveCommand? revert = GetUpstreamRevertMoveCommand(cmd);
                    if (revert != null)
                    {
                        log.Info($"gonna enqueue revert: {revert} of: {cmd}");
                        // A revert equal to the command would loop forever, so this is treated as
                        // a broken state.
                        Preconditions.CheckState(!revert.Equals(cmd),
                            $"Problematic {cmd}, {revert}");
                        sandbox.UpstreamQ.Enqueue(
                            revert.CloneWithNewDest(UpstreamCommandDestination.ExecutionQueueHead));
                    }

                    if (log.IsDebugEnabled)
                    {
                        log.Debug(
                            $"upstream command: {cmd.RenleniaPath} is not readable, drop it");
                    }

                    // Dropped upstream commands always report PermissionDenied; ShouldExclude and
                    // AddToSyncError are set only in the branches below.
                    DiscardContext dc =
                        new DiscardContext { SyncErrorReason = SyncErrorReason.PermissionDenied, IsUpstream = true };
                    // A file change on a read-only path is always excluded and reported; other
                    // types are reported only when no readable path lies beneath them.
                    if (cmd.Type == UpstreamCommandType.FileChange)
                    {
                        dc.ShouldExclude = true;
                        dc.AddToSyncError = true;
                    }
                    else
                    {
                        if (!sandbox.IsAncestorOfReadablePath(cmd.RenleniaPath, true))
                        {
                            dc.ShouldExclude = true;
                            dc.AddToSyncError = true;
                        }
                    }

                    return (null, dc);
                }

                return (cmd, null);
            }

            if (command is DownstreamCommand c)
            {
                // withdraw all downstream commands of a unreadable subtree
                if (!SandboxACL.HasReadCap(sandbox.GetPathCaps(c.RenleniaPath)))
                {
                    if (c is DownstreamObjectCommand objCmd &&
                        objCmd.ObjectType == ObjectType.RenleniaDir)
                    {
                        if (sandbox.IsAncestorOfReadablePath(c.RenleniaPath, true))
                        {
                            return (c, null);
                        }
                    }

                    // Population markers for such ancestor directories must pass as well, or
                    // readable descendants would never download.
                    if (c is DownstreamDirPopulatedCommand)
                    {
                        if (sandbox.IsAncestorOfReadablePath(c.RenleniaPath, true))
                        {
                            return (c, null);
                        }
                    }

                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("downstream command: {0} is not readable, discard it",
                            c.RenleniaPath);
                    }

                    // Dropped without a discard context, so unreadable downstream paths never
                    // become sync errors.
                    return (null, null);
                }

                return (c, null);
            }

            return (command, null);
        }

        // <summary>
        // If one dir and one file have the same fileRef, one of them must have been
        // removed or renamed.
        // </summary>
        private UpstreamRevertMoveCommand?GetUpstreamRevertMoveCommand(UpstreamCommand cmd)
        {
            RenleniaPath path = cmd.RenleniaPath;
            string absPath = path.ToAbsolutePath();
            // The NTFS file reference survives a rename, so a match with a stored directory means
            // that directory was moved here.
            if (NTFSUtils.TryGetFileReferenceNumber(absPath, out long fileRef))
            {
                RenleniaObject? n = RenleniaObjectDAO
                    .GetObjectByFileRefNum(path.Sandbox, fileRef);
                if (n != null && n.Dir)
                {
                    RenleniaPath f = n.NsPath;
                    string refAbsPath = f.ToAbsolutePath();
                    // it has same path, revert does not make sense, so return null.
                    if (absPath.Equals(refAbsPath))
                    {
                        return null;
                    }

                    // Uses the sandbox of the stored directory, so the write check on the
                    // destination and the delete check on the source are both made in that
                    // context.
                    NSSandboxContext sandbox = SandboxRegistry.SandboxRegistry.Instance.GetNSSandboxContext(f.Sandbox);
                    // if path is permitted to be modified, we do not need to revert.
                    if (!sandbox.CanReadWriteAllSubObjects(path))
                    {
                        // we can remove the source even if it is not empty, because as long
                        // as I have the permission to remove it,
                        // namely delete on dir is permitted by rights.
                        if (sandbox.CanDeleteDirectoryRecursively(f))
                        {
                            // Moves the directory back from the current path to its recorded
                            // location.
                            return new UpstreamRevertMoveCommand(f, path);
                        }
                    }
                }
            }

            return null;
        }
    }
}
