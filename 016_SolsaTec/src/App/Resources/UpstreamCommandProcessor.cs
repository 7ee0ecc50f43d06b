/*
 * Routes each upstream sync command for a sandbox to the right handler after checking that the
 * sandbox's local folder still exists. Process branches on command type and, for change commands,
 * on whether the local path is now a file, a directory or gone. HandleFile, HandleDirectory and
 * HandleMissing return true when the command is finished, which makes Process release a remote
 * lock held by this machine, and false when they have re-queued a copy on the delete queue. Lock
 * state is read from and written to each sandbox's NSSandboxContext, and remote locks are taken
 * through AccountApi when a local file is held open elsewhere.
 */
namespace App.Resources {
    using System;
    using System.IO;
    using log4net;
    using SolsaTec.Common;
    using SolsaTec.Context;
    using SolsaTec.DAO;
    using SolsaTec.Exe.Upstream;
    using SolsaTec.Extensions;
    using SolsaTec.Helpers;
    using SolsaTec.Shared;
    using SyvoNor.Utils;

    /// <summary>
    /// Holds one instance of each sub-processor for its whole lifetime, so every command goes
    /// through the same handler objects.
    /// </summary>
    internal class UpstreamCommandProcessor {
        private readonly UpstreamFileCommand m_localObjectCreateProcessor;
        private readonly UpstreamCommandHandler m_remoteObjectDeleteProcessor;
        private readonly RemoteDeleteCommand m_localObjectDeleteProcessor;
        private readonly FileUploadSyncer m_localObjectUpdateProcessor;
        private readonly UpstreamScanHandler m_upstreamScanProcessor;
        private readonly UpstreamUnbindHandler m_upstreamRemoveProcessor;
        private readonly ShortcutChangeHandler m_shortcutInboundProcessor;
        private readonly PlaceholderSyncHandler m_syncPlaceholderInboundProcessor;
        private readonly MirrorObjectHandler m_mirrorLocalChangeProcessor;
        /// <summary>
        /// Built inline rather than in the constructor; unlike the remove processor, it needs no
        /// coordinator.
        /// </summary>
        private readonly UpstreamRevertMoveProcessor m_upstreamRevertMoveProcessor = new UpstreamRevertMoveProcessor();

        private static readonly ILog logger = LogManager.GetLogger(typeof(UpstreamCommandProcessor));

        /// <summary>
        /// The coordinator is passed only to the unbind handler.
        /// </summary>
        public UpstreamCommandProcessor(WatchCoordinator coordinator) {
            m_localObjectCreateProcessor = new UpstreamFileCommand();
            m_remoteObjectDeleteProcessor = new UpstreamCommandHandler();
            m_localObjectDeleteProcessor = new RemoteDeleteCommand();
            m_localObjectUpdateProcessor = new FileUploadSyncer();
            m_upstreamScanProcessor = new UpstreamScanHandler();
            m_upstreamRemoveProcessor = new UpstreamUnbindHandler(coordinator);
            m_shortcutInboundProcessor = new ShortcutChangeHandler();
            m_syncPlaceholderInboundProcessor = new PlaceholderSyncHandler();
            m_mirrorLocalChangeProcessor = new MirrorObjectHandler();
        }

        /// <summary>
        /// Acquired is also returned when no lock was needed (null object or directory) or a lock
        /// record already existed; only a 503 or 423 reply from the server gives Conflict.
        /// </summary>
        private enum LockOutcome {
            Acquired = 0,
            Conflict = 1,
        }

        /// <summary>
        /// Returns true if the command already targets the delete queue. Otherwise it enqueues a
        /// clone aimed at the delete queue on the sandbox's UpstreamQ and returns false, so the
        /// caller stops and lets the clone do the work later.
        /// </summary>
        private bool EnsureOnDeleteQueue(UpstreamCommand command) {
            bool c = true;
            if (command.Destination != UpstreamCommandDestination.DeleteQueue) {
                c = false;
                UpstreamCommand e = command.CloneWithNewDest(UpstreamCommandDestination.DeleteQueue);
                SandboxRegistry.Instance.GetContext(command.RenleniaPath.Sandbox
                    ).UpstreamQ.Enqueue(e);
            }
            return c;
        }

