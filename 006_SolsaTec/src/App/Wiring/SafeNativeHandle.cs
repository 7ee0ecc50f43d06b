/*
 * Wraps a native handle whose combining and release both go through one static Holder, created
 * when the type initializes.
 */
namespace App.Wiring
{
    internal class SafeNativeHandle : SafeNativeHandleBase
    {
        private SafeNativeHandle() { }
        static readonly Holder holder = Holder.Create();
        public static SafeNativeHandle Combine(SafeNativeHandle first, SafeNativeHandle second)
        {
            return holder.Component23(first, second);
        }

        protected override bool ReleaseHandle()
        {
            holder.Component24(handle);
            // Release is always reported as succeeded, whatever Component24 does.
            return true;
        }
    }
}
