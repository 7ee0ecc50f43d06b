// Stand-in for the minifilter driver's end of a filter communication port (FltCreateCommunicationPort).
// Opened in-process by whoever plays the driver (a test, a demo); the client connects to it through
// the fltlib stand-in in NativeMethods.cs. Commands go to a handler; notifications go to the
// connected client and their replies come back as tasks.
namespace DriverClientLibrary
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed class FilterPortStandIn
    {
        private static readonly ConcurrentDictionary<string, FilterPortStandIn> Ports = new ConcurrentDictionary<string, FilterPortStandIn>(StringComparer.OrdinalIgnoreCase);

        private readonly Func<byte[], byte[]> commandHandler;
        private readonly ConcurrentDictionary<long, TaskCompletionSource<byte[]>> waiting = new ConcurrentDictionary<long, TaskCompletionSource<byte[]>>();
        private long nextMessageId;
        private volatile NativeMethods.PortConnection connection;

        private FilterPortStandIn(string name, Func<byte[], byte[]> commandHandler)
        {
            this.Name = name;
            this.commandHandler = commandHandler;
        }

        public string Name { get; }

        /// <summary>
        /// Opens a port. <paramref name="commandHandler"/> gets each command's bytes as the client sent
        /// them and returns the reply bytes (or null).
        /// </summary>
        public static FilterPortStandIn Open(string name, Func<byte[], byte[]> commandHandler)
        {
            var port = new FilterPortStandIn(name, commandHandler);
            Ports[name] = port;
            return port;
        }

        internal static FilterPortStandIn Find(string name)
        {
            return Ports.TryGetValue(name, out var port) ? port : null;
        }

        public void Close()
        {
            Ports.TryRemove(this.Name, out _);
        }

        /// <summary>
        /// Sends a notification {int Type, int DataLength, data} to the connected client. With
        /// <paramref name="replyLength"/> &gt; 0 the task ends with the client's reply bytes.
        /// </summary>
        public Task<byte[]> Notify(int type, byte[] data, int replyLength)
        {
            var current = this.connection ?? throw new InvalidOperationException("No client is connected to " + this.Name + ".");
            var id = Interlocked.Increment(ref this.nextMessageId);
            var tcs = new TaskCompletionSource<byte[]>();
            if (replyLength > 0)
            {
                this.waiting[id] = tcs;
            }
            else
            {
                tcs.SetResult(null);
            }

            data = data ?? new byte[0];
            var message = new byte[16 + 8 + data.Length];
            BitConverter.GetBytes(replyLength).CopyTo(message, 0);
            BitConverter.GetBytes(id).CopyTo(message, 8);
            BitConverter.GetBytes(type).CopyTo(message, 16);
            BitConverter.GetBytes(data.Length).CopyTo(message, 20);
            data.CopyTo(message, 24);
            current.Post(message);
            return tcs.Task;
        }

        internal NativeMethods.PortConnection Accept()
        {
            this.connection = new NativeMethods.PortConnection(this);
            return this.connection;
        }

        internal byte[] Command(byte[] request)
        {
            return this.commandHandler(request);
        }

        internal bool Reply(long messageId, byte[] reply)
        {
            if (!this.waiting.TryRemove(messageId, out var tcs))
            {
                return false;
            }

            tcs.SetResult(reply);
            return true;
        }
    }
}