        /// <summary>
        /// When the sandbox folder is gone, an unbind command is queued at the execution queue
        /// tail, and the IOException aborts the current command before any handler runs.
        /// </summary>
        private void CheckSandboxDirExists(RenleniaPath path) {
            NSSandbox sandbox = path.Sandbox;
            if (!Pri.LongPath.Directory.Exists(sandbox.LocalAbsPath)) {
                UpstreamUnbindCommand e =
                        new UpstreamUnbindCommand(sandbox,
                                UpstreamCommandDestination.ExecutionQueueTail);
                SyncSession.GetInstance().UpstreamQueue.Enqueue(e);
                throw new IOException(string.Format(
                    "Local sandbox dir {0} has been removed." +
                    "Will unbind the sandbox", sandbox));
            }
        }

        private void CheckSandbox(RenleniaPath path)
        {
            CheckSandboxDirExists(path);
        }

        /// <summary>
        /// Unbind skips the sandbox check, since it must still run after the sandbox folder has
        /// vanished. Every other type checks first, because CheckSandbox throws and so stops the
        /// command.
        /// </summary>
        public void Process(UpstreamCommand command)
        {
            if (logger.IsDebugEnabled) {
                logger.DebugFormat("Processing upstream command {0}", command);
            }
            switch (command.Type) {
            case UpstreamCommandType.Unbind:
                m_upstreamRemoveProcessor.Unbind(command);
                break;
            case UpstreamCommandType.Scan:
                CheckSandbox(command.RenleniaPath);
                m_upstreamScanProcessor.ProcessScan(command);
                break;
            case UpstreamCommandType.RevertMove:
                CheckSandbox(command.RenleniaPath);
                m_upstreamRevertMoveProcessor.Process(command);
                break;
            default:
                CheckSandbox(command.RenleniaPath);
                // The path is tested as file, then directory, then missing. A true result means
                // the command is done, so ReleaseRemoteLock runs; false means it was re-queued and
                // the lock is kept.
                string absPath = command.RenleniaPath.ToAbsolutePath();
                bool e;
                if (Pri.LongPath.File.Exists(absPath)) {
                    e = HandleFile(command);
                } else if (Pri.LongPath.Directory.Exists(absPath)) {
                    e = HandleDirectory(command);
                } else {
                    e = HandleMissing(command);
                }
                if (e) {
                    ReleaseRemoteLock(command.RenleniaPath);
                }
                break;
            }
        }

