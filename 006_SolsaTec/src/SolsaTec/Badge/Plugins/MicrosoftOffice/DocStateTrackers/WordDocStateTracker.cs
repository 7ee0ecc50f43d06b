/*
 * Tracks one open Word document for a document window: its saved flag, its full path, the ribbon
 * dock handle of the Word main window, and whether the document window is hidden. The constructor
 * stores the document, wraps it in a WordDocumentInterop bound to the window handle and reads the
 * initial path. All document reads are dispatched through OfficeHelper.Dispatcher.InvokeFunc
 * behind a null check, because Dispose clears Document. Errors are logged and become null or
 * false. The event hooks do nothing except keep EventsConnected false.
 */
using log4net;
using System;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers;
using SolsaTec.Badge.Common.DocumentInterop;
using wordApp = Microsoft.Office.Interop.Word;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers
{
    public sealed class WordDocStateTracker : DocStateTrackerBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WordDocStateTracker));

        private bool disposed;

        private wordApp::Document _document;

        public WordDocStateTracker(
            DocumentWindow documentDocumentWindow,
            IntPtr nameChangeWindowHandle,
            wordApp::Document document) : base(
            documentDocumentWindow,
            nameChangeWindowHandle)
        {
            // Document is assigned before RefreshFilePath, which returns false while Document is
            // null.
            Document = document ??
                       throw new ArgumentNullException(nameof(document));
            DocumentInterop = new WordDocumentInterop(
                document,
                documentDocumentWindow.Handle);
            RefreshFilePath();
        }

        public wordApp::Document Document
        {
            get => _document;
            private set => _document = value;
        }

        public override bool? IsDocumentSaved
        {
            get
            {
                if (Document is null)
                {
                    return null;
                }

                try
                {
                    return OfficeHelper.Dispatcher.InvokeFunc(
                        () => Document.Saved);
                }
                catch (Exception exception)
                {
                    // This is logged at Info, not at Warn as in the other trackers and in
                    // RefreshFilePath below.
                    log.Info(
                        "IsDocumentSaved : Failed get document's saved status, maybe the document is WPS specialized file format or is closed",
                        exception);
                }

                return null;
            }
        }

        public override bool RefreshFilePath()
        {
            if (Document is null)
            {
                return false;
            }

            try
            {
                // A null FullName becomes an empty string. On failure FilePath is left unchanged
                // and the method returns false.
                FilePath = OfficeHelper.Dispatcher.InvokeFunc(
                               () => Document.FullName) ?? string.Empty;
                return true;
            }
            catch (Exception exception)
            {
                log.Warn(
                    "RefreshFilePath : Failed get document's FullName, maybe the document is WPS specialized file format or is closed.",
                    exception);
            }

            return false;
        }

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
            return WordHelper.GetRibbonCommandBarDockHandle(
                AppMainWindowHandle);
        }

        /// <summary>
        /// Special view mode means the document window exists but is not visible. For example, a
        /// nonzero handle whose window is hidden gives true, and a zero handle gives false without
        /// calling IsWindowVisible.
        /// </summary>
        protected override bool IsSpecialViewMode()
        {
            return DocumentWindow.Handle != IntPtr.Zero
                ? !NativeMethods.IsWindowVisible(
                    DocumentWindow.Handle)
                : false;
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
                var document = Document;
                Document = null;
                ComInterop.SafeReleaseComObject(document);
            }

            disposed = true;
            base.Dispose(disposing);
        }
    }
}
