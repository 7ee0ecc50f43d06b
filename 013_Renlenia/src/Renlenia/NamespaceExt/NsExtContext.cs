/*
 * Holds process-wide shell-extension state that comes from the desktop client: the user root path,
 * folder suffix and mirror naming choice, the sandbox list, and Explorer's hide-extensions
 * setting. Path and sandbox data are fetched through the pipe client on first read while the
 * desktop client runs, and stay empty otherwise. CheckAndRefresh compares a timestamp at the start
 * of a shared memory-mapped file with the last one seen; when it differs, it refetches everything
 * and refreshes the shell namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using log4net;
using Microsoft.Win32;
using Renlenia.Common;
using Renlenia.Common.Models.ShellNamespace;
using Renlenia.NamespaceExt.NamedPipe;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace Renlenia.NamespaceExt
{
    public sealed class NsExtContext
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(NsExtContext));
        /// <summary>
        /// Guards the sandbox list and the memory-mapped-file check and refresh; the path fields
        /// rely on volatile instead.
        /// </summary>
        private readonly object locker = new object();
        private readonly RegistryMonitor registryMonitor;
        /// <summary>
        /// Last timestamp read from the mapping; it starts at 0, so the first read of any nonzero
        /// stamp counts as a change.
        /// </summary>
        private long metaFileTimeStamp;
        private MemoryMappedFile metaFilePtr;
        private MemoryMappedViewStream metaFileView;
        private volatile bool hideFileExt = true;
        private IEnumerable<SandboxInfo> sandboxInfoList = Enumerable.Empty<SandboxInfo>();
        /// <summary>
        /// Built by the static initializer, so the first use of Instance reads the registry and
        /// starts the monitor.
        /// </summary>
        private static readonly NsExtContext instance = new NsExtContext();
        private volatile string userRootPath;
        private volatile string syncFolderSuffix;
        private volatile bool useNewMirrorName;

        private NsExtContext()
        {
            HideFileExt = RegistryUtils.IsHideFileExtEnabled();
            registryMonitor = new RegistryMonitor(RegistryHive.CurrentUser,
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced");
            Initialize();
        }

        public static NsExtContext Instance => instance;

        public bool HideFileExt
        {
            get => hideFileExt;
            private set => hideFileExt = value;
        }

        public string UserRootPath
        {
            get
            {
                // An empty path is fetched again on each read while the desktop client is running;
                // otherwise null or empty is returned. Pipe errors are not caught here and reach
                // the caller.
                if (string.IsNullOrEmpty(userRootPath))
                {
                    if (PipeClientBase.IsDesktopClientRunning())
                    {
                        FetchUserRootPath();
                    }
                }

                return userRootPath;
            }
        }

        public IEnumerable<SandboxInfo> SandboxInfoList
        {
            get
            {
                lock (locker)
                {
                    // An empty list, including one left by a failed fetch, triggers a new fetch on
                    // every read.
                    if (!sandboxInfoList.Any())
                    {
                        if (PipeClientBase.IsDesktopClientRunning())
                        {
                            FetchSandboxInfoList();
                        }
                    }

                    // Each entry goes through Clone lazily as the caller enumerates, which is
                    // after the lock has been released.
                    return sandboxInfoList.Select(info => info.Clone());
                }
            }
        }

        /// <summary>
        /// 镜像路径包含后缀
        /// </summary>
        public string MirrorDir
        {
            get
            {
                // The older scheme puts a fixed folder name before the suffix; the newer one uses
                // the suffix alone, e.g. root C:\Data with suffix Box gives C:\Data\Box.
                if (!useNewMirrorName)
                {
                    return Path.Combine(UserRootPath, "我的坚果云" + syncFolderSuffix);
                }
                else
                {
                    return Path.Combine(UserRootPath, syncFolderSuffix);
                }
            }
        }

        public string AppTempDir => Path.Combine(UserRootPath, "AppTemp" + syncFolderSuffix);


        private void Initialize()
        {
            try
            {
                registryMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
                registryMonitor.RegChanged += OnRegistryMonitorOnChanged;
                registryMonitor.Error += OnRegistryMonitorOnError;
                registryMonitor.Start();
                logger.Info("Start registry monitor of large icon size");
            }
            catch (Exception e)
            {
                logger.Error("Unable to start watching registry", e);
            }
        }

        private void OnRegistryMonitorOnError(object sender, ErrorEventArgs e)
        {
            logger.Warn("Error on registry changes:", e.GetException());
            // After an error the monitor is stopped and disposed, and HideFileExt keeps its last
            // value.
            FreeResources();
        }

        private void OnRegistryMonitorOnChanged(object sender, EventArgs e)
        {
            logger.Info("Detected registry changed");
            HideFileExt = RegistryUtils.IsHideFileExtEnabled();
        }

        private void FreeResources()
        {
            try
            {
                if (registryMonitor != null)
                {
                    registryMonitor.Stop();
                    registryMonitor.RegChanged -= OnRegistryMonitorOnChanged;
                    registryMonitor.Error -= OnRegistryMonitorOnError;
                    registryMonitor.Dispose();
                    logger.Info("Free registry monitor resources");
                }
            }
            catch (Exception e)
            {
                logger.Error("Unable to free registry monitor resources: ", e);
            }
        }

        public bool IsPathASandboxRoot(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // Matching is exact apart from case, with no path normalization, so a trailing
            // separator prevents a match; entries without a local path are skipped.
            return SandboxInfoList
                .Select(item => item.Sandbox?.LocalAbsPath)
                .Where(item => !string.IsNullOrEmpty(item))
                .Any(item => item.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsPathInSharedSandboxRoots(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            foreach (var item in SandboxInfoList)
            {
                // Only synced, non-private sandboxes count, and includeSelf false means a sandbox
                // root itself is not a match, only paths below it.
                if (item.SyncState == SandboxSyncState.NotSynced) continue;
                if (item.IsPrivate) continue;
                var sandboxLocalAbsPath = item.Sandbox?.LocalAbsPath;
                if (!string.IsNullOrEmpty(sandboxLocalAbsPath)
                    && DirectoryUtils.IsDescendant(sandboxLocalAbsPath, path, includeSelf: false))
                    return true;
            }

            return false;
        }

        public SandboxInfo GetSandboxInfoFromId(long sndId)
        {
            // The lock is reentrant, so taking it again inside SandboxInfoList on the same thread
            // does not block; null is returned when no ID matches.
            lock (locker)
            {
                return SandboxInfoList.FirstOrDefault(item => item.SandboxId == sndId);
            }
        }

        private void FetchSandboxInfoList()
        {
            try
            {
                sandboxInfoList = NsExtPipeClient.Instance.FetchSandboxInfoList();
            }
            catch (Exception e)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Unable to fetch sandbox list from server", e);
                }
            }
        }

        private void FetchUserRootPath()
        {
            // Exceptions reach the caller, and the three volatile fields are written separately,
            // so a concurrent reader can see a new root with an old suffix.
            UserDataPathModel pathModel = NsExtPipeClient.Instance.GetUserRootPath();
            userRootPath = pathModel.RootPath;
            syncFolderSuffix = pathModel.PathSuffix;
            useNewMirrorName = pathModel.UseNewMirrorName;
        }

        public void CheckAndRefresh()
        {
            lock (locker)
            {
                // The lock is held through the refresh, so SandboxInfoList readers wait until the
                // new list is in place.
                if (IsDirty())
                {
                    RefreshContext();
                }
            }
        }

        private bool IsDirty()
        {
            try
            {
                // Reopens the mapping when it is missing or its handle is closed or invalid.
                if (metaFilePtr == null || metaFilePtr.SafeMemoryMappedFileHandle.IsClosed ||
                    metaFilePtr.SafeMemoryMappedFileHandle.IsInvalid)
                {
                    metaFilePtr = MemoryMappedFile.OpenExisting(Constants.NSEXT_CONTEXT_MMF_NAME);
                }

                if (metaFileView == null || !metaFileView.CanRead)
                {
                    metaFileView = metaFilePtr.CreateViewStream(0, 0, MemoryMappedFileAccess.Read);
                }

                // The view is reused across calls, so it is rewound before each read.
                metaFileView.Position = 0;

                using (var rd = new BinaryReader(metaFileView, System.Text.Encoding.UTF8, leaveOpen: true))
                {
                    var lastWriteTime = rd.ReadInt64();
                    // Any difference counts, not only an increase; e.g. stored 0 and read 5 means
                    // dirty and stores 5, and a later read of 5 is clean.
                    if (lastWriteTime != metaFileTimeStamp)
                    {
                        // The stamp is recorded before refreshing, so a failed refresh is not
                        // retried until the stamp changes again.
                        metaFileTimeStamp = lastWriteTime;
                        return true;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // The desktop client has not created the mapping file yet
                logger.Info("The mapping file hasn't create yet, skip this check");
            }
            catch (Exception e)
            {
                logger.Warn("Error on checking context dirty", e);
            }

            return false;
        }

        private void RefreshContext()
        {
            try
            {
                // The root path and sandbox list are fetched before the shell updates; an
                // exception in any step skips the rest and is only logged.
                FetchUserRootPath();
                FetchSandboxInfoList();
                ShellHelper.UpdateNamespaceExtTarget();
                ShellHelper.RefreshNamespaceRoot();
            }
            catch (Exception e)
            {
                logger.Warn("Unable to refresh context", e);
            }
        }
    }
}
