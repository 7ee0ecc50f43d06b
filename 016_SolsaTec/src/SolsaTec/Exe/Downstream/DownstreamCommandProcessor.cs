/*
 * Routes each downstream command to a processor chosen by its runtime type. Scan and
 * unbind-sandbox commands go straight to their processors. Object commands are first compared with
 * the local database record for their path, then sent to the delete, update or case-conflict
 * processor. For object commands the local file is made writable before processing, and lock state
 * is synced in a finally block whenever no exception escaped, including after the early returns.
 * Instances come only from the nested Builder, which supplies default processors that can be
 * swapped before Build.
 */
using SolsaTec.Commands;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.Helpers;
using System;
using System.Data.SQLite;
using SyvoNor.Utils;
using SolsaTec.Extensions;
using Renlenia.Common.Exceptions;
using DownstreamScanProcessor = Downstream.DownstreamScanProcessor;
using JournalWatchCoordinator = Downstream.JournalWatchCoordinator;

namespace SolsaTec.Exe.Downstream
{
    class DownstreamCommandProcessor
    {
        protected static ILog log = LogManager.GetLogger(typeof(DownstreamCommandProcessor));

        private readonly DownstreamDeleteProcessor deleteProcessor;
        private readonly DownstreamUpdateProcessor updateProcessor;
        private readonly DownstreamCaseConflictProcessor caseConflictProcessor;
        private readonly DownstreamScanProcessor scanProcessor;

        private readonly DownstreamUnbindSandboxProcessor unbindProcessor;

        private DownstreamCommandProcessor(
            DownstreamDeleteProcessor deleteProcessor, 
            DownstreamUpdateProcessor updateProcessor,
            DownstreamCaseConflictProcessor caseConflictProcessor,
            DownstreamScanProcessor scanProcessor,
            DownstreamUnbindSandboxProcessor unbindProcessor
            )
        {
            this.deleteProcessor = deleteProcessor;
            this.updateProcessor = updateProcessor;
            this.caseConflictProcessor = caseConflictProcessor;
            this.scanProcessor = scanProcessor;
            this.unbindProcessor = unbindProcessor;
        }

        /// <summary>
        /// A command matching none of the three type checks ends in a FatalException rather than
        /// being ignored; exceptions thrown by any processor reach the caller.
        /// </summary>
        public void ExecuteCommand(DownstreamCommand command)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Begin to execute downstream command: " + command);
            }

            if (command is DownstreamScanCommand)
            {
                scanProcessor.HandleScan((DownstreamScanCommand)command);
            }

            // If unbind
            else if (command is DownstreamUnbindSandboxCommand)
            {
                unbindProcessor.Process((DownstreamUnbindSandboxCommand)command);
            }

            else if (command is DownstreamObjectCommand)
            {
                DownstreamObjectCommand cmd = (DownstreamObjectCommand)command;
                RenleniaPath nsPath = cmd.RenleniaPath;
                // May be null when no record exists for the path; the null checks below then pass
                // the command on to delete or update with a null record.
                RenleniaObject dbObj = RenleniaObjectDAO.GetObject(nsPath);

                /* If we need to switch lock stat after command processed */
                bool nameCaseConflict = false;
                bool needSwitchLockAfterCommand = true;

                bool isReadonlyUnderLockingMode = false;
                try
                {
                    if (dbObj != null && !dbObj.Dir) // make sure we can alter the file
                    {
                        // Clears the read-only flag so delete or update can change the file; the
                        // returned flag is kept so the finally block can set read-only again if
                        // processing fails.
                        isReadonlyUnderLockingMode = IOUtils.SetFileReadonly(nsPath.ToAbsolutePath(), false);
                    }

                    if (dbObj != null)
                    {
                        // The record found for this path stores a path string that differs from
                        // the command's. This is treated as a name-case conflict and handed to the
                        // case-conflict processor alone. The return still runs the finally block,
                        // so SwitchLockStat is called with nameCaseConflict true.
                        if (!dbObj.Path.ToRenleniaPath().Equals(nsPath.ToRenleniaPath()))
                        {
                            nameCaseConflict = true;
                            caseConflictProcessor.Process(cmd, dbObj);
                            return;
                        }

                        /*
                         * Every server end record should have a corresponding version number, on a specific path.
                         * If command and record having a same path but different version number, we are in
                         * dirty state. On the other hand, if downstream command and existing record have a same path
                         * AND version number, we should ignore the command, since local disk already has latest
                         * data and no further change is required.
                         */
                        if (cmd.Version <= dbObj.Version)
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("Ignore downstream command {0}: command version = {1} while current version = {2}",
                                                 nsPath, cmd.Version, dbObj.Version);
                            }

                            // Older or equal versions are dropped, e.g. command version 4 or 5
                            // against stored version 5; because needSwitchLockAfterCommand is
                            // still true, the lock state from the command's aux info is applied
                            // anyway.
                            return;
                        }
                    }

