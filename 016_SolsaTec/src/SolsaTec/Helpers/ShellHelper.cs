using log4net;
using Microsoft.Win32;
using Renlenia.Common;
using SolsaTec.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// The client's calls into the desktop shell: opening files and folders, telling the shell
    /// that items changed, and asking whether a notice may be shown now.
    /// No copy of this class came with the client; its members are the ones the client's callers
    /// use. On Windows it goes through explorer.exe and shell32; elsewhere it opens items with
    /// xdg-open and the change notices (which only refresh Explorer's overlays) do nothing.
    /// </summary>
    public static class ShellHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ShellHelper));

        /// <summary>Values of SHQueryUserNotificationState.</summary>
        public enum QueryUserNotificationState
        {
            QUNS_NOT_PRESENT = 1,
            QUNS_BUSY = 2,
            QUNS_RUNNING_D3D_FULL_SCREEN = 3,
            QUNS_PRESENTATION_MODE = 4,
            QUNS_ACCEPTS_NOTIFICATIONS = 5,
            QUNS_QUIET_TIME = 6,
            QUNS_APP = 7
        }

        private const int SHCNE_UPDATEDIR = 0x00001000;
        private const int SHCNE_UPDATEITEM = 0x00002000;
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;
        private const uint SHCNF_PATHW = 0x0005;
        private const uint SHCNF_FLUSHNOWAIT = 0x3000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        private static extern void SHChangeNotifyIdList(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out QueryUserNotificationState state);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        #region open

        /// <summary>Opens the file with the application associated with it.</summary>
        public static void OpenFileWithApp(string absPath)
        {
            if (IsWindows)
            {
                Start(absPath, null);
            }
            else
            {
                Start("xdg-open", Quote(absPath));
            }
        }

        /// <summary>Shows the file's folder with the file selected.</summary>
        public static void OpenFileInExplorer(string absPath)
        {
            OpenFileInExplorer(absPath, true);
        }

        /// <summary>
        /// Shows the item's folder, selecting the item when <paramref name="select"/> is set;
        /// without it the item itself is opened (a folder shows its content).
        /// </summary>
        public static void OpenFileInExplorer(string absPath, bool select)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return;
            }
            if (IsWindows)
            {
                Start("explorer.exe", select ? "/select," + Quote(absPath) : Quote(absPath));
                return;
            }
            // xdg-open cannot select an item; the folder holding it is shown instead.
            string target = select && !Directory.Exists(absPath) ? Path.GetDirectoryName(absPath) : absPath;
            Start("xdg-open", Quote(target));
        }

        /// <summary>Shows the folder's content.</summary>
        public static void OpenFolderInExplorer(string absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return;
            }
            Start(IsWindows ? "explorer.exe" : "xdg-open", Quote(absPath));
        }

        /// <summary>
        /// Shows the item and returns whether something was shown. A folder is opened; a file is
        /// selected in its folder when <paramref name="selectIfIsFile"/> (or
        /// <paramref name="shouldOnlySelectIfExists"/>) is set, else opened with its application.
        /// A path not on disk returns false with <paramref name="ignoreIfNotSynced"/>, or when only
        /// selection was asked without <paramref name="shouldFallbackToFolder"/>; otherwise the
        /// nearest existing folder above it is shown when falling back is allowed.
        /// The callers name different subsets of these switches, so they share one signature.
        /// </summary>
        public static bool OpenPathInExplorer(string absolutePath, bool selectIfIsFile = true,
            bool shouldFallbackToFolder = true, bool ignoreIfNotSynced = false, bool shouldOnlySelectIfExists = false)
        {
            if (string.IsNullOrEmpty(absolutePath))
            {
                return false;
            }
            if (Directory.Exists(absolutePath))
            {
                OpenFolderInExplorer(absolutePath);
                return true;
            }
            if (File.Exists(absolutePath))
            {
                if (selectIfIsFile || shouldOnlySelectIfExists)
                {
                    OpenFileInExplorer(absolutePath, true);
                }
                else
                {
                    OpenFileWithApp(absolutePath);
                }
                return true;
            }
            if (ignoreIfNotSynced || !shouldFallbackToFolder)
            {
                return false;
            }
            string parent = Path.GetDirectoryName(absolutePath);
            while (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
            {
                parent = Path.GetDirectoryName(parent);
            }
            if (string.IsNullOrEmpty(parent))
            {
                return false;
            }
            OpenFolderInExplorer(parent);
            return true;
        }

        /// <summary>Shows the folder with the given items (full paths or names in it) selected.</summary>
        public static void OpenItemsInExplorerAndSelect(string folder, IEnumerable<string> items, bool openFolderIfNoneExists)
        {
            List<string> existing = (items ?? Enumerable.Empty<string>())
                .Select(i => Path.IsPathRooted(i) ? i : Path.Combine(folder, i))
                .Where(i => Directory.Exists(i) || File.Exists(i))
                .ToList();
            if (existing.Count == 0)
            {
                if (openFolderIfNoneExists)
                {
                    OpenFolderInExplorer(folder);
                }
                return;
            }
            if (existing.Count == 1 || !IsWindows)
            {
                OpenFileInExplorer(existing[0], true);
                return;
            }
            // explorer.exe selects a single item per call.
            OpenFileInExplorer(existing[0], true);
        }

        /// <summary>Opens a downloaded file the way the user asked (open, or "open with").</summary>
        public static void OpenTargetFile(string absPath, FileOpenType openType)
        {
            if (openType == FileOpenType.OpenWith && IsWindows)
            {
                Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + absPath);
                return;
            }
            if (openType == FileOpenType.None)
            {
                return;
            }
            OpenFileWithApp(absPath);
        }

        #endregion

        #region change notices

        /// <summary>Tells the shell the item (file or folder) changed, refreshing its overlay.</summary>
        public static void NotifyItemChange(string absPath)
        {
            if (!IsWindows || string.IsNullOrEmpty(absPath))
            {
                return;
            }
            try
            {
                SHChangeNotify(Directory.Exists(absPath) ? SHCNE_UPDATEDIR : SHCNE_UPDATEITEM,
                    SHCNF_PATHW | SHCNF_FLUSHNOWAIT, absPath, IntPtr.Zero);
            }
            catch (Exception e)
            {
                log.Warn("SHChangeNotify failed for " + absPath, e);
            }
        }

        public static void NotifyShellItemChange(string absPath)
        {
            NotifyItemChange(absPath);
        }

        public static void NotifyShellItemChange(RenleniaPath path)
        {
            if (path == null)
            {
                return;
            }
            NotifyItemChange(path.ToAbsolutePath());
        }

        /// <summary>Asks the shell to reload its view of the namespace extension and overlays.</summary>
        public static void NotifyShellServiceRefresh()
        {
            if (!IsWindows)
            {
                return;
            }
            try
            {
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST | SHCNF_FLUSHNOWAIT, null, IntPtr.Zero);
            }
            catch (Exception e)
            {
                log.Warn("SHChangeNotify (assoc changed) failed", e);
            }
        }

        /// <summary>The set of sync roots changed (a folder bound or unbound).</summary>
        public static void NotifySyncRootsRefreshment()
        {
            NotifyShellServiceRefresh();
        }

        /// <summary>Nothing runs in the background for the refresh; kept for the exit path.</summary>
        public static void CloseShellServiceRefresher()
        {
        }

        private static NamespaceExtTarget? namespaceExtTarget;

        /// <summary>
        /// Where the namespace entry is registered, as last read by <see cref="UpdateNamespaceExtTarget"/>
        /// (the first use reads it too).
        /// </summary>
        public static NamespaceExtTarget NamespaceExtTarget
        {
            get
            {
                if (!namespaceExtTarget.HasValue)
                {
                    namespaceExtTarget = ReadNamespaceExtTarget();
                }
                return namespaceExtTarget.Value;
            }
        }

        /// <summary>
        /// Reads again where the namespace entry is registered (the registration tool moves it) and
        /// asks the shell to reload its view.
        /// </summary>
        public static void UpdateNamespaceExtTarget()
        {
            namespaceExtTarget = ReadNamespaceExtTarget();
            NotifyShellServiceRefresh();
        }

        /// <summary>
        /// Pinned to the navigation pane's tree (System.IsPinnedToNameSpaceTree on the root's CLSID),
        /// else the hive holding the root's CLSID: the machine's when the tool registered it there,
        /// else the user's. With no entry at all (as off Windows) the user's.
        /// </summary>
        private static NamespaceExtTarget ReadNamespaceExtTarget()
        {
            try
            {
                using (RegistryKey clsid = Registry.ClassesRoot.OpenSubKey(NetFrameworkResources.NAMESPACE_EXT_HANDLER))
                {
                    if (clsid != null && Equals(clsid.GetValue("System.IsPinnedToNameSpaceTree"), 1))
                    {
                        return NamespaceExtTarget.NavigationPane;
                    }
                }
                using (RegistryKey machine = Registry.LocalMachine.OpenSubKey(@"Software\Classes\" + NetFrameworkResources.NAMESPACE_EXT_HANDLER))
                {
                    return machine != null ? NamespaceExtTarget.Hklm : NamespaceExtTarget.Hkcu;
                }
            }
            catch (Exception e)
            {
                log.Warn("Cannot read the namespace extension's registration", e);
                return NamespaceExtTarget.Hkcu;
            }
        }

        /// <summary>Tells the shell the namespace root's children changed, so it lists them again.</summary>
        public static void RefreshNamespaceRoot()
        {
            IntPtr pidl = GetPIDLFromPath("::" + NetFrameworkResources.NAMESPACE_EXT_HANDLER.Substring("CLSID\\".Length));
            if (pidl == IntPtr.Zero)
            {
                return;
            }
            try
            {
                SHChangeNotifyIdList(SHCNE_UPDATEDIR, SHCNF_IDLIST | SHCNF_FLUSHNOWAIT, pidl, IntPtr.Zero);
            }
            catch (Exception e)
            {
                log.Warn("SHChangeNotify failed for the namespace root", e);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        /// <summary>
        /// The shell's item ID list of a path or parsing name; the caller frees it with
        /// Marshal.FreeCoTaskMem. IntPtr.Zero when the shell cannot parse it, and off Windows.
        /// </summary>
        public static IntPtr GetPIDLFromPath(string path)
        {
            if (!IsWindows || string.IsNullOrEmpty(path))
            {
                return IntPtr.Zero;
            }
            try
            {
                IntPtr pidl;
                uint attributes;
                return SHParseDisplayName(path, IntPtr.Zero, out pidl, 0, out attributes) == 0 ? pidl : IntPtr.Zero;
            }
            catch (Exception e)
            {
                log.Warn("SHParseDisplayName failed for " + path, e);
                return IntPtr.Zero;
            }
        }

        /// <summary>Whether the namespace entry sits under "This PC"; never off Windows.</summary>
        public static bool IsNamespaceUnderMyComputer()
        {
            return false;
        }

        /// <summary>Restarts Explorer so namespace changes show; off Windows nothing to restart.</summary>
        public static Task RestartExplorerAsync()
        {
            if (!IsWindows)
            {
                return Task.FromResult(0);
            }
            return Task.Run(() =>
            {
                foreach (Process p in Process.GetProcessesByName("explorer"))
                {
                    try
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                    catch (Exception e)
                    {
                        log.Warn("Explorer restart: " + e.Message);
                    }
                }
                Start("explorer.exe", null);
            });
        }

        #endregion

        #region notifications and shutdown

        public static bool QueryUserNotification(out QueryUserNotificationState state)
        {
            state = QueryUserNotificationState.QUNS_ACCEPTS_NOTIFICATIONS;
            if (!IsWindows)
            {
                return true;
            }
            try
            {
                return SHQueryUserNotificationState(out state) == 0;
            }
            catch (Exception e)
            {
                log.Warn("SHQueryUserNotificationState failed", e);
                return false;
            }
        }

        /// <summary>True when the user is not in a full-screen, presentation or quiet state.</summary>
        public static bool IsOkToSendUserNotification()
        {
            QueryUserNotificationState state;
            return !QueryUserNotification(out state) || state == QueryUserNotificationState.QUNS_ACCEPTS_NOTIFICATIONS;
        }

        /// <summary>Shuts the machine down once syncing went idle ("shut down when done").</summary>
        public static void ShutdownAndWait()
        {
            if (IsWindows)
            {
                Start("shutdown.exe", "/s /t 60");
            }
            else
            {
                log.Info("Shutdown on idle requested; not done on this platform.");
            }
        }

        /// <summary>Cancels a pending shutdown started by <see cref="ShutdownAndWait"/>.</summary>
        public static void CancelShutdown()
        {
            if (IsWindows)
            {
                Start("shutdown.exe", "/a");
            }
        }

        #endregion

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        private static void Start(string file, string args)
        {
            try
            {
                ProcessStartInfo info = args == null ? new ProcessStartInfo(file) : new ProcessStartInfo(file, args);
                info.UseShellExecute = IsWindows;
                Process.Start(info);
            }
            catch (Exception e)
            {
                log.Warn("Cannot start " + file + " " + args + ": " + e.Message);
            }
        }
    }
}
