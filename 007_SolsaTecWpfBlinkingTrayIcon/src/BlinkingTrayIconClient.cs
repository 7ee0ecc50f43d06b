using System;
using log4net;
using SyvoNor.NamedPipe;

namespace SolsaTec.Wpf.BlinkingTrayIcon
{
    /// <summary>
    /// Pipe client to the desktop client's BlinkingTrayIconServer: asks it to open the gift-task page.
    /// </summary>
    public class BlinkingTrayIconClient : AbstractNamedPipeClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BlinkingTrayIconClient));

        private const string PipeName = @"\\.\pipe\SolsaTec.Wpf.BlinkingTrayIcon";

        // Must match BlinkingTrayIconServer.OpenGiftTaskUrlCommand.
        private const byte OpenGiftTaskUrlCommand = 17;

        public BlinkingTrayIconClient() : base(PipeName) { }

        /// <summary>True when the client answered that it opened the page.</summary>
        public bool OpenGiftTaskUrl()
        {
            try
            {
                SendRequestCheckResponse(OpenGiftTaskUrlCommand, null);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to ask the client to open the gift task page.", e);
                return false;
            }
        }
    }
}
