using System;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

#nullable disable
namespace App;

/// <summary>
/// The bootstrapper's pipe server: serves the watchdog pipe the client's WatchDogClient writes to
/// and turns each request code into one of its events; handlers run on the server's thread.
/// Messages carry UTF-8 text, and every handled request gets the same empty OK response.
/// </summary>
internal class SyncClient : AbstractNamedPipeServer
{
    private const byte CMD_RESTART = 33;
    private const byte CMD_MIGRAT_HOME_ENCODED = 34;
    private const byte CMD_NOTIFY_EXIT = 35;
    private const byte CMD_NOTIFY_SYNC_IGNORE_CHANGED = 36;
    private const byte CMD_NOTIFY_SWITCH_ACCOUNT = 37;
    private const byte CMD_NOTIFY_CACHE_DIR_CHANGED = 38;
    private const byte CMD_EXIT_AND_START_NEW_CLIENT = 39;
    private const byte CMD_START_WELCOME_WIZARD = 40;
    private const byte CMD_NOTIFY_DELETE_ACCOUNT = 41;
    private const byte CMD_NOTIFY_DELETE_ACCOUNT_AND_WIPE_DATA = 42;

    private const byte RESPONSE_OK = 0x31;

    private const string PipeName = @"\\.\pipe\FendaDexPipe";

    /// <summary>The client works again: the restart limit starts over.</summary>
    internal event ShutdownHandler TryRestartExplorerProgramEvent;

    internal event InfoLogHandler ConfigsUpdateEventHandler;

    internal event ExitHandler ExitRequestedEvent;

    internal event DebugLogHandler LogNeedToCleanEvent;

    internal event WarningLogHandler CopyClientLogInfoEvent;

    internal event ErrorLogHandler CopyShellLogInfoEvent;

    internal event InfoLogHandler RespondToClientEvent;

    internal event WarningLogHandler RestartComputerEvent;

    internal event ShutdownHandler PrepareForEventLogErrorEvent;

    /// <summary>The client asks to be replaced by a new one and this watchdog to end.</summary>
    internal event ExitHandler ProcessCrashed;

    public SyncClient()
        : base(PipeName)
    {
    }

    protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
    {
        // An invalid frame or unknown code throws instead of sending the OK response.
        if (!request.IsValid())
        {
            throw new ArgumentException("Invalid watchdog request");
        }
        string msg = request.Body == null ? string.Empty : StringUtils.UTF8BytesToString(request.Body);
        switch (request.Code)
        {
            case CMD_RESTART:
                TryRestartExplorerProgramEvent?.Invoke();
                break;
            case CMD_MIGRAT_HOME_ENCODED:
                ConfigsUpdateEventHandler?.Invoke(msg);
                break;
            case CMD_NOTIFY_EXIT:
                ExitRequestedEvent?.Invoke();
                break;
            case CMD_NOTIFY_SYNC_IGNORE_CHANGED:
                LogNeedToCleanEvent?.Invoke(msg);
                break;
            case CMD_NOTIFY_SWITCH_ACCOUNT:
                CopyClientLogInfoEvent?.Invoke(msg);
                break;
            case CMD_NOTIFY_CACHE_DIR_CHANGED:
                CopyShellLogInfoEvent?.Invoke(msg);
                break;
            case CMD_EXIT_AND_START_NEW_CLIENT:
                ProcessCrashed?.Invoke();
                break;
            case CMD_START_WELCOME_WIZARD:
                PrepareForEventLogErrorEvent?.Invoke();
                break;
            case CMD_NOTIFY_DELETE_ACCOUNT:
                RespondToClientEvent?.Invoke(msg);
                break;
            case CMD_NOTIFY_DELETE_ACCOUNT_AND_WIPE_DATA:
                RestartComputerEvent?.Invoke(msg);
                break;
            default:
                throw new ArgumentException("Invalid request code: " + request.Code);
        }
        return NamedPipeFrame.NewEmptyResponse(RESPONSE_OK);
    }
}
