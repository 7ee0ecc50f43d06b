namespace DriverClientLibrary
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using log4net;

    /// <summary>
    /// One watcher of the driver's communication port: keeps one FilterGetMessage pending, waits on
    /// the completion port, hands each message to the handler and replies to the driver.
    /// </summary>
    internal class NotificationsMonitor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NotificationsMonitor));

        /// <summary>HRESULT_FROM_WIN32(ERROR_IO_PENDING).</summary>
        private const uint HResultIoPending = 0x800703E5;

        /// <summary>FILTER_MESSAGE_HEADER and FILTER_REPLY_HEADER: a 4-byte field, padding, the 8-byte message id.</summary>
        private const int HeaderSize = 16;

        /// <summary>The notification's own header: int Type, int DataLength.</summary>
        private const int NotificationHeaderSize = 8;

        private const uint PollMilliseconds = 250;

        private static readonly int OverlappedSize = Marshal.SizeOf(typeof(NativeOverlapped));

        private readonly CancellationToken token;
        private readonly int maxNotificationSize;
        private readonly Func<IDriverNotification, object> handler;
        private readonly IntPtr port;
        private readonly IntPtr completion;

        public NotificationsMonitor(CancellationToken token, int maxNotificationSize, Func<IDriverNotification, object> handler, IntPtr port, IntPtr completion)
        {
            this.token = token;
            this.maxNotificationSize = maxNotificationSize;
            this.handler = handler;
            this.port = port;
            this.completion = completion;
        }

        /// <summary>
        /// Waits for notifications until the token is cancelled. The buffer holds the OVERLAPPED
        /// first and the message after it, so a dequeued OVERLAPPED pointer is the buffer itself.
        /// </summary>
        public void DoWork()
        {
            var messageSize = HeaderSize + NotificationHeaderSize + this.maxNotificationSize;
            var buffer = Marshal.AllocHGlobal(OverlappedSize + messageSize);
            var pending = false;
            try
            {
                while (!this.token.IsCancellationRequested)
                {
                    ClearOverlapped(buffer);
                    var hr = NativeMethods.FilterGetMessage(this.port, buffer + OverlappedSize, (uint)messageSize, buffer);
                    if (hr != HResultIoPending && hr != 0)
                    {
                        throw new InvalidOperationException(string.Format("FilterGetMessage returned {0}.", hr), Marshal.GetExceptionForHR((int)hr));
                    }

                    pending = true;
                    if (!this.WaitOwnCompletion(buffer, out var bytes, out var succeeded))
                    {
                        break;
                    }

                    pending = false;
                    if (!succeeded)
                    {
                        throw new InvalidOperationException("Getting a message from the driver failed.");
                    }

                    this.HandleMessage(buffer + OverlappedSize, (int)bytes);
                }
            }
            finally
            {
                if (pending && NativeMethods.CancelIoEx(this.port, buffer))
                {
                    // The cancelled get still completes; the buffer is freed only after that.
                    this.WaitOwnCompletion(buffer, out _, out _, true);
                }

                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Dequeues completions until the one of <paramref name="buffer"/> arrives; completions of the
        /// other watchers are posted back for them. Returns false when cancelled first (or, when
        /// stopping, after a bounded wait).
        /// </summary>
        private bool WaitOwnCompletion(IntPtr buffer, out uint bytes, out bool succeeded, bool stopping = false)
        {
            var deadline = DateTime.UtcNow.AddSeconds(1);
            while (stopping ? DateTime.UtcNow < deadline : !this.token.IsCancellationRequested)
            {
                succeeded = NativeMethods.GetQueuedCompletionStatus(this.completion, out bytes, out var key, out var overlapped, PollMilliseconds);
                if (overlapped == IntPtr.Zero)
                {
                    // Nothing dequeued within the poll time.
                    continue;
                }

                if (overlapped == buffer)
                {
                    return true;
                }

                NativeMethods.PostQueuedCompletionStatus(this.completion, bytes, key, overlapped);
                Thread.Yield();
            }

            bytes = 0;
            succeeded = false;
            return false;
        }

        private void HandleMessage(IntPtr message, int length)
        {
            var replyLength = Marshal.ReadInt32(message);
            var messageId = Marshal.ReadInt64(message, 8);
            var notification = new DriverNotification
            {
                Type = Marshal.ReadInt32(message, HeaderSize),
                DataLength = Marshal.ReadInt32(message, HeaderSize + 4),
                Data = message + HeaderSize + NotificationHeaderSize
            };

            if (HeaderSize + NotificationHeaderSize + notification.DataLength > length)
            {
                throw new InvalidOperationException(string.Format("The driver sent {0} bytes for a notification of {1} data bytes.", length, notification.DataLength));
            }

            var reply = this.handler(notification);

            // The driver waits for a reply only when it gave a reply length.
            if (replyLength == 0)
            {
                return;
            }

            var replySize = reply != null ? Marshal.SizeOf(reply) : 0;
            var replyBuffer = Marshal.AllocHGlobal(HeaderSize + replySize);
            try
            {
                Marshal.WriteInt32(replyBuffer, 0);
                Marshal.WriteInt32(replyBuffer, 4, 0);
                Marshal.WriteInt64(replyBuffer, 8, messageId);
                if (reply != null)
                {
                    Marshal.StructureToPtr(reply, replyBuffer + HeaderSize, false);
                }

                var hr = NativeMethods.FilterReplyMessage(this.port, replyBuffer, (uint)(HeaderSize + replySize));
                if (hr != 0)
                {
                    Logger.Warn(string.Format("FilterReplyMessage returned {0} for notification {1}.", hr, notification.Type));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(replyBuffer);
            }
        }

        private static void ClearOverlapped(IntPtr buffer)
        {
            for (var i = 0; i < OverlappedSize; i += 4)
            {
                Marshal.WriteInt32(buffer, i, 0);
            }
        }
    }
}
