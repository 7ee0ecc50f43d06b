/*
 * Answers a peer asking for a sandbox's saved downstream event id, and reports whether that
 * sandbox is a mirror. The reply is a single GetEventIdHeaderPart header, serialized with the
 * requesting connection's sandbox context and IV.
 */
using log4net;
using SolsaTec.Helpers;
using System.Net.Sockets;

namespace SolsaTec.LANSync.Server
{
    /// <summary>
    /// 获取eventId请求处理
    /// </summary>
    public class EventIdExecutor : LANSyncExecutor
    {
        public EventIdExecutor(LANSyncHeader requestHeader, TcpClient tcpClient) : base(requestHeader, tcpClient)
        {
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(EventIdExecutor));

        public override void Process()
        {
            // 获取请求metaData
            var metaData = GetEventIdHeaderPart.DeserializeRequest(RequestHeader.MsgBytes);
            // The sandbox is looked up by the id in the request body, not from the connection's
            // own sandbox context.
            var sandbox = global::Downstream.SandboxRegistry.SandboxRegistry.Instance.GetSandboxById(metaData.SandboxId);
            if (sandbox == null)
            {
                // An unknown sandbox id ends processing without writing anything, so the peer
                // receives no reply on this connection.
                return;
            }

            // getSaveEventId
            var eventId = sandbox.SavedDownstreamEventId;
            var isMirrorSandbox = MirrorHelper.IsMirrorSandbox(sandbox.Name);

            // serializeResponse
            var responseHeader = new GetEventIdHeaderPart(new EventIdResponseMetaData(eventId, isMirrorSandbox))
                .SerializeAsLANSyncHeader(RequestHeader.SandboxContext, RequestHeader.Aes128IV);

            // writeto
            var stream = TcpClient.GetStream();
            // The whole response is this one header write; nothing else is sent.
            stream.Write(responseHeader, 0, responseHeader.Length);
        }
    }
}
