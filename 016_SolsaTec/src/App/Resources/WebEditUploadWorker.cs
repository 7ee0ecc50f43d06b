/*
 * Runs one background loop that checks queued web-edit files one at a time. Each pass compares a
 * file's local write time with its last synced time. A changed file is shown in an upload form,
 * and the pass blocks until SignalWaiters is called. An unchanged file has its server lock set or
 * released, depending on whether another process holds it open. Missing files and unchanged,
 * unlocked files last written more than five days ago are dropped from the list. mPendingFiles is
 * shared with the public enqueue methods and is always used under its own lock, and nothing runs
 * until StartUploadThread is called.
 */
using log4net;
using SolsaTec.Connection;
using SolsaTec.Extensions;
using SolsaTec.GUI;
using SolsaTec.WebEdit;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;

namespace App.Resources {
    internal class WebEditUploadWorker {
        private const string THREAD_NAME = "WebEditUploadThread";
        /// <summary>
        /// A background thread, so it does not keep the process alive when the application exits.
        /// </summary>
        private readonly Thread mThread;
        private readonly WebEditPendingQueue<WebEditFileInfo> mPendingFiles;
        /// <summary>
        /// The monitor the upload pass waits on in UploadIfNotNull and that SignalWaiters pulses.
        /// </summary>
        private readonly object mUploadWaitLock = new object();
        internal WebEditUploadWorker() {
            mThread = new Thread(Run) {Name = THREAD_NAME, IsBackground = true};
            mPendingFiles = new WebEditPendingQueue<WebEditFileInfo>();
        }

        private static readonly ILog mLog = LogManager.GetLogger(typeof(WebEditUploadWorker));

        /// <summary>
        /// Catches every exception so the thread survives a failed pass, then sleeps a second, so
        /// at most one file is handled per second.
        /// </summary>
        private void Run() {
            while (true) {
                try {
                    DoUpload();
                } catch (Exception e) {
                    mLog.Error("unexpected error in upload pass", e);
                }
                Thread.Sleep(1000);
            }
        }

