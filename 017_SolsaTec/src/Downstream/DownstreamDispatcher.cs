/*
 * Routes each downstream command, by its runtime type, to one of eight processors built once in
 * the constructor; the scan, unbind and bind processors share the coordinator, and the object-case
 * processor wraps the same writer used for ordinary updates. Scan and object commands first
 * require the sandbox root folder to exist locally. An object command loads its stored record,
 * temporarily clears the file's read-only flag, and then goes to one of four handlers: the
 * differing-path handler, the same-or-older-version handler, the delete handler or the writer.
 * Afterwards the lock state carried in the command's aux info is applied, and read-only is
 * restored whenever that step does not take over.
 */
using System;
using System.Collections.Generic;
using log4net;
using Renlenia.Common;
using SyvoNor.Utils;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exceptions;
using SolsaTec.Exe.Downstream;
using Pri.LongPath;

namespace Downstream
{
    internal class DownstreamDispatcher
    {
        /// <summary>
        /// Sets or clears the read-only attribute; true when it was changed, so the caller
        /// restores it afterwards (IOUtils.SetFileReadonly reports nothing).
        /// </summary>
        private static bool ChangeReadonly(string path, bool readOnly)
        {
            var info = new System.IO.FileInfo(path);
            if (!info.Exists || info.IsReadOnly == readOnly)
            {
                return false;
            }
            info.IsReadOnly = readOnly;
            return true;
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(DownstreamDispatcher));

        private readonly DownstreamObjectHandler objectDeleteProcessor;

        /// <summary>
        /// Handles non-deleted object commands directly, and is also wrapped by
        /// processorForDifferentCases, so both paths write through the same instance.
        /// </summary>
        private readonly App.Resources.DownstreamWriter processorForNone;

        /// <summary>
        /// Receives object commands whose stored record sits at a different path form, and is
        /// shared with dirPopulatedProcessor.
        /// </summary>
        private readonly ObjectDownstreamProcessor processorForDifferentCases;

        private readonly DownstreamScanProcessor scanCommandProcessor;

        private readonly DownstreamUnbindProcessor unbindProcessor;

        private readonly SandboxBindProcessor bindProcessor;

        private readonly DownstreamUpdateAclProcessor updateAclCommandProcessor;

        private readonly DownstreamDirPopulator dirPopulatedProcessor;

        /// <summary>
        /// Construction order matters: the writer must exist before the object-case processor that
        /// wraps it, and that processor must exist before the dir populator that takes it.
        /// </summary>
        public DownstreamDispatcher(JournalWatchCoordinator coordinator)
        {
            objectDeleteProcessor = new DownstreamObjectHandler();
            processorForNone = new App.Resources.DownstreamWriter();
            processorForDifferentCases = new ObjectDownstreamProcessor(processorForNone);
            scanCommandProcessor = new DownstreamScanProcessor(coordinator);
            unbindProcessor = new DownstreamUnbindProcessor(coordinator);
            bindProcessor = new SandboxBindProcessor(coordinator);
            updateAclCommandProcessor = new DownstreamUpdateAclProcessor();
            dirPopulatedProcessor = new DownstreamDirPopulator(processorForDifferentCases);
        }

        /// <summary>
        /// When the sandbox root folder is missing, an unbind is queued at the tail of the current
        /// session's upstream root queue before the exception is thrown. The exception then aborts
        /// dispatch, and the queued unbind is what detaches the sandbox.
        /// </summary>
        private void CheckDstSandboxRootExistsSync(RenleniaPath renleniaPath)
        {
            NSSandbox sandbox = renleniaPath.Sandbox;

            if (!Directory.Exists(sandbox.LocalAbsPath))
            {
                UpstreamUnbindCommand unbindCommand = new UpstreamUnbindCommand(
                    sandbox,
                    UpstreamCommandDestination.ExecutionQueueTail,
                    false);
                UserSession.GetCurrent().UpstreamRootQueue.Enqueue(unbindCommand);
                throw new SandboxRootNotFoundException(renleniaPath, sandbox.LocalAbsPath + StringPool.GetString(147213));
            }
        }

        public void Dispatch(DownstreamCommand downstreamCommand)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(
                    "DirectoryModificationProcessor.Process(): process downstream command: " +
                    downstreamCommand);
            }

