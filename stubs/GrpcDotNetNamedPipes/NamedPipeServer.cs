// Part of the GrpcDotNetNamedPipes stand-in: the server end. It accepts connections on the named
// pipe, one call per connection, and runs the handler the generated BindService registered for the
// method named in the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServerOptions
    {
        /// <summary>Access rules of the pipe (applied where Windows pipes carry them).</summary>
        public PipeSecurity PipeSecurity { get; set; }
    }

    public class NamedPipeServer : IDisposable
    {
        private readonly string _pipeName;
        private readonly NamedPipeServerOptions _options;
        private readonly Binder _binder = new Binder();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private NamedPipeServerStream _waiting;

        public NamedPipeServer(string pipeName) : this(pipeName, new NamedPipeServerOptions())
        {
        }

        public NamedPipeServer(string pipeName, NamedPipeServerOptions options)
        {
            _pipeName = pipeName;
            _options = options ?? new NamedPipeServerOptions();
        }

        public ServiceBinderBase ServiceBinder => _binder;

        public void Start()
        {
            // The first instance is created here, so a caller learns at once if the name is taken.
            var first = CreatePipe();
            new Thread(() => AcceptLoop(first)) { IsBackground = true, Name = "NamedPipeServer " + _pipeName }.Start();
        }

        public void Dispose()
        {
            _stop.Cancel();
            _waiting?.Dispose();
        }

        private NamedPipeServerStream CreatePipe()
        {
            if (_options.PipeSecurity != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _options.PipeSecurity);
            }
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private void AcceptLoop(NamedPipeServerStream pipe)
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    _waiting = pipe;
                    pipe.WaitForConnection();
                    var connected = pipe;
                    Task.Run(() => HandleCall(connected));
                }
                catch (Exception) when (_stop.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception)
                {
                    pipe.Dispose();
                }
                if (_stop.IsCancellationRequested) return;
                pipe = CreatePipe();
            }
        }

        private async Task HandleCall(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                string method;
                byte[] payload;
                try
                {
                    PipeProtocol.ReadRequest(pipe, out method, out payload);
                }
                catch (Exception)
                {
                    // The client went away before its request was complete.
                    return;
                }
                var context = new PipeCallContext(method, pipe, _stop.Token);
                Status status;
                try
                {
                    if (_binder.Handlers.TryGetValue(method, out var handler))
                    {
                        await handler(payload, context);
                        status = Status.DefaultSuccess;
                    }
                    else
                    {
                        status = new Status(StatusCode.Unimplemented, "Method " + method + " is not bound.");
                    }
                }
                catch (RpcException e)
                {
                    status = e.Status;
                }
                catch (Exception e)
                {
                    status = new Status(StatusCode.Unknown, "Exception was thrown by handler.", e);
                }
                try
                {
                    PipeProtocol.WriteStatus(pipe, status);
                }
                catch (Exception)
                {
                    // The client has gone; nothing is left to tell it.
                }
            }
        }

        private sealed class Binder : ServiceBinderBase
        {
            public readonly Dictionary<string, Func<byte[], PipeCallContext, Task>> Handlers =
                new Dictionary<string, Func<byte[], PipeCallContext, Task>>();

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                Handlers[method.FullName] = async (payload, context) =>
                {
                    var response = await handler(Serialization.Deserialize(method.RequestMarshaller, payload), context);
                    context.WriteMessage(Serialization.Serialize(method.ResponseMarshaller, response));
                };
            }

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse> handler)
            {
                Handlers[method.FullName] = (payload, context) =>
                    handler(Serialization.Deserialize(method.RequestMarshaller, payload), new ResponseWriter<TResponse>(context, method.ResponseMarshaller), context);
            }
        }

        private sealed class ResponseWriter<T> : IServerStreamWriter<T>
        {
            private readonly PipeCallContext _context;
            private readonly Marshaller<T> _marshaller;

            public ResponseWriter(PipeCallContext context, Marshaller<T> marshaller)
            {
                _context = context;
                _marshaller = marshaller;
            }

            public WriteOptions WriteOptions { get; set; }

            public Task WriteAsync(T message)
            {
                return Task.Run(() => _context.WriteMessage(Serialization.Serialize(_marshaller, message)));
            }
        }

        /// <summary>The call's context: cancelled when the client closes its end or the server stops.</summary>
        private sealed class PipeCallContext : ServerCallContext
        {
            private readonly string _method;
            private readonly Stream _pipe;
            private readonly CancellationTokenSource _cancel;
            private readonly object _writeLock = new object();

            public PipeCallContext(string method, Stream pipe, CancellationToken serverStop)
            {
                _method = method;
                _pipe = pipe;
                _cancel = CancellationTokenSource.CreateLinkedTokenSource(serverStop);
                // The client sends nothing after its request, so the end of its stream means it has gone.
                _pipe.ReadAsync(new byte[1], 0, 1).ContinueWith(read =>
                {
                    // Reading the fault marks it observed; either way the call is over.
                    var _ = read.Exception;
                    _cancel.Cancel();
                });
            }

            public void WriteMessage(byte[] payload)
            {
                try
                {
                    lock (_writeLock) PipeProtocol.WriteMessage(_pipe, payload);
                }
                catch (Exception)
                {
                    _cancel.Cancel();
                    throw;
                }
            }

            protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
            protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options) => throw new NotSupportedException();
            protected override string MethodCore => _method;
            protected override string HostCore => ".";
            protected override string PeerCore => "pipe";
            protected override DateTime DeadlineCore => DateTime.MaxValue;
            protected override Metadata RequestHeadersCore => new Metadata();
            protected override CancellationToken CancellationTokenCore => _cancel.Token;
            protected override Metadata ResponseTrailersCore { get; } = new Metadata();
            protected override Status StatusCore { get; set; }
            protected override WriteOptions WriteOptionsCore { get; set; }
            protected override AuthContext AuthContextCore => null;
        }
    }
}
