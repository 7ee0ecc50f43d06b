/*
 * Connects Office document activity to the badge overlay. The constructor builds a private event
 * aggregator that it passes to both the tracker, which is fed by the MSAA event source, and the
 * badge state pool, then subscribes three handlers to it. Opening a document gets or creates a
 * badge state keyed by its main window handle and makes it current. Closing removes that state and
 * clears the current badge once the pool is empty. Activation pushes the window's bounds and the
 * state matching its file path to the base class.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using SolsaTec.Badge;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Events;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Localization.Resources.Strings;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Plugins;
using SolsaTec.Badge.Plugins.MicrosoftOffice;
using SolsaTec.Badge.Plugins.MicrosoftOffice.Helpers;
using Prism.Events;

namespace App.Wiring
{
    class OfficeBadgePlugin : PluginBase
    {
        private readonly OfficeBadgeStatePool _badgeStatePool;
        private readonly OfficePluginTracker _tracker;

        public OfficeBadgePlugin(MsaaEventSource msaaEventSource)
        {
            // The aggregator is local, so these handlers receive only events published through the
            // tracker and pool it is passed to.
            var eventAggregator = new EventAggregator();
            _tracker = new OfficePluginTracker(eventAggregator, msaaEventSource);
            _badgeStatePool = new OfficeBadgeStatePool(eventAggregator, _tracker);

            eventAggregator.GetEvent<DocWindowActivatedEvent>()
                .Subscribe(OnDocWindowActivated, keepSubscriberReferenceAlive: true);
            eventAggregator.GetEvent<DocumentOpenedEvent>()
                .Subscribe(OnDocumentOpened, keepSubscriberReferenceAlive: true);
            eventAggregator.GetEvent<DocumentClosedEvent>()
                .Subscribe(OnDocumentClosed, keepSubscriberReferenceAlive: true);
        }

        public override string Name => StringLiterals.MicrosoftOfficeDisplayName;

        public override IBadgeStatePool BadgeStatePool => _badgeStatePool;

        private void OnDocumentOpened(DocumentOpenedEventArgs args)
        {
            // The delegate reports whether a state was obtained; on success it also makes that
            // state current before returning true.
            OnDocumentOpened(args.FilePath, Name, (out BadgeState state) =>
            {
                if (_badgeStatePool.TryGetOrCreate(args.MainWindowHandle, args.FilePath,
                        out state))
                {
                    OnCurrentBadgeStateChanged(state);
                    return true;
                }
                else
                    return false;
            });
        }

        private void OnDocumentClosed(DocumentClosedEventArgs args)
        {
            OnDocumentClosed(args.FilePath, () =>
            {
                // States are removed by main window handle; the assert checks in debug builds that
                // one existed.
                var removed = _badgeStatePool.Remove(args.MainWindowHandle);
                Debug.Assert(removed);
            });

            // The current badge is cleared only after the last document's state has been removed.
            if (_badgeStatePool.IsEmpty)
                OnCurrentBadgeStateChanged(null);
        }

        private void OnDocWindowActivated(DocWindowActivatedEventArgs args)
        {
            if(args.IsActive)
                BadgeManager.Instance.UsingInstance(instance =>
                {
                    OnWindowIsActiveChanged(true);

                    if (TryGetWindowRect(args.WindowHandle, instance.BadgeWindow, out var rect))
                        OnWindowBoundingRectangleChanged(rect);

                    if (args.FilePath != null)
                    {
                        if (_badgeStatePool.TryGet(args.FilePath, out var state))
                        {
                            OnCurrentBadgeStateChanged(state);
                            // An invalid state is still made current, but the badge is then marked
                            // inactive.
                            if(!state.IsValid)
                                OnWindowIsActiveChanged(false);
                        }
                        else
                        {
                            OnCurrentBadgeStateChanged(null);
                        }
                    }
                    else
                    {
                        OnCurrentBadgeStateChanged(null);
                    }
                });
            else
                OnWindowIsActiveChanged(false);
        }

        /// <summary>
        /// True only when the window is strictly wider and taller than the element; a 300x200
        /// window passes for a 120x40 badge, a 100-wide one does not.
        /// </summary>
        private static bool TryGetWindowRect(IntPtr handle, FrameworkElement element,
            out Rect rect)
        {
            if (handle.TryGetWindowRect(out rect))
            {
                if (rect.Width > element.ActualWidth)
                    return rect.Height > element.ActualHeight;
            }

            return false;
        }

        public override Task ConnectToRunningAppAsync() =>
            _tracker.ConnectToRunningOfficeAppAsync();

        protected override void Dispose(bool disposing)
        {
            // The null-conditional call skips disposal when no dispatcher was created.
            OfficeHelper.Dispatcher?.Dispose();
            base.Dispose(disposing);
        }
    }
}
