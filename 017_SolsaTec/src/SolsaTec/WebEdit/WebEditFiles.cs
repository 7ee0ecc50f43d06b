/*
 * Keeps one process-wide list of edit entries and watches the web edit directory tree for writes
 * and renames. At startup the list is rebuilt from the manifest in each subdirectory. A change to
 * a path matching a tracked entry raises Changed with that entry. After ResumeWebEditFiles has
 * run, each such entry and each resumed entry goes to the upload worker. The list is guarded by
 * locking on the instance, while manifest writes and directory deletion happen outside the lock.
 */
using Newtonsoft.Json;
using SyvoNor.Utils;
using System;
using Pri.LongPath;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using Downstream;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.WebEdit {
  public sealed class WebEditFiles : IDisposable {
    private static readonly ILog logger = LogManager
        .GetLogger(typeof(WebEditFiles));

    /// <summary>
    /// Built on first use of the type. An ApplicationException from the constructor, when the web
    /// edit directory is missing, surfaces as a TypeInitializationException.
    /// </summary>
    private static readonly WebEditFiles instance = new WebEditFiles();

    public event Action<WebEditFileInfo> Changed;

    public static WebEditFiles Instance {
      get {
        return instance;
      }
    }

    private readonly List<WebEditFileInfo> files = new List<WebEditFileInfo>();

    private readonly FileSystemWatcher fsWatcher;
    private readonly WebEditUploadWorker uploadThreadPool;

    private WebEditFiles() {
      DirectoryInfo webEditDir = new DirectoryInfo(
          DirectoryUtils.PATH_WEB_EDIT_DIR);
      if (!webEditDir.Exists) {
        throw new ApplicationException("Web edit dir not created");
      }

      // Entries are loaded before the watcher starts, so the list is complete before any Changed
      // event looks it up.
      ResumeAllEditDir(webEditDir);

      fsWatcher = new FileSystemWatcher(DirectoryUtils.PATH_WEB_EDIT_DIR) {
        IncludeSubdirectories = true,
        NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
      };
      fsWatcher.Changed += OnFileChanged;
      fsWatcher.Renamed += OnFileChanged;
      fsWatcher.EnableRaisingEvents = true;
      fsWatcher.Error += OnFsError;

      uploadThreadPool = new WebEditUploadWorker();
    }

    private void ResumeAllEditDir(DirectoryInfo webEditDir) {
      foreach (DirectoryInfo dir in webEditDir.GetDirectories()) {
        try {
          String manifestFile = Path.Combine(dir.FullName,
              WebEditFileInfo.ManifestFileName);
          // A directory without a manifest is deleted only if it was last written more than a day
          // ago. A younger one falls through to the read below, so it is neither deleted nor added
          // to the list.
          if (!File.Exists(manifestFile)) {
            if (
                  DateTime.Now - dir.LastWriteTime
                  > TimeSpan.FromDays(1)) {
              logger.InfoFormat("Remove unfinished webedit dir {0}", dir.FullName);
              dir.Delete(true);
              continue;
            }
          }

          String manifest = File.ReadAllText(manifestFile, Encoding.UTF8);
          if (String.IsNullOrEmpty(manifest)) {
            logger.InfoFormat("Remove empty webedit dir {0}", dir.FullName);
            dir.Delete(true);
            continue;
          }

          WebEditFileInfo fileInfo = JsonUtils.DeserializeObject<WebEditFileInfo>(
              manifest);
          if (fileInfo == null || !fileInfo.IsValid()) {
            logger.InfoFormat(
                "Remove invalid webedit dir, dir name is {0}",
                dir.FullName);

            dir.Delete(true);
            continue;
          }

          files.Add(fileInfo);
        } catch (IOException e) {
          logger.Debug(e);
        } catch (JsonException e) {
          logger.Debug(e);
        }
      }
    }

    private void OnFsError(object sender, System.IO.ErrorEventArgs e) {
      logger.Error("ws filesystem error", e.GetException());
    }

    public void Dispose() {
      fsWatcher.EnableRaisingEvents = false;
      fsWatcher.Dispose();
    }

    /// <summary>
    /// Runs on a watcher thread. Events for paths matching no tracked LocalPath are dropped.
    /// </summary>
    private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e) {
      var action = Changed;
      if (action != null) {
        var fileInfo = GetFileInfo(e.FullPath);
        if (fileInfo != null) {
          action(fileInfo);
        }
      }
    }

    private WebEditFileInfo GetFileInfo(String fullPath) {
      lock (this) {
        foreach (var info in files) {
          if (info.LocalPath.Equals(fullPath,
              StringComparison.OrdinalIgnoreCase)) {
            return info;
          }
        }
      }
      return null;
    }

    public void Add(String localPath, long lastMTime, WebEditInfoBean info) {
      WebEditFileInfo fileInfo = new WebEditFileInfo(localPath, lastMTime, info);
      lock (this) {
        // Replaces any earlier entry with the same path, compared case-insensitively, so each path
        // has one entry. The manifest is then rewritten outside the lock.
        removeInfoFromManifest(localPath);
        files.Add(fileInfo);
      }
      fileInfo.Write();
    }

    private void removeInfoFromManifest(String path) {
      // Removes only the first match. Both callers hold the lock.
      for (int i = 0; i < files.Count; i++) {
        if (files[i].LocalPath.Equals(path,
            StringComparison.OrdinalIgnoreCase)) {
          files.RemoveAt(i);
          break;
        }
      }
    }

    public void Remove(WebEditFileInfo info) {
      lock (this) {
        removeInfoFromManifest(info.LocalPath);
      }

      // Deletes the entry's whole directory, manifest included, once the entry has left the list.
      info.DeleteAll();
    }

    public void ResumeWebEditFiles() {
      lock (this) {
        foreach (var fileInfo in files) {
          uploadThreadPool.EnqueueIfNew(fileInfo);
        }

        // File changes reach the worker only after this subscription, and the worker is started
        // last.
        Changed += OnFileInfoChanged;
        uploadThreadPool.Start();
      }
    }

    public void MarkFileUploadFinish() {
      uploadThreadPool.NotifyWaiters();
    }

    public void AddDirectlyToUploadThread(String localPath, long lastMTime,
        WebEditInfoBean info) {
      // The entry is queued with a delay but is neither added to the list nor written as a
      // manifest. File changes therefore never match it, and it is not resumed after a restart.
      var fileInfo = new WebEditFileInfo(localPath, lastMTime, info);
      uploadThreadPool.EnqueueWithDelayIfNew(fileInfo);
    }

    private void OnFileInfoChanged(WebEditFileInfo fileInfo) {
      uploadThreadPool.EnqueueIfNew(fileInfo);
    }
  }
}
