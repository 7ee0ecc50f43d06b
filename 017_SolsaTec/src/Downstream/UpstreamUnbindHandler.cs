/*
 * Removes the local copies and records of content that a sandbox no longer lets the user read, or
 * deals with a whole sandbox being unbound. Execute casts the command and sends a whole-sandbox
 * unbind to HandleSandboxUnbind and anything else to UnbindPath. HandleSandboxUnbind picks a
 * missing-local-folder policy, then pauses sync, unbinds a mirror sandbox or moves the sandbox.
 * UnbindPath deletes unreadable content from disk through the recursive DeleteUnreadableDirectory
 * or through DeleteUnreadableFile, then prunes records with DeleteRecursively. Readable items are
 * kept throughout, and KeepReadableCaseVariants trims a directory record's case variants down to
 * those that still lead to readable paths.
 */
using System;
using System.Linq;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Exceptions;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using Pri.LongPath;
using log4net;
using System.Windows.Forms;

namespace Downstream
{
    internal class UpstreamUnbindHandler
    {
        /// <summary>
        /// Used only to be passed on to the SandboxManager calls that unbind or move a sandbox.
        /// </summary>
        private readonly JournalWatchCoordinator coordinator;

        public UpstreamUnbindHandler(JournalWatchCoordinator coordinator)
        {
            // Construction fails on a null coordinator, so later SandboxManager calls never
            // receive null.
            SyvoNor.Utils.Preconditions.CheckNotNull(coordinator, StringPool.GetString(139201),
                Array.Empty<object>());
            this.coordinator = coordinator;
        }

        private static ILog Log =
            LogManager.GetLogger(typeof(UpstreamUnbindHandler));

