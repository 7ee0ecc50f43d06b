/*
 * Turns accessibility window-event hooks into Rx streams of window handles. Start builds five
 * WindowEventSource instances, each for a range of event codes. Each source is wrapped as an
 * observable of WindowMessageEventArgs, filtered by event type and by whether the event targets
 * the window itself, and projected to handles or (handle, isStart) pairs. Stop disposes the
 * sources. The public observables are null until Start has run.
 */
using SolsaTec.Badge.Common.Msaa;
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;

namespace SolsaTec.Badge.Common.Msaa
{
    /// <summary>
    /// Holds the native hook sources and the streams derived from them. Subscribe only after Start,
    /// because each property is assigned there.
    /// </summary>
    public sealed class MsaaEventSource
    {
        /// <summary>
        /// Each source covers one contiguous range of event codes, and Stop disposes and clears it.
        /// </summary>
        private WindowEventSource _objectEvents, _systemForeground;
        private WindowEventSource _systemMinimize, _systemMoveSize;
        private WindowEventSource _systemScrolling;
        /// <summary>
        /// Show, hide, location and name streams pass the IsWindowObject filter. WindowFocus does
        /// not, so focus on child objects also yields their window handle.
        /// </summary>
        public IObservable<IntPtr> WindowShow { get; private set; }
        public IObservable<IntPtr> WindowHide { get; private set; }
        public IObservable<IntPtr> WindowFocus { get; private set; }
        public IObservable<IntPtr> WindowLocationChange { get; private set; }
        public IObservable<IntPtr> WindowNameChange { get; private set; }
        public IObservable<IntPtr> SystemForegroundChange { get; private set; }

        /// <summary>
        /// [observable]窗口移动或缩放(handle, isMoveStart/isResizeStart)
        /// </summary>
        public IObservable<(IntPtr, bool)> WindowMoveOrResize { get; private set; }

        /// <summary>
        /// [observable]窗口内容滚动(handle, isScrollStart)
        /// </summary>
        public IObservable<(IntPtr, bool)> WindowContentScroll { get; private set; }
        /// <summary>
        /// Emits on minimize start only. The matching minimize end is routed into
        /// SystemForegroundChange instead.
        /// </summary>
        public IObservable<IntPtr> WindowMinimize { get; private set; }

        /// <summary>
        /// Builds the sources in order and enables them through ToWindowMessageEvents. It then
        /// reassigns every observable property. Events raised before a consumer subscribes are not
        /// replayed.
        /// </summary>
        public void Start()
        {
            // EVENT_OBJECT_SHOW ~ EVENT_OBJECT_NAMECHANGE
            _objectEvents =
                new WindowEventSource(NativeConstants.EVENT_OBJECT_SHOW, NativeConstants.EVENT_OBJECT_NAMECHANGE);

            // EVENT_SYSTEM_FOREGROUND ~ EVENT_SYSTEM_FOREGROUND
            _systemForeground =
                new WindowEventSource(NativeConstants.EVENT_SYSTEM_FOREGROUND, NativeConstants.EVENT_SYSTEM_FOREGROUND);

            // EVENT_SYSTEM_MINIMIZESTART ~ EVENT_SYSTEM_MINIMIZEEND
            _systemMinimize =
                new WindowEventSource(NativeConstants.EVENT_SYSTEM_MINIMIZESTART,
                    NativeConstants.EVENT_SYSTEM_MINIMIZEEND);

            // EVENT_SYSTEM_MOVESIZESTART ~ EVENT_SYSTEM_MOVESIZEEND
            _systemMoveSize =
                new WindowEventSource(NativeConstants.EVENT_SYSTEM_MOVESIZESTART,
                    NativeConstants.EVENT_SYSTEM_MOVESIZEEND);

            // EVENT_SYSTEM_SCROLLINGSTART ~ EVENT_SYSTEM_SCROLLINGEND
            _systemScrolling =
                new WindowEventSource(NativeConstants.EVENT_SYSTEM_SCROLLINGSTART,
                    NativeConstants.EVENT_SYSTEM_SCROLLINGEND);

            // One object-event stream feeds five filtered projections, split by event type.
            var objectEvents = ToWindowMessageEvents(_objectEvents);
            var shows = objectEvents
                .Where(IsWindowObject);

            WindowShow = shows.Where(e => e.Type == NativeConstants.EVENT_OBJECT_SHOW).SelectHandle();
            WindowHide = shows.Where(e => e.Type == NativeConstants.EVENT_OBJECT_HIDE).SelectHandle();
            // Focus skips the window-object check that the other object events apply.
            WindowFocus = objectEvents
                .Where(e => e.Type == NativeConstants.EVENT_OBJECT_FOCUS).SelectHandle();
            WindowLocationChange = shows.Where(e => e.Type == NativeConstants.EVENT_OBJECT_LOCATIONCHANGE).SelectHandle();
            WindowNameChange = shows.Where(e => e.Type == NativeConstants.EVENT_OBJECT_NAMECHANGE).SelectHandle();

            var minimizes = ToWindowMessageEvents(_systemMinimize)
                .Where(IsWindowObject);

            WindowMinimize = minimizes.Where(e => e.Type == NativeConstants.EVENT_SYSTEM_MINIMIZESTART).SelectHandle();

            // A window restored from minimized counts as a foreground change and is merged with
            // the real foreground events.
            var restores = minimizes.Where(e => e.Type == NativeConstants.EVENT_SYSTEM_MINIMIZEEND);
            var foregrounds = ToWindowMessageEvents(_systemForeground)
                .Where(IsWindowObject)
                .Where(e => e.Type == NativeConstants.EVENT_SYSTEM_FOREGROUND);

            SystemForegroundChange = restores.Merge(foregrounds).SelectHandle();

            // Maps start to true and end to false. Any other type becomes a zero handle and is
            // removed by the trailing Where, which also drops real events whose handle is zero.
            WindowMoveOrResize = ToWindowMessageEvents(_systemMoveSize)
                .Where(IsWindowObject)
                .Select(e =>
                {
                    switch (e.Type)
                    {
                        case NativeConstants.EVENT_SYSTEM_MOVESIZESTART:
                            return (e.WindowHandle, true);
                        case NativeConstants.EVENT_SYSTEM_MOVESIZEEND:
                            return (e.WindowHandle, false);
                        default:
                            return (IntPtr.Zero, false);
                    }
                }).Where(e => e.Item1 != IntPtr.Zero);

            // Same start/end mapping as move-resize, applied to scrolling events.
            WindowContentScroll = ToWindowMessageEvents(_systemScrolling)
                .Where(IsWindowObject)
                .Select(e =>
                {
                    switch (e.Type)
                    {
                        case NativeConstants.EVENT_SYSTEM_SCROLLINGSTART:
                            return (e.WindowHandle, true);
                        case NativeConstants.EVENT_SYSTEM_SCROLLINGEND:
                            return (e.WindowHandle, false);
                        default:
                            return (IntPtr.Zero, false);
                    }
                }).Where(e => e.Item1 != IntPtr.Zero);
        }

