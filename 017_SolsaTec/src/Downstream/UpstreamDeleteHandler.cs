/*
 * Removes a synced object from the remote side when an upstream delete command arrives, including
 * the objects beneath a directory and that directory's case variants. ProcessObjectCommand takes
 * one of two routes. For an unpopulated cloud directory, it walks the server listing depth first
 * through TryDeleteUnpopulatedDirectory and DeleteRemoteChildren. Otherwise, it walks the locally
 * stored sub-objects and deletes each one through DeleteObject. Each single-path removal goes
 * through DeleteRemotePath, which checks permissions, releases this machine's lock and tags the
 * write with an initiator taken from the sandbox's deletion event cache.
 */
using Polly;
using System.Collections.Generic;
using System.Linq;

namespace Downstream;

internal class UpstreamDeleteHandler : SyncHandler {
    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(typeof(UpstreamDeleteHandler));

    /// <summary>
    /// The method returns early without calling DeleteObject on the object in two cases: an
    /// unpopulated cloud directory, which is either deleted or requeued as a revert, and a local
    /// child that still exists on disk. Every other route ends with DeleteObject on the object
    /// itself.
    /// </summary>
    public void ProcessObjectCommand(SolsaTec.Context.UpstreamCommand
            command, SolsaTec.Common.RenleniaObject
            renleniaObject) {
        SolsaTec.Common.RenleniaPath path =
            renleniaObject.NsPath;
        SolsaTec.Common.NSSandbox sandbox =
            path.Sandbox;
        SolsaTec.Context.NSSandboxContext context =
            SandboxRegistry
                .SandboxRegistry.Instance.GetSandboxContext(
                    sandbox);
        if (Log.IsDebugEnabled) {
            Log.Debug(StringPool
                          .GetString(129489) +
                      path);
        }

        if (renleniaObject.Dir) {
            // This branch runs only when the cloud-file feature is on and the directory is
            // unpopulated, so its children come from the server listing rather than from the local
            // DAO records.
            if (SyvoNor.Utils.CloudFileUtils.IsCloudFileEnabled &&
                renleniaObject.Unpopulated) {
                // Short-circuit && means TryDeleteUnpopulatedDirectory runs only if the top path
                // passes the recursive-delete check. A false from either call leads to the revert
                // below, even if some children were already removed remotely.
                if (context.CanDeleteDirectoryRecursively(
                        path) &&
                    TryDeleteUnpopulatedDirectory(command,
                                                  renleniaObject,
                                                  context)) {
                    Log.Info(string.Format(
                        StringPool.GetString(
                            129560), path));
                    // No DeleteObject follows, because TryDeleteUnpopulatedDirectory has already
                    // removed the remote path and deleted the object's metadata.
                    return;
                } else {
                    // On refusal, a revert command for the command's path is queued with
                    // destination ExecutionQueueHead, and the object itself is left as it is.
                    var revertCommand =
                        new SolsaTec.Context.UpstreamRevertDeleteCommand(
                            command.RenleniaPath,
                            SolsaTec.Context.UpstreamCommandDestination
                                .ExecutionQueueHead);
                    Log.Info(string.Format(
                        StringPool.GetString(
                            129643), revertCommand));
                    context.UpstreamQ.Enqueue(
                        revertCommand);
                    return;
                }
            } else {
                // For populated or non-cloud directories, the children are the locally stored
                // records under the path, not the server listing.
                List<SolsaTec.Common.RenleniaObject> objList =
                    SolsaTec.DAO.RenleniaObjectDAO.GetSubRenleniaObjects(
                        path);
                if (objList.Any()) {
                    foreach (var child in objList) {
                        // For folder change commands, ProcessingPath follows the child being
                        // handled, so after the loop it holds the last child visited.
                        if (command is
                            SolsaTec.Context.UpstreamFolderChangeCommand
                            folderChangeCommand) {
                            folderChangeCommand.ProcessingPath =
                                child.NsPath;
                        }

                        // A child is removed remotely only if it no longer exists on the local
                        // disk. The first child still present stops the whole command with a
                        // warning, so the parent and its case variants are not deleted. For
                        // example, with children a (missing) then b (present), a is deleted, b is
                        // logged and the method returns.
                        if (!SyvoNor.Utils.IOUtils.Exists(
                                child.NsPath.ToAbsolutePath())) {
                            Log.Info(string.Format(StringPool
                                                       .GetString(
                                                           129744),
                                                   path,
                                                   child.NsPath) +
                                     StringPool
                                         .GetString(
                                             129898));
                            // DeleteObject also drops the child's metadata when its remote delete
                            // succeeds, and the loop continues whatever it returns.
                            DeleteObject(child);
                        } else {
                            Log.Warn(string.Format(StringPool
                                                       .GetString(
                                                           130178),
                                                   path,
                                                   child.NsPath));
                            return;
                        }
                    }
                }

                // Each case variant is turned into a path in the same sandbox and deleted as a
                // directory with its own version. A null list and an empty list both skip this
                // step.
                IList<SolsaTec.Common.DirCaseVariant> caseVariants =
                    renleniaObject.DirCaseVariants;
                if (caseVariants != null) {
                    if (caseVariants.Any()) {
                        foreach (var caseVariant in
                                 caseVariants) {
                            SolsaTec.Common.RenleniaPath variantPath =
                                caseVariant.ToRenleniaPath(
                                    sandbox);
                            DeleteRemotePath(context,
                                             variantPath,
                                             true,
                                             caseVariant
                                                 .Version);
                        }
                    }
                }
            }
        }

        // Files reach this line directly, and non-cloud directories reach it after their children
        // and variants. It deletes the object's own remote path and, on success, its metadata.
        DeleteObject(renleniaObject);
    }

