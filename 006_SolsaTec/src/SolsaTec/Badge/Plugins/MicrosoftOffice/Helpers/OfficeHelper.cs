/*
 * Provides the shared Win32 window lookups that the Word, Excel and PowerPoint helpers build on,
 * and routes app-neutral calls to the right one of them. The app is found from a main or editor
 * window class name, and the call is then handed to WordHelper, ExcelHelper or PowerPointHelper.
 * GetWindowHandleByClassNames is the core step: it walks down a parent-to-child chain of window
 * classes to reach a document window. The class also owns one ComDispatcher, created and started
 * once when the class is first used.
 */
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers
{
    public static class OfficeHelper
    {
        private static readonly ComDispatcher dispatcher;

        #region static

        /// <summary>
        /// The static constructor runs once, on first use of any member of this class. The
        /// dispatcher is therefore already running before any helper method returns.
        /// </summary>
        static OfficeHelper()
        {
            dispatcher = new ComDispatcher();
            Dispatcher.Run();
        }

        public static ComDispatcher Dispatcher => dispatcher;

        #endregion

        /// <summary>
        /// Matches the class name exactly, including case, against every top-level window.
        /// </summary>
        public static IEnumerable<IntPtr> EnumerateTopWindows(string className)
        {
            return WindowInterop.EnumerateTopWindows(hwnd => WindowInterop.GetWindowClassName(hwnd) == className);
        }

        /// <summary>
        /// Each class name is searched only among the children of the window found for the name
        /// before it. For example, with ["EXCEL6", "EXCEL7"] it finds the first EXCEL6 child of the
        /// top window and then the first EXCEL7 child of that. An empty list returns topWindowHwnd
        /// unchanged.
        /// </summary>
        public static IntPtr GetWindowHandleByClassNames(IntPtr topWindowHwnd, IEnumerable<string> windowClassNames,
                                                         bool returnLastFound = false)
        {
            if (windowClassNames == null) throw new ArgumentNullException(nameof(windowClassNames));

            var lastParent = topWindowHwnd;
            foreach (var cls in windowClassNames)
            {
                var windowClass = cls;
                var parent = lastParent;
                lastParent = NativeMethods.FindWindowEx(parent, IntPtr.Zero, windowClass, null);
                // When a level is missing, returnLastFound chooses between the deepest window
                // found so far and IntPtr.Zero. In the example above, a missing EXCEL7 gives the
                // EXCEL6 handle or zero.
                if (IntPtr.Zero == lastParent) return returnLastFound ? parent : IntPtr.Zero;
            }

            return lastParent;
        }

        /// <summary>
        /// PowerPoint is the only app whose main class depends on the version; any other app type
        /// throws NotSupportedException.
        /// </summary>
        public static string GetMainWindowClass(AppType appType, OfficeVersion appVersion)
        {
            string className;
            switch (appType)
            {
                case AppType.Word:
                    className = OfficeWindowClasses.WordMain;
                    break;

                case AppType.Excel:
                    className = OfficeWindowClasses.ExcelMain;
                    break;

                case AppType.PowerPoint:
                    className = appVersion == OfficeVersion.Version2007
                                    ? OfficeWindowClasses.PowerPoint2007Main
                                    : OfficeWindowClasses.PowerPointMain;

                    break;

                default:
                    throw new NotSupportedException($"Unexpected app type: {appType}");
            }

            return className;
        }

        /// <summary>
        /// Unlike ExcelHelper.GetDocumentWindows, this overload does not check that the process id
        /// lookup succeeded, so the id may be 0.
        /// </summary>
        public static DocumentWindow? GetDocumentWindowByHandle(AppType appType, IntPtr topWindowHandle,
                                                                IEnumerable<string> documentWindowClasses,
                                                                bool returnLastFound = false)
        {
            var hWnd = GetWindowHandleByClassNames(topWindowHandle, documentWindowClasses, returnLastFound);
            if (hWnd == IntPtr.Zero) return null;
            NativeMethods.GetWindowThreadProcessId(hWnd, out var id);
            return new DocumentWindow(appType, hWnd, id);
        }

        /// <summary>
        /// Works out the app from the top window's own class. Unknown classes and failed class
        /// lookups give null before any app helper is called.
        /// </summary>
        [CanBeNull]
        public static DocumentWindow? GetDocumentWindowByHandle(IntPtr topWindowHandle)
        {
            var clsName = GetWindowClassName(topWindowHandle);
            if (string.IsNullOrEmpty(clsName)) return null;

            var app = GetAppTypeByMainWindowClass(clsName);
            if (app == null) return null;

            DocumentWindow? docWindow;
            switch (app.Value)
            {
                case AppType.Word:
                    docWindow = WordHelper.GetDocumentWindowByHandle(topWindowHandle);
                    break;
                case AppType.Excel:
                    docWindow = ExcelHelper.GetDocumentWindowByHandle(topWindowHandle);
                    break;
                case AppType.PowerPoint:
                    docWindow = PowerPointHelper.GetDocumentWindowByHandle(topWindowHandle);
                    break;
                default:
                    throw new NotSupportedException("Unexpect AppType: " + app.Value);
            }

            return docWindow;
        }

        /// <summary>
        /// Class names longer than the 256-character buffer are cut short. A failed call gives an
        /// empty string rather than null, which GetDocumentWindowByHandle relies on.
        /// </summary>
        public static string GetWindowClassName(IntPtr handle)
        {
            var builder = new StringBuilder(256);
            var i = NativeMethods.GetClassName(handle, builder, builder.Capacity);
            return i == 0 ? string.Empty : builder.ToString();
        }

        /// <summary>
        /// Each app accepts two main window class names. Any other name, including an empty one,
        /// maps to null.
        /// </summary>
        public static AppType? GetAppTypeByMainWindowClass(string windowClassName)
        {
            switch (windowClassName)
            {
                case OfficeWindowClasses.WordMain:
                case OfficeWindowClasses.WordMain2016:
                    return AppType.Word;

                case OfficeWindowClasses.ExcelMain:
                case OfficeWindowClasses.ExcelMain2016:
                    return AppType.Excel;

                case OfficeWindowClasses.PowerPointMain:
                case OfficeWindowClasses.PowerPoint2007Main:
                    return AppType.PowerPoint;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns an empty string when the native call returns 0; text longer than the buffer is
        /// cut to its capacity.
        /// </summary>
        public static string GetWindowText(IntPtr handle)
        {
            var builder = new StringBuilder(256);
            var i = NativeMethods.GetWindowText(handle, 13u, builder.Capacity, builder);
            return i == 0 ? string.Empty : builder.ToString();
        }

        /// <summary>
        /// Unlike the lookups by class name, an unknown app type here throws NotSupportedException
        /// instead of returning a null value.
        /// </summary>
        public static IntPtr GetEditorWindowHandle(AppType appType, IntPtr topWindowHandle)
        {
            IntPtr childWindow;
            switch (appType)
            {
                case AppType.Word:
                    childWindow = WordHelper.GetEditorWindowHandle(topWindowHandle);
                    break;
                case AppType.Excel:
                    childWindow = ExcelHelper.GetEditorWindowHandle(topWindowHandle);
                    break;
                case AppType.PowerPoint:
                    childWindow = PowerPointHelper.GetEditorWindowHandle(topWindowHandle);
                    break;
                default:
                    throw new NotSupportedException("Unexpect AppType: " + appType);
            }

            return childWindow;
        }

        /// <summary>
        /// This maps editor (child) window classes, not main window classes. Two classes map to
        /// PowerPoint, and unmatched names give null.
        /// </summary>
        public static AppType? GetAppTypeByDocumentEditorClass(string windowClassName)
        {
            switch (windowClassName)
            {
                case OfficeWindowClasses.WordEditor:
                    return AppType.Word;

                case OfficeWindowClasses.ExcelEditor:
                    return AppType.Excel;

                case OfficeWindowClasses.PowerPointEditor:
                case OfficeWindowClasses.AgilityDocumentPowerPoint:
                    return AppType.PowerPoint;

                default:
                    return null;
            }
        }
    }
}
