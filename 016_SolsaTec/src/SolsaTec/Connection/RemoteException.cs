/*
 * Abstract base exception that only passes the standard message and inner-exception arguments to
 * Exception.
 */
namespace SolsaTec.Connection
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SyvoNor.Utils;
    using SyvoNor;

    public abstract class RemoteException : Exception
    {
        public RemoteException() : base() { }

        public RemoteException(string msg) : base(msg) { }

        public RemoteException(string msg, Exception e) : base(msg, e) { }
    }
}