    /// <summary>
    /// Deletes depth first: the directory's remote children, then the directory, then, for each
    /// case variant, its children followed by the variant itself. It returns false at the first
    /// refused step and leaves earlier deletions in place. The object's metadata is deleted only
    /// after every step succeeds.
    /// </summary>
    private bool TryDeleteUnpopulatedDirectory(SolsaTec.Context.UpstreamCommand
            command, SolsaTec.Common.RenleniaObject
            renleniaObject, SolsaTec.Context.NSSandboxContext
            context) {
        Log.Info(string.Format(
            StringPool.GetString(130322),
            renleniaObject.NsPath));
        if (!DeleteRemoteChildren(command,
                                  context,
                                  renleniaObject.NsPath)) {
            return false;
        }

        if (!DeleteRemotePath(context,
                              renleniaObject.NsPath,
                              true,
                              renleniaObject.Version)) {
            return false;
        }

        IList<SolsaTec.Common.DirCaseVariant> caseVariants =
            renleniaObject.DirCaseVariants;
        if (caseVariants != null) {
            if (caseVariants.Any()) {
                SolsaTec.Common.NSSandbox sandbox =
                    renleniaObject.NsPath.Sandbox;
                foreach (var caseVariant in caseVariants) {
                    SolsaTec.Common.RenleniaPath variantPath =
                        caseVariant.ToRenleniaPath(
                            sandbox);
                    if (!DeleteRemoteChildren(command,
                                              context,
                                              variantPath)) {
                        return false;
                    }

                    if (!DeleteRemotePath(context,
                                          variantPath,
                                          true,
                                          caseVariant
                                              .Version)) {
                        return false;
                    }
                }
            }
        }

        ApiEndpoints.DeleteMetaData(
            renleniaObject);
        return true;
    }

