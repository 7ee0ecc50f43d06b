using System;
using System.Runtime.InteropServices;
using System.Threading;
using SolsaTec.Badge.Common.Win32Interops;

namespace App.Wiring
{
    /// <summary>
    /// Necessary functions of implementation IMessageFilter interface
    /// </summary>
    internal sealed class ComMessageFilter : IMessageFilter
    {
        public static void EnterSta()
        {
            // Message filters only work in a single-threaded apartment, so a non-STA thread fails
            // before anything is registered.
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                throw new COMException("Thread not have apartment mode");
            }

            // This replaces any filter already registered on the calling thread.
            NativeMethods.CoRegisterMessageFilter(new ComMessageFilter());
        }

        public static void ReleaseFilter()
        {
            NativeMethods.CoRegisterMessageFilter(null);
        }

        // Called when this component receives an incoming call; always accepts it.
        public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            return 0;
        }

        // Called when a call made from this component is being rejected.
        public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // A reject type of 2 makes COM retry after 1 millisecond; any other type gives -1,
            // which cancels the call.
            return dwRejectType == 2 ? 1 : -1;
        }

        // Called when the application has to wait for a finish
        public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // Returning 2 keeps waiting for the pending call to finish without dispatching the
            // waiting message.
            return 2;
        }
    }
}
