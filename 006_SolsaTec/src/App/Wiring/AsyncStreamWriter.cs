/*
 * Lets gRPC-style code write a stream of messages over the connection of a CallContext. Each
 * WriteAsync serializes the message with the marshaller supplied at construction and sends the
 * bytes on the call's connection. The cancellation token is checked once per write, before
 * serializing.
 */
using Google.Protobuf;
using Grpc.Core;
using System.Threading;
using System.Threading.Tasks;

namespace App.Wiring
{
    internal class AsyncStreamWriter<T> : IAsyncStreamWriter<T>
    {
        private readonly Marshaller<T> ProtoMarshaller;

        private WriteOptions _writeOptions;

        private readonly CancellationToken cancelToken;

        private readonly CallContext stream;

        public AsyncStreamWriter(
            CallContext stream,
            CancellationToken cancelToken,
            Marshaller<T> m)
        {
            this.stream = stream;
            this.cancelToken = cancelToken;
            this.ProtoMarshaller = m;
        }

        public WriteOptions WriteOptions
        {
            get { return _writeOptions; }
            set { _writeOptions = value; }
        }

        protected CancellationToken CancelToken
        {
            get { return cancelToken; }
        }

        protected CallContext Stream
        {
            get { return stream; }
        }

        public virtual Task WriteAsync(T message)
        {
            // An already-cancelled token gives a cancelled task, so nothing is serialized or sent.
            // A cancellation that arrives after this check does not stop the send.
            if (CancelToken.IsCancellationRequested)
            {
                return Task.FromCanceled(CancelToken);
            }

            var payload = MessageSerializer.Serialize(ProtoMarshaller, message);
            // The returned task completes when the send does, so send failures reach the caller.
            return Stream.GetConnection().SendMessageAsync(payload);
        }
    }
}
