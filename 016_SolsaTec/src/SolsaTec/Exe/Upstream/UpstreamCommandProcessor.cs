/*
 * Routes upstream commands to six sub-processors. Scan and Unbind commands go straight to their
 * processors. Every other command is sorted by what now sits on disk at its path (a file, a
 * directory, or nothing) and compared with the object recorded for that path by RenleniaObjectDAO.
 * A handler returns true when the command is finished, and only then does ExecuteCommand release a
 * lock that this machine holds on the path. A false result means the command was skipped or
 * re-queued for a later pass through the sandbox's upstream queue.
 */
using log4net;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Connection;
using System;
using SolsaTec.Helpers;
using System.IO;
using SolsaTec.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Threading;
using SolsaTec.Disk;
using SyvoNor.Utils;
using SolsaTec.Extensions;
using Renlenia.Common.Exceptions;

namespace SolsaTec.Exe.Upstream
{
    class UpstreamCommandProcessor
    {
        /// <summary>
        /// Starts with a new instance of each sub-processor. The setters replace individual ones,
        /// and Build passes whatever is current at that moment.
        /// </summary>
        public class Builder
        {
            private UpstreamCreateFileProcessor createFileProcess;
            private UpstreamCreateDirectoryProcessor createDirectoryProcess;
            private UpstreamDeleteProcessor deleteProcess;
            private UpstreamModifyFileProcessor modifyFileProcess;
            private UpstreamScanProcessor scanPathProcess;
            private UpstreamUnbindProcessor unbindProcessor;

            /// <summary>
            /// The listener goes only to the default unbind processor, so a later UnbindProcessor
            /// call drops it.
            /// </summary>
            public Builder(FileSystemListener generator) {
                this.createFileProcess = new UpstreamCreateFileProcessor();
                this.createDirectoryProcess = new UpstreamCreateDirectoryProcessor();
                this.deleteProcess = new UpstreamDeleteProcessor();
                this.modifyFileProcess = new UpstreamModifyFileProcessor();
                this.scanPathProcess = new UpstreamScanProcessor();
                this.unbindProcessor = new UpstreamUnbindProcessor(generator);
            }

            public UpstreamCommandProcessor Build()
            {
                return new UpstreamCommandProcessor(createFileProcess,
                    createDirectoryProcess, deleteProcess, modifyFileProcess,
                    scanPathProcess, unbindProcessor);
            }

            public Builder CreateFileProcess(UpstreamCreateFileProcessor var)
            {
                this.createFileProcess = var;
                return this;
            }

            public Builder CreateDirectoryProcess(UpstreamCreateDirectoryProcessor var)
            {
                this.createDirectoryProcess = var;
                return this;
            }

            public Builder DeleteProcess(UpstreamDeleteProcessor var)
            {
                this.deleteProcess = var;
                return this;
            }

            public Builder ModifyFileProcess(UpstreamModifyFileProcessor var)
            {
                this.modifyFileProcess = var;
                return this;
            }

            public Builder ScanPathProcess(UpstreamScanProcessor var)
            {
                this.scanPathProcess = var;
                return this;
            }
            public Builder UnbindProcessor(UpstreamUnbindProcessor var)
            {
                this.unbindProcessor = var;
                return this;
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(UpstreamCommandProcessor));

        private readonly UpstreamCreateFileProcessor createFileProcess;
        private readonly UpstreamCreateDirectoryProcessor createDirectoryProcess;
        private readonly UpstreamDeleteProcessor deleteProcess;
        private readonly UpstreamModifyFileProcessor modifyFileProcess;
        private readonly UpstreamScanProcessor scanPathProcess;
        private readonly UpstreamUnbindProcessor unbindProcessor;

        private UpstreamCommandProcessor(UpstreamCreateFileProcessor createFileProcess, 
            UpstreamCreateDirectoryProcessor createDirectoryProcess, UpstreamDeleteProcessor deleteProcess,
            UpstreamModifyFileProcessor modifyFileProcess, UpstreamScanProcessor scanPathProcess,
            UpstreamUnbindProcessor unbindProcessor)
        {
            this.createFileProcess = createFileProcess;
            this.createDirectoryProcess = createDirectoryProcess;
            this.deleteProcess = deleteProcess;
            this.modifyFileProcess = modifyFileProcess;
            this.scanPathProcess = scanPathProcess;
            this.unbindProcessor = unbindProcessor;
        }

        /// <summary>
        /// Returns true only when the command already came from the delete queue. Otherwise it
        /// enqueues a clone aimed at that queue and returns false, so the caller does nothing now
        /// and the clone does the delete and create later.
        /// </summary>
        private bool AssureFromDeleteCommandQueue(UpstreamCommand command)
        {
            bool shouldProcess = true;
            if (command.Destination != UpstreamCommandDestination.DeleteQueue)
            {
                shouldProcess = false;

                // if this command is not from the delete queue, we will put it in the delete queue
                // in order to keep the order of delete/create commands. After all, create command
                // on the existed path is not a common case, so we just leave it alone.
                UpstreamCommand deleteCmd = command.CloneWithNewDest(UpstreamCommandDestination.DeleteQueue);
                NSSandboxContext sCtx = NSSandboxContainer.Instance.GetOrThrow(command.RenleniaPath.Sandbox);
                sCtx.UpstreamQ.Enqueue(deleteCmd);
            }
            return shouldProcess;
        }

