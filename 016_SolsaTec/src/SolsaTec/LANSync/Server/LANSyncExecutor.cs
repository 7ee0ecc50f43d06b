/*
 * Base for server request handlers: holds the parsed request header and the accepted connection,
 * and Process writes the reply to that request.
 */
using System.Net.Sockets;

namespace SolsaTec.LANSync.Server
{
    public abstract class LANSyncExecutor
    {
        protected readonly LANSyncHeader RequestHeader;
        protected readonly TcpClient TcpClient;

        protected LANSyncExecutor(LANSyncHeader requestHeader, TcpClient tcpClient)
        {
            this.RequestHeader = requestHeader;
            this.TcpClient = tcpClient;
        }

        public abstract void Process();
    }
}
