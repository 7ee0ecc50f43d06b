using System;
using SolsaTec.Badge.Common.Win32Interops;

namespace SolsaTec.Badge.Common.Msaa
{
    /// <summary>
    /// One out-of-context WinEvent hook for the event range [min, max]; each event is raised as
    /// EventRaised. Enable installs the hook, Dispose removes it.
    /// </summary>
    public sealed class WindowEventSource : IDisposable
    {
        private readonly uint _min;
        private readonly uint _max;
        // Kept in a field so the delegate lives as long as the native hook calls it.
        private readonly NativeMethods.WinEventDelegate _callback;
        private IntPtr _hook;

        public WindowEventSource(uint min, uint max)
        {
            _min = min;
            _max = max;
            _callback = OnWinEvent;
        }

        public event EventHandler<WindowMessageEventArgs> EventRaised;

        public void Enable()
        {
            if (_hook != IntPtr.Zero) return;
            _hook = NativeMethods.SetWinEventHook(_min, _max, IntPtr.Zero, _callback, 0, 0,
                NativeConstants.WINEVENT_OUTOFCONTEXT | NativeConstants.WINEVENT_SKIPOWNPROCESS);
        }

        private void OnWinEvent(IntPtr hook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint thread, uint time)
        {
            EventRaised?.Invoke(this, new WindowMessageEventArgs(eventType, hwnd, idObject, idChild, unchecked((int)time)));
        }

        public void Dispose()
        {
            if (_hook == IntPtr.Zero) return;
            NativeMethods.UnhookWinEvent(_hook);
            _hook = IntPtr.Zero;
        }
    }

    /// <summary>A WinEvent: its number, window, object and child ids.</summary>
    public sealed class WindowMessageEventArgs : SystemEventArgs
    {
        public WindowMessageEventArgs(uint type, IntPtr windowHandle, int objectId, int childId, int timestamp) : base(timestamp)
        {
            Type = type;
            WindowHandle = windowHandle;
            ObjectId = objectId;
            ChildId = childId;
        }

        public uint Type { get; }

        public IntPtr WindowHandle { get; }

        public int ObjectId { get; }

        public int ChildId { get; }
    }
}