        /// <summary>
        /// Only FolderChange commands are handled for an existing directory; any other type returns
        /// false and leaves the lock in place.
        /// </summary>
        private bool HandleDirectory(UpstreamCommand command)
        {
            if (command.Type != UpstreamCommandType.FolderChange) {
                return false;
            }
            CheckReadWriteCap(command);

            RenleniaObject obj = RenleniaObjectDAO.GetObject(command.RenleniaPath);

            // With no database record the command goes straight to m_remoteObjectDeleteProcessor.
            // A record that says file while disk shows a directory first has its local object run
            // through m_localObjectDeleteProcessor, then the command.
            if (obj == null) {
                m_remoteObjectDeleteProcessor.Execute(command);
            } else {
                if (obj.Dir) {
                    if (logger.IsDebugEnabled) {
                        logger.Debug("Skip handling local folder change event for folder " +
                            command.RenleniaPath + ", because it is not deleted, but a directory.");
                    }
                } else {
                    m_localObjectDeleteProcessor.Execute(obj);
                    m_remoteObjectDeleteProcessor.Execute(command);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the capabilities for this exact path from the sandbox context and throws
        /// InvalidOperationException if they lack read/write, ending the command before any change
        /// is made.
        /// </summary>
        private void CheckReadWriteCap(UpstreamCommand command)
        {
            RenleniaPath path = command.RenleniaPath;
            if (!(SandboxACL.HasReadWriteCap(
                SandboxRegistry.Instance.FindContext(path.Sandbox).GetPathCaps(path)
                    ))) {
                throw new System.InvalidOperationException(string.Format(
                    "Receive {0} while the sandbox has not r/w cap", command));
            }
        }

        /// <summary>
        /// Queues a delete-queue change command for every recorded object under the path, a folder
        /// command for directories and a file command otherwise; an empty list queues nothing.
        /// </summary>
        private void EnqueueSubObjectDeletes(UpstreamCommand command)
        {
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(
                command.RenleniaPath.Sandbox);
            System.Collections.Generic.List<RenleniaObject> renleniaObjects =
                    RenleniaObjectDAO.GetSubRenleniaObjects(command.RenleniaPath);
            if (renleniaObjects.Count <= 0) {
                return;
            }
            // Sorts in descending NsPath order by calling b.CompareTo(a). If the path comparison
            // puts a prefix before its extensions, "x/y/z" is queued ahead of "x/y", so children
            // come before their parent.
            renleniaObjects.Sort(delegate(RenleniaObject a, RenleniaObject b) {
                return b.NsPath.CompareTo(a.NsPath);
            });
            foreach (RenleniaObject renleniaObject in renleniaObjects) {
                RenleniaObject subObject = renleniaObject;
                if (subObject.Dir) {
                    UpstreamFolderChangeCommand c = new UpstreamFolderChangeCommand(subObject
                        .NsPath,
                        UpstreamCommandDestination.DeleteQueue);
                    context.UpstreamQ.Enqueue(c);
                } else {
                    UpstreamFileChangeCommand c = new UpstreamFileChangeCommand(subObject.NsPath
                        ,
                        UpstreamCommandDestination.DeleteQueue);
                    context.UpstreamQ.Enqueue(c);
                }
            }
        }

        /// <summary>
        /// A path that is neither on disk nor in the database needs no work, so true is returned
        /// and the lock release in Process still runs.
        /// </summary>
        private bool HandleMissing(UpstreamCommand command)
        {
            RenleniaObject obj = RenleniaObjectDAO.GetObject(command.RenleniaPath);
            if (obj == null) {
                return true;
            }
            CheckReadWriteCap(command);
            if (command.Type == UpstreamCommandType.FolderChange) {
                if (obj.Dir) {
                    // On the first pass the sub-objects are queued before the folder's own copy is
                    // re-queued, so they are already in line ahead of it. The folder object is
                    // deleted only when the command comes back on the delete queue.
                    if (command.Destination
                                != UpstreamCommandDestination.DeleteQueue) {
                        EnqueueSubObjectDeletes(command);
                        EnsureOnDeleteQueue(command);
                        return false;
                    } else {
                        m_localObjectDeleteProcessor.Execute(obj);
                    }
                }
            } else if (command.Type == UpstreamCommandType.FileChange
                        && !obj.Dir) {
                if (EnsureOnDeleteQueue(command)) {
                    m_localObjectDeleteProcessor.Execute(obj);
                } else {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles a path that exists as a file: an unchanged recorded file only gets lock
        /// handling, placeholders and shortcuts go to their own handlers, and other files are
        /// copied to a snapshot and passed on as a create or update. The snapshot and the stream
        /// are cleaned up in the finally block whatever the outcome.
        /// </summary>
        private bool HandleFile(UpstreamCommand command)
        {
            string localAbsPath = command.RenleniaPath.ToAbsolutePath();
            FileStream fileStream = null;
            string filePath = null;
            try {
                // The fingerprint is taken before the type check, so it is computed even when the
                // command is not a FileChange and false is returned.
                FileFingerprint fingerprint = new FileFingerprint(localAbsPath);

                if (command.Type != UpstreamCommandType.FileChange) {
                    return false;
                }
                RenleniaObject obj = RenleniaObjectDAO.GetObject(command.RenleniaPath);
                if (obj != null) {
                    if (obj.IsSameWithOnDiskFile()) {
                        if (MirrorHelper.IsPathInMirror(localAbsPath)) {
                            m_mirrorLocalChangeProcessor.Handle(command, obj);
                        } else if (logger.IsDebugEnabled) {
                            logger.Debug("Skip handling local file change event for file " +
                                command.RenleniaPath + ", because it hasn't changed.");
                        }
                        Pri.LongPath.FileInfo fileInfo = new Pri.LongPath.FileInfo(obj.NsPath.ToAbsolutePath());
                        // Throwing here makes Process skip ReleaseRemoteLock. If the file is in
                        // use and this client gets the remote lock, or this machine already holds
                        // it, the command fails. Once the file is closed, a later run returns true
                        // and Process releases this machine's lock.
                        if (CanAcquireRemoteLock(obj.NsPath)) {
                            if (IOUtils.IsFileInUse(fileInfo)) {
                                if (TryAcquireRemoteLock(obj) != LockOutcome.Conflict) {
                                    throw new IOException("Local file " +
                                            "still locked though remote lock acquired");
                                }
                            }
                        } else if (IsLockedByThisMachine(obj.NsPath)) {
                            if (IOUtils.IsFileInUse(fileInfo)) {
                                throw new IOException("Wait for release of the lock");
                            }
                        }
                        return true;
                    }
                }

                // Everything below is for new or changed files: cap and lock checks come first,
                // and CheckNotLockedByOthers throws if another machine holds the lock.
                CheckReadWriteCap(command);
                CheckNotLockedByOthers(command.RenleniaPath);
                if (EvroTorPlaceholder.IsPlaceholder(localAbsPath)) {
                    m_syncPlaceholderInboundProcessor.HandleUpstreamCommand(command);
                    return true;
                } else if (EvroTorShortcut.IsShortcut(localAbsPath)) {
                    m_shortcutInboundProcessor.Handle(command);
                    return true;
                }

                try {
                    // FileShare.None fails if any other process has the file open. That
                    // IOException is used as the signal to try for a remote lock, and only a
                    // Conflict turns it into a finished command.
                    fileStream = Pri.LongPath.File.Open(localAbsPath, FileMode.Open, FileAccess.Read,
                            FileShare.None);
                } catch (IOException e) {
                    if (logger.IsDebugEnabled) {
                        logger.Debug("Failed to open file" +
                            command.RenleniaPath, e);
                    }
                    if (TryAcquireRemoteLock(obj) == LockOutcome.Conflict) {
                        return true;
                    } else {
                        throw;
                    }
                }

                if (obj == null) {
                    // The content is copied to a snapshot, and the original stream is closed
                    // before the snapshot is read, so the user's file is not held open during the
                    // upload. Handlers receive the snapshot stream, its path and the fingerprint
                    // taken at the start.
                    filePath = fileStream.SnapshotFile();
                    fileStream.Close();
                    using (FileStream snapshot = Pri.LongPath.File.OpenRead(filePath)) {
                        m_localObjectCreateProcessor.Execute(command, snapshot, filePath, fingerprint);
                        return true;
                    }
                } else {
                    filePath = fileStream.SnapshotFile();
                    fileStream.Close();
                    using (FileStream snapshot = Pri.LongPath.File.OpenRead(filePath)) {
                        // A recorded directory now replaced by a file is deleted and then
                        // recreated as a file, but only on the delete-queue pass; the first pass
                        // re-queues and returns false.
                        if (obj.Dir) {
                            if (EnsureOnDeleteQueue(command)) {
                                m_localObjectDeleteProcessor.Execute(obj);
                                m_localObjectCreateProcessor.Execute(command, snapshot, filePath, fingerprint);
                            } else {
                                return false;
                            }
                        } else {
                            m_localObjectUpdateProcessor.SyncFile(snapshot, filePath, fingerprint, obj);
                        }
                    }
                    return true;
                }
            } finally {
                // filePath is null unless a snapshot was made. The stream may already be closed
                // here, since it is closed right after the snapshot is taken.
                IOUtils.DeleteFileQuietly(filePath);
                if (fileStream != null) {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Returns false whenever any lock record exists, whichever machine owns it; otherwise the
        /// path's read/write cap decides.
        /// </summary>
        private bool CanAcquireRemoteLock(RenleniaPath NsPath)
        {
            NSSandboxContext sandboxContext = SandboxRegistry.Instance
                .GetContext(NsPath.Sandbox);
            if (sandboxContext.GetLockInfo(NsPath) != null) {
                return false;
            } else {
                return SandboxACL.HasReadWriteCap(
                    sandboxContext.GetPathCaps(NsPath));
            }
        }

        private bool IsLockedByThisMachine(RenleniaPath NsPath)
        {
            LockInfo lockInfo = SandboxRegistry.Instance.GetContext(NsPath.Sandbox)
                    .GetLockInfo(NsPath);
            return lockInfo != null && lockInfo.IsLockedByThisMachine();
        }

        /// <summary>
        /// A lock held by this machine, or no lock at all, lets the command go on.
        /// </summary>
        private void CheckNotLockedByOthers(RenleniaPath path)
        {
            LockInfo lockInfo = SandboxRegistry.Instance.GetContext(path.Sandbox
                )
                .GetLockInfo(path);
            if (lockInfo != null) {
                if (!lockInfo.IsLockedByThisMachine()) {
                    throw new IOException("Unable to proceed. The path has" +
                            " been occupied by other process. Lock info: "
                            + lockInfo);
                }
            }
        }

        /// <summary>
        /// Acts only on a lock that this machine holds on a path that still has read/write cap. It
        /// calls TryAcquireLock with false as the second argument, where TryAcquireRemoteLock
        /// passes true, and hands the returned OpOrderStamp to UpstreamUnlock.
        /// </summary>
        private void ReleaseRemoteLock(RenleniaPath path)
        {
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(path
                .Sandbox);
            LockInfo lockInfo = context.GetLockInfo(path);
            if (lockInfo == null) {
                return;
            }
            if (!lockInfo.IsLockedByThisMachine()) {
                return;
            }
            if (SandboxACL.HasReadWriteCap(context.GetPathCaps(path))) {
                OperationStamp stamp = AccountApi.TryAcquireLock(path, false, false);
                context.UpstreamUnlock(path, stamp.OpOrderStamp);
            }
        }

        /// <summary>
        /// An existing lock record in the context is treated as Acquired without a server call.
        /// </summary>
        private LockOutcome TryAcquireRemoteLock(RenleniaObject obj)
        {
            if (obj == null || obj.Dir) {
                return LockOutcome.Acquired;
            }
            RenleniaPath path = obj.NsPath;
            NSSandboxContext context = SandboxRegistry.Instance.GetContext(
                path.Sandbox);
            if (context.GetLockInfo(path) != null) {
                if (logger.IsDebugEnabled) {
                    logger.Debug(string.Format("Another client has" +
                        " successfully acquired lock for file {0}", path));
                }
                return LockOutcome.Acquired;
            }
            try {
                OperationStamp stamp = AccountApi.TryAcquireLock(path, true, false);
                SyncSession session = SyncSession.GetInstance();
                // The local record stores the session endpoint, pending setting, device name, the
                // server's OpOrderStamp and the current UTC time converted to Unix epoch seconds.
                LockInfo lockInfo = new LockInfo(session.ApiEndpoint, session.PendingSetting,
                        DateTimeUtils.UtcTicksToUnixEpochSeconds(DateTime.UtcNow.Ticks),
                        session.DeviceName
                    , stamp.OpOrderStamp);
                context.Lock(obj.NsPath, lockInfo);
            } catch (SolsaTec.Connection.RequestException e) {
                // Error codes are compared as strings. A 503 or 423 reply means another client
                // holds the lock, a 409 is raised as a FatalException, and any other request error
                // is rethrown unchanged.
                if (e.ErrorCode.Equals("503") || e.ErrorCode.Equals("423")) {
                    logger.Info(string.Format("Another client has" +
                        " successfully acquired lock for file {0}", path));
                        return LockOutcome.Conflict;
                } else if (e.ErrorCode.Equals("409")) {
                    throw new SolsaTec.Shared.Exceptions.FatalException("Invalid txn " +
                            "from client. Abort");
                } else {
                    throw;
                }
            }
            if (logger.IsDebugEnabled) {
                logger.Debug(string.Format("Remotelock acquired for file {0}",
                    path));
            }
            return LockOutcome.Acquired;
        }
    }
}
