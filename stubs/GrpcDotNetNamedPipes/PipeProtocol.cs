// Part of the GrpcDotNetNamedPipes stand-in: the wire format of one call on one pipe connection.
// The client writes the method's full name and the request; the server answers with zero or more
// messages and then one status.
using System.IO;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    internal static class PipeProtocol
    {
        private const byte MessageFrame = 1;
        private const byte StatusFrame = 2;

        public static void WriteRequest(Stream stream, string method, byte[] payload)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(method);
            writer.Write(payload.Length);
            writer.Write(payload);
            writer.Flush();
        }

        public static void ReadRequest(Stream stream, out string method, out byte[] payload)
        {
            var reader = new BinaryReader(stream);
            method = reader.ReadString();
            payload = ReadExactly(reader, reader.ReadInt32());
        }

        public static void WriteMessage(Stream stream, byte[] payload)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(MessageFrame);
            writer.Write(payload.Length);
            writer.Write(payload);
            writer.Flush();
        }

        public static void WriteStatus(Stream stream, Status status)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(StatusFrame);
            writer.Write((int)status.StatusCode);
            writer.Write(status.Detail ?? "");
            writer.Flush();
        }

        /// <summary>Reads the next frame: a message (returned) or the closing status (status set, null returned).</summary>
        public static byte[] ReadFrame(Stream stream, out Status? status)
        {
            var reader = new BinaryReader(stream);
            status = null;
            var kind = stream.ReadByte();
            if (kind == MessageFrame) return ReadExactly(reader, reader.ReadInt32());
            if (kind == StatusFrame)
            {
                var code = (StatusCode)reader.ReadInt32();
                status = new Status(code, reader.ReadString());
                return null;
            }
            // The server went away without a status.
            status = new Status(StatusCode.Unavailable, "The pipe was closed by the server.");
            return null;
        }

        private static byte[] ReadExactly(BinaryReader reader, int length)
        {
            var bytes = reader.ReadBytes(length);
            if (bytes.Length != length) throw new EndOfStreamException();
            return bytes;
        }
    }
}
