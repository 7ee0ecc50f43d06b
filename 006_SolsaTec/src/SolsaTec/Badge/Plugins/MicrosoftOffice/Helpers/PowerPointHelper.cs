/*
 * Finds PowerPoint editor windows among top-level frames and reaches the running PowerPoint COM
 * application. Enumeration and the single-handle lookup both start from a top window and search it
 * for a window whose class is in documentWindowClassNames. They then wrap the result, together
 * with its owning process id, in a DocumentWindow. The single-handle path also checks the editor's
 * children: it gives up when a detail pane is present and prefers a content window when one
 * exists. GetEditorWindowHandle reuses that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using log4net;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers
{
    /// <Remarks>
    ///
    /// Top Window (Class:PPTFrameClass ; "空白演示文稿 - Microsoft PowerPoint")
    /// └─Ribbon 栏 (Class:NetUIDockWindow ; "NetUIDockWindow")
    /// └─Editor (Class:mdiClass ; "")
    ///    └─Detail (Class:paneClassDC ; "幻灯片视图")
    ///       ├─NetUIScrollWell
    ///       ├─NetUIElement
    ///       └─DocumentHost (Class:mdiClass ; "")
    ///
    /// </Remarks>
    public static class PowerPointHelper
    {
        public const string MainWindowClass = "PPTFrameClass";
        public const string MainWindowClass2007 = "PP12FrameClass";

        static readonly ILog logger = LogManager.GetLogger(typeof(PowerPointHelper));
        static readonly string[] documentWindowClassNames = new[] {WindowHelper.EditorWindowClassName, WindowHelper.EditorWindowClassName2013};

        /// <summary>
        /// 枚举所有 PPT 编辑器窗口
        /// </summary>
        public static IEnumerable<DocumentWindow> GetDocumentWindows()
        {
            // Deferred query: top windows are enumerated only when the caller iterates, and again
            // on every iteration. Zero handles and handles that are no longer windows are dropped.
            var topWindowHandles = OfficeHelper.EnumerateTopWindows(MainWindowClass)
                                               .Select(handle => OfficeHelper.GetWindowHandleByClassNames(handle, documentWindowClassNames))
                                               .Where(handle => handle != IntPtr.Zero && NativeMethods.IsWindow(handle));
            foreach (var handle in topWindowHandles)
            {
                uint processId;
                NativeMethods.GetWindowThreadProcessId(handle, out processId);
                // A zero process id is skipped, so no yielded DocumentWindow carries pid 0.
                if (processId == 0)
                    continue;
                yield return new DocumentWindow(AppType.PowerPoint, handle, processId);
            }
        }

        public static DocumentWindow GetDocumentWindowByHandle(IntPtr topWindowHandle)
        {
            var editorWindowHandle = OfficeHelper.GetWindowHandleByClassNames(topWindowHandle, documentWindowClassNames);
            if (editorWindowHandle == IntPtr.Zero)
            {
                return null;
            }

            var detailWindowHandle = NativeMethods.FindWindowEx(editorWindowHandle, IntPtr.Zero, WindowHelper.DetailWindowClassName, null);
            // When the editor has a detail-pane child, the whole lookup yields null, and
            // GetEditorWindowHandle then returns IntPtr.Zero.
            if (detailWindowHandle != IntPtr.Zero)
                return null;
            var contentWindowHandle = NativeMethods.FindWindowEx(editorWindowHandle, IntPtr.Zero, WindowHelper.ContentWindowClassName, WindowHelper.ContentWindowTitle2013);
            // A content child with the matching title becomes the returned handle. Otherwise the
            // editor handle itself is used.
            if (contentWindowHandle != IntPtr.Zero)
                editorWindowHandle = contentWindowHandle;
            NativeMethods.GetWindowThreadProcessId(editorWindowHandle, out var pid);
            return new DocumentWindow(AppType.PowerPoint, editorWindowHandle, pid);
        }

        public static IntPtr GetEditorWindowHandle(IntPtr topWindowHandle)
        {
            var win = GetDocumentWindowByHandle(topWindowHandle);
            return win != null ? win.Handle : IntPtr.Zero;
        }

        public static Microsoft.Office.Interop.PowerPoint.Application GetActiveApplication()
        {
            try
            {
                // Looks the ProgID up among running COM objects; this attaches to an existing
                // PowerPoint and does not start one.
                return (Microsoft.Office.Interop.PowerPoint.Application)Marshal.GetActiveObject("PowerPoint.Application");
            }
            catch (COMException e)
            {
                logger.Warn("Cannot GetActiveApplication", e);
                return null;
            }
            catch (Exception e)
            {
                logger.Warn("Cannot GetActiveApplication", e);
                return null;
            }
        }

        public static IntPtr GetRibbonCommandBarDockHandle(IntPtr appMainWindowHandle)
        {
            // Searches only direct children of the main window, and both class and title must
            // match.
            return NativeMethods.FindWindowEx(appMainWindowHandle, IntPtr.Zero, WindowHelper.Command2007BarDockClassName, WindowHelper.Command2007BarDockTitle2013);
        }
    }
}
