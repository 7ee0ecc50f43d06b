using System;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Renlenia.Common.Models.CopyHook;
using SyvoNor.NamedPipe;

namespace Renlenia.COMLocalServer.ShellServices.CopyHook
{
    /// <summary>
    /// Asks the client whether a move, rename or delete in a sync folder may go on: the operation as
    /// JSON (CopyHookOpModel, UTF-8); the client answers 225 to allow it. Without an answer the
    /// operation is allowed.
    /// </summary>
    internal sealed class CopyHookPipeClient : AbstractNamedPipeClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CopyHookPipeClient));

        internal const string PipeName = @"\\.\pipe\Renlenia.CopyHookPipe";
        private const byte MagicNumber = 0xEE;
        private const byte CODE_COPY_HOOK = 0x01;
        private const byte CODE_ALLOWED = 225;

        private static readonly Lazy<CopyHookPipeClient> LazyInstance = new Lazy<CopyHookPipeClient>(() => new CopyHookPipeClient());

        private CopyHookPipeClient() : base(PipeName)
        {
        }

        public static CopyHookPipeClient Instance => LazyInstance.Value;

        public bool SendCopyHookRequest(CopyHookOpModel operation)
        {
            try
            {
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(operation));
                var response = SendRequest(NamedPipeFrame.NewFrameWithBody(MagicNumber, CODE_COPY_HOOK, body), true);
                return response.Code == CODE_ALLOWED;
            }
            catch (Exception e)
            {
                Log.Warn("Copy hook request failed; the operation is allowed.", e);
                return true;
            }
        }
    }
}
