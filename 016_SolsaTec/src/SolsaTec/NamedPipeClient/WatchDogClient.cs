/*
 * Sends control requests to the watchdog over a named pipe, through one shared instance built in
 * the static constructor. Each public method maps to a single request code. Exit and
 * switch-to-new-client are sent without waiting for a reply, and the others wait and check the
 * response. No method catches exceptions, so send failures reach the caller.
 */
#region

using log4net;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
#endregion

namespace SolsaTec.NamedPipeClient
{
    public class WatchDogClient : AbstractNamedPipeClient
    {
        private static readonly ILog logger;

        private const byte CODE_CLIENT_RESTART_REQ = 33;
        private const byte CODE_HOME_MIGRATION_REQ = 34;
        private const byte CODE_EXIT_WATCH_DOG_REQ = 35;
        private const byte CODE_UPDATE_IGNORE_PATH_REQ = 36;
        private const byte CODE_SWITCH_ACCOUNT_REQ = 37;
        private const byte CODE_CACHEDIR_CHANGED = 38;
        private const byte CODE_CLIENT_SWITCH_ACCOUNT_REQ = 39;

        private const string PIPE_NAME = "\\\\.\\pipe\\FendaDexPipe";

        static WatchDogClient()
        {
            logger = LogManager.GetLogger(typeof (WatchDogClient));
            Instance = new WatchDogClient();
        }

        private WatchDogClient() : base(PIPE_NAME)
        {
        }


        public static WatchDogClient Instance { get; private set; }

        public void ExitWatchDog()
        {
            SendRequestNoResponse(CODE_EXIT_WATCH_DOG_REQ, null);
        }

        public void NotifyIgnorePathChanged()
        {
            // The body is the fixed text "msg" in UTF-8; no ignore path data is sent.
            byte[] msgEcho = StringUtils.StringToUTF8Bytes("msg");
            SendRequestCheckResponse(CODE_UPDATE_IGNORE_PATH_REQ, msgEcho);
        }

        public void NotifyCacheDirChanged(byte[] msg)
        {
            SendRequestCheckResponse(CODE_CACHEDIR_CHANGED, msg);
        }

        public void NotifyHomeMigration(byte[] msg)
        {
            SendRequestCheckResponse(CODE_HOME_MIGRATION_REQ, msg);
        }

        public void NotifyRestart()
        {
            // Sends the restart request with no body and waits for the checked response.
            SendRequestCheckResponse(CODE_CLIENT_RESTART_REQ, null);
        }

        public void NotifySwitchAccount(string encodedName)
        {
            byte[] msg = StringUtils.StringToUTF8Bytes(encodedName);
            SendRequestCheckResponse(CODE_SWITCH_ACCOUNT_REQ, msg);
        }

        /// <summary>
        /// Sends CODE_CLIENT_SWITCH_ACCOUNT_REQ with no body and without waiting for a reply,
        /// unlike NotifySwitchAccount, which sends the encoded name under CODE_SWITCH_ACCOUNT_REQ
        /// and checks the response.
        /// </summary>
        public void ExitAndStartNewClient()
{
            SendRequestNoResponse(CODE_CLIENT_SWITCH_ACCOUNT_REQ, null);
        }

    }
}
