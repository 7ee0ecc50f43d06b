/*
 * Resolves a downstream change whose path differs from an existing local object only by letter
 * case. Process ignores delete commands, sends directory and file commands to separate handlers,
 * and drops other object types. Depending on the case, a handler renames the local item and swaps
 * the local DB record, or deletes the old object on the server and in the local DB before passing
 * the command to the shared update processor, or moves a differing new file on the server to a
 * case-conflict path. Concurrent-update and access-denied errors from the server are logged and
 * tolerated, and other request errors propagate.
 */
using SolsaTec.Commands;
using System;
using System.IO;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;

namespace SolsaTec.Exe.Downstream {
    internal class DownstreamCaseConflictProcessor : DownstreamProcessor {
        /// <summary>
        /// Receives the command once the old record is cleared, so the new object is fetched
        /// through the normal update path with no old object.
        /// </summary>
        private readonly DownstreamUpdateProcessor updateProcessor;

        public DownstreamCaseConflictProcessor(DownstreamUpdateProcessor updateProcessor) {
            this.updateProcessor = updateProcessor;
        }

        private static readonly ILog log = LogManager.GetLogger(
            typeof(DownstreamCaseConflictProcessor));

        private void ProcesDirCaseConflict(DownstreamObjectCommand command, RenleniaObject oldObject) {
            if (oldObject.Dir) {
                /*
                    * if old object is a directory while the new object is *
                    * directory too, the two objects has different path only in
                    * case. No remote operation is needed, we just replace the
                    * local DB record with the new object.
                    */
                if (log.IsDebugEnabled) {
                    log.DebugFormat("old object {0} and new object {1} are both directory",
                        oldObject.Path, command.RenleniaPath);
                }

                /*
                    * 在本地进行一个case-sensitive的重命名，让新对象的名称可以被正确地命名为文件系统中的对象.
                    * 如果旧的文件夹已经不存在了，就直接进行update处理
                    */
                string oldAbsPath = oldObject.Path.ToAbsolutePath();
                // If the old directory still exists on disk, it is renamed locally and only the DB
                // record is replaced, with no remote call.
                if (Directory.Exists(oldAbsPath)) {
                    string newAbsPath = command.RenleniaPath.ToAbsolutePath();

                    // The comparison is ordinal and case-sensitive, so this runs only when the
                    // last segment really differs; for example "docs" against "Docs" triggers the
                    // rename.
                    if (!Path.GetFileName(oldAbsPath).Equals(Path.GetFileName(newAbsPath))) {
                        // The rename goes through a random temporary name in the same parent,
                        // because a direct move between names that differ only in case may not
                        // take effect on a case-insensitive file system.
                        string tmpPath = Path.Combine(Path.GetDirectoryName(oldAbsPath), Path.GetRandomFileName());
                        Directory.Move(oldAbsPath, tmpPath);
                        Directory.Move(tmpPath, newAbsPath);
                    }

                    RenleniaObject.Builder builder = RenleniaObject.Builder.DirectoryBuilder(
                        command.RenleniaPath, command.Version);

                    // The replacement record is built only from the command's path and version.
                    RenleniaRequestHelper.ReplaceDBRecord(oldObject, builder.Build());
                } else {
                    // The old directory is gone from disk, so its record is dropped and the
                    // command is handled as a plain update.
                    RenleniaRequestHelper.DeleteFromLocalDB(oldObject);
                    updateProcessor.Process(command, null);
                }
            } else {
                /*
                 * old object is a file while new object is a directory. situation is a little
                 * bit complex because some algorithms makes it difficult:
                 * 
                 * 1) backup current downstream implementation only records file object in
                 * database.
                 * 
                 * 2) for every "update object" command in backup algorithm, it remove the object
                 * first and then try to insert or update them.
                 * 
                 * So to process this kind of case-conflict. We just remove the file and proceed
                 * without update the local DB as the new object change happens.
                 */
                if (log.IsDebugEnabled) {
                    log.DebugFormat("old object {0} is a file while new object {1}" + "is a directory", oldObject.Path,
                        command);
                }

                // The old object is a file and the new one is a directory, so the file is deleted
                // on the server first.
                try {
                    RenleniaRequestHelper.DeleteObject(oldObject);
                } catch (RequestException e) {
                    if ("ConcurrentUpdate".Equals(e.ErrorCode)) {
                        log.Debug("conflict occors: ", e);
                        // When the server refuses the delete, the on-disk item is still deleted or
                        // renamed locally so the directory can be created in its place.
                        TryToDeleteOrRenameDiskItem(oldObject, oldObject.Path);
                    } else if ("SandboxAccessDenied".Equals(e.ErrorCode)) {
                        log.Debug("We do not have right to delete the case conflict path, so we have "
                                  + "to skip it", e);
                        TryToDeleteOrRenameDiskItem(oldObject, oldObject.Path);
                    } else {
                        // Any other error code propagates and leaves the local DB untouched.
                        throw;
                    }
                }

                // Reached after a successful delete or a tolerated error, and the command is then
                // processed as a fresh update.
                RenleniaRequestHelper.DeleteFromLocalDB(oldObject);
                updateProcessor.Process(command, null);
            }
        }

