/*
 * Answers a request for which the server has no free job slot with a BUSY header, reusing the
 * request's sandbox context and IV and writing it straight to the client's stream.
 */
using log4net;
using System.Net.Sockets;

namespace SolsaTec.LANSync.Server
{
    public class ServerBusyExecutor : LANSyncExecutor
    {
        public ServerBusyExecutor(LANSyncHeader requestHeader, TcpClient tcpClient) : base(requestHeader, tcpClient)
        {
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(ServerBusyExecutor));

        public override void Process()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Server reached max concurrent jobs, sending back busy response.");
            }

            // The client's GetFile turns any non-success code like this one into a GetFileResult
            // with no stream.
            var response = new LANSyncHeader(RequestHeader.SandboxContext, RequestHeader.Aes128IV, LANSyncHeader.MsgCode.BUSY, 0);
            var responsePacket = response.Serialize();
            TcpClient.GetStream().Write(responsePacket, 0, responsePacket.Length);
        }
    }
}