            RenleniaPath renleniaPath = downstreamCommand.RenleniaPath;

            // Type patterns are tried from top to bottom, and the general object command case
            // comes last. Any command type that matches no case is fatal.
            switch (downstreamCommand)
            {
                case DownstreamScanCommand scanCommand:
                    CheckDstSandboxRootExistsSync(renleniaPath);
                    scanCommandProcessor.HandleScan(scanCommand);
                    break;
                case DownstreamUnbindSandboxCommand unbindCommand:
                    unbindProcessor.HandleUnbind(unbindCommand);
                    break;
                case DownstreamBindSandboxCommand bindSandboxCommand:
                    bindProcessor.BindSandbox(bindSandboxCommand);
                    break;
                case DownstreamUpdateAclCommand dirAclChange:
                    updateAclCommandProcessor.Process(dirAclChange);
                    break;
                case DownstreamDirPopulatedCommand populatedCommand:
                    dirPopulatedProcessor.PopulateDirectory(populatedCommand);
                    break;
                case DownstreamObjectCommand nsObjectCommand:
                    CheckDstSandboxRootExistsSync(renleniaPath);
                    // A null result means there is no stored record for this path; every branch
                    // below handles that case.
                    RenleniaObject currentObject = RenleniaObjectDAO.GetObject(renleniaPath);
                    // objectLocked becomes true only in the differing-path branch, fileReadonlySet
                    // records that read-only was cleared here and must be put back, and
                    // noException turns false only when an exception escapes the try block.
                    bool objectLocked = false;
                    bool fileReadonlySet = false;
                    bool noException = true;

                    try
                    {
                        // Only stored file records are touched; read-only is cleared so that a
                        // later write, delete or move can reach the file.
                        if (currentObject != null && !currentObject.Dir)
                        {
                            fileReadonlySet = ChangeReadonly(renleniaPath.ToAbsolutePath(), false);
                        }

                        // If the stored record's path differs from the command's path, the
                        // differing-path processor takes over. The return still runs the finally
                        // block, so lock handling happens there with objectLocked set.
                        if (currentObject != null && !currentObject.NsPath.ToRenleniaPath().Equals(renleniaPath.ToRenleniaPath()))
                        {
                            objectLocked = true;
                            processorForDifferentCases.Process(nsObjectCommand, currentObject);
                            return;
                        }

                        if (currentObject != null)
                        {
                            // Commands that are not newer are skipped. Example: with a stored
                            // version of 5, a command at version 5 reaches the thumbnail repair in
                            // ProcessSameVersionCommand, while a command at version 4 returns from
                            // it at once because the versions differ.
                            if (nsObjectCommand.Version <= currentObject.Version)
                            {
                                if (logger.IsDebugEnabled)
                                {
                                    logger.DebugFormat(
                                        "Downstream command on path:[{0}]'s version:[{1}] is equal or less to local version:[{2}]. " +
                                        "Skip modification.",
                                        renleniaPath,
                                        nsObjectCommand.Version,
                                        currentObject.Version);
                                }
                                ProcessSameVersionCommand(nsObjectCommand, currentObject);
                                return;
                            }

                            if (File.Exists(renleniaPath.ToAbsolutePath()))
                            {
                                fileReadonlySet = ChangeReadonly(renleniaPath.ToAbsolutePath(), false);
                            }
                        }

                        // A delete normally goes straight to the delete handler. The exception is
                        // a server rename/move delete of a stored directory that has no move
                        // source and is not in a pair; that delete is expanded first.
                        if (nsObjectCommand.Deleted)
                        {
                            if (currentObject != null)
                            {
                                if (currentObject.Dir)
                                {
                                    if (nsObjectCommand is ServerAppCommand serverAppCommand)
                                    {
                                        if (serverAppCommand.OpType.IsRenameOrMove())
                                        {
                                            if (serverAppCommand.MoveSrc == null && serverAppCommand.Deleted)
                                            {
                                                if (!serverAppCommand.IsInPair)
                                                {
                                                    List<RenleniaObject> subObjects = RenleniaObjectDAO.GetSubRenleniaObjects(renleniaPath);

                                                    // A directory with no stored children is deleted
                                                    // now. The break leaves the switch after the finally
                                                    // block has run.
                                                    if (subObjects.Count <= 0)
                                                    {
                                                        objectDeleteProcessor.HandleObjectCommand(nsObjectCommand, currentObject);
                                                        break;
                                                    }

                                                    // Per-child deletes are queued first, and the same
                                                    // directory command is queued again after them. When
                                                    // it comes back after those deletes, the directory
                                                    // can be found with no children and is then deleted
                                                    // itself.
                                                    NSSandboxContext sandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(renleniaPath.Sandbox);
                                                    GenerateDeleteCommandOfMixinDirAndNotInPair(serverAppCommand, subObjects, sandboxContext);
                                                    sandboxContext.DownstreamQ.Enqueue(serverAppCommand);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // This also covers a missing stored record, which the handler only
                            // logs before notifying the plugin.
                            objectDeleteProcessor.HandleObjectCommand(nsObjectCommand, currentObject);
                        }
                        else
                        {
                            processorForNone.ProcessObject(nsObjectCommand, currentObject, true);
                        }
                    }
                    catch (Exception)
                    {
                        noException = false;
                        throw;
                    }
                    finally
                    {
                        // Locked aux info always triggers the lock step, even after an exception.
                        // If that step declines, the read-only flag cleared earlier is restored.
                        // When the lock step succeeds, it decides read-only itself.
                        AuxInfoBean auxInfo = nsObjectCommand.AuxInfo;

                        if (auxInfo != null && auxInfo.isLocked)
                        {
                            if (!SetObjectLocked(renleniaPath, objectLocked, nsObjectCommand, currentObject))
                            {
                                if (fileReadonlySet)
                                {
                                    IOUtils.SetFileReadonly(renleniaPath.ToAbsolutePath(), true);
                                }
                            }
                        }
                        else if (!noException || !SetObjectUnlocked(renleniaPath, objectLocked, nsObjectCommand, currentObject))
                        {
                            if (fileReadonlySet)
                            {
                                IOUtils.SetFileReadonly(renleniaPath.ToAbsolutePath(), true);
                            }
                        }
                    }
                    break;
                default:
                    throw new Renlenia.Common.Exceptions.FatalException("Unexpected downstream command: " + downstreamCommand.GetType());
            }
        }

        /// <summary>
        /// Turns a directory move-away into explicit delete commands for each stored child,
        /// enqueued into the sandbox's downstream queue. The caller has already checked every
        /// precondition asserted here.
        /// </summary>
        private void GenerateDeleteCommandOfMixinDirAndNotInPair(
            ServerAppCommand storedCommand,
            List<RenleniaObject> subObjects,
            NSSandboxContext sandboxContext)
        {
            Preconditions.CheckArgument(subObjects.Count > 0);
            Preconditions.CheckArgument(storedCommand.Deleted);
            Preconditions.CheckArgument(storedCommand.OpType.IsRenameOrMove());
            Preconditions.CheckArgument(storedCommand.MoveSrc == null);

            // The children are sorted in descending NsPath order and then enqueued in that order.
            subObjects.Sort((o1, o2) => o2.NsPath.CompareTo(o1.NsPath));

            foreach (RenleniaObject renleniaObject in subObjects)
            {
                // Each delete carries the child's stored version plus one so that it passes the
                // version check in Dispatch; for example, a stored version of 3 gives 4, which is
                // greater than 3. The type follows the Dir flag, and the source machine comes from
                // the move command.
                DownstreamObjectCommand downstreamObject = new DownstreamObjectCommand.Builder(
                        renleniaObject.NsPath,
                        renleniaObject.Dir ? ObjectType.DIRECTORY : ObjectType.FILE,
                        renleniaObject.Version + 1,
                        true,
                        storedCommand.SrcMachineName,
                        new AuxInfoBean(0))
                    .Build();

                sandboxContext.DownstreamQ.Enqueue(downstreamObject);
            }
        }

        /// <summary>
        /// Returns true only when the lock was recorded, which tells the caller not to restore
        /// read-only itself. The command must carry locked aux info and must target a file.
        /// </summary>
        private bool SetObjectLocked(RenleniaPath renleniaPath, bool objectLocked, DownstreamObjectCommand downstreamObject, RenleniaObject renleniaObject)
        {
            AuxInfoBean auxInfo = downstreamObject.AuxInfo;
            Preconditions.CheckArgument(auxInfo != null && auxInfo.isLocked, "SetObjectLocked should not be called with unlocked aux info.");
            Preconditions.CheckState(downstreamObject.ObjectType == ObjectType.FILE, "The locked object must be a file.");

            // After the differing-path branch, the lock is applied only if the stored record's
            // NsPath matches the command path under Equals with true; otherwise the method returns
            // false.
            if (objectLocked)
            {
                if (renleniaObject == null || !renleniaObject.NsPath.Equals(downstreamObject.RenleniaPath, true))
                {
                    return false;
                }
            }

            NSSandboxContext ctx = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(renleniaPath.Sandbox);

            // The sandbox context can reject the lock by its op-order stamp, and false then makes
            // the caller restore read-only.
            if (ctx.ShouldSkipDownstreamLockOp(renleniaPath, auxInfo.opOrderStamp))
            {
                return false;
            }

            LockInfo lockInfo = LockInfo.FromAuxInfo(auxInfo);
            ctx.Lock(renleniaPath, lockInfo);

            // A file locked by another machine is made read-only; a file locked by this machine is
            // left writable.
            if (!lockInfo.IsLockedByThisMachine())
            {
                IOUtils.SetFileReadonly(renleniaPath.ToAbsolutePath(), true);
            }

            return true;
        }

        /// <summary>
        /// Mirrors SetObjectLocked for commands without a lock. Aux info may be null here: the skip
        /// check is then bypassed, and the unlock is recorded with stamp 0.
        /// </summary>
        private bool SetObjectUnlocked(RenleniaPath renleniaPath, bool objectLocked, DownstreamObjectCommand downstreamObject, RenleniaObject renleniaObject)
        {
            AuxInfoBean auxInfo = downstreamObject.AuxInfo;
            Preconditions.CheckArgument((auxInfo == null) || !auxInfo.isLocked, "SetObjectUnlocked should not be called with locked aux info.");

            if (objectLocked)
            {
                if (renleniaObject == null || !renleniaObject.NsPath.Equals(downstreamObject.RenleniaPath, true))
                {
                    return false;
                }
            }

            NSSandboxContext ctx = SandboxRegistry.SandboxRegistry.Instance.GetSandboxContext(renleniaPath.Sandbox);

            if (auxInfo != null && ctx.ShouldSkipDownstreamUnlockOp(renleniaPath, auxInfo.opOrderStamp))
            {
                return false;
            }

            ctx.DownstreamUnlock(renleniaPath, auxInfo != null ? auxInfo.opOrderStamp : 0);
            return true;
        }

        /// <summary>
        /// Acts only when the versions are exactly equal. It repairs a stored file record that
        /// lacks a thumbnail id while the command marks the file as an image.
        /// </summary>
        private void ProcessSameVersionCommand(DownstreamObjectCommand dstObjectCmd, RenleniaObject objectInDB)
        {
            DownstreamObjectCommand nonNullDstCmd = Preconditions.CheckNotNull(dstObjectCmd);
            RenleniaObject nonNullObjectInDB = Preconditions.CheckNotNull(objectInDB);

            if (dstObjectCmd.Version != objectInDB.Version)
            {
                return;
            }

            if (objectInDB.Dir ||
                !dstObjectCmd.IsImage ||
                !String.IsNullOrEmpty(objectInDB.ThumbnailId))
            {
                return;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format(
                "Detected thumbnail local metadata absence on nspath:[{0}]. Fix it with fake downstream command.",
                dstObjectCmd.RenleniaPath));
            }

            // The stored record is cloned with the command's image flag and TblId as its thumbnail
            // id, and the old and rebuilt records are both passed to ApiEndpoints.Insert.
            RenleniaObject.Builder newObjectInDBBuilder = RenleniaObject.Builder.Clone(objectInDB).IsImage(dstObjectCmd.IsImage).ThumbnailId(dstObjectCmd.TblId);
            ApiEndpoints.Insert(objectInDB, newObjectInDBBuilder.Build());
        }
    }
}
