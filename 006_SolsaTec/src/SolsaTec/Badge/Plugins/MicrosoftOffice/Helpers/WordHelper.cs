/*
 * Locates Word editor windows under OpusApp frames and finds the ribbon dock of a Word main
 * window. Enumeration mirrors PowerPointHelper: it yields one DocumentWindow per frame that has a
 * window of one of three editor classes and a nonzero owning process id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers
{
    /// <Remarks>
    /// 
    /// Top Window (Class:OpusApp ; "XXXXXXXXX - Microsoft Word")
    /// └─Ribbon 栏 (Class:NetUIDockWindow ; "NetUIDockWindow")
    /// └─Editor (Class:_WwG ; "")
    ///    ├─NetUINuiScrollWell
    ///    └─DocumentHost (Class:_WwB ; "")
    ///
    /// </Remarks>
    public static class WordHelper
    {
        public const string MainWindowClass = "OpusApp";
        private static readonly string[] documentWindowClassNames = new[] { WindowHelper.WwGWindowClassName, WindowHelper.WwB2013WindowClassName, WindowHelper.WwBWindowClassName };

        public static IEnumerable<DocumentWindow> GetDocumentWindows()
        {
            // Lazy: windows are re-enumerated on each iteration, and zero and stale handles are
            // filtered out before the process id lookup.
            var topWindowHandles = OfficeHelper.EnumerateTopWindows(MainWindowClass)
                                               .Select(handle => OfficeHelper.GetWindowHandleByClassNames(handle, documentWindowClassNames))
                                               .Where(handle => handle != IntPtr.Zero && NativeMethods.IsWindow(handle));
            foreach (var handle in topWindowHandles)
            {
                uint processId;
                NativeMethods.GetWindowThreadProcessId(handle, out processId);
                if (processId == 0)
                    continue;
                yield return new DocumentWindow(AppType.Word, handle, processId);
            }
        }

        public static DocumentWindow GetDocumentWindowByHandle(IntPtr topWindowHandle)
        {
            // Unlike PowerPoint, no child-pane checks happen here; the lookup is delegated with
            // the same class list that enumeration uses.
            return OfficeHelper.GetDocumentWindowByHandle(AppType.Word, topWindowHandle, documentWindowClassNames, false);
        }

        public static IntPtr GetEditorWindowHandle(IntPtr topWindowHandle)
        {
            // Returns whatever the class-name lookup finds, without building a DocumentWindow or
            // reading a process id.
            return OfficeHelper.GetWindowHandleByClassNames(topWindowHandle, documentWindowClassNames);
        }

        public static IntPtr GetRibbonCommandBarDockHandle(IntPtr appMainWindowHandle)
        {
            // Same search as PowerPoint: a direct child of the main window that matches both the
            // dock class and the dock title.
            return NativeMethods.FindWindowEx(appMainWindowHandle, IntPtr.Zero, WindowHelper.Command2007BarDockClassName, WindowHelper.Command2007BarDockTitle2013);
        }
    }
}
