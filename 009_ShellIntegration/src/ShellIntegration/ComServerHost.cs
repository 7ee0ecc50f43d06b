/*
 * Runs a single-threaded COM local server process for shell extensions. Main checks cloud-file
 * support, records its thread id, registers class factories for thumbnails, custom state, explorer
 * commands, the optional status UI source and a copy hook, then pumps Windows messages until
 * GetMessage returns false. Each registration stores a cookie in a static field, which
 * RevokeClassObjects uses at shutdown. The object and lock counters are shared static state
 * changed atomically by the public increment and decrement methods; ExitIfIdle reads them and,
 * only when neither is positive, posts a message to the recorded main thread. A background garbage
 * collection loop runs beside the message loop and is stopped after the class objects are revoked.
 */
namespace ShellIntegration
{
    using System;
    using System.Threading;
    using log4net;

    internal class ComServerHost
    {
        /// <summary>
        /// Set in Main before any registration, so ExitIfIdle can post to the thread that runs the
        /// message loop; it stays zero until then.
        /// </summary>
        private static uint mainThreadId;
        /// <summary>
        /// Shared counters read by ExitIfIdle; they are changed through Interlocked, so concurrent
        /// calls from COM threads do not lose updates.
        /// </summary>
        private static int objectCount = 0;
        private static int lockCount = 0;
        /// <summary>
        /// Registration cookies from CoRegisterClassObject; zero means the class was not
        /// registered, which RevokeClassObjects checks before revoking.
        /// </summary>
        private static uint thumbnailProviderCookie;
        private static uint customStateProviderCookie;
        private static uint explorerCommandCookie;
        private static uint statusUiSourceCookie;
        private static uint copyHookCookie;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ComServerHost));

        /// <summary>
        /// Created lazily by StartStatusUi and left null when the status UI is not supported.
        /// </summary>
        private static ProviderStatusServer statusServer;

        /// <summary>
        /// Returns the count after the atomic increment, e.g. a count of 0 becomes 1 and 1 is
        /// returned; the debug text is looked up only when debug logging is on.
        /// </summary>
        public static int IncrementObjectCount()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringTable.GetString(0x296));
            }

            return Interlocked.Increment(ref objectCount);
        }

        public static int DecrementObjectCount()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringTable.GetString(0x2DB));
            }

            return Interlocked.Decrement(ref objectCount);
        }

        public static int IncrementLockCount()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringTable.GetString(0x320));
            }

            return Interlocked.Increment(ref lockCount);
        }

        public static int DecrementLockCount()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringTable.GetString(0x36B));
            }

            return Interlocked.Decrement(ref lockCount);
        }

        /// <summary>
        /// Does not stop the process directly: it returns early while any object or lock is still
        /// counted, and otherwise posts a message to the main thread.
        /// </summary>
        public static void ExitIfIdle()
        {
            lock (typeof(ComServerHost))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(StringTable
                        .GetString(0x3B6));
                }

                // Example: objectCount 2 with lockCount 0 returns here, while both at 0 fall
                // through to the post; negative counts also fall through.
                if (objectCount > 0 || lockCount > 0)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(StringTable
                            .GetString(0x3EB));
                    }

                    return;
                }

                var wParam = new UIntPtr(0x00000000);
                var lParam = new IntPtr(0);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(StringTable
                        .GetString(0x47D));
                }

                // The message goes to the thread recorded in Main rather than the calling thread,
                // so this can be called from whichever thread releases the last object.
                NativeMethods.PostThreadMessage(mainThreadId,
                    0x00000012, wParam, lParam);
            }
        }

        /// <summary>
        /// Registers with the Suspended flag, so the factory is not handed to clients until
        /// CoResumeClassObjects runs, and MultipleUse lets one factory serve many activation
        /// requests. A failing HRESULT at either step throws, and a resume failure first revokes
        /// the cookie just obtained.
        /// </summary>
        private static void RegisterThumbnailProvider()
        {
            var clsid = typeof(Renlenia.COMLocalServer.ShellServices.ThumbnailProvider).GUID;
            var hr = NativeMethods.CoRegisterClassObject(
                ref clsid, new ThumbnailProviderFactory(),
                ClassContextType.LocalServer,
                RegistrationFlags.MultipleUse |
                RegistrationFlags.Suspended, out thumbnailProviderCookie);

            if (hr != 0)
            {
                throw new ApplicationException(StringTable.GetString(0x4B2) +
                                                 hr.ToString(StringTable.GetString(0x521)));
            }

            // Resumes every class object this process has registered as suspended so far, so each
            // class becomes reachable right after its own registration rather than all at once.
            hr = NativeMethods.CoResumeClassObjects();
            if (hr != 0)
            {
                if (thumbnailProviderCookie != 0)
                {
                    NativeMethods.CoRevokeClassObject(thumbnailProviderCookie);
                }

                throw new ApplicationException(StringTable.GetString(0x524) +
                                                 hr.ToString(StringTable.GetString(0x521)));
            }
        }

        /// <summary>
        /// Same register-then-resume sequence as the thumbnail provider; failures throw an
        /// ApplicationException carrying the HRESULT formatted with the shared format string.
        /// </summary>
        private static void RegisterExplorerCommand()
        {
            var clsid = typeof(Renlenia.COMLocalServer.ShellServices.ContextMenu.ExplorerCommand).GUID;
            var hr = NativeMethods.CoRegisterClassObject(
                ref clsid, new ExplorerCommandClassFactory(),
                ClassContextType.LocalServer,
                RegistrationFlags.MultipleUse |
                RegistrationFlags.Suspended, out explorerCommandCookie);

            if (hr != 0)
            {
                throw new ApplicationException(StringTable.GetString(0x591) +
                                                 hr.ToString(StringTable
                                                     .GetString(0x521)));
            }

            hr = NativeMethods.CoResumeClassObjects();
            if (hr != 0)
            {
                if (explorerCommandCookie != 0)
                {
                    NativeMethods.CoRevokeClassObject(explorerCommandCookie);
                }

                throw new ApplicationException(StringTable.GetString(0x60C) +
                                                 hr.ToString(StringTable.GetString(0x521)));
            }
        }

        /// <summary>
        /// Same sequence, but failures are only logged, so Main continues to the next registration
        /// even if this class is unavailable.
        /// </summary>
        private static void RegisterCustomStateProvider()
        {
            var clsid = typeof(Renlenia.COMLocalServer.ShellServices.CustomStateProvider).GUID;
            var hr = NativeMethods.CoRegisterClassObject(
                ref clsid, new CustomStateProviderFactory(),
                ClassContextType.LocalServer,
                RegistrationFlags.MultipleUse |
                RegistrationFlags.Suspended, out customStateProviderCookie);

            if (hr != 0)
            {
                Log.Error(StringTable.GetString(0x685) +
                                                                      hr.ToString(
                                                                          StringTable
                                                                              .GetString(0x521)));
            }

            hr = NativeMethods.CoResumeClassObjects();
            if (hr != 0)
            {
                if (customStateProviderCookie != 0)
                {
                    NativeMethods.CoRevokeClassObject(customStateProviderCookie);
                }

                Log.Error(StringTable.GetString(0x6F8) +
                                                                      hr.ToString(
                                                                          StringTable
                                                                              .GetString(0x521)));
            }
        }

        /// <summary>
        /// Called only when the status UI is supported; failures throw like the thumbnail and
        /// explorer command registrations.
        /// </summary>
        private static void RegisterStatusUiSourceFactory()
        {
            var clsid = typeof(Renlenia.COMLocalServer.ShellServices.ProviderStatusUI.StatusUISourceFactory).GUID;
            var hr = NativeMethods.CoRegisterClassObject(
                ref clsid, new StatusUISourceFactoryClassFactory(),
                ClassContextType.LocalServer,
                RegistrationFlags.MultipleUse |
                RegistrationFlags.Suspended, out statusUiSourceCookie);

            if (hr != 0)
            {
                throw new ApplicationException(StringTable.GetString(0x769) +
                                                 hr.ToString(StringTable
                                                     .GetString(0x521)));
            }

            hr = NativeMethods.CoResumeClassObjects();
            if (hr != 0)
            {
                if (statusUiSourceCookie != 0)
                {
                    NativeMethods.CoRevokeClassObject(statusUiSourceCookie);
                }

                throw new ApplicationException(StringTable.GetString(0x7FF) +
                                                 hr.ToString(StringTable
                                                     .GetString(0x521)));
            }
        }

        /// <summary>
        /// As with the custom state provider, failures are logged rather than thrown, so the
        /// message loop still starts.
        /// </summary>
        private static void RegisterCopyHook()
        {
            var clsid = typeof(Renlenia.COMLocalServer.ShellServices.CopyHook.StorageProviderCopyHook).GUID;
            var hr = NativeMethods.CoRegisterClassObject(
                ref clsid, new CopyHookClassFactory(),
                ClassContextType.LocalServer,
                RegistrationFlags.MultipleUse |
                RegistrationFlags.Suspended, out copyHookCookie);

            if (hr != 0)
            {
                Log.Error(StringTable
                                             .GetString(0x893) +
                                         hr.ToString(StringTable
                                             .GetString(0x521)));
            }

            hr = NativeMethods.CoResumeClassObjects();
            if (hr != 0)
            {
                if (copyHookCookie != 0)
                {
                    NativeMethods.CoRevokeClassObject(copyHookCookie);
                }

                Log.Error(StringTable.GetString(0x90E) +
                                              hr.ToString(StringTable
                                                  .GetString(0x521)));
            }
        }

        /// <summary>
        /// Pumps messages for the STA thread, which COM uses to deliver calls to objects created
        /// here; the loop ends only when GetMessage returns false.
        /// </summary>
        private static void RunMessageLoop()
        {
            while (true)
            {
                Renlenia.COMLocalServer.Interop.MSG msg;
                var received = NativeMethods.GetMessage(
                    out msg, IntPtr.Zero, 0u, 0u);
                if (!received)
                {
                    break;
                }

                NativeMethods.TranslateMessage(ref msg);
                NativeMethods.DispatchMessage(ref msg);
            }
        }

        /// <summary>
        /// The null check means the shared server is started at most once per process; later calls
        /// do nothing.
        /// </summary>
        public static void StartStatusUi()
        {
            if (statusServer == null)
            {
                statusServer = ProviderStatusServer.Instance;
                statusServer.Start();
            }
        }

        /// <summary>
        /// The single-threaded apartment makes this thread own the registered class objects, which
        /// is why it must keep pumping messages.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Without cloud file support the process logs a warning and exits before touching COM.
            if (!SyvoNor.Utils.CloudFileUtils.IsCloudFileSupported)
            {
                Log.Warn(
                    StringTable.GetString(0x987));
                return;
            }

            Log.Info(StringTable.GetString(0xA04));
            Renlenia.Common.Helpers.PlaceholderCompatibilityHelper.ExposePlaceholderAttributes();
            // Counters and thread id are set before any factory is registered, because a client
            // can activate a class as soon as its resume call succeeds.
            objectCount = 0;
            lockCount = 0;
            mainThreadId = NativeMethods.GetCurrentThreadId();
            // An exception from the thumbnail, explorer command or status UI registration leaves
            // Main before the message loop, so nothing later in Main runs.
            RegisterThumbnailProvider();
            RegisterCustomStateProvider();
            RegisterExplorerCommand();
            if (SyvoNor.Utils.CloudFileUtils.IsStorageProviderStatusUISupported)
            {
                RegisterStatusUiSourceFactory();
                StartStatusUi();
            }

            RegisterCopyHook();
            // Runs on a background thread, so it cannot keep the process alive once Main returns.
            var gcLoop = new GarbageCollectionLoop(1000);
            var gcThread = new Thread(gcLoop.Run)
            {
                Name = StringTable.GetString(0xA37), IsBackground = true,
            };
            gcThread.Start();
            RunMessageLoop();
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringTable.GetString(0xA6A));
            }

            // Factories are revoked first so no new activations arrive, then the collection loop
            // is stopped and its thread awaited.
            RevokeClassObjects();
            gcLoop.Stop();
            gcLoop.WaitForStop();
            Log.Info(
                StringTable.GetString(0xA93));
            Log.Info(StringTable.GetString(0xAD4));
        }

        /// <summary>
        /// Revokes each cookie that is non-zero; classes that were never registered, such as the
        /// status UI source on unsupported systems, are skipped.
        /// </summary>
        private static void RevokeClassObjects()
        {
            if (thumbnailProviderCookie != 0)
            {
                NativeMethods.CoRevokeClassObject(thumbnailProviderCookie);
            }

            if (customStateProviderCookie != 0)
            {
                NativeMethods.CoRevokeClassObject(customStateProviderCookie);
            }

            if (explorerCommandCookie != 0)
            {
                NativeMethods.CoRevokeClassObject(explorerCommandCookie);
            }

            if (statusUiSourceCookie != 0)
            {
                NativeMethods.CoRevokeClassObject(statusUiSourceCookie);
            }

            if (copyHookCookie != 0)
            {
                NativeMethods.CoRevokeClassObject(copyHookCookie);
            }
        }
    }
}
