/*
 * Answers a peer's event-id query. It decodes the requested sandbox id, finds that sandbox's
 * context in the registry, and writes back the saved downstream event id along with whether the
 * sandbox is a mirror. An unknown sandbox id gets no reply at all.
 */
using App.Resources;
using log4net;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System.Net.Sockets;

namespace SolsaTec.LANSync.Server
{
    public class EventIdExecutor : LANSyncExecutor
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EventIdExecutor));

        public EventIdExecutor(LANSyncHeader requestHeader, TcpClient tcpClient)
            : base(requestHeader, tcpClient)
        {
        }

        public override void Process()
        {
            EventIdRequestMetaData req =
                GetEventIdHeaderPart.DeserializeRequest(RequestHeader.MsgBytes);
            NSSandboxContext sandboxCtx = SandboxRegistry.Instance
                .FindContextById(req.SandboxId);
            if (sandboxCtx == null)
            {
                return;
            }
            long id = sandboxCtx.SavedDownstreamEventId;
            bool isMirror = MirrorHelper.IsMirrorSandbox(sandboxCtx.Name);
            var ghp = new GetEventIdHeaderPart(new EventIdResponseMetaData(id, isMirror));
            // The reply is encoded with the request's own sandbox context and IV, not with the
            // context that was looked up.
            byte[] payload = ghp.SerializeAsLANSyncHeader(RequestHeader.SandboxContext,
                RequestHeader.Aes128IV);
            TcpClient.GetStream().Write(payload, 0, payload.Length);
        }
    }
}