        private void DoUpload() {
            // Stays non-null until the pass succeeds, so any early return or exception lets the
            // finally block requeue the entry with a delay.
            WebEditFileInfo fileInfo = null;
            FileInfo localFileInfo;
            long localFileModifyTime;
            try {
                lock (mPendingFiles) {
                    fileInfo = mPendingFiles.RemoveExpiredCommand();
                }
                if (fileInfo == null) {
                    return;
                }
                localFileInfo = new FileInfo(fileInfo.LocalPath);
                localFileModifyTime = localFileInfo.LastWriteTimeUtc.Ticks;
                if (localFileInfo.Exists) {
                    // Equal ticks mean the file has not been written since the last sync, so the
                    // pass only manages the server lock.
                    if (localFileModifyTime == fileInfo.LastSyncTimeUtcTicks) {
                        try {
                            // Opening with FileShare.None throws IOException while another process
                            // has the file open; the empty body releases the handle at once.
                            using (File.Open(fileInfo.LocalPath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                            }
                        } catch (IOException) {
                            // The lock is taken once and persisted, and the return leaves fileInfo
                            // set, so the file is rechecked after the delay.
                            if (!fileInfo.LockedOnServer) {
                                AccountApi.Lock(fileInfo.Info);
                                fileInfo.LockedOnServer = true;
                                fileInfo.Write();
                            }
                            return;
                        }

                        // The file is no longer held elsewhere, so the server lock is released;
                        // the return keeps it queued for another check.
                        if (fileInfo.LockedOnServer) {
                            AccountApi.Unlock(fileInfo.Info);
                            fileInfo.LockedOnServer = false;
                            fileInfo.Write();
                            return;
                        } else {
                            TimeSpan fiveDays = TimeSpan.FromDays(5); 
                            // For example, a file last written six days ago is removed, but either
                            // way this path clears fileInfo below and the entry is not requeued.
                            if (DateTime.UtcNow - localFileInfo.LastWriteTimeUtc > fiveDays) {
                                mLog.DebugFormat("removing file: {0} for more than 5 days", fileInfo.LocalPath);
                                try {
                                    WebEditFiles.Instance.Remove(fileInfo);
                                } catch (Exception e) {
                                    mLog.Warn("cannot remove file from list: " + fileInfo.LocalPath, e);
                                }
                            }
                        }
                    } else {
                        // The file changed, so it is uploaded and then the new write time is
                        // recorded, which also releases any server lock.
                        UploadIfNotNull(fileInfo);
                        UpdateTimeStamp(fileInfo, localFileModifyTime);    
                    }
                } else {
                    mLog.WarnFormat("file to sync does not exist, local path: {0}", fileInfo.LocalPath);
                    if (fileInfo.LockedOnServer) {
                        AccountApi.Unlock(fileInfo.Info);
                        fileInfo.LockedOnServer = false;
                    }
                    WebEditFiles.Instance.Remove(fileInfo);
                }
                // Marks the pass as done so the finally block does not requeue it.
                fileInfo = null;
            } catch (IOException io) {
                mLog.Debug("cannot open file", io);
            } catch (RequestException re) {
                mLog.Warn("cannot get file info", re);
            } catch (RemoteException re) {
                mLog.Warn("cannot get file info", re);
            } finally {
                if (fileInfo != null) {
                    mLog.DebugFormat("file upload failed, AddWithDelay: sandbox: {0}, path:, {1}，", fileInfo.Info.Path, fileInfo.Info.SandboxId);
                    lock (mPendingFiles) {
                        mPendingFiles.AddWithDelay(fileInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches store the new tick count and persist it; in the locked branch, if Unlock
        /// throws, the old time remains, so the next pass sees a change again.
        /// </summary>
        private void UpdateTimeStamp(WebEditFileInfo fileInfo, long localFileModifyTime) {
            if (fileInfo.LockedOnServer) {
                AccountApi.Unlock(fileInfo.Info);
                fileInfo.LastSyncTimeUtcTicks = localFileModifyTime;
                fileInfo.LockedOnServer = false;
                fileInfo.Write();
            } else {
                fileInfo.LastSyncTimeUtcTicks = localFileModifyTime;
                fileInfo.Write();
            }
        }

        private void UploadIfNotNull(WebEditFileInfo fileInfo) {
            Preconditions.CheckNotNull(fileInfo);
            try {
                // The exclusive handle stays open through the whole wait below, so no other
                // process can write the file until the upload form finishes.
                using (FileStream fis = File.Open(fileInfo.LocalPath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                    string snapshotFile = fis.SnapshotFile();
                    // The lock is held while the form is started, so a pulse from SignalWaiters
                    // cannot arrive before Monitor.Wait; Wait releases the lock while blocked.
                    lock (mUploadWaitLock) {
                        RenleniaGUI.Instance.AsyncShowWebEditUploadForm(fileInfo, snapshotFile);
                        bool signaled = Monitor.Wait(mUploadWaitLock);
                    }
                }
            } catch (IOException) {
                try {
                    if (fileInfo.ShouldLock()) {
                        AccountApi.Lock(fileInfo.Info);
                        fileInfo.LockedOnServer = true;
                        fileInfo.Write();
                    }
                } catch (Exception ex) {
                    // A failed lock attempt clears this flag before the error is logged.
                    fileInfo.ShouldLockOnServer = false;
                    mLog.Warn("cannot lock on server file:" + fileInfo.LocalPath, ex);
                }
                throw;
            }
        }


        /// <summary>
        /// Skips files already queued, so a file is never queued twice.
        /// </summary>
        public void EnqueueImmediately(WebEditFileInfo webEditFile) {
            lock (mPendingFiles) {
                if (!mPendingFiles.Exist(webEditFile)) {
                    mPendingFiles.AddNoDelay(webEditFile);
                }
            }
        }

        public void EnqueueWithDelay(WebEditFileInfo fileInfo) {
            lock (mPendingFiles) {
                if (!mPendingFiles.Exist(fileInfo)) {
                    mPendingFiles.AddWithDelay(fileInfo);
                }
            }
        }

        /// <summary>
        /// Must be called once, because starting a Thread a second time throws
        /// ThreadStateException.
        /// </summary>
        public void StartUploadThread() {
            mThread.Start();
        }

        /// <summary>
        /// Wakes the worker blocked in UploadIfNotNull so it can close the file and finish the
        /// pass.
        /// </summary>
        public void SignalWaiters() {
            lock (mUploadWaitLock) {
                Monitor.PulseAll(mUploadWaitLock);
            }
        }
    }
}
