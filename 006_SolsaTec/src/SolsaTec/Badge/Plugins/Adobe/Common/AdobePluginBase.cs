using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;

namespace SolsaTec.Badge.Plugins.Adobe.Common
{
    /// <summary>
    /// An Adobe application followed through its main window alone: the open document is read
    /// from the window title (GetFileFullPath), one badge per document, current while the
    /// application's window is in front.
    /// </summary>
    public abstract class AdobePluginBase : PluginBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdobePluginBase));
        private readonly MsaaEventSource _events;
        private readonly CommonBadgeStatePool _pool = new CommonBadgeStatePool();
        private readonly object _subscriptionLock = new object();
        private IDisposable[] _subscriptions;
        private string _currentPath;

        protected AdobePluginBase(MsaaEventSource msaaEventSource)
        {
            _events = msaaEventSource;
        }

        /// <summary>Process name of the application.</summary>
        public string ProcessName { get; protected set; }

        /// <summary>Class of the application's main window.</summary>
        public string WindowClassName { get; protected set; }

        /// <summary>What the main window's title shows before the document path.</summary>
        public string WindowTilePrefix { get; protected set; }

        public override IBadgeStatePool BadgeStatePool => _pool;

        /// <summary>The document shown in the main window hWnd, read from its title.</summary>
        public abstract string GetFileFullPath(IntPtr hWnd);

        /// <summary>Whether hWnd belongs to the application.</summary>
        public abstract bool CheckHWndFromAdobe(IntPtr hWnd);

        /// <summary>Whether hWnd is the application's main window.</summary>
        public abstract bool CheckHWndIsAncestorWindow(IntPtr hWnd);

        public override Task ConnectToRunningAppAsync()
        {
            return Task.Run(() =>
            {
                if (Process.GetProcessesByName(ProcessName).Length == 0)
                {
                    throw new FileNotFoundException(ProcessName + " is not running.");
                }
                lock (_subscriptionLock)
                {
                    if (_subscriptions != null || _events.SystemForegroundChange == null) return;
                    _subscriptions = new[]
                    {
                        _events.SystemForegroundChange.Subscribe(OnWindowChanged),
                        _events.WindowNameChange.Subscribe(OnWindowChanged),
                        _events.WindowMinimize.Subscribe(hwnd => { if (CheckHWndFromAdobe(hwnd)) OnWindowIsActiveChanged(false); }),
                        _events.WindowMoveOrResize.Subscribe(e => { if (CheckHWndFromAdobe(e.Item1)) OnWindowChanged(e.Item1); }),
                    };
                }
            });
        }

        private void OnWindowChanged(IntPtr hwnd)
        {
            try
            {
                if (!CheckHWndFromAdobe(hwnd))
                {
                    // Another application came to the front.
                    if (NativeMethods.GetForegroundWindow() == hwnd) OnWindowIsActiveChanged(false);
                    return;
                }
                var mainWindow = CheckHWndIsAncestorWindow(hwnd) ? hwnd : NativeMethods.GetAncestor(hwnd, NativeMethods.AncestorFlags.RootOwner);
                var path = GetFileFullPath(mainWindow);
                DropClosedDocuments(path);
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    OnCurrentBadgeStateChanged(null);
                    return;
                }
                if (!_pool.TryGet(path, out var state))
                {
                    OnDocumentOpened(path, Name, (out Models.BadgeState created) =>
                        _pool.TryCreate(path, new AdobeDocumentInterop(path, mainWindow), out created));
                    _pool.TryGet(path, out state);
                }
                _currentPath = path;
                OnCurrentBadgeStateChanged(state);
                OnWindowIsActiveChanged(state != null);
                if (mainWindow.TryGetWindowRect(out var rect)) OnWindowBoundingRectangleChanged(rect);
            }
            catch (Exception e)
            {
                Logger.Warn($"[{Name}] failed to follow window {hwnd}", e);
            }
        }

        /// <summary>
        /// The title shows one document at a time: when it changes, the document shown before is
        /// treated as closed once its application no longer runs or its file is gone.
        /// </summary>
        private void DropClosedDocuments(string shownPath)
        {
            var running = Process.GetProcessesByName(ProcessName).Length > 0;
            foreach (var path in _pool.FilePaths.ToList())
            {
                if (path == shownPath) continue;
                if (!running || !File.Exists(path) || path == _currentPath)
                {
                    OnDocumentClosed(path, () => _pool.Remove(path));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _subscriptions != null)
            {
                foreach (var subscription in _subscriptions) subscription.Dispose();
                _subscriptions = null;
            }
            base.Dispose(disposing);
        }
    }
}