    /// <summary>
    /// Removes everything the server lists under path, each child before its parent. For example,
    /// if path holds directory B (containing file g) and file f, listed B then f, the order is g,
    /// B, f, and the caller removes path afterwards. It returns false at the first refusal, and
    /// exceptions from DeleteRemotePath propagate.
    /// </summary>
    private bool DeleteRemoteChildren(SolsaTec.Context.UpstreamCommand
            command, SolsaTec.Context.NSSandboxContext
            context, SolsaTec.Common.RenleniaPath
            path) {
        foreach (SolsaTec.Commands.DownstreamObjectCommand remoteChild
                 in
                 ListRemoteChildren(path)) {
            if (command is
                SolsaTec.Context.UpstreamFolderChangeCommand folderChangeCommand) {
                folderChangeCommand.ProcessingPath = remoteChild.RenleniaPath;
            }

            // A child the server reports as locked, with no lock record in this context, refuses
            // the whole deletion. The user gets a warning notification whose action opens the
            // command's path in Explorer. A lock that does have a record here passes, and
            // DeleteRemotePath handles it later.
            if (!(remoteChild.AuxInfo is null)) {
                if (remoteChild.AuxInfo.isLocked) {
                    if (context.GetLockInfo(
                            remoteChild.RenleniaPath) is null) {
                        Log.Info(string.Format(
                                     StringPool
                                         .GetString(
                                             130556),
                                     command
                                         .RenleniaPath));

                        SolsaTec.GUI.RenleniaInteractor.Ui.AsyncShowNotification(
                            System.Windows.Forms.ToolTipIcon.Warning,
                            StringResources.DELETE_OPERATION_FAILED,
                            StringResources.DELETE_FAILED_REASON_FILE_BEING_LOCKED,
                            () => SolsaTec.Helpers.ShellHelper.OpenFileInExplorer(
                                command.RenleniaPath.ToAbsolutePath(),
                                true),
                            false);

                        return false;
                    }
                }
            }

            // A subdirectory lets the loop continue only if both its children and then the
            // subdirectory itself were deleted. Either failure returns false.
            if (remoteChild.ObjectType == SolsaTec.Common.ObjectType.DIRECTORY) {
                if (DeleteRemoteChildren(command,
                                         context,
                                         remoteChild
                                             .RenleniaPath)) {
                    if (DeleteRemotePath(context,
                                         remoteChild
                                             .RenleniaPath,
                                         true,
                                         remoteChild
                                             .Version)) {
                        continue;
                    }
                }

                return false;
            } else if (!DeleteRemotePath(
                           context,
                           remoteChild.RenleniaPath,
                           false,
                           remoteChild.Version)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Blocks until the server listing succeeds. It retries indefinitely on RemoteException, with
    /// delays from a timer created per call, so backoff state is not shared between directories.
    /// Other exceptions are not caught and reach the caller.
    /// </summary>
    private List<SolsaTec.Commands.DownstreamObjectCommand> ListRemoteChildren(
        SolsaTec.Common.RenleniaPath path) {
        SolsaTec.Connection.ConnectionRetryTimer retryTimer =
            new SolsaTec.Connection.ConnectionRetryTimer();
        return Polly.Policy
                    .Handle<SolsaTec.Connection.RemoteException>()
                    .WaitAndRetryForever(attempt => retryTimer.GetNextBackoffDuration())
                    .Execute(() => ApiEndpoints.ListDirectory(path, null));
    }

    /// <summary>
    /// Uses the context of the object's own sandbox. It returns false without touching metadata
    /// when DeleteRemotePath refuses, and true once the metadata is deleted.
    /// </summary>
    private bool DeleteObject(SolsaTec.Common.RenleniaObject
            renleniaObject) {
        SolsaTec.Common.RenleniaPath path =
            renleniaObject.NsPath;
        SolsaTec.Context.NSSandboxContext context =
            SandboxRegistry.SandboxRegistry
                .Instance.GetSandboxContext(renleniaObject.NsPath.Sandbox);
        if (DeleteRemotePath(context,
                             path,
                             renleniaObject.Dir,
                             renleniaObject.Version)) {
            ApiEndpoints.DeleteMetaData(
                renleniaObject);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Performs one remote deletion. It returns false only for the two permission checks below; a
    /// lock held by another machine throws IOException, and failures from the API calls are not
    /// caught here.
    /// </summary>
    private bool DeleteRemotePath(SolsaTec.Context.NSSandboxContext
            context, SolsaTec.Common.RenleniaPath
            path, bool isDirectory, long
            version) {
        // Directories need recursive-delete permission and files need read-write capability in the
        // path's caps. A refusal is logged together with the current user's name.
        if (isDirectory) {
            if (!context.CanDeleteDirectoryRecursively(
                    path)) {
                Log.Warn(
                    string.Format(StringPool.GetString(
                                      130752), path) +
                    StringPool.GetString(130877) +
                    UserSession.GetCurrentUser().UserName);
                return false;
            }
        }

        if (!isDirectory) {
            if (!Renlenia.Common.SandboxACL.HasReadWriteCap(
                    context.GetPathCaps(
                        path))) {
                Log.Warn(
                    string.Format(StringPool.GetString(
                                      130998), path) +
                    StringPool.GetString(131136) +
                    UserSession.GetCurrentUser().UserName);
                return false;
            }
        }

        // A lock held by this machine is released on the server first, then locally with the order
        // stamp the server returned; the local unlock depends on that stamp. A lock held by
        // another machine aborts with IOException before anything is written.
        SolsaTec.DAO.LockInfo lockInfo =
            context.GetLockInfo(path);
        if (lockInfo != null) {
            if (!lockInfo.IsLockedByThisMachine()) {
                throw new System.IO.IOException(
                    StringPool.GetString(131201) +
                    lockInfo);
            }

            SolsaTec.Connection.ServerLockResult lockResult =
                ApiEndpoints.UpdateFileLock(
                    path,
                    false,
                    false);
            context.UpstreamUnlock(
                path,
                lockResult.OperationOrderStamp);
        }

        // The initiator stays empty when no deletion event is cached for the path, or when the
        // cached entry is null.
        string deletionInitiator = string.Empty;
        // A matching cached event is marked as handled upstream and supplies the initiator derived
        // from its process name. Its cache expiry is then reset to five minutes from now.
        if (context.DeletionEventCache
                .TryGet<Renlenia.Common.Models.ClickHouse.DeletionEvent>(
                    path.ToRenleniaPath(),
                    out var deletionEvent) &&
            deletionEvent != null) {
            deletionEvent.IsUpstreamHandled = true;
            deletionInitiator =
                SolsaTec.Context.ClickHouseContext.Instance.GenerateDeletionInitiator(
                    deletionEvent.ProcessName);
            var expiration = System.TimeSpan.FromMinutes(5.0);
            context.DeletionEventCache.ResetExpiration(
                path.ToRenleniaPath(),
                expiration);
        }

        // This is the remote write for the deletion, carrying the kind, version and initiator. The
        // method reports success once it returns.
        ApiEndpoints.WriteMetaData(
            path,
            isDirectory,
            version,
            deletionInitiator);
        Log.Info(
            string.Format(StringPool.GetString(131246),
                          StringPool.GetString(131369),
                          path));
        return true;
    }
}
