/*
 * Describes a top-level Office application window together with its editor child window and the
 * per-document state trackers, and turns these into document info for the window. GetDocumentInfo
 * skips windows that are absent, disabled or hidden. It then asks the tracker collection for the
 * tracker registered under the editor handle. The shared NonOfficeWindow instance has a zero
 * handle and no trackers, so it always yields null.
 */
using System;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Common
{
    public sealed class MainOfficeAppWindow
    {
        /// <summary>
        /// Sentinel for a window that is not an Office window; every field is zero or null.
        /// </summary>
        public static readonly MainOfficeAppWindow NonOfficeWindow =
            new MainOfficeAppWindow(
                IntPtr.Zero,
                IntPtr.Zero,
                null,
                null,
                null,
                null);

        private readonly AppType? _applicationType;

        private readonly OfficeApp _application;

        private readonly IntPtr _handle;

        private readonly IntPtr _editorHandle;

        private readonly string _className;

        /// <summary>
        /// The only mutable field; callers set and read it, and this class does not use it.
        /// </summary>
        private bool _isEditorWindowFocused;

        private readonly
            DocStateTrackerCollection _officeDocumentStateTrackers;

        public MainOfficeAppWindow(
            IntPtr handle,
            IntPtr editorHandle,
            string className,
            AppType? appType,
            OfficeApp application,
            DocStateTrackerCollection officeDocumentStateTrackers)
        {
            _applicationType = appType;
            _handle = handle;
            _editorHandle = editorHandle;
            _application = application;
            _className = className;
            _officeDocumentStateTrackers = officeDocumentStateTrackers;
        }

        public AppType? ApplicationType => _applicationType;

        public OfficeApp Application => _application;

        public IntPtr Handle => _handle;

        public IntPtr EditorHandle => _editorHandle;

        public string ClassName => _className;

        public bool IsEditorWindowFocused
        {
            get => _isEditorWindowFocused;
            set => _isEditorWindowFocused = value;
        }

        public OfficeDocumentInfo GetDocumentInfo()
        {
            if (Handle == IntPtr.Zero)
            {
                return null;
            }

            if (!NativeMethods.IsWindowEnabled(Handle))
            {
                return null;
            }

            if (!NativeMethods.IsWindowVisible(Handle))
            {
                return null;
            }

            if (ApplicationType != null)
            {
                // The tracker is found by the editor window handle, not by Handle. A null
                // collection, a null application type or no match all end in null.
                var documentStateTracker =
                    _officeDocumentStateTrackers?.GetByDocumentWindowHandle(
                        EditorHandle);
                if (documentStateTracker != null)
                {
                    return documentStateTracker.GetDocumentInfo();
                }
            }

            return null;
        }
    }
}
