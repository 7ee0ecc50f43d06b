/*
 * Identifies one Office document window by application kind, native window handle and process id,
 * and resolves it on demand to the live COM application or document object behind it. Both lookups
 * run inside OfficeHelper.Dispatcher.InvokeFunc. Each one gets a typed window wrapper from
 * WindowInterop.GetOfficeWindow for the matching AppType, reads one property from it and releases
 * the wrapper in a finally block. Nothing is cached, so every call repeats the lookup. Any
 * exception is logged and reported as null rather than thrown.
 */
using log4net;
using System;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers;
using excel = Microsoft.Office.Interop.Excel;
using pp = Microsoft.Office.Interop.PowerPoint;
using word = Microsoft.Office.Interop.Word;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Common
{
    public class DocumentWindow
    {

        private static readonly ILog log = LogManager.GetLogger(
            typeof(DocumentWindow));
        /// <summary>
        /// Chooses which interop window type the lookups below cast the handle to; it is fixed for
        /// the life of the object.
        /// </summary>
        private readonly AppType _appType;
        private readonly IntPtr _handle;
        private readonly uint _processId;

        public DocumentWindow(
            AppType appType,
            IntPtr handle,
            uint processId)
        {
            _appType = appType;
            _handle = handle;
            _processId = processId;
        }

        public AppType AppType => _appType;

        public IntPtr Handle => _handle;

        public uint ProcessId => _processId;

        /// <summary>
        /// Returns the COM Application that owns this window, or null when the window cannot be
        /// resolved, the AppType has no case below, or the COM call throws. Only the window wrapper
        /// is released here; the returned Application reference goes to the caller.
        /// </summary>
        public object GetApplication()
        {
            return OfficeHelper.Dispatcher.InvokeFunc<object>(() =>
            {
                try
                {
                    switch (AppType)
                    {
                        case AppType.Word:
                        {
                            var window = WindowInterop.GetOfficeWindow<word::
                                Window>(Handle);
                            try
                            {
                                // The property is read in the try, so the finally block cannot
                                // release the wrapper before the read.
                                return window?.Application;
                            }
                            finally
                            {
                                ComInterop.SafeReleaseComObject(window);
                            }
                        }

                        case AppType.Excel:
                        {
                            var window = WindowInterop.GetOfficeWindow<excel::Window>(Handle);
                            try
                            {
                                return window?.Application;
                            }
                            finally
                            {
                                ComInterop.SafeReleaseComObject(
                                    window);
                            }
                        }

                        case AppType.PowerPoint:
                        {
                            var window = WindowInterop.GetOfficeWindow<pp::DocumentWindow>(Handle);
                            try
                            {
                                return window?.Application;
                            }
                            finally
                            {
                                ComInterop.SafeReleaseComObject(window);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are swallowed so callers only see null; the handle is logged to
                    // tell windows apart.
                    log.Warn($"Failed connect window: handle={Handle}", e);
                }

                return null;
            });
        }

        /// <summary>
        /// Uses the same lookup as GetApplication, but returns the document object attached to each
        /// product's window: Word's Window.Document, Excel's Window.Parent and PowerPoint's
        /// DocumentWindow.Presentation. Callers get an untyped object and must cast it according to
        /// AppType.
        /// </summary>
        public object GetDocument()
        {
            return OfficeHelper.Dispatcher.InvokeFunc<object>(() =>
            {
                try
                {
                    switch (AppType)
                    {
                        case AppType.Word:
                        {
                            var window = WindowInterop.GetOfficeWindow<word::
                                Window>(Handle);
                            try
                            {
                                return window?.Document;
                            }
                            finally
                            {
                                ComInterop.SafeReleaseComObject(window);
                            }
                        }

                        case AppType.Excel:
                        {
                            var window = WindowInterop.GetOfficeWindow<excel::Window>(Handle);
                            try
                            {
                                // Excel's Window has no Document property, so the workbook is
                                // reached through Parent.
                                return window?.Parent;
                            }
                            finally
                            {
                                ComInterop.SafeReleaseComObject(
                                    window);
                            }
                        }

                        case AppType.PowerPoint:
                        {
                            var window = WindowInterop.GetOfficeWindow<pp::DocumentWindow>(Handle);
                            try
                            {
                                return window?.Presentation;
                            }
                            finally
                            {
                                ComInterop.SafeReleaseComObject(window);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn($"Failed connect window: handle={Handle}", e);
                }

                // Reached when AppType matches no case or an exception was caught.
                return null;
            });
        }
    }
}
