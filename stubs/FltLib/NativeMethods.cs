// Stand-in for the filter manager's user-mode library (fltlib.dll) and the kernel32 completion-port
// calls the driver client makes. The minifilter driver and FltMgr are not here: a port is an
// in-process object that a "driver side" (FilterPortStandIn) opens, answers commands on and queues
// notifications to. Compiled into DriverClientLibrary.
namespace DriverClientLibrary
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Microsoft.Win32.SafeHandles;

    internal static class NativeMethods
    {
        internal const uint HResultFileNotFound = 0x80070002;
        internal const uint HResultInvalidHandle = 0x80070006;
        internal const uint HResultIoPending = 0x800703E5;
        internal const uint HResultInsufficientBuffer = 0x8007007A;
        internal const uint HResultNotFound = 0x80070490;

        private static readonly ConcurrentDictionary<IntPtr, object> Handles = new ConcurrentDictionary<IntPtr, object>();
        private static long nextHandle = 0x4F460000;

        internal static IntPtr AddHandle(object target)
        {
            var handle = new IntPtr(Interlocked.Increment(ref nextHandle));
            Handles[handle] = target;
            return handle;
        }

        private static T Get<T>(IntPtr handle) where T : class
        {
            return Handles.TryGetValue(handle, out var target) ? target as T : null;
        }

        public static uint FilterConnectCommunicationPort(string portName, uint options, IntPtr context, uint sizeOfContext, IntPtr securityAttributes, out SafeFileHandle port)
        {
            var serverPort = FilterPortStandIn.Find(portName);
            if (serverPort == null)
            {
                port = new SafeFileHandle(new IntPtr(-1), false);
                return HResultFileNotFound;
            }

            port = new SafeFileHandle(AddHandle(serverPort.Accept()), false);
            return 0;
        }

        public static SafeFileHandle CreateIoCompletionPort(SafeFileHandle fileHandle, IntPtr existingCompletionPort, IntPtr completionKey, uint numberOfConcurrentThreads)
        {
            var connection = Get<PortConnection>(fileHandle.DangerousGetHandle());
            if (connection == null)
            {
                return new SafeFileHandle(IntPtr.Zero, false);
            }

            return new SafeFileHandle(AddHandle(connection.Completions), false);
        }

        public static uint FilterSendMessage(SafeFileHandle port, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned)
        {
            bytesReturned = 0;
            var connection = Get<PortConnection>(port.DangerousGetHandle());
            if (connection == null)
            {
                return HResultInvalidHandle;
            }

            var request = new byte[inBufferSize];
            Marshal.Copy(inBuffer, request, 0, request.Length);
            var reply = connection.Server.Command(request);
            if (reply == null)
            {
                return 0;
            }

            if (reply.Length > outBufferSize)
            {
                return HResultInsufficientBuffer;
            }

            Marshal.Copy(reply, 0, outBuffer, reply.Length);
            bytesReturned = (uint)reply.Length;
            return 0;
        }

        public static uint FilterGetMessage(IntPtr port, IntPtr messageBuffer, uint messageBufferSize, IntPtr overlapped)
        {
            var connection = Get<PortConnection>(port);
            if (connection == null)
            {
                return HResultInvalidHandle;
            }

            connection.AddGet(new PendingGet { Buffer = messageBuffer, Size = messageBufferSize, Overlapped = overlapped });
            return HResultIoPending;
        }

        public static uint FilterReplyMessage(IntPtr port, IntPtr replyBuffer, uint replyBufferSize)
        {
            var connection = Get<PortConnection>(port);
            if (connection == null)
            {
                return HResultInvalidHandle;
            }

            var messageId = Marshal.ReadInt64(replyBuffer, 8);
            var reply = new byte[replyBufferSize - 16];
            Marshal.Copy(replyBuffer + 16, reply, 0, reply.Length);
            return connection.Server.Reply(messageId, reply) ? 0 : HResultNotFound;
        }

        public static bool CancelIoEx(IntPtr handle, IntPtr overlapped)
        {
            var connection = Get<PortConnection>(handle);
            return connection != null && connection.Cancel(overlapped);
        }

        public static bool GetQueuedCompletionStatus(IntPtr completionPort, out uint bytesTransferred, out UIntPtr completionKey, out IntPtr overlapped, uint milliseconds)
        {
            bytesTransferred = 0;
            completionKey = UIntPtr.Zero;
            overlapped = IntPtr.Zero;
            var queue = Get<BlockingCollection<Completion>>(completionPort);
            if (queue == null || !queue.TryTake(out var completion, (int)milliseconds))
            {
                return false;
            }

            bytesTransferred = completion.Bytes;
            completionKey = completion.Key;
            overlapped = completion.Overlapped;
            return completion.Succeeded;
        }

        public static bool PostQueuedCompletionStatus(IntPtr completionPort, uint bytesTransferred, UIntPtr completionKey, IntPtr overlapped)
        {
            var queue = Get<BlockingCollection<Completion>>(completionPort);
            if (queue == null)
            {
                return false;
            }

            queue.Add(new Completion { Bytes = bytesTransferred, Key = completionKey, Overlapped = overlapped, Succeeded = true });
            return true;
        }

        internal struct Completion
        {
            public uint Bytes;
            public UIntPtr Key;
            public IntPtr Overlapped;
            public bool Succeeded;
        }

        internal class PendingGet
        {
            public IntPtr Buffer;
            public uint Size;
            public IntPtr Overlapped;
        }

        /// <summary>
        /// One client connection to a port: its pending gets, its completion queue and the messages
        /// the driver side queued while no get was pending.
        /// </summary>
        internal class PortConnection
        {
            private readonly object sync = new object();
            private readonly Queue<PendingGet> gets = new Queue<PendingGet>();
            private readonly Queue<byte[]> messages = new Queue<byte[]>();

            public PortConnection(FilterPortStandIn server)
            {
                this.Server = server;
            }

            public FilterPortStandIn Server { get; }

            public BlockingCollection<Completion> Completions { get; } = new BlockingCollection<Completion>();

            public void AddGet(PendingGet get)
            {
                lock (this.sync)
                {
                    if (this.messages.Count > 0)
                    {
                        this.Deliver(get, this.messages.Dequeue());
                        return;
                    }

                    this.gets.Enqueue(get);
                }
            }

            /// <summary>Hands a message (FILTER_MESSAGE_HEADER + body) to a pending get, or queues it.</summary>
            public void Post(byte[] message)
            {
                lock (this.sync)
                {
                    if (this.gets.Count > 0)
                    {
                        this.Deliver(this.gets.Dequeue(), message);
                        return;
                    }

                    this.messages.Enqueue(message);
                }
            }

            public bool Cancel(IntPtr overlapped)
            {
                lock (this.sync)
                {
                    var kept = new List<PendingGet>();
                    var found = false;
                    while (this.gets.Count > 0)
                    {
                        var get = this.gets.Dequeue();
                        if (overlapped == IntPtr.Zero || get.Overlapped == overlapped)
                        {
                            found = true;
                            this.Completions.Add(new Completion { Overlapped = get.Overlapped, Succeeded = false });
                        }
                        else
                        {
                            kept.Add(get);
                        }
                    }

                    kept.ForEach(this.gets.Enqueue);
                    return found;
                }
            }

            private void Deliver(PendingGet get, byte[] message)
            {
                if (message.Length > get.Size)
                {
                    this.Completions.Add(new Completion { Overlapped = get.Overlapped, Succeeded = false });
                    return;
                }

                Marshal.Copy(message, 0, get.Buffer, message.Length);
                this.Completions.Add(new Completion { Bytes = (uint)message.Length, Overlapped = get.Overlapped, Succeeded = true });
            }
        }
    }
}
