/*
 * Exception type with no behavior of its own; its constructors only forward the message and inner
 * exception to Exception.
 */
using System;

namespace Renlenia.Common.Exceptions
{
    public class FatalException : Exception
    {
        public FatalException()
        {
        }

        public FatalException(string msg) : base(msg)
        {
        }

        public FatalException(string msg, Exception e) : base(msg, e)
        {
        }
    }
}