        private void ProcesFileCaseConflict(DownstreamObjectCommand command, RenleniaObject oldObject) {
            if (log.IsDebugEnabled) {
                // Case change, e.g. rename /a.txt to /A.txt
                log.DebugFormat("new object {0} is a file.", command);
            }

            // An old file whose content matches the command is treated as a case-only rename and
            // merged into one record.
            if (!oldObject.Dir && command.IsSameFile(oldObject)) {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("oldObject {0} has the same hash with new command {1}. "
                                    + " This is probably caused by a case sensitive rename action."
                                    + " Let's merge them together by "
                                    + " replace the local DB record as the command. " +
                                    "If there are two object with case conflict "
                                    + " but with same hash, both of them can be "
                                    + "observed on web pages. But only one file will be left "
                                    + " on the local file system. Is it what we deserve? ",
                        oldObject, command);
                }

                string absoluteOldPath = oldObject.Path.ToAbsolutePath();
                string absoluteNewPath = command.RenleniaPath.ToAbsolutePath();
                if (File.Exists(absoluteOldPath)) {
                    // A disk move is needed only when the file names differ in case; if they match
                    // exactly, the file stays where it is.
                    if (!Path.GetFileName(absoluteOldPath).Equals
                        (Path.GetFileName(absoluteNewPath))) {
                        // Case insensitive file system, such as win32 and HFS plus.
                        File.Move(absoluteOldPath, absoluteNewPath);
                    }
                    // The new record keeps the old file's timestamps, size and hash but takes the
                    // command's path and version.
                    RenleniaObject.Builder builder =
                        RenleniaObject.Builder.FileBuilder(command.RenleniaPath, oldObject.ModifiedTime,
                                oldObject.CreateTime, oldObject.Size, command.Version, oldObject.SHA256HashBase64);

                    // When the command matches the old object's extended attributes, local
                    // extended attributes are set from the command's size and hash; otherwise the
                    // old signature file path and CRC32 are carried over.
                    if (command.IsSameFileAsExAttr(oldObject)) {
                        builder.LocalExAttr(
                            new LocalNSExAttribute(command.Size, command.SHA256HashBase64));
                    } else {
                        builder.SigFilePath(oldObject.SigFileAbsolutePath).
                                SigFileCRC32(oldObject.SigFileCRC32);
                    }

                    RenleniaRequestHelper.ReplaceDBRecord(oldObject, builder.Build());
                } else {
                    // Missing case on filesystem
                    if (log.IsDebugEnabled) {
                        log.DebugFormat("{0} is missed. So we take an upstream synchronization to delete it "
                                        + " before fetching the counterpart {1}",
                            oldObject.Path, command.RenleniaPath);
                    }
                    // Remove old object on renlenia server
                    try {
                        // The old file is missing locally, so it is deleted on the server.
                        // Concurrent-update or access-denied errors are only logged, and then the
                        // record is dropped and the command is replayed as an update.
                        RenleniaRequestHelper.DeleteObject(oldObject);
                    } catch (RequestException e) {
                        if ("ConcurrentUpdate".Equals(e.ErrorCode)) {
                            log.Debug("conflict occors: ", e);
                        } else if ("SandboxAccessDenied".Equals(e.ErrorCode)) {
                            log.Debug("Can not delete due to ACL", e);
                        } else {
                            throw;
                        }
                    }
                    RenleniaRequestHelper.DeleteFromLocalDB(oldObject);
                    updateProcessor.Process(command, null);
                }
            } else {
                // rename new object to case-conflict path,
                string nickname = RuntimeContext.GetContext().NickName;
                // The content differs, so the new server object is moved to a case-conflict path
                // built from its path and this client's nickname, and the old local file is left
                // in place.
                RenleniaPath destPath = RenleniaPathHelper.ToConflictPath(
                    command.RenleniaPath, RenleniaPathHelper.EConflictType.CASE_CONFLICT, nickname);

                try {
                    // The timestamps are UTC ticks, matching the ticks form that RenleniaObject
                    // stores elsewhere.
                    long now = DateTime.Now.ToUniversalTime().Ticks;
                    // Describes the server object using the current UTC time as both its modified
                    // and created time, with size, version and hash taken from the command.
                    RenleniaObject obj = RenleniaObject.Builder.FileBuilder(command.RenleniaPath,
                            now, now,
                            command.Size,
                            command.Version, command.SHA256HashBase64).Build();
                    RenleniaRequestHelper.RenameOrMoveFile(destPath, obj, true);
                } catch (RequestException e) {
                    // A concurrent update or a duplicate name is logged and the command is
                    // skipped.
                    if ("ConcurrentUpdate".Equals(e.ErrorCode) ||
                        "DuplicateName".Equals(e.ErrorCode)) {
                        log.Debug("conflict occors: " + e);
                    } else if ("FileBeingLocked".Equals(e.ErrorCode)) {
                        log.Debug("remove or move file failed, cause file being locked: " +
                                  command.RenleniaPath);
                        // A locked file is turned into an IOException, so the caller sees an I/O
                        // failure rather than a request error.
                        throw new IOException("file being locked, can't remove or move");
                    } else if ("SandboxAccessDenied".Equals(e.ErrorCode)) {
                        // Access denied causes the command to be skipped with an info log.
                        if (log.IsInfoEnabled) {
                            log.Info("Skip command " + command.RenleniaPath +
                                     " as we can not rename or move it during processing of cass conflict", e);
                        }
                    } else {
                        throw;
                    }
                }
            }
        }

        public void Process(DownstreamObjectCommand command, RenleniaObject oldObject) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("There is case conflict for {0} and {1}", oldObject.Path, command.RenleniaPath);
            }

            // Delete commands never start conflict resolution, and the existing object is left as
            // it is.
            if (command.Deleted) {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("Ignore the delete command " +
                                    " which causes case conflict : {0}",
                        command);
                }
                return;
            }

            switch (command.ObjectType) {
                case ObjectType.DIRECTORY:
                    ProcesDirCaseConflict(command, oldObject);
                    break;
                case ObjectType.FILE:
                    ProcesFileCaseConflict(command, oldObject);
                    break;
                default:
                    break;
            }
        }
    }
}
