/*
 * Signals that bytes from a peer failed a LANSync check; the header parsers also wrap lower-level
 * errors in it.
 */
using System;

namespace SolsaTec.LANSync
{
    public class LANSyncPeerMisbehavingException : Exception
    {
        public LANSyncPeerMisbehavingException()
        {
        }

        public LANSyncPeerMisbehavingException(string msg) : base(msg)
        {
        }
        
        public LANSyncPeerMisbehavingException(string msg, Exception e) : base(msg, e)
        {
        }
    }
}
