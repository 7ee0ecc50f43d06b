/*
 * Brings WPF windows to the front through user32 calls. The Window overload finds the window's
 * HwndSource, makes it visible and briefly sets Topmost. It then hands the handle to the IntPtr
 * overload, which restores a minimized window, shows a hidden one, sets it to the foreground and
 * flashes it. ShowAndActivate runs these steps on the window's dispatcher and logs failures by the
 * name from GetFriendlyWindowName.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using log4net;

namespace SolsaTec.Wpf;

public static class WindowExtensions
{
  private const int SW_RESTORE = 9;
  private const int SW_SHOW = 5;
  private const uint WM_SHOWWINDOW = 0x18;
  private const int SW_PARENTOPENING = 3;

  [DllImport("user32.dll")]
  private static extern IntPtr SendMessage(
    IntPtr hWnd,
    uint @Msg,
    IntPtr wParam,
    IntPtr lParam);

  [DllImport("user32.dll")]
  private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

  [DllImport("user32.dll")]
  private static extern bool SetForegroundWindow(IntPtr hWnd);

  [DllImport("user32.dll")]
  public static extern bool IsWindow(IntPtr hWnd);

  [DllImport("user32.dll")]
  private static extern bool IsIconic(IntPtr hWnd);

  [DllImport("user32.dll")]
  private static extern bool IsWindowVisible(IntPtr hWnd);

  [DllImport("user32.dll")]
  static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

  static readonly ILog logger = LogManager.GetLogger(typeof(WindowExtensions));

  public static bool ActivateWindow(this Window @this)
  {
    // There is no HwndSource until the window has a native handle, for example before its first
    // Show. In that case the method returns false and changes nothing.
    var handle = @this is null ? null : PresentationSource.FromVisual(@this) as HwndSource;
    if (@this is null || handle is null)
    {
      return false;
    }

    // Show the window in case it is hidden
    if (@this.Visibility != Visibility.Visible)
    {
      @this.Visibility = Visibility.Visible;
    }

    // Activate the window in case it is not the active window
    bool topMost = @this.Topmost;
    // Making the window topmost for the activation lifts it above other windows. The saved value
    // is restored afterwards so that the window's own setting is kept.
    @this.Topmost = true;
    handle.Handle.ActivateWindow();
    @this.Topmost = topMost;
    return true;
  }

  public static void ActivateWindow(this IntPtr @this)
  {
    // Show the window if the window visibility is other than normal
    if (IsIconic(@this))
    {
      ShowWindowAsync(@this, SW_RESTORE);
    }

    if (!IsWindowVisible(@this))
    {
      // WM_SHOWWINDOW is sent with SW_PARENTOPENING before the asynchronous show.
      SendMessage(@this, WM_SHOWWINDOW, (IntPtr)0, (IntPtr)SW_PARENTOPENING);
      ShowWindowAsync(@this, SW_SHOW);
    }

    // Activate the window in case it is not the active window
    SetForegroundWindow(@this);
    // Passing true flashes the title bar once.
    FlashWindow(@this, true);
  }

  public static void ShowAndActivate(this Window window)
  {
    try
    {
      // Run calls the lambda directly on the dispatcher thread and otherwise blocks in Invoke. The
      // inner catch covers Show and activation, and the outer one covers the dispatch itself.
      window.Dispatcher.Run(() =>
      {
        try
        {
          window.Show();
          // Show comes first so that the HwndSource exists, which keeps ActivateWindow from
          // returning false.
          window.ActivateWindow();
        }
        catch (Exception ex)
        {
          logger.Error($"[Window] failed to activate window [{window.GetFriendlyWindowName()}]", ex);
        }
      });
    }
    catch (Exception ex)
    {
      logger.Error($"[Window] failed to dispatch to dispatcher [{window.GetFriendlyWindowName()}]", ex);
    }
  }

  public static string GetFriendlyWindowName(this Window window)
  {
    string name = !string.IsNullOrEmpty(window.Title) ? window.Title : window.GetType().Name;
    // Windows of the ContentWindow type are named after the type of their content, and keep the
    // type name when Content is null.
    if (name == nameof(ContentWindow))
    {
      name = window.Content?.GetType().Name ?? name;
    }

    return name;
  }
}
