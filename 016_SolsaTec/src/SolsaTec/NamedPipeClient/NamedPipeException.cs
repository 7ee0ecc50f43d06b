/*
 * Declares an internal exception type that only forwards its constructor arguments to Exception.
 */
using System;

namespace SolsaTec.NamedPipeClient
{
    class NamedPipeException : Exception
    {
        public NamedPipeException() { }
        public NamedPipeException(string msg) : base(msg) { }
        public NamedPipeException(string msg, Exception e) : base(msg, e) { }
    }
}
