using System;
using System.Text;
using log4net;
using SyvoNor.NamedPipe;

namespace Renlenia.COMLocalServer.NamedPipe
{
    /// <summary>
    /// Sends a context-menu command to the client over its context-menu pipe
    /// (ShellExtContextMenuPipe): the command code and the selected path(s) as UTF-16; the client
    /// answers 225 when it took the command.
    /// </summary>
    internal sealed class ExplorerCommandPipeClient : AbstractNamedPipeClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExplorerCommandPipeClient));

        private const string PipeName = @"\\.\pipe\ShellExtContextMenuPipe";
        private const byte MagicNumber = 0xEE;
        private const byte CODE_ACCEPTED = 225;

        private static readonly Lazy<ExplorerCommandPipeClient> LazyInstance = new Lazy<ExplorerCommandPipeClient>(() => new ExplorerCommandPipeClient());

        private ExplorerCommandPipeClient() : base(PipeName)
        {
        }

        public static ExplorerCommandPipeClient Instance => LazyInstance.Value;

        public bool SendCommand(byte code, string paths)
        {
            try
            {
                var response = SendRequest(NamedPipeFrame.NewFrameWithBody(MagicNumber, code, Encoding.Unicode.GetBytes(paths ?? string.Empty)), true);
                return response.Code == CODE_ACCEPTED;
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to send command {code} for {paths}", e);
                return false;
            }
        }
    }
}
