using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Prism.Events;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Events;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Common;
using SolsaTec.Badge.Plugins.MicrosoftOffice.DocStateTrackers;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice
{
    /// <summary>
    /// Follows the Microsoft Office document windows: one tracker per document window, kept up to
    /// date from the window events, and publishes DocumentOpened / DocumentClosed /
    /// DocWindowActivated on the plugin's event aggregator.
    /// </summary>
    public sealed class OfficePluginTracker
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OfficePluginTracker));
        private static readonly string[] OfficeProcessNames = { "WINWORD", "EXCEL", "POWERPNT" };

        private readonly IEventAggregator _eventAggregator;
        private readonly MsaaEventSource _events;
        private bool _subscribed;

        public OfficePluginTracker(IEventAggregator eventAggregator, MsaaEventSource msaaEventSource)
        {
            _eventAggregator = eventAggregator;
            _events = msaaEventSource;
        }

        public DocStateTrackerCollection TrackerCollection { get; } = new DocStateTrackerCollection();

        /// <summary>
        /// Picks up the documents already open and starts following the window events. Throws
        /// FileNotFoundException when no Office application runs.
        /// </summary>
        public Task ConnectToRunningOfficeAppAsync()
        {
            return Task.Run(() =>
            {
                if (!OfficeProcessNames.Any(name => Process.GetProcessesByName(name).Length > 0))
                {
                    throw new FileNotFoundException("No Microsoft Office application is running.");
                }
                var windows = WordHelper.GetDocumentWindows()
                    .Concat(ExcelHelper.GetDocumentWindows())
                    .Concat(PowerPointHelper.GetDocumentWindows());
                foreach (var window in windows) Track(window);
                Subscribe();
            });
        }

        private void Subscribe()
        {
            if (_subscribed || _events.SystemForegroundChange == null) return;
            _subscribed = true;
            _events.SystemForegroundChange.Subscribe(OnForeground);
            _events.WindowNameChange.Subscribe(OnNameChange);
            _events.WindowHide.Subscribe(_ => DropClosedWindows());
            _events.WindowMinimize.Subscribe(hwnd => Publish(new DocWindowActivatedEventArgs(hwnd, null, false)));
        }

        /// <summary>An Office main window came to the front: its document window is (tracked and) active.</summary>
        private void OnForeground(IntPtr hwnd)
        {
            DropClosedWindows();
            var documentWindow = OfficeHelper.GetDocumentWindowByHandle(hwnd);
            if (documentWindow == null)
            {
                Publish(new DocWindowActivatedEventArgs(hwnd, null, false));
                return;
            }
            var tracker = TrackerCollection.GetByDocumentWindowHandle(documentWindow.Handle) ?? Track(documentWindow);
            Publish(new DocWindowActivatedEventArgs(hwnd, tracker?.FilePath, true));
        }

        /// <summary>A title changed (save as, a document opened in the same window): re-read the path.</summary>
        private void OnNameChange(IntPtr hwnd)
        {
            foreach (var tracker in TrackerCollection.All.Where(t => t.AppMainWindowHandle == hwnd || t.DocumentWindow.Handle == hwnd))
            {
                var oldPath = tracker.FilePath;
                if (!tracker.RefreshFilePath() || string.Equals(oldPath, tracker.FilePath, StringComparison.OrdinalIgnoreCase)) continue;
                _eventAggregator.GetEvent<DocumentClosedEvent>().Publish(new DocumentClosedEventArgs(tracker.AppMainWindowHandle, oldPath));
                _eventAggregator.GetEvent<DocumentOpenedEvent>().Publish(new DocumentOpenedEventArgs(tracker.AppMainWindowHandle, tracker.FilePath));
            }
        }

        private void DropClosedWindows()
        {
            foreach (var tracker in TrackerCollection.All.Where(t => !NativeMethods.IsWindow(t.DocumentWindow.Handle)))
            {
                TrackerCollection.Remove(tracker);
                _eventAggregator.GetEvent<DocumentClosedEvent>().Publish(new DocumentClosedEventArgs(tracker.AppMainWindowHandle, tracker.FilePath));
                tracker.Dispose();
            }
        }

        private DocStateTrackerBase Track(DocumentWindow window)
        {
            try
            {
                var tracker = CreateTracker(window);
                if (tracker == null || string.IsNullOrEmpty(tracker.FilePath)) return null;
                tracker.ConnectEvents();
                TrackerCollection.Add(tracker);
                _eventAggregator.GetEvent<DocumentOpenedEvent>().Publish(new DocumentOpenedEventArgs(tracker.AppMainWindowHandle, tracker.FilePath));
                return tracker;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to track Office window " + window.Handle, e);
                return null;
            }
        }

        private static DocStateTrackerBase CreateTracker(DocumentWindow window)
        {
            switch (window.AppType)
            {
                case AppType.Word:
                    return window.GetDocument() is Word.Document document ? new WordDocStateTracker(window, window.Handle, document) : null;
                case AppType.Excel:
                    return window.GetDocument() is Excel.Workbook workbook ? new ExcelDocStateTracker(window, window.Handle, workbook) : null;
                case AppType.PowerPoint:
                    return window.GetDocument() is PowerPoint.Presentation presentation ? new PowerPointDocStateTracker(window, window.Handle, presentation) : null;
                default:
                    return null;
            }
        }

        private void Publish(DocWindowActivatedEventArgs args)
        {
            _eventAggregator.GetEvent<DocWindowActivatedEvent>().Publish(args);
        }
    }
}