                    if (cmd.Deleted)
                    {
                        deleteProcessor.Process(cmd, dbObj);
                    }
                    else
                    {
                        updateProcessor.Process(cmd, dbObj);
                    }

                }
                catch (Exception)
                {
                    // Clearing the flag makes the finally block skip lock switching and only
                    // restore read-only; the bare throw keeps the original stack trace.
                    needSwitchLockAfterCommand = false;
                    throw;
                }
                finally
                {
                    /* If error occurred during command execution, don't switch lock status */
                    if (needSwitchLockAfterCommand)
                    {
                        SwitchLockStat(nsPath, nameCaseConflict, cmd);
                    }
                    else if (isReadonlyUnderLockingMode)
                    {
                        IOUtils.SetFileReadonly(nsPath.ToAbsolutePath(), true);
                    }
                }
            }
            else
            {
                throw new FatalException("Unknown downstream command type: " + command.GetType());
            }
        }

        /// <summary>
        /// Applies the lock state carried in the command's aux info to the sandbox context. After a
        /// case conflict it acts only if the record now stored for nsPath satisfies
        /// Equals(cmd.RenleniaPath, true); otherwise it returns without touching locks.
        /// </summary>
        private void SwitchLockStat(RenleniaPath nsPath, bool nameCaseConflict, DownstreamObjectCommand cmd)
        {
            if (nameCaseConflict)
            {
                RenleniaObject currentDbRecord = RenleniaObjectDAO.GetObject(nsPath);
                bool recordMatchesCommand = currentDbRecord != null &&
                                            currentDbRecord.Path.Equals(cmd.RenleniaPath, true);
                if (!recordMatchesCommand)
                {
                    return;
                }
            }

            NSSandboxContext ctx = NSSandboxContainer.Instance.Get(nsPath.Sandbox);
            AuxInfoBean auxInfo = cmd.AuxInfo;
            // A missing aux info counts as unlocked and leads to the unlock branch.
            bool isNeedLock = auxInfo != null && auxInfo.isLocked;

            if (isNeedLock)
            {
                Preconditions.CheckState(cmd.ObjectType == ObjectType.FILE, "Only file can be locked?");
                LockInfo info = LockInfo.FromAuxInfo(auxInfo);

                ctx.Lock(nsPath, info);

                // If not locked by this machine, set local file readonly
                if (!info.IsLockedByThisMachine())
                {
                    // Files locked from another machine are left read-only so local edits are
                    // blocked; a lock held by this machine leaves the file writable, as it was set
                    // before processing.
                    IOUtils.SetFileReadonly(nsPath.ToAbsolutePath(), true);
                }
            }
            else
            {
                // Without a lock in the command, any lock the context still records for this path
                // is released.
                if (ctx.GetLockInfo(nsPath) != null)
                {
                    ctx.Unlock(nsPath);
                }
            }
        }

        /// <summary>
        /// Collects the five processors for a DownstreamCommandProcessor; each setter replaces one
        /// default and returns the builder so calls can be chained before Build.
        /// </summary>
        public class Builder
        {
            private DownstreamDeleteProcessor deleteProcessor;
            private DownstreamUpdateProcessor updateProcessor;
            private DownstreamCaseConflictProcessor caseConflictProcessor;
            private DownstreamScanProcessor scanProcessor;
            private DownstreamUnbindSandboxProcessor unbindProcessor;

            /// <summary>
            /// Every processor gets a default here. The update processor is shared with the
            /// case-conflict processor, so replacing it later through UpdateProcessor does not
            /// change the instance the default case-conflict processor uses. The scan processor is
            /// the newer one (Downstream), which watches through the coordinator.
            /// </summary>
            public Builder(FileSystemListener generator, JournalWatchCoordinator coordinator)
            {
                deleteProcessor = new DownstreamDeleteProcessor();
                updateProcessor = new DownstreamUpdateProcessor();
                caseConflictProcessor = new DownstreamCaseConflictProcessor(updateProcessor);
                scanProcessor = new DownstreamScanProcessor(coordinator);
                unbindProcessor = new DownstreamUnbindSandboxProcessor(generator);
            }

            public Builder DeleteProcessor(DownstreamDeleteProcessor var)
            {
                deleteProcessor = var;
                return this;
            }

            public Builder UpdateProcessor(DownstreamUpdateProcessor var)
            {
                updateProcessor = var;
                return this;
            }

            public Builder CaseConflictProcessor(DownstreamCaseConflictProcessor var)
            {
                caseConflictProcessor = var;
                return this;
            }

            public Builder ScanProcessor(DownstreamScanProcessor var)
            {
                scanProcessor = var;
                return this;
            }

            public Builder UnbindSandboxProcessor(DownstreamUnbindSandboxProcessor var)
            {
                unbindProcessor = var;
                return this;
            }

            /// <summary>
            /// Passes the current fields as they are, so repeated calls to Build share the same
            /// processor instances.
            /// </summary>
            public DownstreamCommandProcessor Build()
            {
                return new DownstreamCommandProcessor(
                    deleteProcessor,
                    updateProcessor,
                    caseConflictProcessor,
                    scanProcessor,
                    unbindProcessor);
            }
        }
    }
}
