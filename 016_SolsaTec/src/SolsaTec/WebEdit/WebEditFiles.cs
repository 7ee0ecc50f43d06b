/*
 * Singleton registry of files under web edit. On construction it rebuilds its list from manifest
 * folders in the web edit directory, deleting stale or unusable ones, then watches that tree for
 * writes and renames. Each watcher event is matched to a registered entry by full path and passed
 * to Changed subscribers. ResumeWebEditFiles queues every known entry, subscribes CheckSaveChanges
 * so later changes are queued immediately, and starts the upload thread. The list is guarded by
 * lock(this), while the Changed delegate is swapped without a lock.
 */
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using Pri.LongPath;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using App.Resources;
using FileSystemWatcher = System.IO.FileSystemWatcher;
using NotifyFilters = System.IO.NotifyFilters;
using FileSystemEventHandler = System.IO.FileSystemEventHandler;
using FileSystemEventArgs = System.IO.FileSystemEventArgs;
using RenamedEventHandler = System.IO.RenamedEventHandler;
using ErrorEventHandler = System.IO.ErrorEventHandler;
using ErrorEventArgs = System.IO.ErrorEventArgs;

namespace SolsaTec.WebEdit
{
    /// <summary>
    /// Always work on WebEditFileInfo
    /// </summary>
    public sealed class WebEditFiles : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebEditFiles));

        /// <summary>
        /// Built during type initialization; if the web edit directory is missing, the
        /// constructor's exception surfaces as TypeInitializationException on first use of
        /// Instance.
        /// </summary>
        private static readonly WebEditFiles instance = new WebEditFiles();

        private readonly FileSystemWatcher watcher;

        /// <summary>
        /// Guarded by lock(this); Add replaces any entry whose local path matches
        /// case-insensitively.
        /// </summary>
        private readonly List<WebEditFileInfo> webEditFileInfos = new List<WebEditFileInfo>();

        private Action<WebEditFileInfo> mChangedDelegate;

        /// <summary>
        /// Custom accessors use compare-and-swap retries so concurrent subscribe and unsubscribe
        /// calls are not lost.
        /// </summary>
        public event Action<WebEditFileInfo> Changed
        {
            add
            {
                var cd = mChangedDelegate;
                Action<WebEditFileInfo> prev;
                do
                {
                    prev = cd;
                    var next = (Action<WebEditFileInfo>)Delegate.Combine(prev, value);
                    cd = Interlocked.CompareExchange(ref mChangedDelegate, next, prev);
                } while (cd != prev);
            }
            remove
            {
                var cd = mChangedDelegate;
                Action<WebEditFileInfo> prev;
                do
                {
                    prev = cd;
                    var next = (Action<WebEditFileInfo>)Delegate.Remove(prev, value);
                    cd = Interlocked.CompareExchange(ref mChangedDelegate, next, prev);
                } while (cd != prev);
            }
        }

        public static WebEditFiles Instance
        {
            get
            {
                return instance;
            }
        }

        private readonly WebEditUploadWorker uploader;

        private WebEditFiles()
        {
            var weditDir = new DirectoryInfo(DirectoryUtils.PATH_WEB_EDIT_DIR);
            if (!weditDir.Exists)
            {
                throw new ApplicationException(Resources.SolsaTecWebEditDirMissing);
            }
            // Existing manifests are loaded before the watcher starts, so the list is filled
            // before any event can look it up.
            BuildWebEditFilesFromExistingDirectories(weditDir);
            watcher = new FileSystemWatcher(DirectoryUtils.PATH_WEB_EDIT_DIR)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName
            };
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Renamed += new RenamedEventHandler(OnChanged);
            watcher.EnableRaisingEvents = true;
            // Watcher errors, such as a buffer overflow, are only logged; changes missed because
            // of them are not replayed.
            watcher.Error += new ErrorEventHandler(OnWatcherError);

            uploader = new WebEditUploadWorker();
        }

        private void BuildWebEditFilesFromExistingDirectories(DirectoryInfo d)
        {

            foreach (var childDir in d.GetDirectories())
            {
                try
                {

                    string manifestPath = Path.Combine(childDir.FullName, WebEditFileInfo.ManifestFileName);
                    // A folder without a manifest is deleted only when last written more than a
                    // day ago; one written 25 hours ago is removed, one written 2 hours ago falls
                    // through.
                    if (!File.Exists(manifestPath))
                    {
                        /* If we didn't find manifest, and lastwrite is bigger than 1 day ago, delete it. */
                        if (System.DateTime.Now - childDir.LastWriteTime > TimeSpan.FromDays(1))
                        {
                            Log.InfoFormat(SolsaTec.Resources.SolsaTec_WebEditFiles_BuildWebEditFilesFromExistingDirectories_UnrecognizedDirectory, childDir.FullName);
                            childDir.Delete(true);
                            continue;
                        }
                    }
                    // A younger folder without a manifest reaches here, and ReadAllText throws
                    // FileNotFoundException, an IOException; the catch below skips the folder and
                    // keeps it on disk.
                    var json = File.ReadAllText(manifestPath, Encoding.UTF8);
                    if (string.IsNullOrEmpty(json))
                    {
                        Log.InfoFormat(SolsaTec.Resources.SolsaTec_WebEditFiles_BuildWebEditFilesFromExistingDirectories_ManifestInvalid, childDir.FullName);
                        childDir.Delete(true);
                        continue;
                    }
                    var info = JsonUtils.DeserializeObject<WebEditFileInfo>(json);
                    // Deserialization can yield null, for example when the JSON text is "null".
                    if (info == null || !info.IsValid())
                    {
                        Log.InfoFormat(SolsaTec.Resources.SolsaTec_WebEditFiles_BuildWebEditFilesFromExistingDirectories_ManifestIsSomethingElese, childDir.FullName);
                        childDir.Delete(true);
                        continue;
                    }
                    webEditFileInfos.Add(info);
                }
                catch (System.IO.IOException ex)
                {
                    Log.Debug(ex);
                }
                catch (JsonException ex)
                {
                    Log.Debug(ex);
                }
            }
        }

        private void OnWatcherError(object sender, ErrorEventArgs e)
        {
            Log.Error(Resources.SolsaTec_WebEditFiles_OnWatcherError, e.GetException());
        }

        public void Dispose()
        {
            // Event raising is switched off before disposal, so no handler fires on a disposed
            // watcher.
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }

        void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Copied to a local so a concurrent unsubscribe cannot clear it between the check and
            // the call; this runs on a watcher thread.
            var handler = mChangedDelegate;
            if (handler != null)
            {
                // Only events for a registered file's exact path pass; writes to manifest.json or
                // other files in the folder find no entry and are ignored.
                var info = GetWebEditFileInfoByLocalPath(e.FullPath);
                if (info == null)
                {
                    return;
                }
                handler(info);
            }
        }

        private WebEditFileInfo GetWebEditFileInfoByLocalPath(string localPath)
        {
            // Shares lock(this) with Add, Remove and ResumeWebEditFiles; the handler itself is
            // called after the lock is released.
            lock (this)
            {
                foreach (var info in webEditFileInfos)
                {
                    if (info.LocalPath.Equals(localPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        public void Add(string localPath, long lastMTime, WebEditInfoBean info)
        {
            var fileInfo = new WebEditFileInfo(localPath, lastMTime, info);
            lock (this)
            {
                // Removes any earlier entry for the same path first, so adding the same path again
                // does not duplicate it.
                RemoveWebEditFileInfoByLocalPath(localPath);
                webEditFileInfos.Add(fileInfo);
            }
            // The manifest is written outside the lock, into the folder of localPath, which must
            // already exist.
            fileInfo.Write();
        }

        /// <summary>
        /// Callers must hold lock(this); only the first matching entry is removed.
        /// </summary>
        private void RemoveWebEditFileInfoByLocalPath(string localPath)
        {
            for (var i = 0; i < webEditFileInfos.Count; i++)
            {
                if (webEditFileInfos[i].LocalPath.Equals(localPath, StringComparison.OrdinalIgnoreCase)) 
                {
                    webEditFileInfos.RemoveAt(i);
                    return;
                }
            }
        }

        public void Remove(WebEditFileInfo info)
        {
            lock (this)
            {
                RemoveWebEditFileInfoByLocalPath(info.LocalPath);
            }
            // The entry is removed before its folder is deleted, so watcher events from the
            // deletion find no entry.
            info.DeleteAll();
        }

        public void ResumeWebEditFiles()
        {
            lock (this)
            {
                foreach (var info in webEditFileInfos)
                {
                    // Each loaded entry is queued once for immediate processing.
                    uploader.EnqueueImmediately(info);
                }
                // Subscribed on every call, so calling this twice would queue each change twice.
                Changed += CheckSaveChanges;
                uploader.StartUploadThread();
            }
        }

        public void MarkFileUploadFinish()
        {
            uploader.SignalWaiters();
        }

        public void AddDirectlyToUploadThread(string localPath, long lastMTime, WebEditInfoBean info)
        {
            var fileInfo = new WebEditFileInfo(localPath, lastMTime, info);
            // The entry is neither registered nor given a manifest, so watcher events for it are
            // not forwarded; it is queued with the uploader's delay.
            uploader.EnqueueWithDelay(fileInfo);
        }

        private void CheckSaveChanges(WebEditFileInfo info)
        {
            uploader.EnqueueImmediately(info);
        }
    }
}
