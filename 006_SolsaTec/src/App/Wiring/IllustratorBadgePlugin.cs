/*
 * Tracks the documents open in a running Illustrator instance and reports their badge states, plus
 * window focus and bounds, to the plugin base. Window events from the MSAA source drive
 * UpdateBadgeStateAsync. It connects lazily to the Illustrator COM application through a
 * background attempt, hooks the owning process's exit, and compares the current document list with
 * the one seen last to raise opened and closed notifications. It then picks the active document's
 * badge state. Process exit runs ResetState, which releases the COM object and closes every
 * tracked state, so the next event reconnects from scratch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Illustrator;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Plugins;

namespace App.Wiring
{
    internal class IllustratorBadgePlugin : PluginBase
    {
        private static readonly log4net.ILog _log = LogManager.GetLogger(typeof(IllustratorBadgePlugin));

        private const string PROG_ID = "illustrator";
        private const string WIN_CLASS_NAME = "OWL.DocumentWindow";
        /// <summary>
        /// HRESULT that GetActiveObject raises when no object for the ProgID is registered in the
        /// running object table; it is logged only at debug level.
        /// </summary>
        private const int MK_E_UNAVAILABLE = unchecked((int) 0x800401E3);

        private Illustrator.Application _illustratorApp;
        private          bool                       _isAppReady;

        private Process _illustratorProcess;

        private EnsureInstance<Illustrator.Application> _ensureInstance;

        private readonly CommonBadgeStatePool _states = new CommonBadgeStatePool();

        private readonly object _mutex = new object();
        /// <summary>
        /// FullName values seen on the last completed refresh; each refresh compares against it and
        /// then replaces it with a new list.
        /// </summary>
        private          List<string> _openDocuments = new List<string>();


        /// <summary>
        /// Subscriptions are made once, here, and the returned disposables are not kept.
        /// </summary>
        public IllustratorBadgePlugin(MsaaEventSource msaaEventSource)
        {
            SubscribeToWindowEvents(msaaEventSource);
        }

        public override string Name => "Adobe Illustrator";

        public override IBadgeStatePool BadgeStatePool => _states;

        public override Task ConnectToRunningAppAsync()
        {
            // Takes the first process named "illustrator"; with none running the handle is Zero,
            // which UpdateBadgeStateAsync treats as a no-op.
            var illustratorWindow = Process.GetProcessesByName(PROG_ID)
                                           .FirstOrDefault()
                                           ?.MainWindowHandle ?? IntPtr.Zero;
            return UpdateBadgeStateAsync(illustratorWindow);
        }

        private void SubscribeToWindowEvents(MsaaEventSource source)
        {
            // Focus and name-change events rerun the full document refresh, while hide and
            // minimize only mark the window inactive.
            source.WindowFocus
                  .Where(IsIllustratorWindow)
                  .Subscribe(ptr => UpdateBadgeStateAsync(ptr));
            source.WindowHide
                  .Where(IsIllustratorWindow)
                  .Subscribe((ptr => OnWindowIsActiveChanged(false)));
            source.WindowNameChange
                  .Where(IsIllustratorWindow)
                  .Subscribe(ptr => UpdateBadgeStateAsync(ptr));
            source.WindowMinimize
                  .Where(IsIllustratorWindow)
                  .Subscribe(ptr => OnWindowIsActiveChanged(false));
            //Sometimes window minimize events can be lost
            source.SystemForegroundChange.Subscribe(ptr =>
            {
                // This handler is not filtered, so any foreground switch sets the active flag:
                // true for the Illustrator or Photoshop class names, false otherwise.
                var className = WindowInterop.GetWindowClassName(ptr);

                OnWindowIsActiveChanged(className == PROG_ID ||
                                        className == Constants.PhotoshopClassName);
            });
            // Not filtered here; OnWindowMoveOrResize checks the class itself.
            source.WindowMoveOrResize.Subscribe(
                ptr => OnWindowMoveOrResize(ptr.Item1, ptr.Item2));
            source.WindowLocationChange
                  .Where(IsIllustratorWindow)
                  .Subscribe(ptr => UpdateBoundingRectangle(ptr));
        }

        /// <summary>
        /// Exceptions anywhere in the refresh are caught and logged, so the fire-and-forget callers
        /// never see a faulted task.
        /// </summary>
        private async Task UpdateBadgeStateAsync(IntPtr window)
        {
            try
            {
                if (window == IntPtr.Zero)
                {
                    return;
                }

                // The root owner is used for the document interop and the bounds, while the raw
                // handle goes to the process lookup, which resolves the root owner again itself.
                var illustratorWindow = NativeMethods.GetAncestor(
                    window,
                    NativeMethods.AncestorFlags.RootOwner);

                // On the first call this returns null and starts a background connection; when
                // that succeeds, OnIllustratorAppConnected calls ConnectToRunningAppAsync, which
                // re-enters this method.
                var app = MonitorIllustratorUntilLoaded();
                if (app == null)
                {
                    OnWindowIsActiveChanged(false);
                    return;
                }

                if (!_isAppReady)
                {
                    return;
                }

                // Hooks process exit once so that ResetState runs when Illustrator quits.
                await AttachProcessMonitorAsync(window);

                List<Document> documents;
                try
                {
                    // Any failure while listing documents ends the refresh without touching the
                    // tracked list or states.
                    documents = _illustratorApp?.Documents.OfType<Document>().ToList();
                }
                catch (Exception e)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug($"Failed to get documents from Illustrator. Reason: {e}");
                    }

                    return;
                }

                var openingDocs = new List<string>();
                if (documents != null)
                {
                    foreach (var document in documents)
                    {
                        try
                        {
                            // The name is recorded before the skip check, so documents already
                            // tracked still count as open and are not closed below.
                            openingDocs.Add(document.FullName);
                            if (_openDocuments.Contains(document.FullName))
                            {
                                continue;
                            }

                            var documentSource =
                                new IllustratorDocumentInterop(document, illustratorWindow);
                            var filePath = documentSource.FilePath;

                            // A document whose interop has no FilePath gets no badge, yet its
                            // FullName stays in the list, so later refreshes skip it while that
                            // name is unchanged.
                            if (filePath == null)
                            {
                                continue;
                            }

                            // The badge state is created through the delegate handed to the base,
                            // keyed by filePath in the shared pool.
                            OnDocumentOpened(filePath, PROG_ID,
                                             new AddBadgeState((out BadgeState badgeState) =>
                                                 _states.TryCreate(filePath, documentSource, out badgeState)));
                        }
                        catch (COMException e)
                        {
                            _log.Warn("Failed to get document", e);
                        }
                    }
                }

                // Example: previously {a, b}, now {b, c}; a is reported closed here, c was
                // reported opened above, and b is left alone.
                foreach (var doc in _openDocuments.Where((i) => !openingDocs.Contains(i)))
                {
                    if (doc != null)
                    {
                        OnDocumentClosed(doc, () => _states.Remove(doc));
                        // Once the pool is empty, the current badge is cleared and the window is
                        // marked inactive.
                        if (_states.IsEmpty)
                        {
                            OnCurrentBadgeStateChanged(null);
                            OnWindowIsActiveChanged(false);
                        }
                    }
                }

                _openDocuments = openingDocs;

                if (_openDocuments.Any())
                {
                    // Here we need to make sure current document is correct ones,
                    // since illustrator doesn't provide support for detecting window
                    // selected changed.
                    string currentDocumentPath = null;
                    try
                    {
                        // Failure here is only logged; a null path falls through to clearing the
                        // current state.
                        currentDocumentPath = _illustratorApp?.ActiveDocument?.FullName;
                    }
                    catch (Exception e)
                    {
                        _log.Warn($"Failed to get ActiveDocument from {typeof(Illustrator.Application)}", e);
                    }

                    if (!string.IsNullOrEmpty(currentDocumentPath))
                    {
                        // Only an active document that has a badge state becomes current, together
                        // with the active flag and fresh bounds; otherwise the current state is
                        // cleared below.
                        if (_states.TryGet(currentDocumentPath, out var badgeState))
                        {
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("Current document path is" + currentDocumentPath);
                            }

                            OnCurrentBadgeStateChanged(badgeState);
                            OnWindowIsActiveChanged(true);
                            UpdateBoundingRectangle(illustratorWindow);
                            return;
                        }
                    }

                    // Reached when the active document is unknown or has no state; with no open
                    // documents at all this block is skipped.
                    OnCurrentBadgeStateChanged(null);
                }
            }
            catch (Exception e)
            {
                _log.Warn(
                    $"Failed to update badge at {GetType()}, window: {window}", e);
            }
        }

        /// <summary>
        /// Check, lock, check again, so concurrent refreshes attach the process monitor at most
        /// once; the lookup runs on the thread pool.
        /// </summary>
        private async Task AttachProcessMonitorAsync(IntPtr window)
        {
            if (_illustratorProcess != null)
            {
                return;
            }

            await Task.Run(() =>
            {
                lock (_mutex)
                {
                    if (_illustratorProcess != null)
                    {
                        return;
                    }

                    try
                    {
                        NativeMethods.GetWindowThreadProcessId(
                            NativeMethods.GetAncestor(window, NativeMethods.AncestorFlags.RootOwner),
                            out uint processId);
                        // GetProcessById throws if the process has already gone; that lands in the
                        // catch and leaves the field null for a later attempt.
                        _illustratorProcess = Process.GetProcessById((int) processId);
                        if (_illustratorProcess != null)
                        {
                            _illustratorProcess.EnableRaisingEvents = true;
                            // EnableRaisingEvents must be set before Exited fires; the handler
                            // runs ResetState on a thread-pool thread.
                            _illustratorProcess.Exited += (sender, args) => ResetState();
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Warn($"Failed to monitor the Illustrator process at {GetType()}", e);
                    }
                }
            });
        }

        /// <summary>
        /// Returns the cached application or null at once, without waiting, and starts a background
        /// attempt only while none is already running, as marked by _ensureInstance.
        /// </summary>
        private Illustrator.Application MonitorIllustratorUntilLoaded()
        {
            if (_illustratorApp != null)
            {
                return _illustratorApp;
            }

            _ = Task.Run(async () =>
            {
                if (_illustratorApp != null || _ensureInstance != null)
                {
                    return;
                }

                try
                {
                    // The factory is GetIllustratorApp, with a 100 ms span and a count of 50;
                    // OnIllustratorAppConnected is passed to Using to receive the instance.
                    _ensureInstance = new EnsureInstance<Illustrator.Application>(() => GetIllustratorApp(), TimeSpan.FromMilliseconds(100), 50);

                    await _ensureInstance.Using(OnIllustratorAppConnected);
                }
                catch (Exception e)
                {
                    _log.Warn($"No running Illustrator is connected to Badge App. Reason: {e}");
                }
                finally
                {
                    // Cleared once the attempt ends, so a later event can try again after a failed
                    // one.
                    _ensureInstance = null;
                }
            });
            return _illustratorApp;
        }

        private Illustrator.Application GetIllustratorApp()
        {
            try
            {
                // The as-cast yields null for an object of another type; every failure path below
                // also returns null, differing only in log level.
                return Marshal.GetActiveObject("Illustrator.Application") as Illustrator.Application;
            }
            catch (InvalidCastException)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"Illustrator is not in the ROT.");
                }
            }
            catch (COMException e)
            {
                if (e.ErrorCode == MK_E_UNAVAILABLE)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug($"Illustrator is not running.", e);
                    }
                }
                else
                {
                    // COM errors other than MK_E_UNAVAILABLE are logged at info level instead of
                    // debug.
                    _log.Info($"Illustrator is not running.", e);
                }
            }
            catch (Exception e)
            {
                _log.Warn($"Illustrator is not running.", e);
            }

            return null;
        }

        /// <summary>
        /// Clears the connection fields so the next window event starts a new connection, then
        /// reports every tracked path closed before clearing the current badge and active flag.
        /// </summary>
        private void ResetState()
        {
            _isAppReady = false;
            _illustratorProcess = null;
            _ensureInstance = null;
            _openDocuments.Clear();
            ComInterop.SafeReleaseComObject(_illustratorApp);
            _illustratorApp = null;

            foreach (var filePath in _states.FilePaths)
            {
                OnDocumentClosed(filePath, () => _states.Remove(filePath));
            }

            OnCurrentBadgeStateChanged(null);
            OnWindowIsActiveChanged(false);
        }

        /// <summary>
        /// Zero handles are rejected before the class lookup; both the Illustrator and the
        /// Photoshop class names pass.
        /// </summary>
        private bool IsIllustratorWindow(IntPtr window)
        {
            if (window == IntPtr.Zero)
            {
                return false;
            }

            var className = WindowInterop.GetWindowClassName(window);
            return className == PROG_ID || className == Constants.PhotoshopClassName;
        }

        /// <summary>
        /// The ready flag follows whether an instance arrived; when one did, a fire-and-forget
        /// reconnect pass loads its documents.
        /// </summary>
        private void OnIllustratorAppConnected(Illustrator.Application app)
        {
            _illustratorApp = app;
            _isAppReady = _illustratorApp != null;
            if (_isAppReady)
            {
                _ = ConnectToRunningAppAsync();
            }
        }

        /// <summary>
        /// Only the "illustrator" class is handled here; isMove true hides the badge during the
        /// move, and false shows it again and refreshes the bounds.
        /// </summary>
        private void OnWindowMoveOrResize(IntPtr window, bool isMove)
        {
            if (WindowInterop.GetWindowClassName(window) != PROG_ID)
            {
                return;
            }

            OnWindowIsActiveChanged(!isMove);
            if (!isMove)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"{Name} stopped moving to {window}");
                }

                UpdateBoundingRectangle(window);
            }
        }

        /// <summary>
        /// Turns the native edges into x, y, width and height; for example Left 100, Top 50, Right
        /// 900, Bottom 650 gives a rectangle at (100, 50) sized 800 by 600.
        /// </summary>
        private void UpdateBoundingRectangle(IntPtr window)
        {
            NativeMethods.GetWindowRect(window, out var rect);
            var boundingRect = new System.Windows.Rect(
                rect.Left,
                rect.Top,
                rect.Right - rect.Left,
                rect.Bottom - rect.Top);
            OnWindowBoundingRectangleChanged(boundingRect);
        }
    }
}
