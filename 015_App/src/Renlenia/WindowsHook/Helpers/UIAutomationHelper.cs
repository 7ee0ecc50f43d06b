using System;
using System.Windows.Automation;

namespace Renlenia.WindowsHook.Helpers
{
    /// <summary>
    /// UI Automation look-ups by window handle.
    /// </summary>
    public static class UIAutomationHelper
    {
        /// <summary>The class name UI Automation reports for the window, or null when it has none.</summary>
        public static string GetUIAutomationClassNameFromHandle(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero) return null;
            return AutomationElement.FromHandle(hwnd)?.Current.ClassName;
        }
    }
}
