using System;

namespace Renlenia.NamespaceExt
{
    /// <summary>
    /// Thrown when the desktop client cannot be reached for a request (not running and not started).
    /// </summary>
    public class SupportException : Exception
    {
        public SupportException()
        {
        }

        public SupportException(string message) : base(message)
        {
        }
    }
}
