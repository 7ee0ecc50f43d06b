/*
 * Represents a network failure as a RemoteException, wrapping either a caught cause or a plain
 * message.
 */
using System;

namespace SolsaTec.Connection
{
    public class ConnectionException : RemoteException
    {
        public ConnectionException(Exception ex) : base("网络错误", ex) { }
        public ConnectionException(String msg) : base(msg) { }
    }
}
