/*
 * Finds Excel document windows and the running Excel application, and checks whether a workbook is
 * embedded in another document. Each document window is found by taking a top-level window of the
 * Excel main class and walking down a chain of child window classes through OfficeHelper. Other
 * code can then turn the handle into a DocumentWindow tagged with its owning process. The other
 * members read the COM and Win32 state they need directly, and none keeps state between calls.
 */
using Microsoft.Office.Interop.Excel;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers
{
    public static class ExcelHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ExcelHelper));

        /// <summary>
        /// Order matters: these names form a parent-to-child chain, so an "EXCEL7" window is looked
        /// for only inside the first "EXCEL6" child of the main window.
        /// </summary>
        private static readonly string[] DocumentWindowClasses = {"EXCEL6", "EXCEL7"};

        /// <summary>
        /// The query is lazy, so windows are enumerated again each time the result is iterated.
        /// Main windows without the full class chain, and handles that are no longer valid windows,
        /// are dropped.
        /// </summary>
        public static IEnumerable<DocumentWindow> GetDocumentWindows()
        {
            return OfficeHelper.EnumerateTopWindows(OfficeWindowClasses.ExcelMain)
                               .Select(h => OfficeHelper.GetWindowHandleByClassNames(h, DocumentWindowClasses))
                               .Where(o => o != IntPtr.Zero && NativeMethods.IsWindow(o))
                               .Select(h =>
                               {
                                   NativeMethods.GetWindowThreadProcessId(h, out var processId);
                                   // A process id of 0 means the lookup failed, and such windows
                                   // are filtered out by the next Where rather than returned.
                                   return processId != 0 ? new DocumentWindow(AppType.Excel, h, processId) : null;
                               })
                               .Where(o => o != null);
        }

        [CanBeNull]
        public static DocumentWindow GetDocumentWindowByHandle(IntPtr topWindowHandle)
        {
            return OfficeHelper.GetDocumentWindowByHandle(AppType.Excel, topWindowHandle, DocumentWindowClasses);
        }

        public static IntPtr GetEditorWindowHandle(IntPtr topWindowHandle)
        {
            return OfficeHelper.GetWindowHandleByClassNames(topWindowHandle, DocumentWindowClasses);
        }

        /// <summary>
        /// Looks up the running Excel instance by its registered "Excel.Application" name. Any
        /// failure, including no Excel being open, is logged as a warning and gives null instead of
        /// an exception.
        /// </summary>
        [CanBeNull]
        public static Application GetActiveApplication()
        {
            try
            {
                return (Application) Marshal.GetActiveObject("Excel.Application");
            }
            catch (COMException ex)
            {
                log.Warn("Failed to get active excel application", ex);
                return null;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to get active excel application", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the first "MsoCommandBarDock" child of the main window that has a "MsoDockRight"
        /// child titled "NetUIDockRight". It returns IntPtr.Zero when no dock qualifies.
        /// </summary>
        public static IntPtr GetRibbonCommandBarDockHandle(IntPtr appMainWindowHandle)
        {
            var childHandle = IntPtr.Zero;
            IntPtr childHwnd;
            do
            {
                childHwnd = NativeMethods.FindWindowEx(appMainWindowHandle, childHandle, "MsoCommandBarDock", null);
                // Passing the previous match as the next search start makes FindWindowEx step
                // through sibling docks one by one, and the loop ends when it returns zero.
                childHandle = childHwnd;
                if (childHwnd != IntPtr.Zero)
                {
                    var childHwnd2 = NativeMethods.FindWindowEx(childHwnd, IntPtr.Zero, "MsoDockRight",
                                                                "NetUIDockRight");
                    if (childHwnd2 != IntPtr.Zero)
                    {
                        return childHwnd;
                    }
                }
            } while (childHwnd != IntPtr.Zero);

            return IntPtr.Zero;
        }

        /// <summary>
        /// A workbook counts as embedded only when it has no file path and its OLE object reports a
        /// client site. A saved workbook returns false without any COM query.
        /// </summary>
        public static bool IsEmbedded(this Workbook workbook)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));
            if (!string.IsNullOrEmpty(workbook.Path)) return false;
            var oleObject = workbook as IOleObject;
            if (oleObject == null) return false;

            IOleClientSite clientSite = null;
            try
            {
                // Any exception from the client-site query is logged at Info level and treated as
                // not embedded.
                oleObject.GetClientSite(ref clientSite);
                return clientSite != null;
            }
            catch (Exception ex)
            {
                log.Info("", ex);
                return false;
            }
            finally
            {
                // The client site obtained here is released in every case, so the reference is not
                // kept alive past this check.
                if (clientSite != null)
                {
                    ComInterop.SafeReleaseComObject(clientSite);
                }
            }
        }
    }
}