        /// <summary>
        /// Each source is disposed only if present and then nulled, so Stop before Start, or a
        /// repeated Stop, does nothing. The observable properties keep their last values.
        /// </summary>
        public void Stop()
        {
            if (_systemMoveSize != null)
            {
                _systemMoveSize.Dispose();
                _systemMoveSize = null;
            }

            if (_objectEvents != null)
            {
                _objectEvents.Dispose();
                _objectEvents = null;
            }

            if (_systemForeground != null)
            {
                _systemForeground.Dispose();
                _systemForeground = null;
            }

            if (_systemMinimize != null)
            {
                _systemMinimize.Dispose();
                _systemMinimize = null;
            }

            if (_systemScrolling != null)
            {
                _systemScrolling.Dispose();
                _systemScrolling = null;
            }
        }

        /// <summary>
        /// Adapts the source's EventRaised event to an observable of its event args. The handler is
        /// attached on subscription, but the hook is enabled immediately, before anyone subscribes.
        /// </summary>
        private static IObservable<WindowMessageEventArgs> ToWindowMessageEvents(WindowEventSource source)
        {
            var events = Observable
                .FromEventPattern<WindowMessageEventArgs>(
                    h => source.EventRaised += h,
                    h => source.EventRaised -= h)
                .Select(p => p.EventArgs);
            source.Enable();
            return events;
        }

        /// <summary>
        /// Accepts events whose object is the window, or whose child id marks the object itself.
        /// Caret events are always rejected even when the child id matches.
        /// </summary>
        private static bool IsWindowObject(WindowMessageEventArgs e)
        {
            return (e.ObjectId == NativeConstants.OBJID_WINDOW || e.ChildId == NativeConstants.CHILDID_SELF) &&
                   e.ObjectId != NativeConstants.OBJID_CARET;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Reduces event args to the window handle and discards the type and ids.
        /// </summary>
        public static IObservable<IntPtr> SelectHandle(this IObservable<WindowMessageEventArgs> source)
        {
            return source.Select(e => e.WindowHandle);
        }
    }

    /// <summary>
    /// Base for event args carrying an integer timestamp that is fixed at construction.
    /// </summary>
    public abstract class SystemEventArgs : EventArgs
    {
        private readonly int _timestamp;

        protected SystemEventArgs(int timestamp)
        {
            this._timestamp = timestamp;
        }

        public int Timestamp
        {
            get { return _timestamp; }
        }
    }
}
