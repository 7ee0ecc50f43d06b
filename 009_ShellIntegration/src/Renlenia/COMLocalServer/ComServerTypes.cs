using System;
using System.Runtime.InteropServices;
using System.Threading;
using ShellIntegration;

namespace Renlenia.COMLocalServer
{
    /// <summary>IClassFactory, as the COM runtime calls a registered class object.</summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    internal interface IClassFactory
    {
        void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);
    }

    /// <summary>
    /// Base of the COM objects this server hands out: each live object keeps the process running
    /// (ComServerHost's object count); the last one gone lets it exit when idle.
    /// </summary>
    [ComVisible(true)]
    public abstract class ReferenceCountedObjectBase
    {
        protected ReferenceCountedObjectBase()
        {
            ComServerHost.IncrementObjectCount();
        }

        ~ReferenceCountedObjectBase()
        {
            ComServerHost.DecrementObjectCount();
            try
            {
                ComServerHost.ExitIfIdle();
            }
            catch (Exception)
            {
                // A finalizer must not throw: without a message loop (no Main, no user32) there is
                // nothing to tell.
            }
        }
    }




    /// <summary>HRESULT values of the shell interfaces.</summary>
    internal static class User32
    {
        internal const int S_OK = 0;
        internal const int S_FALSE = 1;
        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int E_NOINTERFACE = unchecked((int)0x80004002);
    }

    internal static class Functions
    {
        internal const int S_OK = 0;
        internal const int E_FAIL = unchecked((int)0x80004005);
    }

    internal static class COMDefine
    {
        /// <summary>The resource DLL whose icons the menu items show.</summary>
        internal const string COMServerDll = "RenleniaShell.dll";

        internal static class COMGUID
        {
            internal const string ExplorerCommandIID = "A08CE4D0-FA25-44AB-B57C-C7B1C323E0B9";
            internal const string IEnumExplorerCommandIID = "A88826F8-186F-4987-AADE-EA0CEF8FBFE8";
        }
    }


}

namespace ShellIntegration
{
    internal static class FeatureFlags
    {
        /// <summary>Windows before 11 (build 22000) has the older shell: fewer menu items and status UI entries.</summary>
        internal static bool IsLegacyShell => Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Build < 22000;
    }

    [Flags]
    internal enum ClassContextType : uint
    {
        InprocServer = 0x1,
        InprocHandler = 0x2,
        LocalServer = 0x4,
        RemoteServer = 0x10
    }

    [Flags]
    internal enum RegistrationFlags : uint
    {
        SingleUse = 0,
        MultipleUse = 1,
        MultiSeparate = 2,
        Suspended = 4,
        Surrogate = 8
    }

    /// <summary>The ole32/user32 calls of the server process (registration and message loop).</summary>
    internal static class NativeMethods
    {
        internal const int S_OK = 0;

        [DllImport("ole32.dll")]
        internal static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, ClassContextType dwClsContext, RegistrationFlags flags, out uint lpdwRegister);

        [DllImport("ole32.dll")]
        internal static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        internal static extern int CoRevokeClassObject(uint dwRegister);

        [DllImport("kernel32.dll")]
        internal static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetMessage(out Renlenia.COMLocalServer.Interop.MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool TranslateMessage([In] ref Renlenia.COMLocalServer.Interop.MSG lpMsg);

        [DllImport("user32.dll")]
        internal static extern IntPtr DispatchMessage([In] ref Renlenia.COMLocalServer.Interop.MSG lpmsg);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PostThreadMessage(uint threadId, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }

    /// <summary>
    /// Runs a garbage collection at a fixed interval, so released COM objects are finalized and the
    /// process can notice it is idle.
    /// </summary>
    internal sealed class GarbageCollectionLoop
    {
        private readonly int interval;
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);

        public GarbageCollectionLoop(int interval)
        {
            this.interval = interval;
        }

        public void Run()
        {
            while (!stop.WaitOne(interval))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            stopped.Set();
        }

        public void Stop()
        {
            stop.Set();
        }

        public void WaitForStop()
        {
            stopped.WaitOne();
        }
    }
}
