/*
 * Tracks one open Excel workbook for a document window: its saved flag, its full file path and the
 * ribbon dock handle of the owning Excel window. The constructor stores the workbook, wraps it in
 * an ExcelDocumentInterop bound to the document window's handle, and reads the initial path. Every
 * workbook access goes through OfficeHelper.Dispatcher.InvokeFunc behind a null check, because
 * Dispose clears the workbook. COM failures are logged and become null or false.
 */
using log4net;
using System;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers;
using SolsaTec.Badge.Common.DocumentInterop;
using excelApp = Microsoft.Office.Interop.Excel;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers
{
    public sealed class ExcelDocStateTracker : DocStateTrackerBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ExcelDocStateTracker));

        private bool disposed;

        private excelApp::Workbook _workbook;

        public ExcelDocStateTracker(
            DocumentWindow documentDocumentWindow,
            IntPtr nameChangeWindowHandle,
            excelApp::Workbook workbook) : base(
            documentDocumentWindow,
            nameChangeWindowHandle)
        {
            // Workbook must be set before RefreshFilePath runs below, because that method returns
            // false at once while Workbook is null.
            Workbook = workbook ??
                       throw new ArgumentNullException(nameof(workbook));
            DocumentInterop = new ExcelDocumentInterop(
                workbook,
                documentDocumentWindow.Handle);
            RefreshFilePath();
        }

        public excelApp::Workbook Workbook
        {
            get => _workbook;
            private set => _workbook = value;
        }

        /// <summary>
        /// Has three values: true or false from Workbook.Saved, and null when the tracker is
        /// disposed or the COM read throws.
        /// </summary>
        public override bool? IsDocumentSaved
        {
            get
            {
                if (Workbook is null)
                {
                    return null;
                }

                try
                {
                    return OfficeHelper.Dispatcher.InvokeFunc(
                        () => Workbook.Saved);
                }
                catch (Exception exception)
                {
                    log.Warn(
                        "IsDocumentSaved : Failed get document's saved status, maybe the document is WPS specialized file format or is closed",
                        exception);
                }

                return null;
            }
        }

        public override bool RefreshFilePath()
        {
            if (Workbook is null)
            {
                return false;
            }

            try
            {
                // A null FullName is stored as an empty string. On an exception FilePath keeps its
                // previous value and the method returns false.
                FilePath = OfficeHelper.Dispatcher.InvokeFunc(
                    () => Workbook.FullName) ?? string.Empty;
                return true;
            }
            catch (Exception exception)
            {
                log.Warn(
                    "RefreshFilePath : Failed get document's workbook name, maybe the document is WPS specialized file format or is closed.",
                    exception);
            }

            return false;
        }

        /// <summary>
        /// Connecting and disconnecting subscribe to nothing and both leave EventsConnected false.
        /// </summary>
        protected override void ConnectEventsInternal()
        {
            EventsConnected = false;
        }

        protected override void DisconnectEventsInternal()
        {
            EventsConnected = false;
        }

        protected override IntPtr GetRibbonCommandBarDockHandle()
        {
            return ExcelHelper.GetRibbonCommandBarDockHandle(
                AppMainWindowHandle);
        }

        protected override void Dispose(
            bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // free managed resources
                var workbook = Workbook;
                Workbook = null;
                ComInterop.SafeReleaseComObject(workbook);
            }

            // The disposed flag makes a second call return early; base.Dispose runs once, for
            // either value of disposing.
            disposed = true;

            base.Dispose(disposing);
        }
    }
}
