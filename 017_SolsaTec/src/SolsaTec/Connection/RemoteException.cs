/*
 * Abstract Exception base whose three constructors only pass the message and inner exception on to
 * Exception.
 */
using System;

namespace SolsaTec.Connection
{
    public abstract class RemoteException : Exception
    {
        public RemoteException() : base() { }

        public RemoteException(string msg) : base(msg) { }

        public RemoteException(string msg, Exception e) : base(msg, e) { }
    }
}
