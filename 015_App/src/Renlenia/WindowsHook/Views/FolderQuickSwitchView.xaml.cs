using App.Screenshots;
using log4net;
using SolsaTec.Helpers;
using Renlenia.Common;
using Renlenia.Common.Helpers;
using Renlenia.WindowsHook.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using SendKeys = System.Windows.Forms.SendKeys;
using Size = System.Drawing.Size;

namespace Renlenia.WindowsHook.Views
{
    public partial class FolderQuickSwitchView : Window
    {
        /// <summary>
        /// Value of idObject for events raised by a window itself; together with CHILDID_SELF it
        /// lets AcceptsLifecycleEvent keep only window-level events.
        /// </summary>
        private const int OBJID_WINDOW = 0;
        /// <summary>
        /// Caret events are rejected even though they carry CHILDID_SELF, because caret movement
        /// inside a dialog must not trigger repositioning.
        /// </summary>
        private const int OBJID_CARET = -8;
        private const int CHILDID_SELF = 0;

        /// <summary>
        /// Volatile because the WinEvent callbacks read it while the UI thread may still be
        /// assigning it in the constructor or OnSourceInitialized.
        /// </summary>
        private volatile IntPtr hwndHook = IntPtr.Zero;
        /// <summary>
        /// Each GCHandle keeps its WinEventProc delegate reachable for as long as the native hook
        /// holds the function pointer; freeing it before UnhookWinEvent would leave the hook
        /// calling into a collected delegate.
        /// </summary>
        private GCHandle hookSafeHandle;
        private GCHandle locationChangeHookSafeHandle;
        private GCHandle minimizeHookSafeHandle;
        private HWND currentFileDialogHwnd = HWND.NULL; // 当前文件对话框的窗口句柄 / Current file dialog window handle
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FolderQuickSwitchView));
        /// <summary>
        /// Starts as the profile folder joined with the brand name and is replaced by the mirror
        /// directory when the constructor runs, so the click handler always uses the mirror
        /// directory.
        /// </summary>
        private static string RenleniaMainSyncRoot = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), GlobalEnvironment.PRODUCT_BRAND);
        // 简化的Hook管理 / Simplified hook management
        private HWINEVENTHOOK foregroundHookHandle = HWINEVENTHOOK.NULL; // Hook for foreground changes / 用于前台窗口变化的钩子
        private HWINEVENTHOOK locationChangeHookHandle = HWINEVENTHOOK.NULL; // Hook for size/position changes / 用于大小/位置变化的钩子
        private HWINEVENTHOOK minimizeHookHandle = HWINEVENTHOOK.NULL; // Hook for minimize start/end / 用于最小化开始/结束的钩子
        private readonly WindowSnapTracker positioning = new WindowSnapTracker();

        /// <summary>
        /// 当前文件对话框的窗口句柄 / Current file dialog window handle
        /// </summary>
        public HWND CurrentFileDialogHwnd { get => currentFileDialogHwnd; set => currentFileDialogHwnd = value; }

        public FolderQuickSwitchView()
        {
            InitializeComponent();
            // EnsureHandle creates the HWND before the window is ever shown, so IsSelfWindow and
            // SetWindowPos have a real handle as soon as the hooks are installed.
            hwndHook = new WindowInteropHelper(this).EnsureHandle();
            RenleniaMainSyncRoot = UserDataPathHelper.RENLENIA_MIRROR_DIR;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            hwndHook = new WindowInteropHelper(this).Handle;
        }

        protected override void OnClosed(EventArgs e)
        {
            // The hooks and pinned delegates must be released with the window; otherwise the
            // callbacks keep arriving for a closed view.
            UnhookWpsFileDialog();
            base.OnClosed(e);
        }

        /// <summary>
        /// Installs three out-of-context hooks covering all processes and threads.
        /// WINEVENT_SKIPOWNPROCESS keeps this overlay's own moves from feeding back into the
        /// handlers. Calling this twice overwrites the handles from the first call without
        /// releasing them, so call it once per UnhookWpsFileDialog.
        /// </summary>
        public void SetWpsFileDialogHook()
        {
            hookSafeHandle = GCHandle.Alloc(new WinEventProc(FileDialogWindowEventHook));
            foregroundHookHandle = SetWinEventHook(
                           EventConstants.EVENT_SYSTEM_FOREGROUND,
                           EventConstants.EVENT_SYSTEM_FOREGROUND, HINSTANCE.NULL,
                           (WinEventProc)hookSafeHandle.Target, 0, 0,
                           WINEVENT.WINEVENT_SKIPOWNPROCESS);

            locationChangeHookSafeHandle = GCHandle.Alloc(new WinEventProc(EventLocationChangeHook));
            locationChangeHookHandle = SetWinEventHook(
                           EventConstants.EVENT_OBJECT_LOCATIONCHANGE,
                           EventConstants.EVENT_OBJECT_LOCATIONCHANGE, HINSTANCE.NULL,
                           (WinEventProc)locationChangeHookSafeHandle.Target, 0, 0,
                           WINEVENT.WINEVENT_SKIPOWNPROCESS);

            minimizeHookSafeHandle = GCHandle.Alloc(new WinEventProc(EventSystemMinimizeHook));
            // One hook spans MINIMIZESTART through MINIMIZEEND, so the handler receives both
            // events and has to filter on eventType.
            minimizeHookHandle = SetWinEventHook(
                         EventConstants.EVENT_SYSTEM_MINIMIZESTART,
                         EventConstants.EVENT_SYSTEM_MINIMIZEEND, HINSTANCE.NULL,
                         (WinEventProc)minimizeHookSafeHandle.Target, 0, 0,
                         WINEVENT.WINEVENT_SKIPOWNPROCESS);
        }

        /// <summary>
        /// Each hook is removed before its delegate handle is freed. This ordering matters because
        /// callbacks can still arrive until UnhookWinEvent returns.
        /// </summary>
        public void UnhookWpsFileDialog()
        {
            try
            {
                if (!foregroundHookHandle.IsNull)
                {
                    var success = UnhookWinEvent(foregroundHookHandle);
                }

                // 释放前台Hook的GCHandle
                if (hookSafeHandle.IsAllocated)
                {
                    hookSafeHandle.Free();
                }

                if (!locationChangeHookHandle.IsNull)
                {
                    var success = UnhookWinEvent(locationChangeHookHandle);
                }

                // 释放位置变化Hook的GCHandle
                if (locationChangeHookSafeHandle.IsAllocated)
                {
                    locationChangeHookSafeHandle.Free();
                }
                // 卸载最小化钩子
                if (!minimizeHookHandle.IsNull)
                {
                    UnhookWinEvent(minimizeHookHandle);
                }

                // 释放最小化Hook的GCHandle
                if (minimizeHookSafeHandle.IsAllocated)
                {
                    minimizeHookSafeHandle.Free();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("(UnhookWpsFileDialog) ERROR", ex);
            }
        }

        /// <summary>
        /// 根据文件对话框的位置显示、定位或隐藏窗口。
        /// </summary>
        private void OnFileDialogWindowFound()
        {
            // 获取文件对话框的窗口矩形
            // Get the window rectangle of the file dialog
            if (!GetWindowRect(CurrentFileDialogHwnd, out var rect) || rect.IsEmpty)
            {
                // A failed or empty rectangle means the dialog has closed or is not yet laid out.
                // Invoke is needed because this runs on the hook callback's thread.
                Dispatcher.Invoke(Hide);
                return;
            }

            // 检查是否为前台窗口
            // Check if it's the foreground window
            HWND foregroundHwnd = GetForegroundWindow();
            // When the overlay itself is in the foreground, for example just after its button is
            // clicked, it stays visible. Otherwise the dialog must be the foreground window.
            if (foregroundHwnd != hwndHook)
            {
                if (CurrentFileDialogHwnd != foregroundHwnd)
                {
                    // 如果不是文件对话框窗口，则隐藏对话框
                    // If it's not the file dialog window, hide the dialog
                    Dispatcher.Invoke(Hide);
                    return;
                }
            }

            try
            {
                // 检查窗口是否可见
                // Check if the window is visible
                var isVisible = IsWindowVisible(hwndHook);
                // The service is notified only on the hidden-to-shown transition. Later moves
                // while the overlay is visible skip both the notification and the enabled check.
                if (!isVisible)
                {
                    // 通知快速切换
                    // Notify quick switch
                    _ = WpsFileDialogHook.NotifyQuickSwitchAsync();
                    // 如果快速切换未启用，则不显示
                    // If quick switch is not enabled, do not show
                    if (!WpsFileDialogHook.IsQuickSwitchEnabled)
                    {
                        return;
                    }
                }

                // 获取文件对话框的窗口矩形
                // Get the window rectangle of the file dialog
                var parentRect = new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height);
                // 获取当前窗口大小（WPF 单位）
                // Get the current window size (WPF units)
                var initialContent = GetCurrentContentSize();
                // The out values are written to the tracker below, so later moves reuse the cached
                // placement and rectangles.
                var placement = CalculateWindowPlacement(parentRect, initialContent, out var usableWorkingAreas, out var hasUsableWindowRects);
                // 判断是否需要显示
                // Determine if it should be shown
                if (!placement.ShouldShow)
                {
                    // 记录当前状态
                    // Record the current state
                    positioning.Update(CurrentFileDialogHwnd, parentRect, initialContent, placement, usableWorkingAreas, hasUsableWindowRects);

                    // 隐藏窗口
                    // Hide the window
                    Dispatcher.Invoke(Hide);
                    return;
                }
                // 如果未显示，则锚定新的位置并显示
                // If not shown, anchor the new position and show it
                if (!isVisible)
                {
                    // The overlay is placed before it is shown so it does not flash at its
                    // previous position. SWP_NOACTIVATE keeps the dialog as the foreground window.
                    _ = SetWindowPos(hwndHook, HWND.HWND_TOPMOST, placement.Location.X, placement.Location.Y, initialContent.Width, initialContent.Height, SetWindowPosFlags.SWP_NOACTIVATE);
                    Dispatcher.Invoke(ShowAndUpdateLayout);

                    // WPF 布局在无边框顶层窗口上可能存在滞后；当第一次测量与当前尺寸不一致时，额外重定位一次。
                    // WPF layout may lag on borderless top-level windows. When the first measurement differs from the
                    // current size, reposition once more.
                    var measuredContent = GetCurrentContentSize();
                    // For example, a first measurement of 400x32 from the fallback values may
                    // become 400x36 once WPF layout runs. The placement is recomputed so it fits
                    // the real size.
                    if (measuredContent != initialContent)
                    {
                        initialContent = measuredContent;
                        placement = CalculateWindowPlacement(parentRect, initialContent, out usableWorkingAreas, out hasUsableWindowRects);
                        if (!placement.ShouldShow)
                        {
                            positioning.Update(CurrentFileDialogHwnd, parentRect, initialContent, placement, usableWorkingAreas, hasUsableWindowRects);
                            Dispatcher.Invoke(Hide);
                            return;
                        }
                    }
                }
                // The state is recorded before the final move so that the next location event can
                // hit the cache.
                positioning.Update(CurrentFileDialogHwnd, parentRect, initialContent, placement, usableWorkingAreas, hasUsableWindowRects);
                // 设置窗口位置
                // Set the window position
                var ok = SetWindowPos(hwndHook, HWND.HWND_TOPMOST, placement.Location.X, placement.Location.Y,
                    initialContent.Width,
                    initialContent.Height,
                    SetWindowPosFlags.SWP_NOACTIVATE | SetWindowPosFlags.SWP_SHOWWINDOW);
            }
            catch (Exception ex)
            {
                Logger.Warn("(OnFileDialogWindowFound) ERROR", ex);
            }
        }

        // 计算叠加窗口相对文件对话框的位置
        // Calculate the overlay window position relative to the file dialog
        private PlacementResult CalculateWindowPlacement(Rectangle fileDialogBounds, Size contentSize, out IReadOnlyList<Rectangle> usableWorkingAreas, out bool hasUsableWindowRects)
        {
            // A cache hit skips the UI Automation probe. The rectangles are fetched separately
            // only so the caller can store them again.
            if (positioning.TryGetPlacement(CurrentFileDialogHwnd, fileDialogBounds, contentSize, out var cachedPlacement))
            {
                hasUsableWindowRects = positioning.TryGetRectangles(CurrentFileDialogHwnd, fileDialogBounds, out usableWorkingAreas);
                if (!hasUsableWindowRects)
                {
                    usableWorkingAreas = Array.Empty<Rectangle>();
                }

                return cachedPlacement;
            }

            if (positioning.TryGetRectangles(CurrentFileDialogHwnd, fileDialogBounds, out usableWorkingAreas))
            {
                hasUsableWindowRects = true;
                return PopupPlacement.FindPlacement(fileDialogBounds, contentSize, usableWorkingAreas);
            }

            try
            {
                // The UI Automation walk can throw if the dialog is being torn down. On failure
                // the placement is based on the dialog bounds alone, with no rectangles.
                usableWorkingAreas = NavigationTreeProbe.FindNavigationButtons(CurrentFileDialogHwnd, fileDialogBounds);
                hasUsableWindowRects = true;
                return PopupPlacement.FindPlacement(fileDialogBounds, contentSize, usableWorkingAreas);
            }
            catch (Exception ex)
            {
                Logger.Warn($"(CalculateWindowPlacement) Using fileDialogBounds: {fileDialogBounds.Left},{fileDialogBounds.Top} ({fileDialogBounds.Width}x{fileDialogBounds.Height}) ", ex);
                usableWorkingAreas = Array.Empty<Rectangle>();
                hasUsableWindowRects = false;
                return PopupPlacement.FindPlacement(fileDialogBounds, contentSize, usableWorkingAreas);
            }
        }

        /// <summary>
        /// Before the first layout pass, ActualWidth and ActualHeight are 0, so the XAML Width and
        /// the button Height serve as fallbacks. Each result is at least 1 so SetWindowPos never
        /// receives a zero size.
        /// </summary>
        private Size GetCurrentContentSize()
        {
            var width = Convert.ToInt32(Math.Ceiling(ActualWidth > 0 ? ActualWidth : Width));
            var height = Convert.ToInt32(Math.Ceiling(ActualHeight > 0 ? ActualHeight : SwitchButton.Height));
            return new Size(Math.Max(1, width), Math.Max(1, height));
        }

        // 文件对话框窗口钩子
        // File dialog window event hook
        private void FileDialogWindowEventHook(HWINEVENTHOOK hWinEventHook, uint eventType, HWND hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // 过滤无关事件：顶层窗口（idObject==0）或单元素（idChild==0）
            if (!AcceptsLifecycleEvent(idObject, idChild) || IsSelfWindow(hwnd))
            {
                return;
            }

            // 识别 WPS 文件对话框
            if (hwnd == CurrentFileDialogHwnd || IsWpsFileDialog(hwnd))
            {
                // Moving to a different dialog invalidates the cached placement for the old one.
                if (hwnd != CurrentFileDialogHwnd)
                {
                    positioning.Reset();
                }
                CurrentFileDialogHwnd = hwnd;
                OnFileDialogWindowFound();
            }
            else
            {
                // 非 WPS 对话框：隐藏并清理
                CurrentFileDialogHwnd = HWND.NULL;
                positioning.Reset();
                // Any other window coming to the foreground clears the tracked dialog. The overlay
                // is hidden only when it is currently shown.
                if (IsWindowVisible(hwndHook))
                {
                    Dispatcher.Invoke(Hide);
                }
            }
        }

        private void EventLocationChangeHook(HWINEVENTHOOK hWinEventHook, uint eventType, HWND hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // 过滤无关事件
            if (!AcceptsLifecycleEvent(idObject, idChild) || IsSelfWindow(hwnd))
            {
                return;
            }
            // 监听大小/位置改变
            if (CurrentFileDialogHwnd.IsNull && TryFindForegroundWpsFileDialog(out var targetHwnd))
            {
                // 如果对话框未设置且找到目标对话框则更新
                if (!targetHwnd.IsNull)
                {
                    positioning.Reset();
                    CurrentFileDialogHwnd = targetHwnd;
                }
            }
            if (hwnd == CurrentFileDialogHwnd)
            {
                OnFileDialogWindowFound();
            }

        }

        private void EventSystemMinimizeHook(HWINEVENTHOOK hWinEventHook, uint eventType, HWND hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // 最小化开始时隐藏窗口 / Hide the window when minimizing starts
            if (eventType != EventConstants.EVENT_SYSTEM_MINIMIZESTART || CurrentFileDialogHwnd.IsNull || !AcceptsLifecycleEvent(idObject, idChild) || IsSelfWindow(hwnd))
            {
                return;
            }
            Dispatcher.Invoke(Hide);
            positioning.Reset();
        }

        /// <summary>
        /// 只接受窗口对象或对象本身的事件，忽略插入符事件。
        /// </summary>
        private static bool AcceptsLifecycleEvent(int idObject, int idChild) => (idObject == OBJID_WINDOW || idChild == CHILDID_SELF) && idObject != OBJID_CARET;

        /// <summary>
        /// A null handle and an overlay without a handle are both treated as "self", so events are
        /// ignored until the overlay's HWND exists.
        /// </summary>
        private bool IsSelfWindow(HWND hwnd) => hwnd.IsNull || hwndHook == IntPtr.Zero || hwnd.Equals(hwndHook);

        /// <summary>
        /// 尝试获取可用于叠加提示窗口的文件对话框窗口句柄
        /// </summary>
        /// <param name="targetHwnd">输出参数，找到的文件对话框窗口句柄</param>
        /// <returns>如果找到有效的文件对话框窗口句柄则返回true，否则返回false</returns>
        private bool TryFindForegroundWpsFileDialog(out HWND targetHwnd)
        {
            targetHwnd = HWND.NULL;
            try
            {
                HWND foreground = GetForegroundWindow();
                if (foreground.IsNull)
                {
                    return false;
                }
                if (IsWpsFileDialog(foreground))
                {
                    targetHwnd = foreground;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("(TryFindForegroundWpsFileDialog) ERROR", ex);
            }

            return false;
        }

        /// <summary>
        /// 判断给定窗口是否为 WPS 文件对话框
        /// </summary>
        private bool IsWpsFileDialog(HWND hwnd)
        {
            try
            {
                // 检查窗口句柄是否为空
                // Check if the window handle is null
                if (hwnd.IsNull)
                {
                    return false;
                }

                // 基础有效性：存在、可见
                // Basic validity: exists, visible
                // 如果窗口不存在、不可见，则返回假
                // If the window does not exist, is not visible, return false
                if (!IsWindow(hwnd))
                {
                    return false;
                }
                // 获取窗口的可见性
                // Get the visibility of the window
                if (!IsWindowVisible(hwnd))
                {
                    return false;
                }

                // 判断是否为文件对话框
                // Determine if it's a file dialog
                return UIAutomationHelper.GetUIAutomationClassNameFromHandle(hwnd.DangerousGetHandle()) == Constants.CLASS_NAME_DIALOG;
            }
            catch
            {
                // ignore
            }

            return false;
        }

        /// <summary>
        /// 处理"跳转到同步目录"按钮点击事件 / Handles the Jump to Renlenia directory button click event
        /// 使用UI自动化API查找WPS文件对话框的关键控件并切换到同步目录 / Uses UI Automation API to find key controls in WPS file dialog and switch to the Renlenia directory
        /// </summary>
        /// <param name="sender">事件发送者 / Event sender</param>
        /// <param name="e">事件参数 / Event arguments</param>
        private void SwitchToRenlenia_Click(object sender, RoutedEventArgs e)
        {
            // 检查是否有当前文件对话框窗口句柄
            // Check if there is a current file dialog window handle
            if (CurrentFileDialogHwnd.IsNull)
            {
                return;
            }

            // 使用UI自动化API获取文件对话框元素
            // Use UI Automation API to get file dialog element
            var fileDialogElement = AutomationElement.FromHandle(CurrentFileDialogHwnd.DangerousGetHandle());
            if (fileDialogElement == null)
            {
                return;
            }

            // 查找编辑框控件（文件路径输入框）
            // Find edit control (file path input box)
            var editControl = fileDialogElement.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, Constants.CLASS_EDIT_1148));
            // The first lookup path matches dialogs that expose this edit class. When it is
            // absent, a toolbar-hosted edit is tried instead.
            if (editControl == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("(SwitchToRenleniaDirectory) edit control is null");
                }

                // 尝试另一个编辑框类名
                // Try another edit control class name
                var toolbarControl = fileDialogElement.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, Constants.CLASS_TOOLBAR_1001));
                if (toolbarControl != null)
                {
                    var toolbarEditControl = toolbarControl.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, Constants.CLASS_EDIT));
                    if (toolbarEditControl != null)
                    {
                        ((ValuePattern)toolbarEditControl.GetCurrentPattern(ValuePattern.Pattern)).SetValue(RenleniaMainSyncRoot);
                        // The dialog has to be the foreground window and the edit has to hold
                        // focus before SendKeys, otherwise Enter goes to the overlay.
                        _ = SetForegroundWindow(new IntPtr(fileDialogElement.Current.NativeWindowHandle));
                        toolbarEditControl.SetFocus();
                        // 模拟发送Enter键
                        // Simulate pressing the Enter key
                        SendKeys.SendWait("{ENTER}");
                        return;
                    }
                }

                return;
            }
            var openButton = editControl.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, Constants.CLASS_OPEN));
            if (openButton != null)
            {
                // 获取打开按钮并点击
                // Get the open button and click it
                var openButtonChild = openButton.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, Constants.CLASS_OPEN_CHILD));
                if (openButtonChild == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("(SwitchToRenleniaDirectory) open button is null");
                    }

                    return;
                }
                ((InvokePattern)openButtonChild.GetCurrentPattern(InvokePattern.Pattern)).Invoke();
            }
            // Gives the dialog time to react after the open button is invoked, before its edit box
            // is searched. This blocks the UI thread for that time.
            Thread.Sleep(300);

            // 获取WPS编辑框并输入同步目录
            // Get the WPS edit box and enter the Renlenia directory
            var wpsDlgEditCtrl = editControl.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, Constants.CLASS_WPS_DIALOG_EDIT));
            if (wpsDlgEditCtrl == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("(SwitchToRenleniaDirectory) wps dialog edit control is null");
                }

                return;
            }

            ((ValuePattern)wpsDlgEditCtrl.GetCurrentPattern(ValuePattern.Pattern)).SetValue(RenleniaMainSyncRoot);
            // The dialog is brought to the foreground again because clicking the overlay took
            // activation away from it.
            var r = SetForegroundWindow(new IntPtr(fileDialogElement.Current.NativeWindowHandle));
            wpsDlgEditCtrl.SetFocus();
            // 模拟发送Enter键
            // Simulate pressing the Enter key
            SendKeys.SendWait("{ENTER}");
        }

        private void ShowAndUpdateLayout()
        {
            Show();
            // UpdateLayout forces a measure pass so that GetCurrentContentSize, called right
            // after, sees the real ActualWidth and ActualHeight.
            UpdateLayout();
        }
    }
}
