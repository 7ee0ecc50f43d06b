/*
 * Tracks the windows of the process named Eo2suite through MSAA window events and turns the files
 * it has open into badge states and document notifications for the plugin base. Show and focus
 * events, and the startup connect, all go through UpdateBadgeStateInternal. That method first pins
 * the process id via TrackWindow, then reads the root window's UI Automation name as a file path.
 * It asks the named-pipe client which files are in use and builds a DocumentState delta of added
 * and removed files. Hide, minimize, foreground and move events only switch window activity or
 * report the window rectangle. The pinned process id, the known main-window handles and the
 * watched files are shared state under one lock, and the process Exited handler resets all three.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pri.LongPath;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using App.Wiring;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.UIAutomationPartners;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.NamedPipe;
using static SolsaTec.Badge.Common.EventDispatcher;

namespace SolsaTec.Badge.Plugins.Eo2suite {
  public class Eo2suitePlugin : PluginBase {
    /// <summary>
    /// Zero means no process is pinned; TrackWindow sets it and then does nothing until the Exited
    /// handler resets it to 0, and while positive IsEo2suiteMainWindow matches windows by this id
    /// instead of by process name.
    /// </summary>
    private int _eo2suiteProcessId;
    /// <summary>
    /// A candidate top-level window must have this class name, compared case-insensitively, before
    /// its process is checked.
    /// </summary>
    private readonly string _eo2suiteMainWindowClassName = "tagMsoFrame";
    private readonly string _eo2suiteProcessName = "Eo2suite";
    /// <summary>
    /// Full paths of files already reported as opened; used to avoid reporting a file twice and to
    /// find files to report as closed.
    /// </summary>
    private readonly HashSet<string> _watchedDocuments = new System.Collections.Generic.HashSet<string>();
    /// <summary>
    /// Root handles whose window name was read successfully; a hit short-circuits
    /// IsEo2suiteMainWindow and is required before OnEo2suiteWindowMove reports a rectangle.
    /// </summary>
    private readonly HashSet<IntPtr> _eo2suiteMainWindowHandles = new HashSet<IntPtr>();
    /// <summary>
    /// Single monitor guarding the pinned id and both collections; each section is short and no
    /// await happens while it is held.
    /// </summary>
    private readonly object _spinLock = new object();
    private readonly CommonBadgeStatePool _badgeStatePool = new CommonBadgeStatePool();
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(Eo2suitePlugin));

    public Eo2suitePlugin(SolsaTec.Badge.Common.Msaa.MsaaEventSource source) {
      WireEvents(source);
    }

    public override IBadgeStatePool BadgeStatePool => _badgeStatePool;
    public override string Name => nameof(Eo2suitePlugin);

    /// <summary>
    /// Show and focus are filtered through the root ancestor so child windows count, while hide,
    /// minimize and location filters test the handle itself; foreground changes are unfiltered so
    /// that leaving the application can be seen.
    /// </summary>
    private void WireEvents(MsaaEventSource source) {
      // Track window show events
      source.WindowShow
          .Where(hwnd => IsEo2suiteWindow(hwnd))
          .Subscribe(OnEo2suiteWindowShow);

      // Track window focus events
      source.WindowFocus
          .Where(hwnd => IsEo2suiteWindow(hwnd))
          .Subscribe(OnEo2suiteWindowFocus);

      // Track window hide events
      source.WindowHide
          .Where(hwnd => IsEo2suiteMainWindow(hwnd))
          .Subscribe(OnEo2suiteWindowHide);

      // Track window minimize events
      source.WindowMinimize
          .Where(hwnd => IsEo2suiteMainWindow(hwnd))
          .Subscribe(OnEo2suiteWindowMinimize);

      // Track foreground window changes
      source.SystemForegroundChange
          .Subscribe(OnSystemForegroundChanged);

      // Track window location changes (move/resize)
      source.WindowLocationChange
          .Where(hwnd => IsEo2suiteMainWindow(hwnd))
          .Subscribe(OnEo2suiteWindowMove);

      // Track combined move/resize events
      source.WindowMoveOrResize
          .Where(args => IsEo2suiteMainWindow(args.Item1))
          .Subscribe(args => OnWindowMoveOrResize(args.Item1, args.Item2));
    }

    public override Task ConnectToRunningAppAsync() {
      // Find Eo2suite process
      var process = Process.GetProcessesByName(_eo2suiteProcessName).FirstOrDefault();
      // With no running process the handle is Zero, so UpdateBadgeStateInternal returns at once
      // and the task completes without effect.
      var mainWindowHandle = process?.MainWindowHandle ?? IntPtr.Zero;

      return UpdateBadgeStateInternal(mainWindowHandle);
    }

    /// <summary>
    /// Runs on a pool thread and, under the lock, pins the pid of the root window's owning process
    /// and hooks its Exited event, so Exited is subscribed once per pinned process; any failure,
    /// such as GetProcessById throwing for a process that is gone, is only logged.
    /// </summary>
    private Task TrackWindow(IntPtr mainWindowHandle) {
      return Task.Run(() => {
        try {
          lock (_spinLock) {
            if (_eo2suiteProcessId > 0) return;

            var hWnd = NativeMethods.GetAncestor(mainWindowHandle, NativeMethods.AncestorFlags.Root);
            NativeMethods.GetWindowThreadProcessId(hWnd, out var pid);
            var p = Process.GetProcessById((int)pid);
            if (p != null) {
              // Exited is raised only when EnableRaisingEvents is true.
              p.EnableRaisingEvents = true;
              p.Exited += (_, _) => {
                if (Logger.IsDebugEnabled) {
                  Logger.Debug($"[{Name}]Eo2suite process exited");
                }
                OnEo2suiteProcessExited(hWnd);
              };
              // 当 Eo2suite 刚打开时，此处记录的可能不是真正的 Eo2suite 的 PID，
              // 因为 Eo2suite 有可能会先启动另一个进程然后退出
              Interlocked.Exchange(ref _eo2suiteProcessId, p.Id);
            }
          }
        } catch (Exception e) {
          Logger.Warn($"[{Name}]Failed to track Eo2suite main window", e);
        }
      });
    }
    public async Task<string> GetWindowNameAsync(IntPtr hWnd) {
      try {
        // Zero or invalid handles give an empty name, which callers treat as nothing to report.
        if (hWnd == IntPtr.Zero || !Vanara.PInvoke.User32.IsWindow(hWnd)) return string.Empty;

        // 设置 2 秒超时
        var fileName = await Task.Run(() => UIAutomationHelper.GetUIAutomationNameFromHandle(hWnd))
                                 .WithTimeout(TimeSpan.FromSeconds(2));

        if (Logger.IsDebugEnabled) {
          Logger.Debug($"[{Name}]GetWindowNameAsync result is: {fileName} from: {hWnd}");
        }
        // TrimEnd removes every trailing '*', so "C:\docs\a.docx*" becomes "C:\docs\a.docx"; any
        // exception, including from the 2 second bound, yields an empty string.
        return fileName?.ToString().TrimEnd('*') ?? string.Empty;
      } catch (Exception e) {
        if (_eo2suiteProcessId <= 0) {
          Logger.Warn($"[{Name}]GetWindowNameAsync failed from: {hWnd}", e);
        }
        return string.Empty;
      }
    }

    private async Task UpdateBadgeStateInternal(IntPtr mainWindowHandle) {
      // Steps run in order: pin the process, read the root window name, register the handle, add
      // the active file if in use, remove watched files no longer in use, then publish the delta.
      if (mainWindowHandle == IntPtr.Zero) return;

      try {
        await TrackWindow(mainWindowHandle);
        // A failed or skipped TrackWindow leaves the id at 0, and nothing is reported.
        if (_eo2suiteProcessId <= 0) return;

        var hWnd = NativeMethods.GetAncestor(mainWindowHandle, NativeMethods.AncestorFlags.Root);
        var windowName = await GetWindowNameAsync(hWnd);

        if(string.IsNullOrEmpty(windowName)) {
          return;
        }

        bool added;
        lock (_spinLock) {
          // Registering the handle only after a non-empty name read makes later hide, minimize and
          // move events recognise this window cheaply.
          added = _eo2suiteMainWindowHandles.Add(hWnd);
        }
        if (added) {
          if (Logger.IsDebugEnabled) {
            Logger.Debug($"[{Name}]Add to _eo2suiteMainWindowHandles: {hWnd}");
          }
        }

        // The name counts as a document only if it exists on disk; otherwise the active document
        // is empty and the delta handler clears the current badge.
        var activeFile = File.Exists(windowName) ? windowName : string.Empty;
        var deltaAny = new DocumentState {
          CurrentActiveDocument = activeFile
        };
        bool alreadyWatched;
        lock (_spinLock) {
          alreadyWatched = _watchedDocuments.Contains(deltaAny.CurrentActiveDocument);
        }
        if (!string.IsNullOrEmpty(deltaAny.CurrentActiveDocument) && !alreadyWatched) {
          // A file is marked watched only once the pipe client confirms it is in use, so a file
          // not yet in use is retried on the next show or focus event.
          var isInUse = await Eo2suiteCommandPipeClient.Instance.FileIsInUse(activeFile);
          if (isInUse) {
            var eo2suiteDocument = new Eo2suiteDocumentInterop(activeFile, hWnd);
            deltaAny.AddedDocuments.Add(eo2suiteDocument);
            lock (_spinLock) {
              _watchedDocuments.Add(deltaAny.CurrentActiveDocument);
            }
          }
        }
        // 移除已经关闭的文件：检查故意漏过 Eo2suite 激活状态的文档
        string[] watchedDocuments;
        lock (_spinLock) {
          // Snapshot so the pipe calls below can be awaited outside the lock.
          watchedDocuments = _watchedDocuments.ToArray();
        }
        foreach (var watchedDocument in watchedDocuments) {
          if (watchedDocument == deltaAny.CurrentActiveDocument) continue;
          var isInUse = await Eo2suiteCommandPipeClient.Instance.FileIsInUse(watchedDocument);
          if (!isInUse) {
            deltaAny.RemovedDocuments.Add(watchedDocument);
            lock (_spinLock) {
              _watchedDocuments.Remove(watchedDocument);
            }
          }
        }

        // The original handle is passed; the delta handler resolves the root again for its
        // foreground test.
        OnEo2suiteDeltaFilesUpdated(deltaAny, mainWindowHandle);
      } catch (Exception e) {
        Logger.Warn($"[{Name}]Failed to update badge state from: {mainWindowHandle}", e);
      }
    }

    private void OnEo2suiteDeltaFilesUpdated(DocumentState deltaAny, IntPtr mainWindowHandle) {
      if (deltaAny == null) return;

      // Added files that vanished from disk are skipped, and the pool creates each badge state
      // lazily in the callback.
      foreach (var document in deltaAny.AddedDocuments) {
        var filePath = document.FilePath;
        if (!Pri.LongPath.File.Exists(filePath)) continue;

        OnDocumentOpened(filePath, _eo2suiteProcessName, (out BadgeState? badgeState) =>
            _badgeStatePool.TryCreate(filePath, document, out badgeState));
      }

      // 处理关闭的文档
      foreach (var removedDoc in deltaAny.RemovedDocuments) {
        if (string.IsNullOrEmpty(removedDoc)) continue;

        OnDocumentClosed(removedDoc, () => _badgeStatePool.Remove(removedDoc));
      }

      // With no existing active file or an empty pool, the current badge is cleared and the window
      // marked inactive.
      if (!File.Exists(deltaAny.CurrentActiveDocument) || _badgeStatePool.IsEmpty) {
        OnCurrentBadgeStateChanged(null);
        OnWindowIsActiveChanged(false);
        return;
      }
      var hWnd = NativeMethods.GetAncestor(mainWindowHandle, NativeMethods.AncestorFlags.Root);
      // The badge is shown only when this root window is the foreground window, and the current
      // rectangle is then pushed through OnEo2suiteWindowMove.
      if (hWnd == NativeMethods.GetForegroundWindow()) {
        if (_badgeStatePool.TryGet(deltaAny.CurrentActiveDocument, out var badge)) {
          if (Logger.IsDebugEnabled) {
            Logger.Debug($"[{Name}]OnCurrentBadgeStateChanged: {deltaAny.CurrentActiveDocument}");
          }
          OnCurrentBadgeStateChanged(badge);
          OnWindowIsActiveChanged(true);
          OnEo2suiteWindowMove(mainWindowHandle);
        }
      }
    }

    #region ProcessWatching

    private bool IsEo2suiteWindow(IntPtr hwnd) {
      if (hwnd == IntPtr.Zero) return false;

      try {
        // Any child or dialog handle is mapped to its top-level ancestor first.
        var hWnd = NativeMethods.GetAncestor(hwnd, NativeMethods.AncestorFlags.Root);
        return IsEo2suiteMainWindow(hWnd);
      } catch (Exception e) {
        Logger.Warn($"[{Name}]Exception was thrown while determining Eo2suite window by hWnd: {hwnd}", e);
      }
      return false;
    }

    /// <summary>
    /// Checks run from cheap to costly: cached handles, class name, then pid. Example: class
    /// matches, window pid 1234, pinned pid 5678 gives false. With no pinned pid, the process name
    /// decides.
    /// </summary>
    private bool IsEo2suiteMainWindow(IntPtr hwnd) {
      if (hwnd == IntPtr.Zero) return false;

      try {
        lock (_spinLock) {
          if (_eo2suiteMainWindowHandles.Contains(hwnd)) return true;
        }
        var className = WindowInterop.GetWindowClassName(hwnd);
        if (!_eo2suiteMainWindowClassName.Equals(className, StringComparison.OrdinalIgnoreCase)) return false;

        NativeMethods.GetWindowThreadProcessId(hwnd, out var windowProcessId);

        if (_eo2suiteProcessId > 0) {
          return _eo2suiteProcessId == windowProcessId;
        }

        var process = Process.GetProcessById((int)windowProcessId);
        var processName = process?.ProcessName;
        if (_eo2suiteProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase)) {
          return true;
        }
      } catch (Exception e) {
        Logger.Warn($"[{Name}]Exception was thrown while determining Eo2suite window by hWnd: {hwnd}", e);
      }

      return false;
    }

    #endregion

    #region 窗口事件--捕获跟踪

    /// <summary>
    /// 窗口显示事件
    /// </summary>
    private async void OnEo2suiteWindowShow(nint hwnd) {
      if (Logger.IsDebugEnabled) {
        Logger.Debug($"[{Name}]OnEo2suiteWindowShow: {hwnd}");
      }
      // Exceptions are caught inside UpdateBadgeStateInternal, so this async void handler does not
      // rethrow them.
      await UpdateBadgeStateInternal(hwnd);
    }

    /// <summary>
    /// 窗口获得焦点事件
    /// </summary>
    private async void OnEo2suiteWindowFocus(nint hwnd) {
      if (Logger.IsDebugEnabled) {
        Logger.Debug($"[{Name}]OnEo2suiteWindowFocus: {hwnd}");
      }
      await UpdateBadgeStateInternal(hwnd);
    }

    /// <summary>
    /// 窗口隐藏事件
    /// </summary>
    private void OnEo2suiteWindowHide(IntPtr hwnd) {
      if (Logger.IsDebugEnabled) {
        Logger.Debug($"[{Name}]Eo2suite window hide: {hwnd}");
      }
      OnWindowIsActiveChanged(false);
    }

    /// <summary>
    /// Eo2suite 进程退出
    /// </summary>
    private void OnEo2suiteProcessExited(IntPtr mainWindowHandle) {
      if (Logger.IsDebugEnabled) {
        Logger.Debug($"[{Name}]Eo2suite process exited, main window: {mainWindowHandle}");
      }
      // Clearing handles and id together lets the next show or focus event pin the new process and
      // subscribe its Exited event again.
      lock (_spinLock) {
        _eo2suiteMainWindowHandles.Clear();
        Interlocked.Exchange(ref _eo2suiteProcessId, 0);
      }
      OnWindowIsActiveChanged(false);

      // 获取当前监视的 Eo2suite 文档列表
      string[] documentsToRemove;
      lock (_spinLock) {
        documentsToRemove = _watchedDocuments.ToArray();
      }

      // Each watched file gets a close notification that also drops its badge state, and only then
      // is the watched set cleared.
      foreach (var documentPath in documentsToRemove) {
        // 清空徽章缓存，发送清空图标请求
        OnDocumentClosed(documentPath, () => _badgeStatePool.Remove(documentPath));
      }

      // 清空监视文档列表
      lock (_spinLock) {
        _watchedDocuments.Clear();
      }
    }

    /// <summary>
    /// 窗口最小化事件
    /// </summary>
    private void OnEo2suiteWindowMinimize(IntPtr hwnd) {
      if (Logger.IsDebugEnabled) {
        Logger.Debug($"[{Name}]Eo2suite window minimize: {hwnd}");
      }
      OnWindowIsActiveChanged(false);
    }

    private void OnSystemForegroundChanged(IntPtr hwnd) {
      // Moving the foreground anywhere outside the application marks it inactive; gaining the
      // foreground is handled by the focus event.
      if (!IsEo2suiteWindow(hwnd)) {
        OnWindowIsActiveChanged(false);
      }
    }

    /// <summary>
    /// Eo2suite 窗口移动
    /// </summary>
    private void OnEo2suiteWindowMove(IntPtr mainWindowHandle) {
      if (Logger.IsDebugEnabled) {
        Logger.Debug($"[{Name}]Eo2suite window moved: {mainWindowHandle}");
      }

      var hWnd = NativeMethods.GetAncestor(mainWindowHandle, NativeMethods.AncestorFlags.Root);
      lock (_spinLock) {
        // Windows not registered by a successful name read get no rectangle updates.
        if (!_eo2suiteMainWindowHandles.Contains(hWnd)) {
          return;
        }
      }

      // True only when the state read succeeds and the window is not minimized. Example: Left 100,
      // Top 50, Right 900, Bottom 650 gives Rect(100, 50, 800, 600).
      var isMinimized = WindowInterop.TryGetWindowState(hWnd, out var ws) == true &&
                        ws != WindowState.Minimized;
      if (isMinimized) {
        NativeMethods.GetWindowRect(hWnd, out var windowRect);
        var rect = new Rect(
          windowRect.Left,
          windowRect.Top,
          windowRect.Right - windowRect.Left,
          windowRect.Bottom - windowRect.Top
        );

        OnWindowBoundingRectangleChanged(rect);
      } else {
        OnWindowIsActiveChanged(false);
      }
    }

    private void OnWindowMoveOrResize(IntPtr hWnd, bool isMove) {
      // A move marks the window inactive, and a resize marks it active and reports its new
      // rectangle, which in turn marks it inactive if the window turns out minimized.
      OnWindowIsActiveChanged(!isMove);
      if (!isMove) {
        if (Logger.IsDebugEnabled) {
          Logger.Debug($"[{Name}]OnWindowMoveOrResize");
        }
        OnEo2suiteWindowMove(hWnd);
      }
    }
    #endregion
  }
}