        private void HandleSandboxUnbind(UpstreamUnbindCommand command)
        {
            var sandbox = command.RenleniaPath.Sandbox;
            var context = SandboxRegistry.SandboxRegistry.Instance.GetContext(sandbox);
            // Read before the next line overwrites the context's policy: a forced unbind always
            // translates to a placeholder, otherwise the policy stored on the context at call time
            // applies.
            var policy = command.ForceUnbind ? MissingLocalFolderPolicy.TranslateToPlaceholder : context.MissingLocalFolderPolicy;
            // Runs on every call, including the early return below. A later non-forced unbind of
            // this sandbox will therefore wait for the user unless something sets the policy
            // again.
            context.MissingLocalFolderPolicy = MissingLocalFolderPolicy.WaitForUserIntervention;
            // A non-forced unbind whose local folder still exists does nothing further.
            if (!command.ForceUnbind &&
                Directory.Exists(sandbox.LocalAbsPath))
            {
                return;
            }

            Log.Info(string.Format(StringPool.GetString(137530),
                sandbox));
            // Mirror sandboxes are unbound directly, whatever the chosen policy.
            if (MirrorHelper.IsMirrorSandbox(sandbox))
            {
                SandboxManager.UnbindSandbox(context, this.coordinator);
                return;
            }

            switch (policy)
            {
                // Notifies the user, shows the folder-moved dialog, logs, then throws
                // PauseSyncException so the caller stops syncing this sandbox.
                case MissingLocalFolderPolicy.WaitForUserIntervention:
                    RenleniaInteractor.Ui.SyncShowNotification(ToolTipIcon.Warning, StringResources.NOTIFYICON_BALLONTIP_TITLE_PAUSED,
                        StringResources.NOTIFYICON_BALLONTIP_TEXT_MISSING_LOCAL_FOLDER, () => RenleniaInteractor.Ui.ShowFolderMovedDetailDialog(sandbox), false);

                    RenleniaInteractor.Ui.ShowFolderMovedDetailDialog(sandbox);
                    // The built PauseSyncException carries its fixed message only, so the
                    // sandbox details go to the log before it is thrown.
                    LogManager.GetLogger(typeof(UpstreamUnbindHandler)).Warn(StringPool.GetString(137686) +
                                                 sandbox.Name
                                                 + StringPool.GetString(137777) +
                                                 sandbox.LocalAbsPath + StringPool.GetString(137832));
                    throw new PauseSyncException();
                // The sandbox is moved through SandboxManager instead of pausing.
                case MissingLocalFolderPolicy.TranslateToPlaceholder:
                {
                    SandboxManager.MoveSandboxToNewLocation(context, this.coordinator);
                    break;
                }
                // Leaves the sandbox as it is; only the policy reset above has taken effect.
                case MissingLocalFolderPolicy.DoNothing:
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the directory is absent or was itself removed. The root is never
        /// removed, so for an existing root the result is always false. Readable files, locally
        /// changed files, untracked non-garbage files, reparse points and readable subdirectories
        /// all keep their parent, which makes the result false.
        /// </summary>
        private bool DeleteUnreadableDirectory(RenleniaPath path)
        {
            var allDeleted = true;
            var sandbox = path.Sandbox;
            var context = SandboxRegistry.SandboxRegistry.Instance.FindContext(sandbox);

            // A directory that is already gone counts as deleted.
            if (!Directory.Exists(path.ToAbsolutePath()))
            {
                return true;
            }

            foreach (var f in Directory.EnumerateFiles(path.ToAbsolutePath()))
            {
                var fsp = RenleniaPath.FromAbsolutePath(sandbox, f);
                var ns = RenleniaObjectDAO.GetObject(fsp);
                if (ns != null)
                {
                    // A readable file stays, so this directory cannot be removed.
                    if (Renlenia.Common.SandboxACL.HasReadCap(context.GetPathCaps(ns.NsPath)))
                    {
                        Log.Info(string.Format(StringPool.GetString(137865),
                            fsp) + string.Format(StringPool.GetString(137962), path));
                        allDeleted = false;
                        continue;
                    }
                    else
                    {
                        // The lock is released before the record is dropped, using the latest op
                        // order stamp for this path.
                        if (context.GetLockInfo(ns.NsPath) != null)
                        {
                            context.DownstreamUnlock(fsp, context.GetMostRecentOpOrderStamp(fsp));
                        }
                        RenleniaObjectDAO.Delete(ns);
                        // The record is already gone, but the disk file is only removed when it
                        // still matches that record. A locally changed file stays on disk.
                        if (!ns.IsSameWithOnDiskFile())
                        {
                            Log.Info(string.Format(StringPool.GetString(138027),
                                    fsp) + string.Format(StringPool.GetString(137962), path));
                            allDeleted = false;
                            continue;
                        }
                    }
                }
                else if (!RenleniaPathHelper.IsGarbageFSObject(fsp))
                {
                    // An untracked file that is not garbage is left alone. Untracked garbage falls
                    // through and is deleted.
                    Log.Info(string.Format(StringPool.GetString(138138),
                        fsp, path));
                    allDeleted = false;
                    continue;
                }

                try
                {
                    var absolutePath = fsp.ToAbsolutePath();
                    var fileInfo = new FileInfo(absolutePath);
                    // Attributes such as read-only are cleared first, because they would make
                    // Delete fail.
                    fileInfo.Attributes = System.IO.FileAttributes.Normal;
                    fileInfo.Delete();
                    Log.Info(StringPool.GetString(138316) + absolutePath);
                }
                catch (System.IO.FileNotFoundException)
                {
                    // A file that disappeared meanwhile counts as deleted.
                    continue;
                }
                catch (UnauthorizedAccessException accessException)
                {
                    Log.Warn(string.Format(StringPool.GetString(138439),
                        fsp), accessException);
                    allDeleted = false;
                }
                catch (System.IO.IOException ioException)
                {
                    Log.Warn(StringPool.GetString(138538),
                        ioException);
                    allDeleted = false;
                }
            }

            foreach (var directory in Directory.EnumerateDirectories(path.ToAbsolutePath()))
            {
                // Reparse points with a target are neither followed nor deleted, and they keep
                // this directory in place.
                if (NTFSUtils.IsReparsePointWithTarget(new DirectoryInfo(directory)))
                {
                    allDeleted = false;
                    continue;
                }

                var childPath = RenleniaPath.FromAbsolutePath(sandbox, directory);
                var childObject = RenleniaObjectDAO.GetObject(childPath);
                if (childObject != null)
                {
                    if (Renlenia.Common.SandboxACL.HasReadCap(context.GetPathCaps(childObject.NsPath)))
                    {
                        // A readable child directory is kept, and only its case-variant list is
                        // trimmed.
                        bool updated = this.KeepReadableCaseVariants(context, childObject);
                        allDeleted = false;
                        continue;
                    }
                }

                // Depth-first recursion: the child is emptied and removed before this directory is
                // considered.
                if (!this.DeleteUnreadableDirectory(childPath))
                {
                    Log.Info(string.Format(StringPool.GetString(138591),
                        childPath, path));
                    allDeleted = false;
                }
            }

            // Reached only when every file and subdirectory is gone, so the non-recursive
            // Directory.Delete below can succeed.
            if (allDeleted)
            {
                var deleteDirectory = false;
                if (!path.IsRoot)
                {
                    var dirObject = RenleniaObjectDAO.GetObject(path);
                    if (dirObject != null)
                    {
                        // A record at a directory path must be a directory.
                        Preconditions.CheckState(dirObject.Dir);
                        // The record and folder are removed only if no readable case variant had
                        // to be kept and the path leads to nothing readable.
                        if (!this.KeepReadableCaseVariants(context, dirObject) &&
                            !context.IsAncestorOfReadablePath(path, false))
                        {
                            RenleniaObjectDAO.Delete(dirObject);
                            deleteDirectory = true;
                        }
                    }
                }

                try
                {
                    // If no record exists for a non-root path, deleteDirectory stays false. An
                    // emptied but untracked folder is then kept, and the result is false.
                    if (deleteDirectory)
                    {
                        Directory.Delete(path.ToAbsolutePath());
                        Log.Info(StringPool.GetString(138706) +
                                                               path.ToAbsolutePath());
                    }
                    else
                    {
                        allDeleted = false;
                    }
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                    // ignored.
                }
                catch (UnauthorizedAccessException accessException)
                {
                    Log.Warn(string.Format(StringPool.GetString(138439),
                        path), accessException);
                    allDeleted = false;
                }
                catch (System.IO.IOException ioException)
                {
                    Log.Warn(string.Format(StringPool.GetString(138827),
                        path), ioException);
                    allDeleted = false;
                }
            }
            else
            {
                // Even when contents remain, the directory record still has its case variants
                // trimmed to readable ones.
                if (!path.IsRoot)
                {
                    var dirObject = RenleniaObjectDAO.GetObject(path);
                    if (dirObject != null)
                    {
                        Preconditions.CheckState(dirObject.Dir);
                        var updated = this.KeepReadableCaseVariants(context, dirObject);
                    }
                }
            }

            return allDeleted;
        }

        /// <summary>
        /// Returns true when it rewrote the record. It returns false when there are no case
        /// variants, or when neither the record's own path nor any variant leads to a readable
        /// path.
        /// </summary>
        private bool KeepReadableCaseVariants(NSSandboxContext context, RenleniaObject dirObject)
        {
            if ((dirObject.DirCaseVariants?.Any()).GetValueOrDefault())
            {
                var sandbox = context.Name;
                // The record's own path leads to nothing readable, so the first variant that does
                // becomes the canonical path of a replacement record.
                if (!context.IsAncestorOfReadablePath(dirObject.NsPath, true))
                {
                    var readableVariants = dirObject.DirCaseVariants.Where(variant =>
                        context.IsAncestorOfReadablePath(variant.ToRenleniaPath(sandbox), true));
                    var canonical = readableVariants.FirstOrDefault();
                    if (canonical != null)
                    {
                        var canonicalPath = canonical.ToRenleniaPath(sandbox);
                        // Ordinal comparison keeps variants that differ only in letter case apart
                        // from the canonical one.
                        var otherVariants = readableVariants.Where(variant => !variant.Path.Equals(canonical.Path, StringComparison.Ordinal)).ToArray();
                        var builder = RenleniaObject.Builder.DirectoryBuilder(canonicalPath, canonical.Version);
                        if (otherVariants.Any())
                        {
                            var withVariants = builder.CaseVariants(otherVariants);
                        }

                        var replacement = builder.Build();
                        ApiEndpoints.ReplaceObject(dirObject, replacement);
                        return true;
                    }
                }
                else
                {
                    // The record's own path stays readable, so the record is kept and only its
                    // variant list changes. For example, with variants "Docs" and "DOCS" where
                    // only "DOCS" leads to readable content, the list becomes just "DOCS".
                    var readableVariants = dirObject.DirCaseVariants.Where(variant => context.IsAncestorOfReadablePath(variant.ToRenleniaPath(sandbox), true))
                        .ToArray();
                    RenleniaObjectDAO.UpdateCaseVariants(dirObject.NsPath, readableVariants);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes one file the user can no longer read. Garbage files skip the record checks and
        /// are deleted directly.
        /// </summary>
        private void DeleteUnreadableFile(RenleniaPath path)
        {
            var sandbox = path.Sandbox;
            var context = SandboxRegistry.SandboxRegistry.Instance.FindContext(sandbox);
            var absolutePath = path.ToAbsolutePath();
            if (!RenleniaPathHelper.IsGarbageFSObject(path))
            {
                var fileObject = RenleniaObjectDAO.GetObject(path);
                if (fileObject != null)
                {
                    // A file that is still readable is left alone.
                    if (Renlenia.Common.SandboxACL.HasReadCap(context.GetPathCaps(fileObject.NsPath)))
                    {
                        return;
                    }

                    if (context.GetLockInfo(fileObject.NsPath) != null)
                    {
                        context.DownstreamUnlock(path, context.GetMostRecentOpOrderStamp(path));
                    }

                    RenleniaObjectDAO.Delete(fileObject);
                }

                // An untracked non-garbage file, or one that differs from its deleted record,
                // stays on disk.
                if (fileObject == null || !fileObject.IsSameWithOnDiskFile())
                {
                    return;
                }
            }

            try
            {
                var fileInfo = new FileInfo(path.ToAbsolutePath());
                fileInfo.Attributes = System.IO.FileAttributes.Normal;
                // Deleted through the long-path library, so paths beyond the usual Windows length
                // limit work.
                Pri.LongPath.File.Delete(absolutePath);
                Log.Info(StringPool.GetString(138890) + absolutePath);
            }
            catch (UnauthorizedAccessException accessException)
            {
                Log.Warn(string.Format(StringPool.GetString(138439),
                    path), accessException);
            }
            catch (System.IO.IOException ioException)
            {
                Log.Warn(StringPool.GetString(138538),
                    ioException);
            }
        }

        /// <summary>
        /// Does nothing for an unknown sandbox or a path that is still readable.
        /// </summary>
        private void UnbindPath(RenleniaPath path)
        {
            var context = SandboxRegistry.SandboxRegistry.Instance.FindContext(path.Sandbox);
            if (context == null)
            {
                return;
            }

            if (!Renlenia.Common.SandboxACL.HasReadCap(context.GetPathCaps(path)))
            {
                Log.InfoFormat(StringPool.GetString(139003), path);

                var absolutePath = path.ToAbsolutePath();
                if (Directory.Exists(absolutePath))
                {
                    // Files and directories take separate routes, and a path that exists as
                    // neither skips straight to record pruning.
                    var allDeleted = this.DeleteUnreadableDirectory(path);
                }
                else if (Pri.LongPath.File.Exists(absolutePath))
                {
                    this.DeleteUnreadableFile(path);
                }

                // After disk cleanup, records under the path are pruned: directories only when
                // they lead to no readable path, and files only when they lack read capability.
                // Records for items kept on disk can still be removed here.
                RenleniaObjectDAO.DeleteRecursively(path, (objectPath, isDirectory) =>
                {
                    if (isDirectory)
                    {
                        return !context.IsAncestorOfReadablePath(objectPath, false);
                    }

                    return !Renlenia.Common.SandboxACL.HasReadCap(context.GetPathCaps(objectPath));
                });
            }
        }

        public void Execute(UpstreamCommand upstreamCommand)
        {
            // A command of another type makes this cast throw InvalidCastException.
            var command = (UpstreamUnbindCommand)upstreamCommand;
            // Checked first so the command is not formatted when debug logging is off.
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format(StringPool.GetString(139124),
                    command));
            }

            var path = upstreamCommand.RenleniaPath;
            if (command.UnbindWholeSandbox)
            {
                this.HandleSandboxUnbind(command);
            }
            else
            {
                this.UnbindPath(path);
            }
        }
    }
}
