using System;
using System.Linq;
using System.Text;
using log4net;
using SyvoNor.NamedPipe;

namespace Renlenia.COMLocalServer.NamedPipe
{
    /// <summary>
    /// Asks the client over its overlay pipe (ShellExtIconOverlayPipe) for the state of a path
    /// (code 3, path as UTF-16; the reply code is the state, the body an optional UTF-16 text) and
    /// for its sync folders (code 2; UTF-16 paths each ended by a zero character).
    /// </summary>
    internal sealed class IconOverlayPipeClient : AbstractNamedPipeClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IconOverlayPipeClient));

        private const string PipeName = @"\\.\pipe\ShellExtIconOverlayPipe";
        private const byte MagicNumber = 0xEE;
        private const byte QUERY_RENLENIA_PATH = 2;
        private const byte QUERY_STATUS = 3;

        private static readonly Lazy<IconOverlayPipeClient> LazyInstance = new Lazy<IconOverlayPipeClient>(() => new IconOverlayPipeClient());

        private IconOverlayPipeClient() : base(PipeName)
        {
        }

        public static IconOverlayPipeClient Instance => LazyInstance.Value;

        public ItemStateInfo GetItemState(string fullPath)
        {
            try
            {
                var response = SendRequest(NamedPipeFrame.NewFrameWithBody(MagicNumber, QUERY_STATUS, Encoding.Unicode.GetBytes(fullPath)), true);
                return new ItemStateInfo
                {
                    State = response.Code,
                    Payload = response.Body != null && response.Body.Length > 0 ? Encoding.Unicode.GetString(response.Body) : null
                };
            }
            catch (Exception e)
            {
                Log.Warn("Failed to get the state of " + fullPath, e);
                return ItemStateInfo.Default;
            }
        }

        public string[] GetSyncRootPaths()
        {
            try
            {
                var response = SendRequest(NamedPipeFrame.NewEmptyFrame(MagicNumber, QUERY_RENLENIA_PATH), true);
                if (response.Body == null)
                {
                    return new string[0];
                }

                return Encoding.Unicode.GetString(response.Body).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
            }
            catch (Exception e)
            {
                Log.Warn("Failed to get the sync folders", e);
                return new string[0];
            }
        }
    }
}
