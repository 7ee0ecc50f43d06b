/*
 * Sends path capability updates to the driver service over a named pipe, through one shared
 * instance created in the static constructor. NotifyPathCapsUpdated sends the JSON as UTF-8 and
 * reports the outcome as a boolean instead of throwing.
 */
#region

using System;
using System.Reflection;
using log4net;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

#endregion

namespace SolsaTec.NamedPipeClient
{
    public sealed class DriverServicePipeClient : AbstractNamedPipeClient
    {
        private static readonly ILog logger;

        /// <summary>
        /// Codes belong to their pipe: here 35 is a path caps update, while WatchDogClient sends 35
        /// on its own pipe to exit.
        /// </summary>
        private const byte CODE_PATHCAPS_UPDATE_REQ = 35;

        private const string PIPE_NAME = "\\\\.\\pipe\\DriverSvcPipe";

        static DriverServicePipeClient()
        {
            logger = LogManager.GetLogger(
                MethodBase.GetCurrentMethod().DeclaringType);
            Instance = new DriverServicePipeClient();
        }

        private DriverServicePipeClient()
            : base(PIPE_NAME)
        {
        }


        public static DriverServicePipeClient Instance { get; private set; }

        /// <summary>
        /// Returns true once the request is sent and its response checked without an exception; any
        /// exception is logged at Info level and yields false.
        /// </summary>
        public bool NotifyPathCapsUpdated(string pathCapsJson)
        {
            try
            {
                byte[] msg = StringUtils.StringToUTF8Bytes(pathCapsJson);
                SendRequestCheckResponse(CODE_PATHCAPS_UPDATE_REQ, msg);
                return true;
            }
            catch (Exception ex)
            {
                logger.Info("fail to send PathCaps changed to pipe server", ex);
                return false;
            }
        }
    }
}
