/*
 * Tracks documents open in WPS Office word, spreadsheet and presentation apps by listening to MSAA
 * window events, and reports opened and closed documents, the current badge state, the window
 * rectangle and the active flag to PluginBase. The constructor gives all three app wrappers one
 * shared not-running callback, then subscribes to the event source. Most events pass through a
 * filter backed by the _rootWindows cache, and many handlers end in ConnectToRunningAppAsyncCore.
 * That method refreshes all three apps against one window, merges their states and applies the
 * result. The cache is filled by the filters and cleared only when an app wrapper reports that it
 * is not running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using App.Wiring;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Plugins.WpsOffice.Models;
using SolsaTec.Badge.Plugins.WpsOffice.Products;

namespace SolsaTec.Badge.Plugins.WpsOffice
{
    public class WpsPlugin : PluginBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WpsPlugin));
        private readonly CommonBadgeStatePool _badgeStatePool;
        private readonly WpsWordApp _wpsWordApp;
        private readonly WpsExcelApp _wpsExcelApp;
        private readonly WpsPowerPointApp _wpsPowerPointApp;
        /// <summary>
        /// Root window handles already confirmed by WpsHelper.IsWpsRootWindow, so repeat events
        /// skip that check; only positive results are stored.
        /// </summary>
        private readonly HashSet<IntPtr> _rootWindows = new();

        /// <summary>
        /// The three wrappers share OnAppNotRunningCallback, so a report from any one of them
        /// clears the root window cache and the active state for all of them.
        /// </summary>
        public WpsPlugin(MsaaEventSource source)
        {
            _badgeStatePool = new CommonBadgeStatePool();
            _wpsWordApp = new WpsWordApp(OnAppNotRunningCallback);
            _wpsExcelApp = new WpsExcelApp(OnAppNotRunningCallback);
            _wpsPowerPointApp = new WpsPowerPointApp(OnAppNotRunningCallback);
            SetupMsaaSource(source);
        }

        public override string Name => StringTable.ReadString(7209);

        public override IBadgeStatePool BadgeStatePool => _badgeStatePool;

        private void SetupMsaaSource(MsaaEventSource src)
        {
            // Show, focus, hide and minimize events are filtered by the window's root ancestor,
            // while name change, location change and move/resize require the handle itself to be a
            // WPS root window.
            src.WindowShow
                .Where(it => CheckWindowIsWpsApp(it))
                .Subscribe(hwnd => OnWindowShow(hwnd));

            src.WindowFocus
                .Where(it => CheckWindowIsWpsApp(it))
                .Subscribe(hwnd => OnWindowFocus(hwnd));

            src.WindowHide
                .Where(it => CheckWindowIsWpsApp(it))
                .Subscribe(hwnd => OnWindowHidden(hwnd));

            src.WindowNameChange
                .Where(it => CheckWindowNameChangedRelatedToWps(it))
                .Subscribe(hwnd => OnWindowNameChange(hwnd));

            src.WindowMinimize
                .Where(it => CheckWindowIsWpsApp(it))
                .Subscribe(hwnd => OnWindowMinimized(hwnd));

            // Left unfiltered because the handler must also react to non-WPS windows taking the
            // foreground, usually by clearing the active flag.
            src.SystemForegroundChange
                .Subscribe(hwnd => OnSystemForegroundWindowChange(hwnd));

            src.WindowLocationChange
                .Where(it => CheckWindowNameChangedRelatedToWps(it))
                .Subscribe(hwnd => OnWindowLocationChange(hwnd));

            // Item1 is the window handle and Item2 tells whether the window is still moving.
            src.WindowMoveOrResize.Where(it => CheckWindowNameChangedRelatedToWps(it.Item1))
                .Subscribe(it => OnWindowMoveOrResize(it.Item1, it.Item2));
        }

        /// <summary>
        /// Checks word, then spreadsheet, then presentation, awaiting each in turn and using the
        /// first handle the helper reports for that app. Each core call refreshes all three
        /// wrappers, so the later calls mainly apply state against a different window.
        /// </summary>
        public async override Task ConnectToRunningAppAsync()
        {
            var wordAppInfo = WpsHelper.GetActiveWordAppInfo();
            if (wordAppInfo is not null)
            {
                await ConnectToRunningAppAsyncCore(wordAppInfo.Handles.First());
            }

            var excelAppInfo = WpsHelper.GetActiveExcelAppInfo();
            if (excelAppInfo is not null)
            {
                await ConnectToRunningAppAsyncCore(excelAppInfo.Handles.First());
            }

            var powerpointAppInfo = WpsHelper.GetActivePowerPointAppInfo();
            if (powerpointAppInfo is not null)
            {
                await ConnectToRunningAppAsyncCore(powerpointAppInfo.Handles.First());
            }
        }

        /// <summary>
        /// Failures are logged as warnings and swallowed, which keeps the async void event handlers
        /// that await this from raising unobserved exceptions.
        /// </summary>
        private async Task ConnectToRunningAppAsyncCore(IntPtr hwnd)
        {
            try
            {
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                // The root owner is passed with the source window so each wrapper can resolve its
                // app from either handle.
                var rootOwner = NativeMethods.GetAncestor(hwnd,
                                                          NativeMethods.AncestorFlags.RootOwner);
                var wordState = await _wpsWordApp.RefreshAppAsync(hwnd, rootOwner);
                var excelState = await _wpsExcelApp.RefreshAppAsync(hwnd, rootOwner);
                var powerPointState = await _wpsPowerPointApp.RefreshAppAsync(hwnd, rootOwner);
                // Starts from an empty state of unknown type and merges every wrapper's result, so
                // one combined set of added and removed documents and one active document are
                // applied together.
                var docInfoState = new WpsDocumentState(AppType.Unknow);
                docInfoState.Merge(wordState);
                docInfoState.Merge(excelState);
                docInfoState.Merge(powerPointState);
                ApplyDocumentStateProcess(docInfoState, hwnd);
            }
            catch (Exception ex)
            {
                Log.Warn($"Error connecting to [{Name}] Office application with window [{hwnd}]", ex);
            }
        }

        /// <summary>
        /// Order matters: opened documents are registered first, then closed ones are removed, and
        /// only then is the active document looked up in the pool. A null state changes nothing.
        /// </summary>
        private void ApplyDocumentStateProcess(WpsDocumentState? docInfoState, IntPtr activeSourceWindow)
        {
            if (docInfoState == null)
            {
                return;
            }

            // process added documents
            foreach (var doc in docInfoState.AddedDocuments)
            {
                var filePath = doc.FilePath;
                if (!string.IsNullOrEmpty(filePath))
                {
                    // The factory delegate lets OnDocumentOpened decide whether a badge state is
                    // actually created in the pool. Documents with an empty path are skipped.
                    OnDocumentOpened(filePath, Name, (out BadgeState state) =>
                              _badgeStatePool.TryCreate(filePath, doc!, out state));
                }
            }

            // process removed documents
            foreach (var doc in docInfoState.RemovedDocuments)
            {
                var filePath = doc;
                if (!string.IsNullOrEmpty(filePath))
                {
                    OnDocumentClosed(filePath, () => _badgeStatePool.Remove(filePath));
                    // When the last tracked document closes, the badge is cleared and the window
                    // is marked inactive, even if the app window stays open.
                    if (_badgeStatePool.IsEmpty)
                    {
                        OnCurrentBadgeStateChanged(null);
                        OnWindowIsActiveChanged(false);
                    }
                }
            }

            // With no active document or an empty pool, only the badge is cleared. The active flag
            // is left as it is.
            if (string.IsNullOrEmpty(docInfoState.CurrentActiveDocument) ||
                _badgeStatePool.IsEmpty)
            {
                OnCurrentBadgeStateChanged(null);
                return;
            }

            // The badge, rectangle and active flag are only applied when the source window's root
            // is the foreground window. Otherwise the previous badge state stays in place.
            var rootWindow = NativeMethods.GetAncestor(activeSourceWindow,
                                                       NativeMethods.AncestorFlags.Root);
            if (rootWindow == NativeMethods.GetForegroundWindow())
            {
                if (_badgeStatePool.TryGet(docInfoState.CurrentActiveDocument,
                                           out var currentBadgeState))
                {
                    // Apply active window document state
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug($"[{Name}]:Current active document was {docInfoState.CurrentActiveDocument}");
                    }

                    OnCurrentBadgeStateChanged(currentBadgeState);
                    OnWindowBoundingRectangleChanged(WpsHelper.GetRect(rootWindow));
                    OnWindowIsActiveChanged(true);
                }
            }
        }

        /// <summary>
        /// Called by a wrapper with the paths it considers closed. Only paths present in the pool
        /// are reported as closed, so a path that was never opened produces no close event.
        /// </summary>
        private void OnAppNotRunningCallback(List<string> closedPaths)
        {
            _rootWindows.Clear();

            // App(Office) exited
            OnCurrentBadgeStateChanged(null);
            OnWindowIsActiveChanged(false);
            foreach (var filePath in closedPaths)
            {
                if (_badgeStatePool.FilePaths.Contains(filePath))
                {
                    OnDocumentClosed(filePath, () => _badgeStatePool.Remove(filePath));
                }
            }
        }

        /// <summary>
        /// A cached handle returns true at once. Otherwise the root ancestor is tested, and only
        /// that root is cached, so child handles resolve their ancestor again on every event.
        /// </summary>
        private bool CheckWindowIsWpsApp(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }

            if (_rootWindows.Contains(hwnd))
            {
                return true;
            }

            var rootWindow = NativeMethods.GetAncestor(hwnd,
                                                       NativeMethods.AncestorFlags.Root);
            return CheckWindowNameChangedRelatedToWps(rootWindow);
        }

        /// <summary>
        /// Despite its name, this checks whether the handle is a WPS root window. Negative results
        /// are not cached, so non-WPS windows are tested again each time.
        /// </summary>
        private bool CheckWindowNameChangedRelatedToWps(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }

            if (_rootWindows.Contains(hwnd))
            {
                return true;
            }

            if (WpsHelper.IsWpsRootWindow(hwnd))
            {
                _rootWindows.Add(hwnd);
                return true;
            }

            return false;
        }

        private async void OnWindowShow(IntPtr hwnd)
        {
            var className = WindowInterop.GetWindowClassName(hwnd);
            // The class name decides the app type. Unknow means the window belongs to no tracked
            // app and is only logged.
            var type = WpsHelper.GetTypeFromName(className);
            if (type != AppType.Unknow)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Got window [{type}] shown event which was [{className}]");
                }

                await ConnectToRunningAppAsyncCore(hwnd);
            }
            else if (Log.IsDebugEnabled)
            {
                Log.Debug($"[{Name}]:Got unknown shown window [{className}] which should be ignored");
            }
        }

        private async void OnWindowFocus(IntPtr hwnd)
        {
            var className = WindowInterop.GetWindowClassName(hwnd);
            var type = WpsHelper.GetTypeFromName(className);
            if (type != AppType.Unknow)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Got window [{type}] focus event which was [{className}]");
                }

                await ConnectToRunningAppAsyncCore(hwnd);
            }
            else if (Log.IsDebugEnabled)
            {
                Log.Debug($"[{Name}]:Got unknown focused window [{className}] which should be ignored");
            }
        }

        /// <summary>
        /// Hiding only clears the active flag. Documents and badge state stay registered.
        /// </summary>
        private void OnWindowHidden(IntPtr hwnd)
        {
            var className = WindowInterop.GetWindowClassName(hwnd);
            var type = WpsHelper.GetTypeFromName(className);
            if (type != AppType.Unknow)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Got window [{type}] hidden event which was [{className}]");
                }

                OnWindowIsActiveChanged(false);
            }
        }

        /// <summary>
        /// If any WPS app counts as active for this window, the window is marked active and its
        /// documents are refreshed. Otherwise it is marked inactive and no refresh happens.
        /// </summary>
        private async void OnWindowNameChange(IntPtr hwnd)
        {
            var className = WindowInterop.GetWindowClassName(hwnd);
            if (WpsHelper.IsAnyWpsAppActive(hwnd, AppType.Unknow))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Bring window [{className}] foreground but not display caption bar");
                }

                OnWindowIsActiveChanged(true);
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Bring window [{className}] foreground but with title");
                }

                OnWindowIsActiveChanged(false);
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.Info($"[{Name}]:Bring window [{className}] no title active event");
            }

            await ConnectToRunningAppAsyncCore(hwnd);
        }

        private void OnWindowMinimized(IntPtr hwnd)
        {
            var className = WindowInterop.GetWindowClassName(hwnd);
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"[{Name}]:Got window [{className}] minimized event");
            }

            OnWindowIsActiveChanged(false);
        }

        /// <summary>
        /// Three cases: a visible, non-minimized WPS window triggers a refresh and then sets the
        /// rectangle and active flag; a window of class EtTreeCtrl leaves the active flag
        /// untouched; any other window clears it. A window whose state cannot be read falls through
        /// to the later branches.
        /// </summary>
        private async void OnSystemForegroundWindowChange(IntPtr hwnd)
        {
            var className = WindowInterop.GetWindowClassName(hwnd);
            if (CheckWindowIsWpsApp(hwnd) &&
                WindowInterop.TryGetWindowState(hwnd, out var status) &&
                status != WindowState.Minimized)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Got window [{className}] shown event");
                }

                await ConnectToRunningAppAsyncCore(hwnd);
                // Checked after the refresh, so the active flag reflects the state that has just
                // been applied.
                if (WpsHelper.IsAnyWpsAppActive(hwnd, AppType.Unknow))
                {
                    OnWindowBoundingRectangleChanged(WpsHelper.GetRect(hwnd));
                    OnWindowIsActiveChanged(true);
                }
                else
                {
                    OnWindowIsActiveChanged(false);
                }
            }
            else if ("EtTreeCtrl".Equals(className))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]:Got window [{className}] shown event which should be ignored");
                }
            }
            else
            {
                OnWindowIsActiveChanged(false);
            }
        }

        /// <summary>
        /// The rectangle is only updated when the window state can be read and is not minimized.
        /// </summary>
        private void OnWindowLocationChange(IntPtr hwnd)
        {
            if (WindowInterop.TryGetWindowState(hwnd, out var status))
            {
                if (status != WindowState.Minimized)
                {
                    OnWindowBoundingRectangleChanged(WpsHelper.GetRect(hwnd));
                }
            }
        }

        /// <summary>
        /// For example, isMoving true gives isActive false and no rectangle update. isMoving false
        /// with an active WPS app gives isActive true plus the new rectangle. The badge state
        /// itself is never changed here.
        /// </summary>
        private void OnWindowMoveOrResize(IntPtr hwnd, bool isMoving)
        {
            var isActive = !isMoving && WpsHelper.IsAnyWpsAppActive(hwnd, AppType.Unknow);
            OnWindowIsActiveChanged(isActive);
            if (!isMoving)
            {
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[{Name}]: Got Window location change, keep old badge state but update window rectangle");
                }

                OnWindowBoundingRectangleChanged(WpsHelper.GetRect(hwnd));
            }
        }
    }
}
