/*
 * Base for call handlers in which every operation (record event, write headers, write payload,
 * flush, complete, finish) throws InvalidOperationException. A subclass supports exactly the
 * operations it overrides.
 */
namespace App.Wiring
{
    using System;

    using Grpc.Core;

    internal abstract class CallHandlerBase
    {
        protected CallHandlerBase()
        {
        }

        /// <summary>
        /// Like each member below, a call that reaches this base version fails at once instead of
        /// being ignored.
        /// </summary>
        public virtual void RecordEvent(string host, DateTime? deadline)
        {
            throw new InvalidOperationException();
        }

        public virtual void WriteHeaders(Metadata responseHeaders)
        {
            throw new InvalidOperationException();
        }

        public virtual void WritePayload(byte[] data)
        {
            throw new InvalidOperationException();
        }

        public virtual void Flush()
        {
            throw new InvalidOperationException();
        }

        public virtual void Complete()
        {
            throw new InvalidOperationException();
        }

        public virtual void Finish(Metadata responseHeaders, Status sendStatus)
        {
            throw new InvalidOperationException();
        }
    }
}
