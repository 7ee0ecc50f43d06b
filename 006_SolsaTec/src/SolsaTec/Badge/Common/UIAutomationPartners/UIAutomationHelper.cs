using System;
using System.Windows.Automation;

namespace SolsaTec.Badge.Common.UIAutomationPartners
{
    /// <summary>
    /// UI Automation look-ups by window handle.
    /// </summary>
    public static class UIAutomationHelper
    {
        /// <summary>The name UI Automation reports for the window (its title), or null.</summary>
        public static string GetUIAutomationNameFromHandle(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero) return null;
            return AutomationElement.FromHandle(hwnd)?.Current.Name;
        }
    }
}
