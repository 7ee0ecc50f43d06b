/*
 * Tells a local app over a named pipe that an account has logged in, sending a one-byte command
 * with no payload and no reply expected.
 */
using log4net;
using SyvoNor.NamedPipe;

namespace SolsaTec.NamedPipeClient {
  public class NorleRioNamedPipeClient : AbstractNamedPipeClient {
    private static readonly ILog logger =
        LogManager.GetLogger(typeof(NorleRioNamedPipeClient));

    private const string iNorleRioNamedPipeName =
        @"\\.\pipe\SolsaTec.Wpf.LightApp.ToLightApp";

    private const byte CMD_NORLERIO_ACCOUNT_LOGGED_IN = 17;

    public NorleRioNamedPipeClient()
        : base(iNorleRioNamedPipeName) {}

    public void NotifyNorleRioAccountLoggedIn() {
      try {
        // A connection failure is only logged, so callers continue normally when the receiving
        // process is not running.
        SendRequestNoResponse(CMD_NORLERIO_ACCOUNT_LOGGED_IN, null);
      } catch (NamedPipeException ex) {
        logger.Warn(
            "Failed to connect to norlerio.exe, this is expected if norlerio.exe not running",
            ex);
      }
    }
  }
}
