/*
 * Receives notifications from the sync client over a named pipe and turns them into the
 * StatusRequested event. PROVIDER_STATUS_UPDATED raises the event synchronously before the reply
 * is returned. ACTIVATE schedules the event about three seconds later. Both are acknowledged with
 * an empty CODE_OK frame that carries the request's magic number, while invalid frames and unknown
 * codes throw instead.
 */
using log4net;
using System;
using System.Threading.Tasks;
using Renlenia.COMLocalServer.ShellServices.ShellService;
using SyvoNor.NamedPipe;

namespace ShellIntegration
{
    /// <summary>
    /// Receives status notifications from the sync client over a named pipe.
    /// </summary>
    internal class ProviderStatusServer : AbstractNamedPipeServer
    {
        private const string PipeName = "\\\\.\\pipe\\Renlenia.COMLocalServer.ProviderStatusUIPipe";

        private const byte PROVIDER_STATUS_UPDATED = 0x01;

        private const byte ACTIVATE = 0x02;

        private const byte CODE_OK = 0xE1;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProviderStatusServer));
        public static ProviderStatusServer Instance => s_instance.Value;

        private static readonly Lazy<ProviderStatusServer> s_instance =
            new Lazy<ProviderStatusServer>(() => new ProviderStatusServer());

        /// <summary>
        /// Raised when the status should be refreshed.
        /// </summary>
        public event EventHandler StatusRequested;

        private ProviderStatusServer() : base(StringConstants.RefreshStatusUIServiceName, 2)
        {
        }

        /// <summary>
        /// 处理客户端发来的状态通知
        /// </summary>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("ShellServiceNamedPipeServer process request:" + request);
            }

            // Validation runs before dispatch, so a malformed frame never reaches the switch; both
            // rejection paths throw ArgumentException with the same message.
            if (!request.IsValid())
            {
                throw new ArgumentException("ProtocolViolationException");
            }
            switch (request.Code)
            {
                case PROVIDER_STATUS_UPDATED:
                    NotifyStatusChanged();
                    break;

                case ACTIVATE:
                    // NotifyAsyncActivate is async void and returns to this method at its first
                    // await, so the CODE_OK acknowledgement goes out without waiting for the
                    // delay.
                    NotifyAsyncActivate();
                    break;
                default:
                    throw new ArgumentException("ProtocolViolationException");
            }

            // Return an empty frame as acknowledgement.
            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, CODE_OK);
        }

        private void NotifyStatusChanged()
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("ShellServiceNamedPipeServer NotifyStatusChanged");
            }

            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a NullReferenceException.
            var localHandler = StatusRequested;
            if (localHandler == null)
            {
                return;
            }
            localHandler(this, EventArgs.Empty);
        }

        private async void NotifyAsyncActivate()
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("NotifyAsyncActivate");
            }
            // The handler list is read only after the 3000 ms delay, so the subscribers present at
            // that moment are the ones notified.
            await Task.Delay(3000);
            var localHandler = StatusRequested;
            if (localHandler == null)
            {
                return;
            }

            localHandler(this, EventArgs.Empty);
        }
    }
}
