/*
 * Tracks a running Photoshop instance and keeps badge state in step with its open documents and
 * main window. MSAA window events, filtered by window class name, drive CheckPhotoShopStateAsync.
 * It compares the COM application's document list with the paths seen on the previous check,
 * raises opened and closed notifications through the base-class members, and then selects the
 * badge for the active document. The COM Application is obtained lazily: the first check starts a
 * background acquisition through EnsureInstance, and ReleaseInstance stores the result and reruns
 * the check through ConnectToRunningAppAsync. Once a window has been seen, PrepareWatcher hooks
 * the process's Exited event, so OnAppExited can reset the shared fields and close every badge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using App.Wiring;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Models;
using Photoshop;
using Application = global::Photoshop.Application;
using Document = global::Photoshop.Document;

#nullable enable

namespace SolsaTec.Badge.Plugins.Photoshop
{
    public class PhotoshopPlugin : PluginBase
    {
        /// <summary>
        /// The three constants below are compared with window class names; PhotoshopProcessName
        /// also serves as the process name for Process.GetProcessesByName.
        /// </summary>
        private const string PhotoshopWindowClassName = "PSViewC";
        private const string PhotoshopProcessName = "Photoshop";
        private const string PhotoshopWindowName = "OWL.DocumentWindow";

        /// <summary>
        /// COMException.ErrorCode is a signed int, so this HRESULT is written as a negative number;
        /// GetActiveApplication logs it at debug level instead of info.
        /// </summary>
        private const int MkEUnavailable = -2147221021;

        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(PhotoshopPlugin));

        /// <summary>
        /// Set only by ReleaseInstance and cleared by OnAppExited; _isAppReady becomes true exactly
        /// when a non-null application was stored.
        /// </summary>
        private Application? _app;
        private bool _isAppReady;
        private Process? _appProcess;
        /// <summary>
        /// Non-null while an acquisition is in progress; AcquireApplicationAsync uses it to avoid
        /// starting a second one.
        /// </summary>
        private EnsureInstance<Application>? _prepareInstanceTask;
        private readonly CommonBadgeStatePool _badgeStatePool = new CommonBadgeStatePool();
        private readonly object _locker = new object();
        /// <summary>
        /// Document paths seen on the previous check; CheckPhotoShopStateAsync replaces the whole
        /// list each time and diffs it against the new one to find closed documents.
        /// </summary>
        private List<string> _openedFilepaths = new List<string> { };

        public PhotoshopPlugin(MsaaEventSource source)
        {
            Init(source);
        }

        public override string Name => "Photoshop";
        public override IBadgeStatePool BadgeStatePool => _badgeStatePool;

        /// <summary>
        /// Picks the main window of the first process named Photoshop; with no such process the
        /// handle is zero and the state check returns immediately.
        /// </summary>
        public override async Task ConnectToRunningAppAsync()
        {
            var hwnd =
                Process.GetProcessesByName(PhotoshopProcessName)
                    .FirstOrDefault()
                    ?.MainWindowHandle ??
                IntPtr.Zero;

            await CheckPhotoShopStateAsync(hwnd);
        }

        private void Init(MsaaEventSource source)
        {
            // Foreground and move-or-resize events are not passed through EventFilter; their
            // handlers check the class name themselves.
            var subs = new List<IDisposable>();

            subs.Add(source.WindowFocus
                .Where(EventFilter)
                .Subscribe(OnWindowFocus));
            subs.Add(source.WindowHide
                .Where(EventFilter)
                .Subscribe(OnWindowHide));
            subs.Add(source.WindowNameChange
                .Where(EventFilter)
                .Subscribe(OnWindowNameChanged));
            subs.Add(source.WindowMinimize
                .Where(EventFilter)
                .Subscribe(OnWindowMinimize));
            subs.Add(source.SystemForegroundChange
                .Subscribe(OnSystemForegroundChanged));
            subs.Add(source.WindowMoveOrResize
                .Subscribe(OnWindowMoveOrResize));

            subs.Add(source.WindowLocationChange
                .Where(EventFilter)
                .Subscribe(OnWindowMove));
        }

        /// <summary>
        /// The guard lets only one acquisition run at a time. If Using throws, _prepareInstanceTask
        /// stays set, so later calls skip acquisition until OnAppExited clears it.
        /// </summary>
        private async Task AcquireApplicationAsync()
        {
            var needTask = _app == null &&
                           _prepareInstanceTask == null;
            if (needTask)
            {
                try
                {
                    // Retries GetProcessedApplication with a 100 ms interval and a count of 50;
                    // ReleaseInstance receives the resulting instance.
                    _prepareInstanceTask = new EnsureInstance<Application>(
                        GetProcessedApplication,
                        TimeSpan.FromMilliseconds(100),
                        50);
                    await _prepareInstanceTask.Using(ReleaseInstance);
                    _prepareInstanceTask = null;
                }
                catch (Exception ex)
                {
                    Logger.Warn("Failed to get Photoshop application.", ex);
                }
            }
        }

        /// <summary>
        /// Accepts a non-zero handle whose class name equals any of the three constants; a zero
        /// handle is rejected without querying the class name.
        /// </summary>
        private bool EventFilter(IntPtr hwnd)
        {
            if (hwnd != IntPtr.Zero)
            {
                var className = WindowInterop.GetWindowClassName(hwnd);
                return className == PhotoshopProcessName ||
                       className == PhotoshopWindowClassName ||
                       className == PhotoshopWindowName;
            }

            return false;
        }

        private void OnWindowFocus(IntPtr hwnd)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"{Name} is got focus. HWND: {hwnd}");
            }

            // Fire-and-forget; CheckPhotoShopStateAsync catches its own exceptions, so none are
            // lost on the discarded task.
            var t = CheckPhotoShopStateAsync(hwnd);
        }

        private void OnWindowHide(IntPtr hwnd)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"{Name} is got focus. HWND: {hwnd}");
            }

            OnWindowIsActiveChanged(false);
        }

        private void OnWindowNameChanged(IntPtr hwnd)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"{Name}'s title is changed. HWND: {hwnd}");
            }

            var t = CheckPhotoShopStateAsync(hwnd);
        }

        private void OnWindowMinimize(IntPtr hwnd)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"{Name} is minimized. HWND: {hwnd}");
            }

            OnWindowIsActiveChanged(false);
        }

        /// <summary>
        /// Runs for every foreground change in the system. Activity is true only for the two class
        /// names checked here; the PSViewC class does not count as active.
        /// </summary>
        private void OnSystemForegroundChanged(IntPtr hwnd)
        {
            var wcn = WindowInterop.GetWindowClassName(hwnd);
            OnWindowIsActiveChanged(wcn == PhotoshopProcessName ||
                                    wcn == PhotoshopWindowName);
        }

        private void OnWindowMove(IntPtr hwnd)
        {
            // Only the top-level window class is measured, so child views such as PSViewC leave
            // the bounds untouched.
            if (WindowInterop.GetWindowClassName(hwnd) != PhotoshopProcessName)
            {
                return;
            }

            NativeMethods.GetWindowRect(hwnd, out var rect);
            // Converts the Win32 edge coordinates into position and size; for example Left 100,
            // Top 50, Right 900, Bottom 650 gives Rect(100, 50, 800, 600).
            var bounds = new Rect(rect.Left, rect.Top,
                rect.Right - rect.Left, rect.Bottom - rect.Top);
            OnWindowBoundingRectangleChanged(bounds);
        }

        /// <summary>
        /// PS 的主窗口改变大小/位置后并不会有任何事件触发，所以要特殊处理
        /// </summary>
        private void OnWindowMoveOrResize((IntPtr hwnd, bool sizeChanged) arguments)
        {
            var classname = WindowInterop.GetWindowClassName(arguments.hwnd);
            if (classname != PhotoshopProcessName)
            {
                return;
            }

            // A pure move keeps the badge active, while a size change hides it until a later focus
            // or foreground event re-enables it.
            OnWindowIsActiveChanged(!arguments.sizeChanged);

            // PS 的窗口大小改变后并不会导致 EVENT_OBJECT_LOCATIONCHANGE 事件触发
            // 所以这里主动触发一下 OnWindowMove 使状态正确刷新
            if (!arguments.sizeChanged)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"{Name}'s location is changed (invoke by OnWindowMoveOrResize). " +
                                 $"HWND: {arguments.hwnd.ToString("X8")}");
                }

                OnWindowMove(arguments.hwnd);
            }
        }

        /// <summary>
        /// Does not wait for the background acquisition; the caller sees whatever _app holds at
        /// return, which stays null until ReleaseInstance assigns it.
        /// </summary>
        private Application? GetApplication()
        {
            if (_app != null)
            {
                return _app;
            }

            var t = Task.Run(() => AcquireApplicationAsync());
            return _app;
        }

        private Application? GetActiveApplication()
        {
            try
            {
                // Looks up the Photoshop.Application ProgID in the running object table; if the
                // object is not an Application, the cast fails and the method returns null.
                return Marshal.GetActiveObject("Photoshop.Application") as Application;
            }
            catch (InvalidCastException)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Photoshop is not running.");
                }
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == MkEUnavailable)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Photoshop is not available now.", ex);
                    }
                }
                else
                {
                    Logger.Info("Failed to get Photoshop application.", ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to get Photoshop application.", ex);
            }

            // Every failure path falls through to null, which EnsureInstance receives from
            // GetProcessedApplication.
            return null;
        }

        private Application? GetProcessedApplication()
        {
            return GetActiveApplication();
        }

        /// <summary>
        /// Raised on a thread-pool thread when the watched process ends. It resets every piece of
        /// per-instance state, so the next event starts acquisition from scratch.
        /// </summary>
        private void OnAppExited(object? sender, EventArgs e)
        {
            _isAppReady = false;
            _appProcess = null;
            _prepareInstanceTask = null;
            _openedFilepaths.Clear();
            // Releases the COM reference before dropping the field so the Photoshop proxy is not
            // held past process exit.
            ComInterop.SafeReleaseComObject(_app);
            _app = null;
            // Each badge in the pool is closed, and the callback removes it from the pool.
            foreach (var fp in _badgeStatePool.FilePaths)
            {
                OnDocumentClosed(fp, () => _badgeStatePool.Remove(fp));
            }

            OnCurrentBadgeStateChanged(null);
            OnWindowIsActiveChanged(false);
        }

        /// <summary>
        /// Double-checked: the outer null test skips the Task.Run once a watcher exists, and the
        /// test under _locker stops two concurrent checks from subscribing Exited twice.
        /// </summary>
        private async Task PrepareWatcher(IntPtr hwnd)
        {
            if (_appProcess == null)
            {
                await Task.Run(() =>
                {
                    lock (_locker)
                    {
                        if (_appProcess != null)
                        {
                            return;
                        }

                        try
                        {
                            // Resolves the root owner of the event window so the PID belongs to
                            // the top-level Photoshop window, even when the event came from a
                            // child view.
                            NativeMethods.GetWindowThreadProcessId(
                                NativeMethods.GetAncestor(hwnd,
                                    NativeMethods.AncestorFlags.RootOwner),
                                out var pid);
                            // Throws if the process has already ended; the catch below only logs,
                            // so a later check will try again.
                            _appProcess = Process.GetProcessById((int)pid);
                            if (_appProcess != null)
                            {
                                // Without EnableRaisingEvents the Exited event never fires.
                                _appProcess.EnableRaisingEvents = true;
                                _appProcess.Exited += OnAppExited;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn($"{GetType()} 准备失败", ex);
                        }
                    }
                });
            }
        }

        private async Task CheckPhotoShopStateAsync(IntPtr hwnd)
        {
            try
            {
                // A zero handle comes from ConnectToRunningAppAsync when no Photoshop process
                // exists.
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                var rootHwnd = NativeMethods.GetAncestor(hwnd,
                    NativeMethods.AncestorFlags.RootOwner);

                // On the first call this starts acquisition and returns null, so the badge is
                // hidden. ReleaseInstance later reruns the check once the application is stored.
                if (GetApplication() == null)
                {
                    OnWindowIsActiveChanged(false);
                    return;
                }

                // Acquisition is done, but no application was obtained.
                if (!_isAppReady)
                {
                    return;
                }

                //获取当前激活文档
                await PrepareWatcher(hwnd);
                var docs = new List<Document>();
                try
                {
                    // The COM Documents collection is copied into a list once, so the later loop
                    // does not re-enter COM for enumeration.
                    docs = _app?.Documents.OfType<Document>().ToList();
                }
                catch (InvalidCastException)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Photoshop is not running.");
                    }

                    return;
                }
                catch (Exception e)
                {
                    Logger.Warn("Failed to get Photoshop documents.", e);
                    return;
                }

                var openedFilepaths = new List<string>();
                if (docs != null)
                {
                    foreach (var doc in docs)
                    {
                        try
                        {
                            // The path is recorded before the badge is created, so a document
                            // whose interop setup throws still counts as seen and is not retried
                            // until it disappears from Photoshop.
                            openedFilepaths.Add(doc.FullName);

                            if (!_openedFilepaths.Contains(doc.FullName))
                            {
                                // Each document gets an interop context bound to the root window;
                                // a null FilePath means no badge is opened for it.
                                var context = new PhotoshopDocumentInterop(doc, rootHwnd);

                                var fp = context.FilePath;
                                if (fp != null)
                                {
                                    // The pool creates the badge state only through this callback,
                                    // keyed by the same path that OnDocumentClosed later removes.
                                    OnDocumentOpened(
                                        context.FilePath,
                                        PhotoshopProcessName,
                                        (out BadgeState state) => _badgeStatePool.TryCreate(fp, context, out state));
                                }
                            }
                        }
                        catch (COMException ex)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug(ex.Message, ex);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn("Failed to get Photoshop document.", e);
                        }
                    }
                }

                //叫剩余的badge消失
                foreach (var fp in _openedFilepaths.Where(fp => openedFilepaths.Contains(fp) == false))
                {
                    if (fp != null)
                    {
                        // Any path seen last time but missing now is treated as closed. When that
                        // empties the pool, the current badge is cleared and marked inactive.
                        OnDocumentClosed(fp, () => _badgeStatePool.Remove(fp));
                        if (_badgeStatePool.IsEmpty)
                        {
                            OnCurrentBadgeStateChanged(null);
                            OnWindowIsActiveChanged(false);
                        }
                    }
                }

                // This runs after the close loop, because that loop diffs against the previous
                // list.
                _openedFilepaths = openedFilepaths;

                if (_openedFilepaths.Any())
                {
                    string? activePath = null;
                    try
                    {
                        // ActiveDocument can throw a COMException when no document is active; it
                        // is then treated as no active path.
                        activePath = _app?.ActiveDocument?.FullName;
                    }
                    catch (COMException)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Failed to get the active Photoshop document.");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Failed to get Photoshop document.", e);
                    }

                    // An active document counts only if its badge was created; a document without
                    // a file path falls to the else branch and clears the current badge.
                    if (!string.IsNullOrEmpty(activePath) &&
                        _badgeStatePool.TryGet(activePath, out var state))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug($"Change badge to doc: {activePath}");
                        }

                        OnCurrentBadgeStateChanged(state);
                        OnWindowIsActiveChanged(true);
                        // Pushes the window bounds right away so the newly selected badge is
                        // placed without waiting for a move event.
                        OnWindowMove(rootHwnd);
                    }
                    else
                    {
                        OnCurrentBadgeStateChanged(null);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"{GetType()} 处理 {hwnd} 时发生错误", e);
            }
        }

        /// <summary>
        /// Completion callback of the EnsureInstance task. It stores the instance and sets
        /// readiness in one assignment, then reruns the state check, because the check that started
        /// acquisition had already returned.
        /// </summary>
        private void ReleaseInstance(Application? app)
        {
            _isAppReady = (_app = app) != null;
            var t = ConnectToRunningAppAsync();
        }
    }
}
