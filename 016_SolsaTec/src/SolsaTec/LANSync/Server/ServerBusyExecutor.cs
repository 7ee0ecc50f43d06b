/*
 * Answers a request the server had no slot for with a SERVER_BUSY header that reuses the request's
 * sandbox context and IV. The stream is left open because LANSyncServer.HandleRequest disposes it.
 * On the client side, GetFile returns this code in its result.
 */
using log4net;
using System.Net.Sockets;

namespace SolsaTec.LANSync.Server
{
    public class ServerBusyExecutor : LANSyncExecutor
    {
        public ServerBusyExecutor(LANSyncHeader requestHeader, TcpClient tcpClient) 
            : base(requestHeader, tcpClient)
        {
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ServerBusyExecutor));

        public override void Process()
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("Send a ServerBusyExecutor message");
            }
            // tell the client that this server is busy now
            var busyRespose = new LANSyncHeader(RequestHeader.SandboxContext,
                RequestHeader.Aes128IV, LANSyncHeader.MsgCode.SERVER_BUSY);

            var busyResponseBytes = busyRespose.Serialize();
            var tcpStream = TcpClient.GetStream();
            tcpStream.Write(busyResponseBytes, 0, busyResponseBytes.Length);
        }
    }
}
