/*
 * Exception for connection failures; the wrapping constructor passes a fixed pooled message and
 * the cause to RemoteException.
 */
using System;
using Downstream;

namespace SolsaTec.Connection
{
    public class ConnectionException : RemoteException
    {
        public ConnectionException(Exception ex) : base(StringPool.GetString(201679), ex)
        {
        }

        public ConnectionException(string msg) : base(msg)
        {
        }
    }
}
