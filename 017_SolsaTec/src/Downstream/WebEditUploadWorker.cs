/*
 * Runs a background thread that, about once a second, takes one due web-edit record from a delay
 * queue and compares the local file's last write time with the ticks stored at the last sync. If
 * the ticks are unchanged, it probes whether another process holds the file, then calls the server
 * lock endpoints or, after five idle days, removes the record. If they have changed, it snapshots
 * the file, shows the upload form, and blocks until NotifyWaiters pulses it; then it saves the new
 * ticks. Records that leave a pass early or through an exception are requeued with a delay, and
 * every queue access locks the queue object, which the enqueue methods share.
 */
using System;
using System.IO;
using System.Threading;
using SolsaTec.Extensions;
using SolsaTec.GUI;
using SolsaTec.Connection;
using SolsaTec.WebEdit;
using log4net;
using SyvoNor.Utils;
using Pri.LongPath;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;

namespace Downstream
{
    internal class WebEditUploadWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WebEditUploadWorker));
        private const string ThreadName = "WebEditUploadThread";
        /// <summary>
        /// Created in the constructor but started only by Start.
        /// </summary>
        private readonly Thread _workerThread;
        private readonly WebEditPendingQueue<WebEditFileInfo> _pendingQueue;

        /// <summary>
        /// Monitor that the upload step waits on and NotifyWaiters pulses; it is used only for that
        /// handshake.
        /// </summary>
        private readonly object _eventObject = new object();

        internal WebEditUploadWorker()
        {
            // A background thread, so the endless loop does not keep the process alive at
            // shutdown.
            _workerThread = new Thread(ThreadRoutine)
            {
                Name = ThreadName,
                IsBackground = true,
            };
            _pendingQueue = new WebEditPendingQueue<WebEditFileInfo>();
        }

        private void ThreadRoutine()
        {
            // Never exits: failures are logged and the one-second sleep caps processing at one
            // record per pass.
            while (true)
            {
                try
                {
                    PollQueueOnce();
                }
                catch (Exception e)
                {
                    _logger.Error("unexpected error in upload pass", e);
                }
                Thread.Sleep(1000);
            }
        }
        private void PollQueueOnce()
        {
            // A non-null value here when the finally block runs means the record goes back into
            // the queue with a delay.
            WebEditFileInfo webEditFile = null;
            try
            {
                var currentTimeUtcTicks = 0L;
                // The lock covers only the dequeue, so enqueuers are not blocked during the disk,
                // network and UI work below.
                lock (_pendingQueue)
                {
                    webEditFile = _pendingQueue.RemoveExpiredCommand();
                }
                if (webEditFile == null)
                {
                    return;
                }
                var fileInfo = new FileInfo(webEditFile.LocalPath);
                currentTimeUtcTicks = fileInfo.LastWriteTimeUtc.Ticks;
                if (fileInfo.Exists)
                {
                    // Equal ticks mean the file has not been written since its last recorded sync.
                    if (currentTimeUtcTicks == webEditFile.LastSyncTimeUtcTicks)
                    {
                        try
                        {
                            // Exclusive open used only as a probe: it succeeds only when no other
                            // handle to the file is open, and it is closed at once.
                            using (File.Open(webEditFile.LocalPath, FileMode.Open, FileAccess.Read,
                                FileShare.None))
                            {
                            }
                        }
                        catch (IOException)
                        {
                            // The flag stops the endpoint being called again on later passes while
                            // the file stays open; Write persists the flag.
                            if (!webEditFile.LockedOnServer)
                            {
                                ApiEndpoints.ReleaseWebEditLock(webEditFile.Info);
                                webEditFile.LockedOnServer = true;
                                webEditFile.Write();
                            }
                            // Returning with the record still set makes the finally block requeue
                            // it, so the file is rechecked until it is closed.
                            return;
                        }

                        if (webEditFile.LockedOnServer)
                        {
                            // The file is closed now, so the server lock is cleared and the record
                            // is requeued once more by the finally block.
                            ApiEndpoints.UnlockWebEdit(webEditFile.Info);
                            webEditFile.LockedOnServer = false;
                            webEditFile.Write();
                            return;
                        }
                        else
                        {
                            //local path not changed. consider to clear it. 
                            var waitUntilConsiderToClear = TimeSpan.FromDays(5);
                            // For example, a file last written six days ago exceeds the five-day
                            // limit and its record is removed; a younger one is simply not
                            // requeued.
                            if (DateTime.UtcNow - fileInfo.LastWriteTimeUtc > waitUntilConsiderToClear)
                            {
                                _logger.DebugFormat("Will remove edited file because it's already expired: {0}", webEditFile.LocalPath);
                                try
                                {
                                    WebEditFiles.Instance.Remove(webEditFile);
                                }
                                catch (Exception e)
                                {
                                    _logger.Warn("failed to remove web edit file record: " + webEditFile.LocalPath, e);
                                }
                            }
                        }
                    }
                    else
                    {
                        // If this throws an IOException, UpdateWebEditFile is skipped and the
                        // record is requeued, so the upload is retried on a later pass.
                        UploadWebEditFileIfUnmodified(webEditFile);
                        UpdateWebEditFile(webEditFile, currentTimeUtcTicks);
                    }
                }
                else
                {
                    // The local file is gone: the server lock is released if held and the record
                    // is removed without requeueing.
                    _logger.WarnFormat("File completed without syncing back, removed:{0}", webEditFile.LocalPath);
                    if (webEditFile.LockedOnServer)
                    {
                        ApiEndpoints.UnlockWebEdit(webEditFile.Info);
                        webEditFile.LockedOnServer = false;
                    }

                    WebEditFiles.Instance.Remove(webEditFile);
                }
                // Clearing the reference ends the record's polling, because the finally block
                // requeues only when it is still set.
                webEditFile = null;
            }
            catch (IOException ioe)
            {
                // File access errors, such as the file being held by another process, are logged
                // quietly; the record is retried later.
                _logger.Debug("", ioe);
            }
            catch (RequestException re)
            {
                _logger.Warn("", re);
            }
            catch (RemoteException re)
            {
                _logger.Warn("", re);
            }
            finally
            {
                if (null != webEditFile)
                {
                    _logger.DebugFormat("Delayed re-check {0} in sandbox {1}",
                        webEditFile.Info.Path, webEditFile.Info.SandboxId);
                    lock (_pendingQueue)
                    {
                        _pendingQueue.AddWithDelay(webEditFile);
                    }
                }
            }
        }

        /// <summary>
        /// Storing the current ticks makes the next pass treat the file as unchanged; the server
        /// lock is also cleared if it is flagged.
        /// </summary>
        private void UpdateWebEditFile(WebEditFileInfo webEditFile, long currentTimeUtcTicks)
        {
            if (webEditFile.LockedOnServer)
            {
                ApiEndpoints.UnlockWebEdit(webEditFile.Info);
                webEditFile.LastSyncTimeUtcTicks = currentTimeUtcTicks;
                webEditFile.LockedOnServer = false;
                webEditFile.Write();
            }
            else
            {
                webEditFile.LastSyncTimeUtcTicks = currentTimeUtcTicks;
                webEditFile.Write();
            }
        }

        /// <summary>
        /// The file stays open exclusively from the snapshot until the worker is pulsed, so no
        /// other process can open it while the form is shown.
        /// </summary>
        private void UploadWebEditFileIfUnmodified(WebEditFileInfo webEditFile)
        {
            Preconditions.CheckNotNull(webEditFile);
            
            try
            {
                using (var fs = File.Open(webEditFile.LocalPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    var snapshot = fs.SnapshotFile();
                    // Wait releases this lock while blocking, and NotifyWaiters needs the same
                    // lock, so a pulse cannot arrive before the worker is waiting and be lost.
                    lock (_eventObject)
                    {
                        RenleniaInteractor.Ui.AsyncShowWebEditUploadForm(webEditFile, snapshot);
                        //May throw thread interrupt exception, no need to catch because the
                        //method will return immediately.
                        Monitor.Wait(_eventObject);
                    }
                }
            }
            catch (IOException)
            {
                try
                {
                    // Any failure here clears ShouldLockOnServer and is only logged, so the
                    // original IOException still propagates.
                    if (webEditFile.ShouldLock())
                    {
                        ApiEndpoints.ReleaseWebEditLock(webEditFile.Info);
                        webEditFile.LockedOnServer = true;
                        webEditFile.Write();
                    }
                }
                catch (Exception e)
                {
                    webEditFile.ShouldLockOnServer = false;
                    _logger.Warn("failed to lock file when upload;" + webEditFile.LocalPath, e);
                }

                // Rethrowing lets PollQueueOnce catch the IOException and requeue the record with
                // a delay.
                throw;
            }
        }

        /// <summary>
        /// Duplicates are detected by local path, ignoring case, and a new record is due
        /// immediately.
        /// </summary>
        public void EnqueueIfNew(WebEditFileInfo webEditFile)
        {
            lock (_pendingQueue)
            {
                if (!_pendingQueue.Exist(webEditFile))
                {
                    _pendingQueue.AddNoDelay(webEditFile);
                }
            }
        }

        /// <summary>
        /// Same as EnqueueIfNew, but the record becomes due only after the queue's fixed delay.
        /// </summary>
        public void EnqueueWithDelayIfNew(WebEditFileInfo webEditFile)
        {
            lock (_pendingQueue)
            {
                if (!_pendingQueue.Exist(webEditFile))
                {
                    _pendingQueue.AddWithDelay(webEditFile);
                }
            }
        }

        public void Start()
        {
            // Call this once; starting the same Thread a second time throws.
            _workerThread.Start();
        }

        public void NotifyWaiters()
        {
            lock (_eventObject)
            {
                // A pulse wakes a worker blocked in UploadWebEditFileIfUnmodified; with no waiter,
                // the pulse has no effect.
                Monitor.PulseAll(_eventObject);
            }
        }
    }
}
