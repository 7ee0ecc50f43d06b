/*
 * Exception for named-pipe failures that can carry a one-byte ReturnCode, such as a PipeReturnCode
 * value, next to the usual message and inner exception.
 */
using System;

namespace SyvoNor.NamedPipe
{
    public class NamedPipeException : Exception
    {
        private byte returnCode;

        public byte ReturnCode
        {
            get { return returnCode; }
            private set { returnCode = value; }
        }

        public NamedPipeException()
            : base()
        {
        }

        public NamedPipeException(string msg)
            : base(msg)
        {
        }

        public NamedPipeException(string msg, Exception e)
            : base(msg, e)
        {
        }

        /// <summary>
        /// The message-based constructors leave ReturnCode at 0. This one sets the code but keeps
        /// the default message.
        /// </summary>
        public NamedPipeException(byte returnCode)
        {
            ReturnCode = returnCode;
        }

        public NamedPipeException(byte returnCode, string msg)
            : base(msg)
        {
            ReturnCode = returnCode;
        }
    }
}
