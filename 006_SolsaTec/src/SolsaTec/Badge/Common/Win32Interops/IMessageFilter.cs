using System;
using System.Runtime.InteropServices;

namespace SolsaTec.Badge.Common.Win32Interops
{
    /// <summary>
    /// 表示处理以及重试客户程序中挂起调用和传出调用的消息的方法。可使组件能够筛选系统对传入和传出的调用的处理方式。此接口由服务器和客户应用程序实现。
    /// </summary>
    [ComImport]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageFilter
    {
        /// <summary>
        /// 当调用到来时对其进行处理。
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        /// <summary>
        /// 重试被拒绝的调用。
        /// </summary>
        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        /// <summary>
        /// 指示正在处理传出的调用。
        /// </summary>
        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
