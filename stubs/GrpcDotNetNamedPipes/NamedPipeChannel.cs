// Part of the GrpcDotNetNamedPipes stand-in: the client end. Each call opens its own connection to
// the named pipe, sends the request and reads the reply (or a stream of replies) and the status.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeChannelOptions
    {
        /// <summary>Milliseconds to wait for the server to accept the connection; -1 waits without limit.</summary>
        public int ConnectionTimeout { get; set; } = Timeout.Infinite;
    }

    public class NamedPipeChannel : CallInvoker
    {
        private readonly string _serverName;
        private readonly string _pipeName;
        private readonly NamedPipeChannelOptions _options;

        public NamedPipeChannel(string serverName, string pipeName)
            : this(serverName, pipeName, new NamedPipeChannelOptions())
        {
        }

        public NamedPipeChannel(string serverName, string pipeName, NamedPipeChannelOptions options)
        {
            // This machine may be named by "." or by its own name.
            _serverName = string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? "." : serverName;
            _pipeName = pipeName;
            _options = options ?? new NamedPipeChannelOptions();
        }

        private NamedPipeClientStream Connect<TRequest, TResponse>(Method<TRequest, TResponse> method, TRequest request)
        {
            var pipe = new NamedPipeClientStream(_serverName, _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(_options.ConnectionTimeout);
                PipeProtocol.WriteRequest(pipe, method.FullName, Serialization.Serialize(method.RequestMarshaller, request));
                return pipe;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                pipe.Dispose();
                throw new RpcException(new Status(StatusCode.Unavailable, "Failed to connect to the pipe " + _pipeName, e));
            }
        }

        private static TResponse ReadReply<TResponse>(Stream pipe, Marshaller<TResponse> marshaller)
        {
            var payload = PipeProtocol.ReadFrame(pipe, out var status);
            if (payload == null) throw new RpcException(status.Value);
            PipeProtocol.ReadFrame(pipe, out status);
            if (status?.StatusCode != StatusCode.OK) throw new RpcException(status ?? new Status(StatusCode.Internal, "More than one reply."));
            return Serialization.Deserialize(marshaller, payload);
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            using (var pipe = Connect(method, request))
            using (options.CancellationToken.Register(pipe.Dispose))
            {
                try
                {
                    return ReadReply(pipe, method.ResponseMarshaller);
                }
                catch (Exception e) when (!(e is RpcException))
                {
                    throw Failure(e, options.CancellationToken);
                }
            }
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            var status = Status.DefaultSuccess;
            var response = Task.Run(() =>
            {
                try
                {
                    return BlockingUnaryCall(method, host, options, request);
                }
                catch (RpcException e)
                {
                    status = e.Status;
                    throw;
                }
            });
            return new AsyncUnaryCall<TResponse>(response, Task.FromResult(new Metadata()), () => status, () => new Metadata(), () => { });
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            var pipe = Connect(method, request);
            var reader = new StreamReader<TResponse>(pipe, method.ResponseMarshaller, options.CancellationToken);
            return new AsyncServerStreamingCall<TResponse>(reader, Task.FromResult(new Metadata()), () => reader.Status, () => new Metadata(), pipe.Dispose);
        }

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            throw new NotSupportedException("Client streaming is not carried by this pipe channel.");
        }

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            throw new NotSupportedException("Duplex streaming is not carried by this pipe channel.");
        }

        private static RpcException Failure(Exception e, CancellationToken token)
        {
            return token.IsCancellationRequested
                ? new RpcException(new Status(StatusCode.Cancelled, "Call cancelled.", e))
                : new RpcException(new Status(StatusCode.Unavailable, "The pipe was broken.", e));
        }

        private sealed class StreamReader<T> : IAsyncStreamReader<T>
        {
            private readonly Stream _pipe;
            private readonly Marshaller<T> _marshaller;
            private readonly CancellationToken _callToken;

            public StreamReader(Stream pipe, Marshaller<T> marshaller, CancellationToken callToken)
            {
                _pipe = pipe;
                _marshaller = marshaller;
                _callToken = callToken;
            }

            public T Current { get; private set; }

            public Status Status { get; private set; }

            public async Task<bool> MoveNext(CancellationToken cancellationToken)
            {
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(_callToken, cancellationToken))
                using (linked.Token.Register(_pipe.Dispose))
                {
                    try
                    {
                        var payload = await Task.Run(() => PipeProtocol.ReadFrame(_pipe, out var status) ?? Finish(status.Value));
                        if (_finished) return false;
                        Current = Serialization.Deserialize(_marshaller, payload);
                        return true;
                    }
                    catch (Exception e) when (!(e is RpcException))
                    {
                        throw Failure(e, linked.Token);
                    }
                }
            }

            private bool _finished;

            private byte[] Finish(Status status)
            {
                Status = status;
                _finished = true;
                _pipe.Dispose();
                if (status.StatusCode != StatusCode.OK) throw new RpcException(status);
                return new byte[0];
            }
        }
    }
}