        /// <summary>
        /// Copy the content of the file to a temporay file
        /// File lock shouldn't be hold after this call
        /// </summary>
        /// <param name="fs">The FileSteam to copy from</param>
        /// <returns>Path to the temp file</returns>
        private string SnapshotFile(FileStream fs)
        {
            // Rewinds so the copy always starts at byte 0, whatever the stream's position.
            fs.Seek(0, SeekOrigin.Begin);
            // The file is created with CreateNew, so the call fails if that name already exists.
            // The caller must delete the returned file.
            string filename = DirectoryUtils.GetNewTempFileName(fs.Length);
            using (FileStream target = new FileStream(filename, 
                FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                IOUtils.StreamCopy(fs, target);
            }
            return filename;
        }

        /// <summary>
        /// Scan and Unbind return without the unlock step. For other types, File.Exists is checked
        /// before Directory.Exists, and only a true handler result leads to Unlock. For example, a
        /// FileChange on a file whose fingerprint matches the database record returns true, so this
        /// machine's lock is released.
        /// </summary>
        public void ExecuteCommand(UpstreamCommand command)
        {
            log.DebugFormat("Begin to execute upstream command: {0}", command);
            switch (command.Type)
            {
                case UpstreamCommandType.Scan:
                    scanPathProcess.Process(command);
                    return;
                case UpstreamCommandType.Unbind:
                    unbindProcessor.Process(command);
                    return;
            }
            String absolutePath = command.RenleniaPath.ToAbsolutePath();
            bool shouldBreak;
            if (File.Exists(absolutePath))
            {
                shouldBreak = HandleFile(command);
            }
            else if (Directory.Exists(absolutePath))
            {
                shouldBreak = HandleDir(command);
            }
            else
            {
                shouldBreak = ObjectNotFound(command);
            }
            if (shouldBreak)
            {
                Unlock(command.RenleniaPath);
            }
        }

        /// <summary>
        /// Only FolderChange is handled here. No record means the directory is created, a directory
        /// record means nothing changes, and a file record is deleted and replaced by a directory.
        /// Unlike the file path, this replacement does not go through the delete queue.
        /// </summary>
        private bool HandleDir(UpstreamCommand command) {
            if (command.Type != UpstreamCommandType.FolderChange) {
                return false;
            }
            RenleniaObject object_ = RenleniaObjectDAO.GetObject(command.RenleniaPath);
            if (object_ == null)
            {
                createDirectoryProcess.Process(command);
            }
            else if (object_.Dir)
            {
                if (log.IsDebugEnabled) {
                    log.Debug("File " + command.RenleniaPath + " is the same as DB, no need to update");
                }
            }
            else
            {
                deleteProcess.Process(object_);
                createDirectoryProcess.Process(command);
            }
            return true;
        }

        //return true if object is not found in local database
        private bool ObjectNotFound(UpstreamCommand command) {
            RenleniaObject object_ = RenleniaObjectDAO.GetObject(command.RenleniaPath);
            if (object_ == null) {
                return true;
            }
            // Because && binds tighter than ||, this reads (FolderChange and directory) or
            // (FileChange and file).
            if (command.Type == UpstreamCommandType.FolderChange && object_.Dir
                || command.Type == UpstreamCommandType.FileChange && !object_.Dir) {
                    if (AssureFromDeleteCommandQueue(command))
                    {
                        deleteProcess.Process(object_);
                    }
                    else {
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Process this command if it is handled as a file
        /// </summary>
        /// <returns>true if command is finished</returns>
        private bool HandleFile(UpstreamCommand command) {
            string absolutePath = command.RenleniaPath.ToAbsolutePath();
            // Editable files are opened with FileShare.None, so the open fails while anyone else
            // has them open and blocks others while they are held. All other files allow
            // concurrent readers.
            FileShare fileShare = EditableFilesList.IsEditableFile(command.RenleniaPath) ? FileShare.None : FileShare.Read;
            FileStream fs = null;
            string tempFilePath = null;
            try
            {
                // The fingerprint is taken before the type check, so even a non-FileChange command
                // reads the file's fingerprint.
                FileFingerprint fileFP = new FileFingerprint(absolutePath);
                if (command.Type != UpstreamCommandType.FileChange) {
                    return false;
                }
                RenleniaObject object_ = RenleniaObjectDAO.GetObject(command.RenleniaPath);
                if (object_ != null)
                {
                    if (object_.IsSame(fileFP))
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("File " + command.RenleniaPath + " is the same as DB, no need to update");
                        }
                        return true;
                    }
                }
                // An IOException thrown here is not caught in this method. It escapes
                // ExecuteCommand after the finally block runs.
                CheckFileLocked(command.RenleniaPath);
                try
                {
                    fs = new FileStream(absolutePath, FileMode.Open, FileAccess.Read, fileShare);
                }
                catch (IOException e) {
                    // 有人bind的时候用exclusive锁，修改文件将失败
                    // Begin
                    // client1 touch DEBUG_LOCK_NO_SHARE_MODE
                    // client2 open the file with FileShare.None
                    // client1 fail to open the file, and should undo this operation in the local file system
                    log.Info("open file stream failed: " + command.RenleniaPath, e);
                    // 文件被锁了，但是客户端操作文件时没发现锁
                    Lock(object_);
                    // Returning false skips Unlock, so a lock that Lock just recorded is kept.
                    return false;
                    // End
                }

                // No database record exists, so the snapshot is uploaded as a new file.
                if (object_ == null)
                {
                    // The original is closed right after copying, and processing works only on the
                    // temp copy opened with FileShare.None.
                    tempFilePath = SnapshotFile(fs);
                    fs.Close();
                    // Create new file in the database
                    using (FileStream newFile = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        createFileProcess.Process(command, newFile, fileFP);
                    }
                    return true;
                }

                tempFilePath = SnapshotFile(fs);
                fs.Close();
                using (FileStream file = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // The database holds a directory where a file now exists, so the directory is
                    // deleted and a file is created, on the delete-queue pass only.
                    if (object_.Dir)
                    {
                        if (AssureFromDeleteCommandQueue(command))
                        {
                            deleteProcess.Process(object_);
                            createFileProcess.Process(command, file, fileFP);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        modifyFileProcess.Process(file, fileFP, object_);
                    }
                }
                return true;
            }
            finally
            {
                // Runs on every exit, including exceptions. tempFilePath is still null when no
                // snapshot was made.
                IOUtils.DeleteFileQuietly(tempFilePath);
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Locks held by this machine pass. A lock held elsewhere raises an IOException.
        /// </summary>
        public static void CheckFileLocked(RenleniaPath nsPath)
        {
            NSSandboxContext sCtx = NSSandboxContainer.Instance.Get(nsPath.Sandbox);
            LockInfo lkInfo = sCtx.GetLockInfo(nsPath);
            if (lkInfo != null && !lkInfo.IsLockedByThisMachine())
            {
                throw new IOException("file is being locked, " + lkInfo);
            }
        }

        /// <summary>
        /// Releases only a lock that this machine holds. The server is told first, so if that
        /// request throws, the local record stays.
        /// </summary>
        private static void Unlock(RenleniaPath path) {
            NSSandboxContext sCtx = NSSandboxContainer.Instance.Get(path.Sandbox);
            LockInfo lkInfo = sCtx.GetLockInfo(path);
            if (lkInfo == null) {
                return;
            }
            if (!lkInfo.IsLockedByThisMachine()) { //locked by others
                return;
            }
            RenleniaRequestHelper.UpdateFileLock(path,false);
            sCtx.Unlock(path);
        }

        /// <summary>
        /// Does nothing for a new file (null) or a directory. An existing local lock record raises
        /// an IOException, which escapes HandleFile because this is called from inside its catch
        /// block.
        /// </summary>
        private static void Lock(RenleniaObject nsObject)
        {
            if (nsObject == null || nsObject.Dir)
                return;
            RenleniaPath path = nsObject.Path;
            NSSandboxContext sCtx = NSSandboxContainer.Instance.Get(path.Sandbox);
            if (sCtx.GetLockInfo(path) != null)
            {
                throw new IOException("File can't be locked again");
            }
            string userName = RuntimeContext.GetContext().UserName;
            string machineName = RuntimeContext.GetContext().MachineName;


            try
            {
                // The server lock is taken before the local record, so a failed request leaves no
                // local record behind.
                RenleniaRequestHelper.UpdateFileLock(path, true);
                // Recorded here too, so that Unlock finds it and releases the server lock.
                sCtx.Lock(path, new LockInfo(userName, RuntimeContext.GetContext().NickName,
                    DateTimeUtils.UtcTicksToUnixEpochSeconds(DateTime.UtcNow.Ticks), machineName,
                    sCtx.GetMostRecentOpOrderStamp(path)));
            }
            catch (RequestException e)
            {
                // These two errors are logged and swallowed, leaving the file unlocked locally.
                // FileBeingLocked becomes a FatalException, and any other error is rethrown.
                if (e.ErrorCode.Equals("ObjectNotFound")
                    || e.ErrorCode.Equals("SandboxAccessDenied")) {
                        log.Info("lock file failed: " + path, e);
                        return;
                    }
                if (e.ErrorCode.Equals("FileBeingLocked"))
                {
                    //I don't think it will happend
                    throw new FatalException("The file is being locked by others, it's should not happened");
                }
                throw e;
            }
        }
    }
}
