using System.Net.Sockets;

namespace SolsaTec.LANSync.Server
{
    /// <summary>
    /// 对请求的响应
    /// </summary>
    public abstract class LANSyncExecutor
    {
        /// <summary>
        /// 请求Header
        /// </summary>
        protected readonly LANSyncHeader RequestHeader;

        /// <summary>
        /// 链接
        /// </summary>
        protected readonly TcpClient TcpClient;

        /// <summary>
        /// 构造一个响应
        /// </summary>
        /// <param name="requestHeader">请求头</param>
        /// <param name="tcpClient">tcp链接</param>
        protected LANSyncExecutor(LANSyncHeader requestHeader, TcpClient tcpClient)
        {
            // Each executor handles exactly one request on one connection.
            RequestHeader = requestHeader;
            TcpClient = tcpClient;
        }

        /// <summary>
        /// 处理请求
        /// </summary>
        public abstract void Process();
    }
}
