/*
 * Exception for a LAN sync peer that misbehaves; its three constructors just forward to
 * System.Exception's: none, a message, or a message with an inner cause.
 */
using System;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// 局域网同步对端行为异常
    /// </summary>
    /// <remarks>
    /// <para>如连接对端无法解密或者解压缩数据</para>
    /// <para>意味着对端无法响应请求</para>
    /// <para>本地应当认为此时对端网络服务不可用</para>
    /// </remarks>
    public class LANSyncPeerMisbehavingException : Exception
    {
        public LANSyncPeerMisbehavingException() : base() { }
        public LANSyncPeerMisbehavingException(string msg) : base(msg) { }
        public LANSyncPeerMisbehavingException(string msg, Exception e) : base(msg, e) { }
    }
}
