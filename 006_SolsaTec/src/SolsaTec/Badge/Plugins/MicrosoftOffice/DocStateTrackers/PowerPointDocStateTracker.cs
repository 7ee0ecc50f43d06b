/*
 * Tracks one open PowerPoint presentation for a document window and exposes its saved state, its
 * full path and the ribbon dock handle of the PowerPoint main window. Construction stores the
 * presentation, wraps it in a PowerPointDocumentInterop bound to the window handle and reads the
 * path once. Every COM read runs through OfficeHelper.Dispatcher.InvokeFunc behind a null check on
 * Presentation, which Dispose clears. Failures are logged and reported as null or false.
 * Connecting or disconnecting events subscribes to nothing and leaves EventsConnected false.
 */
using log4net;
using Microsoft.Office.Core;
using System;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers;
using powerPointApp = Microsoft.Office.Interop.PowerPoint;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers
{
    public sealed class PowerPointDocStateTracker : DocStateTrackerBase
    {
        private static readonly ILog log = LogManager.GetLogger(
            typeof(PowerPointDocStateTracker));

        private bool disposed;

        private powerPointApp::Presentation _presentation;

        public PowerPointDocStateTracker(
            DocumentWindow documentDocumentWindow,
            IntPtr nameChangeWindowHandle,
            powerPointApp::Presentation presentation) : base(
            documentDocumentWindow,
            nameChangeWindowHandle)
        {
            // Presentation is assigned first because RefreshFilePath, called last, does nothing
            // while it is null.
            Presentation = presentation ??
                           throw new ArgumentNullException(nameof(presentation));
            DocumentInterop = new PowerPointDocumentInterop(
                presentation,
                documentDocumentWindow.Handle);
            RefreshFilePath();
        }

        public powerPointApp::Presentation Presentation
        {
            get => _presentation;
            private set => _presentation = value;
        }

        public override bool? IsDocumentSaved
        {
            get
            {
                if (Presentation is null)
                {
                    return null;
                }

                try
                {
                    // Saved is an MsoTriState, so only msoTrue maps to true; msoFalse and every
                    // other state give false.
                    return OfficeHelper.Dispatcher.InvokeFunc(
                        () => Presentation.Saved == MsoTriState.msoTrue);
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
            if (Presentation is null)
            {
                return false;
            }

            try
            {
                // FilePath is assigned inside the dispatched lambda. FullName is stored as
                // returned, with no mapping of null to an empty string as the Word and Excel
                // trackers do.
                OfficeHelper.Dispatcher.InvokeFunc(
                    () => FilePath = Presentation.FullName);
                return true;
            }
            catch (Exception exception)
            {
                log.Warn(
                    "RefreshFilePath : Failed refresh file path, maybe the document is WPS specialized file format or is closed.",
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
            return PowerPointHelper.GetRibbonCommandBarDockHandle(
                AppMainWindowHandle);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // free managed resources
                var presentation = Presentation;
                Presentation = null;
                ComInterop.SafeReleaseComObject(presentation);
            }

            disposed = true;
            base.Dispose(disposing);
        }
    }
}
