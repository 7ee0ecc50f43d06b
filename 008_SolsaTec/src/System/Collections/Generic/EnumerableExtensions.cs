/*
 * Small extension helpers: eager and lazy per-item callbacks on sequences, native handle lookup
 * for WPF objects, and running an action on a dispatcher's thread.
 */
namespace System.Collections.Generic
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A null sequence does nothing, and a null callback still enumerates the sequence without
        /// calling anything.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> @this, Action<T> callback)
        {
            if (@this == null)
                return;
            foreach (T obj in @this)
            {
                Action<T> action = callback;
                if (action != null)
                    action(obj);
            }
        }

        /// <summary>
        /// Lazy: the callback runs for each item only as the caller enumerates, just before that
        /// item is yielded. If the result is never enumerated, the callback never runs, and a null
        /// source yields an empty sequence.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> @this, Action<T> callback)
        {
            if (@this != null)
            {
                foreach (T obj in @this)
                {
                    Action<T> action = callback;
                    if (action != null)
                        action(obj);
                    yield return obj;
                }
                yield break;
            }
            yield break;
        }
    }
}
namespace System.Windows
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Returns IntPtr.Zero when the object is not hosted in an HwndSource.
        /// </summary>
        public static IntPtr GetHandle(this DependencyObject @this)
        {
            PresentationSource presentationSource = PresentationSource.FromDependencyObject(@this);
            if (presentationSource is Interop.HwndSource hwndSource)
                return hwndSource.Handle;
            return IntPtr.Zero;
        }

        /// <summary>
        /// WindowInteropHelper.Handle is IntPtr.Zero until the window's native handle has been
        /// created.
        /// </summary>
        public static IntPtr GetHandle(this Window @this) => new Interop.WindowInteropHelper(@this).Handle;
    }
}
namespace System.Windows.Media
{
    public static class VisualExtensions
    {
        public static IntPtr GetHandle(this Visual @this)
        {
            PresentationSource presentationSource = PresentationSource.FromVisual(@this);
            if (presentationSource is Interop.HwndSource hwndSource)
                return hwndSource.Handle;
            return IntPtr.Zero;
        }
    }
}
namespace System.Windows.Threading
{
    public static class DispatcherExtensions
    {
        public static void Run(this Dispatcher dispatcher, Action action)
        {
            // A null dispatcher counts as having access, so the action runs inline on the calling
            // thread. Otherwise Invoke blocks until the action finishes on the dispatcher thread.
            if (dispatcher?.CheckAccess() ?? true)
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
