/*
 * Sends a one-way notice over a named pipe telling the light application that an account has
 * logged in. Pipe failures are logged as warnings and swallowed, so callers carry on when the
 * application is not running.
 */
using SyvoNor.NamedPipe;
using log4net;

namespace SolsaTec.NamedPipeClient
{
    public class LightAppNamedPipeClient : AbstractNamedPipeClient
    {
        public LightAppNamedPipeClient() : base(PipeName) { }

        public const string PipeName = @"\\.\pipe\SolsaTec.Wpf.LightApp.ToLightApp";

        private static readonly ILog log = LogManager.GetLogger(typeof(LightAppNamedPipeClient));

        public const byte AccountLoggedInCommand = 17;

        public void NotifyLightAppAccountLoggedIn()
        {
            try
            {
                // No body is sent; the command code alone carries the message, and no reply is
                // awaited.
                SendRequestNoResponse(AccountLoggedInCommand, null);
            }
            catch (NamedPipeException e)
            {
                log.Warn(
                    "Failed to notify light application that account has logged in, maybe application is not running",
                    e);
            }
        }
    }
}
