// Part of the GrpcDotNetNamedPipes stand-in: turns messages into bytes and back through the
// marshallers of the generated code (which write into a buffer writer and read from a sequence).
using System;
using System.Buffers;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    internal static class Serialization
    {
        public static byte[] Serialize<T>(Marshaller<T> marshaller, T message)
        {
            var context = new Writer();
            marshaller.ContextualSerializer(message, context);
            return context.Result ?? throw new InvalidOperationException("The serializer did not complete.");
        }

        public static T Deserialize<T>(Marshaller<T> marshaller, byte[] payload)
        {
            return marshaller.ContextualDeserializer(new Reader(payload));
        }

        private sealed class Writer : SerializationContext, IBufferWriter<byte>
        {
            private byte[] _buffer = new byte[256];
            private int _written;

            public byte[] Result { get; private set; }

            public override void Complete(byte[] payload) => Result = payload;

            public override IBufferWriter<byte> GetBufferWriter() => this;

            public override void SetPayloadLength(int payloadLength) => Ensure(payloadLength);

            public override void Complete()
            {
                var result = new byte[_written];
                Buffer.BlockCopy(_buffer, 0, result, 0, _written);
                Result = result;
            }

            public void Advance(int count) => _written += count;

            public Memory<byte> GetMemory(int sizeHint = 0)
            {
                Ensure(_written + Math.Max(sizeHint, 1));
                return new Memory<byte>(_buffer, _written, _buffer.Length - _written);
            }

            public Span<byte> GetSpan(int sizeHint = 0) => GetMemory(sizeHint).Span;

            private void Ensure(int size)
            {
                if (size <= _buffer.Length) return;
                Array.Resize(ref _buffer, Math.Max(size, _buffer.Length * 2));
            }
        }

        private sealed class Reader : DeserializationContext
        {
            private readonly byte[] _payload;

            public Reader(byte[] payload) => _payload = payload;

            public override int PayloadLength => _payload.Length;

            public override byte[] PayloadAsNewBuffer() => (byte[])_payload.Clone();

            public override ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new ReadOnlySequence<byte>(_payload);
        }
    }
}
