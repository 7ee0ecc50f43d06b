/*
 * Receives request frames from a named pipe and turns each one into a .NET event that the host
 * process subscribes to. ProcessRequest first checks that the frame is valid. It then picks an
 * event by the frame's one-byte code, and for three codes it decodes the body as UTF-8 text to
 * pass to the handler. It answers every accepted code with an empty frame that carries the OK
 * code. Pipe listening and framing are inherited from AbstractNamedPipeServer.
 */
using System;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

namespace FendaDex {
    delegate void MsgRequestHandle(String msg);

    delegate void SelectiveSyncHandle(String msg);

    delegate void StopRestartRequestHandle();

    delegate void SwitchAccountRequestHandle(String msg);

    class NamedPipeServer : AbstractNamedPipeServer {

        /* 
        * For controlling the restart times of the client. If the SolsaTec
        * calls the client successfully, this event will be fired.
        */
        private const byte CORE_REQUEST_CODE_RESET_TEAR_DOWN_COUNTER = 0x21;

        private const byte CORE_REQUEST_CODE_MIGRATE = 0x22;

        private const byte CORE_REQUEST_CODE_EXIT = 0x23;

        private const byte CORE_REQUEST_CODE_SELECTIVESYNC = 0x24;

        private const byte CORE_REQUEST_CODE_SWITCH_ACCOUNT = 0x25;

        private const byte WIZARD_RESPONSE_OK = 0x31;

        /// <summary>
        /// The \\.\pipe\ prefix names a pipe on the local machine, so only processes on the same
        /// computer can connect.
        /// </summary>
        private const String WIZARD_PIPE_NAME = @"\\.\pipe\FendaDexPipe";

        internal event StopRestartRequestHandle ResetTearDownCounterEvent;

        internal event MsgRequestHandle MigrateHomeEvent;

        internal event SelectiveSyncHandle SelectiveSyncEvent;

        internal event StopRestartRequestHandle ExitEvent;

        internal event SwitchAccountRequestHandle SwitchAccountEvent;

        public NamedPipeServer()
            : base(WIZARD_PIPE_NAME) {
        }

        /// <summary>
        /// Runs once per incoming frame. Invalid frames and unknown codes throw instead of
        /// producing a reply, and a known code gets the OK reply even when nobody is subscribed to
        /// its event.
        /// </summary>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request) {
            if (!request.IsValid()) {
                throw new ArgumentException("Invalid shell extension request");
            }
            switch (request.Code) {
                case CORE_REQUEST_CODE_RESET_TEAR_DOWN_COUNTER: {
                    // The event is copied into a local first, so a handler that unsubscribes on
                    // another thread between the null check and the call cannot cause a
                    // NullReferenceException; the other cases follow the same pattern.
                    StopRestartRequestHandle handle = this.ResetTearDownCounterEvent;
                    if (handle != null) {
                        handle();
                    }
                    break;
                }
                case CORE_REQUEST_CODE_MIGRATE: {
                    MsgRequestHandle handle = this.MigrateHomeEvent;
                    if (handle != null) {
                        // The body is passed on as text; an empty body decodes to an empty string,
                        // which the watchdog treats as nothing to forward.
                        handle(StringUtils.UTF8BytesToString(request.Body));
                    }
                    break;
                }
                case CORE_REQUEST_CODE_EXIT: {
                    StopRestartRequestHandle handle = this.ExitEvent;
                    if (handle != null) {
                        handle();
                    }
                    break;
                }
                case CORE_REQUEST_CODE_SWITCH_ACCOUNT: {
                    SwitchAccountRequestHandle handle = this.SwitchAccountEvent;
                    if (handle != null) {
                        handle(StringUtils.UTF8BytesToString(request.Body));
                    }
                    break;
                }
                case CORE_REQUEST_CODE_SELECTIVESYNC: {
                    SelectiveSyncHandle handle = this.SelectiveSyncEvent;
                    if (handle != null) {
                        handle(StringUtils.UTF8BytesToString(request.Body));
                    }
                    break;
                }
                default:
                    throw new ArgumentException("Invalid request code: " +
                        request.Code);
            }
            return NamedPipeFrame.NewEmptyResponse(WIZARD_RESPONSE_OK);
        }
    }
}
