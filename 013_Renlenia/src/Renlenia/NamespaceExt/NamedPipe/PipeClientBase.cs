/*
 * Base for the extension's pipe clients, adding an optional step that makes sure the desktop
 * client process is running before each framed request. When the step is on, SendRequest looks for
 * the process by name through RetryHelper and launches it from the install folder if it is absent.
 * If the process still cannot be found, the request is refused. SendRequestAndGetResponseStream
 * connects directly and hands back the open pipe as a FileStream, so it skips that step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using App.Logging;
using log4net;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Path = Pri.LongPath.Path;

namespace Renlenia.NamespaceExt.NamedPipe
{
    public abstract class PipeClientBase : AbstractNamedPipeClient
    {
        private static readonly ILog _LOG = LogManager.GetLogger(typeof(PipeClientBase));

        private const string DESKTOP_CLIENT_PROCESS_NAME = @"SolsaTec";
        private const string DESKTOP_CLIENT_EXECUTABLE_FILE_NAME = @"SolsaTec.exe";

        private readonly bool shouldWakeUpDesktopClient;

        protected PipeClientBase(string pipeName, bool shouldWakeUpDesktopClient) : base(pipeName)
        {
            this.shouldWakeUpDesktopClient = shouldWakeUpDesktopClient;
        }

        protected override NamedPipeFrame SendRequest(NamedPipeFrame request, bool readResponse)
        {
            if (shouldWakeUpDesktopClient)
            {
                // If WakeUpDesktopClient reports false, the request is abandoned with
                // SupportException before the pipe is opened.
                var woken = WakeUpDesktopClient();
                if (!woken)
                {
                    _LOG.Warn($"Cannot find running '{DESKTOP_CLIENT_PROCESS_NAME}' process. Quit now");
                    throw new SupportException();
                }
            }

            return base.SendRequest(request, readResponse);
        }

        protected FileStream SendRequestAndGetResponseStream(NamedPipeFrame request)
        {
            try
            {
                // The handle from Connect(true) is wrapped in a synchronous stream with a
                // 4096-byte buffer, used both to write the request and to read the reply. Any
                // failure, including one in WriteRequest, is rethrown as IOException.
                var pipeStream = new FileStream(Connect(true), FileAccess.ReadWrite, 4096, false);
                WriteRequest(request, pipeStream);
                return pipeStream;
            }
            catch (Exception e)
            {
                throw new IOException("Cannot send request to endpoint service", e);
            }
        }

        private static bool WakeUpDesktopClient()
        {
            return RetryHelper.RetryWithDelay(() =>
            {
                var processes = Process.GetProcessesByName(DESKTOP_CLIENT_PROCESS_NAME);
                if (processes.Length > 0)
                {
                    // Only the first matching process is brought forward, and finding any match is
                    // enough to count as awake.
                    BringDesktopClientToFront(processes[0].Id);

                    return true;
                }
                else
                {
                    // The executable is taken from the parent of the assembly's folder. An
                    // assembly at X:\App\ext\lib.dll starts X:\App\SolsaTec.exe with --startup.
                    Process.Start(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), DESKTOP_CLIENT_EXECUTABLE_FILE_NAME), @"--startup");
                    // Throwing right after the launch marks this attempt as failed, which leaves
                    // it to RetryHelper whether to look again for the newly started process.
                    throw new SupportException();
                }
            }, 5, TimeSpan.FromSeconds(3));
        }

        private static void BringDesktopClientToFront(int processId)
        {
            // Failure to grant foreground rights is only logged at debug level, with the last
            // Win32 error, and does not change the wake-up result.
            if (!WinAPIUtils.AllowSetForegroundWindow(processId))
            {
                if (_LOG.IsDebugEnabled)
                {
                    _LOG.Debug($"Failed to set foreground window of process '{processId}'. Last Win32 Error: {Marshal.GetLastWin32Error()}");
                }
            }
        }

        /**
       * Checks whether the desktop client is running 
       * @return <code>true</code> if it is running, otherwise <code>false</code>
       */
        public static bool IsDesktopClientRunning()
        {
            // Checks only by process name. Unlike WakeUpDesktopClient, it neither starts the
            // process nor brings it forward.
            var desktopClientName = @"SolsaTec";
            return Process.GetProcessesByName(desktopClientName).Any();
        }
    }
}
