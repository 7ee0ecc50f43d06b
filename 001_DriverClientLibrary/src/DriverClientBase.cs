namespace DriverClientLibrary
{
    using log4net;
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using global::DriverClientLibrary.Utilities;

    /// <summary>
    /// Provides functions to communicate with the FltMgr file system minifilter driver.
    /// </summary>
    public abstract class DriverClientBase : IDisposable
    {
        /// <summary>
        /// The Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DriverClientBase));

        /// <summary>
        /// The number of threads to use for waiting to retrieve notifications from the driver.
        /// </summary>
        private static readonly Lazy<int> MaxThreadsDefault = new Lazy<int>(() =>
        {
            // A missing, non-numeric or non-positive value in DEFAULT_NOTIFICATIONS_PER_PORT falls
            // back to the processor count; parsing uses the invariant culture so the result does
            // not depend on the machine locale.
            if (!int.TryParse(Environment.GetEnvironmentVariable("DEFAULT_NOTIFICATIONS_PER_PORT"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedDefault) ||
                parsedDefault <= 0)
            {
                parsedDefault = Environment.ProcessorCount;
            }
            // Lazy evaluates this once per process, so changing the environment variable later has
            // no effect on clients created afterwards.
            return parsedDefault;
        });

        /// <summary>
        /// The name of the port to communicate.  For example: "\MyMiniFilter"
        /// </summary>
        private readonly string portName;

        /// <summary>
        /// The number of worker threads to use for the communications port.
        /// </summary>
        private readonly int noOfThreads;

        /// <summary>
        /// The maximum notification size
        /// </summary>
        private readonly int maxNotificationSize;

        /// <summary>
        /// The cts to cancel the task in-flight.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// The communications port driver handle
        /// </summary>
        private SafeFileHandle port;

        /// <summary>
        /// The IO completion port handle used to service notifications
        /// </summary>
        private SafeFileHandle completion;

        /// <summary>
        /// Keeps track of the running wait handles.
        /// </summary>
        private readonly List<WaitHandle> runningTasks = new List<WaitHandle>();

        /// <summary>
        /// Synchronizes access to the state object.
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// The state handle.
        /// </summary>
        private volatile ConnectionState state;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverClientBase" /> class.
        /// </summary>
        /// <param name="filterName">The name of the MiniFilter.</param>
        /// <param name="portName">Name of the port.</param>
        protected DriverClientBase(string filterName, string portName)
            : this(filterName, portName, MaxThreadsDefault.Value, 64 * 1024)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverClientBase" /> class.
        /// </summary>
        /// <param name="filterName">The name of the MiniFilter.</param>
        /// <param name="portName">Name of the port.</param>
        /// <param name="threadCount">
        /// Notifications may be processed concurrently.  Use this to indicate the number of threads. 
        /// So that notification processing is not a bottleneck, you probably want to use a value that is greater than one.
        /// This will keep the other threads waiting for notifications in flight while processing, preventing the driver from
        /// moving to a fail-safe mode and letting messages through. 
        /// </param>
        /// <param name="maxNotificationSize">Communications buffer size.</param>
        /// <exception cref="ArgumentNullException">portName</exception>
        /// <exception cref="ArgumentOutOfRangeException">maxNotificationSize, threadCount and maxNotificationSize</exception>
        protected DriverClientBase(string filterName, string portName, int threadCount, int maxNotificationSize)
        {
            // Both null and an empty string are rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException(nameof(portName));
            }

            // Zero passes this check, which starts no watcher threads and passes zero as the
            // concurrency limit to CreateIoCompletionPort.
            if (threadCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(threadCount), threadCount, "The number of threads to use must be greater than 0.");
            }

            if (maxNotificationSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxNotificationSize), maxNotificationSize, "The size of a notification must be greater than 0.");
            }

            this.portName = portName;
            this.noOfThreads = threadCount;
            this.maxNotificationSize = maxNotificationSize;
            // The state must be Created before Connect runs, because Connect throws only when the
            // state is already Connected.
            this.state = ConnectionState.Created;

            // Connect never throws to the caller; on failure the object is still constructed, with
            // its state set to Faulted.
            this.Connect();
        }

        /// <summary>
        /// Handles a notification received from the driver.
        /// </summary>
        /// <param name="driverNotification">The driver notification.</param>
        /// <returns>The reply for the driver.</returns>
        protected abstract object NotificationsHandler(IDriverNotification driverNotification);

        /// <summary>
        /// Finalizes an instance of the <see cref="DriverClientBase" /> class.
        /// </summary>
        ~DriverClientBase()
        {
            // The finalizer passes false, so the cancellation source is not disposed here, but an
            // open connection is still disconnected.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        protected ConnectionState State
        {
            get
            {
                // The lock makes a read wait until any Connect, Disconnect or command in progress
                // under the same lock has finished.
                lock (this.stateLock)
                {
                    return this.state;
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Connects to the driver.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Already connected to {portName}.
        /// </exception>
        public void Connect()
        {
            lock (this.stateLock)
            {
                // Only Connected blocks a reconnect; Faulted, Closed and Created states may call
                // Connect again.
                if (this.state == ConnectionState.Connected)
                {
                    throw new InvalidOperationException("Already connected to " + this.portName + ".");
                }

                try
                {
                    this.state = ConnectionState.Connecting;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Attempting to connect to " + this.portName);
                    }

                    // A nonzero HRESULT or an invalid handle both count as failure, and the
                    // HRESULT becomes the inner exception.
                    uint hr = NativeMethods.FilterConnectCommunicationPort(
                        this.portName,
                        0,
                        IntPtr.Zero,
                        0,
                        IntPtr.Zero,
                        out this.port);
                    if (hr != 0 || this.port == null || this.port.IsInvalid)
                    {
                        var errorMessage = string.Format("Failed to connect to port: {0}. FilterConnectCommunicationPort call returned {1}.", this.portName, hr);
                        var innerEx = Marshal.GetExceptionForHR((int)hr);
                        Logger.Warn(errorMessage, innerEx);

                        throw new InvalidOperationException(errorMessage, innerEx);
                    }

                    // The completion port is bound to the driver port, and the thread count sets
                    // how many threads may run completions at once.
                    this.completion = NativeMethods.CreateIoCompletionPort(this.port, IntPtr.Zero, IntPtr.Zero, (uint)this.noOfThreads);
                    if (this.completion == null || this.completion.IsInvalid)
                    {
                        var errorMessage = $"CreateIoCompletionPort call returned an invalid port.  LastWin32Error: {Marshal.GetHRForLastWin32Error()}";
                        Logger.Warn(errorMessage);

                        throw new InvalidOperationException(errorMessage);
                    }

                    // The watchers start before the state becomes Connected, so each one is
                    // running before commands are accepted.
                    this.StartNotificationWatcher();
                    this.state = ConnectionState.Connected;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Connected to " + this.portName);
                    }
                }
                catch (Exception ex)
                {
                    // All failures, including the ones thrown above, end here; the exception is
                    // logged and not rethrown, and the state becomes Faulted.
                    Logger.Warn("Unable to connect to drivers. Memory scanning is disabled.", ex);
                    this.state = ConnectionState.Faulted;
                }
            }
        }

        /// <summary>
        /// Disconnects from the driver.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Not connected to {portName}.
        /// </exception>
        public void Disconnect()
        {
            lock (this.stateLock)
            {
                // Disconnect throws unless the state is Connected, so callers in a fault path must
                // check the state first.
                if (this.state != ConnectionState.Connected)
                {
                    throw new InvalidOperationException("Not connected.");
                }

                try
                {
                    this.state = ConnectionState.Closing;
                    // Watchers are stopped before the handles are closed so that no thread is
                    // still waiting on the completion port when it is released.
                    this.StopNotificationWatcher();

                    if (this.completion != null)
                    {
                        if (!this.completion.IsInvalid)
                        {
                            this.completion.Dispose();
                            this.completion = null;
                        }
                    }

                    if (this.port != null && !this.port.IsInvalid)
                    {
                        this.port.Dispose();
                        this.port = null;
                    }

                    this.state = ConnectionState.Closed;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Disconnected from " + this.portName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("Unable to disconnect from drivers. Memory scanning is disabled.", ex);
                    // A failure part way through can leave the port or completion handle open
                    // while the state reads Faulted.
                    this.state = ConnectionState.Faulted;
                }
            }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void ExecuteCommand(IDriverCommand command)
        {
            this.ExecuteCommand(command, null);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="command">The command.</param>
        public TResponse ExecuteCommand<TResponse>(IDriverCommand command)
            where TResponse : struct
        {
            // The unboxing cast relies on the non-generic overload returning a boxed TResponse
            // whenever a response type is given.
            return (TResponse)this.ExecuteCommand(command, typeof(TResponse));
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            lock (this.stateLock)
            {
                // Disconnect re-enters the lock, which Monitor allows on the same thread.
                if (this.state == ConnectionState.Connected)
                {
                    this.Disconnect();
                }

                if (disposing && this.cts != null)
                {
                    this.cts.Dispose();
                    this.cts = null;
                }
            }
        }

        /// <summary>
        /// Sends a message to the driver.
        /// </summary>
        /// <param name="command">The command containing the message to be sent.</param>
        /// <param name="responseType">Type of the response.</param>
        /// <returns>The response from the driver.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// Unable to allocate send buffer.
        /// or
        /// Unable to allocate send buffer.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">command</exception>
        /// <exception cref="ArgumentException">A non-primitive structure is required for responses.;response</exception>
        private object ExecuteCommand(IDriverCommand command, Type responseType)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (responseType != null)
            {
                // Only non-primitive value types are allowed because the reply is read back with
                // Marshal.PtrToStructure.
                if (!responseType.IsValueType || responseType.IsPrimitive)
                {
                    throw new ArgumentException("A non-primitive structure is required for responses.", nameof(responseType));
                }
            }

            lock (this.stateLock)
            {
                if (this.state != ConnectionState.Connected)
                {
                    throw new InvalidOperationException("Not connected.");
                }

                // We need to pass in the data together, so we must allocate
                // a big enough buffer before performing the marshaling.
                var requestPtr = IntPtr.Zero;
                var responsePtr = IntPtr.Zero;

                try
                {
                    // The header size is the marshaled size of command.Type plus four bytes for an
                    // int. For example, an int Type gives 8 bytes, so 100 data bytes make a
                    // 108-byte request.
                    var typeSize = Marshal.SizeOf(command.Type) + Marshal.SizeOf(typeof(int));
                    var dataSize = command.Data != null ? command.Data.Length : 0;
                    var totalSize = typeSize + dataSize;

                    try
                    {
                        requestPtr = Marshal.AllocHGlobal(totalSize);
                    }
                    catch (OutOfMemoryException ex)
                    {
                        var errorMessage = "Unable to allocate send buffer.";
                        Logger.Warn(errorMessage, ex);

                        throw new InvalidOperationException(errorMessage, ex);
                    }

                    // Copy data into the buffer. We do this now so that we don't have to marshal again.
                    MarshalingHelper.MarshalObjectsToPointer(requestPtr, totalSize, command.Type, dataSize, command.Data);

                    // Send to the driver.
                    // The return buffer should typically be the same as the send buffer.
                    // But, we want to support situations where the send buffer has dynamically
                    // allocated memory pointed to by members of the struct.  For example,
                    // we don't want to restrict the response buffer from being a string.
                    var sendSize = totalSize;
                    var responseSize = 0;
                    // Without a response type the reply buffer stays zero-length and at
                    // IntPtr.Zero.
                    if (responseType != null)
                    {
                        responseSize = Marshal.SizeOf(responseType);
                        try
                        {
                            responsePtr = Marshal.AllocHGlobal(responseSize);
                        }
                        catch (OutOfMemoryException ex)
                        {
                            var errorMessage = "Unable to allocate send buffer.";
                            Logger.Warn(errorMessage, ex);

                            throw new InvalidOperationException(errorMessage, ex);
                        }
                    }

                    uint bytesReceived;
                    var hr = NativeMethods.FilterSendMessage(this.port, requestPtr, (uint)sendSize, responsePtr, (uint)responseSize, out bytesReceived);
                    if (hr != 0)
                    {
                        var errorMessage = string.Format("Failed to send message. Driver returned error: {0}", hr);
                        var innerEx = Marshal.GetExceptionForHR((int)hr);
                        Logger.Warn(errorMessage, innerEx);

                        throw new InvalidOperationException(errorMessage, innerEx);
                    }

                    if (responseType == null)
                    {
                        return null;
                    }

                    return Marshal.PtrToStructure(responsePtr, responseType);
                }
                catch (Exception ex)
                {
                    // Any failure, including a driver error, tears the connection down and leaves
                    // it Faulted before rethrowing, so later commands throw "Not connected." until
                    // Connect is called again.
                    this.Disconnect();
                    this.state = ConnectionState.Faulted;

                    var msg = $"Failed to send driver command: {command}";
                    Logger.Warn(msg, ex);

                    throw;
                }
                finally
                {
                    // Both buffers are freed on every path, including after the Disconnect in the
                    // catch block.
                    if (requestPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(requestPtr);
                    }

                    if (responsePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(responsePtr);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the notification watcher threads.
        /// </summary>
        private void StartNotificationWatcher()
        {
            // Create the cancellation token to use when we need to stop.
            this.cts = new CancellationTokenSource();

            // Each iteration blocks until its task has begun running, so all threads have started
            // before this method returns.
            for (int i = 0; i < this.noOfThreads; i++)
            {
                // Wait for the notification task to start.
                using (ManualResetEvent taskStarted = new ManualResetEvent(false))
                {
                    // This event is set when the task ends, whether it faulted or not;
                    // StopNotificationWatcher waits on all of these events.
                    var taskStopped = new ManualResetEvent(false);
                    this.runningTasks.Add(taskStopped);

                    // Create the monitor.
                    var monitor = new NotificationsMonitor(
                        this.cts.Token,
                        this.maxNotificationSize,
                        this.NotificationsHandler,
                        this.port.DangerousGetHandle(),
                        this.completion.DangerousGetHandle());

                    // Create the task.
                    Task.Factory.StartNew(() =>
                    {
                        // Inform the calling thread that this task has started.
                        taskStarted.Set();

                        // Wait for notifications.
                        monitor.DoWork();

                    }, this.cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current)
                        .ContinueWith((result) =>
                        {
                            // Exceptions from DoWork are logged here, because nothing else
                            // observes the task.
                            if (result.IsFaulted)
                            {
                                Logger.Warn("Unhanded exception in notification Task.", result.Exception);
                            }

                            // Inform the calling thread that this task has stopped.
                            taskStopped.Set();

                            // The unlocked read skips taking the lock when the client is already
                            // Closed or Faulted; the state is checked again under the lock.
                            ConnectionState previousState = this.state;

                            // If the task faulted, we need to cleanup.
                            if (result.IsFaulted &&
                                previousState != ConnectionState.Closed &&
                                previousState != ConnectionState.Faulted)
                            {
                                // This can run while Disconnect holds the lock and waits on the
                                // stopped events, but taskStopped has already been set above, so that wait is
                                // not blocked by this continuation.
                                lock (this.stateLock)
                                {
                                    if (this.state != ConnectionState.Closed &&
                                        this.state != ConnectionState.Faulted)
                                    {
                                        this.Disconnect();
                                        this.state = ConnectionState.Faulted;
                                    }
                                }
                            }
                        });

                    // The event is disposed as soon as the using block ends, so this wait must
                    // finish before the task's Set call can race with disposal.
                    taskStarted.WaitOne();
                }
            }
        }

        /// <summary>
        /// Stops the notification watcher threads.
        /// </summary>
        private void StopNotificationWatcher()
        {
            // Cancel the task.
            this.cts.Cancel();

            // Wait for the notification task to stop.
            if (this.runningTasks.Any())
            {
                // WaitAll accepts at most 64 handles, so this limits the thread count that can be
                // used.
                WaitHandle.WaitAll(this.runningTasks.ToArray());
                this.runningTasks.ForEach(handle => handle.Close());
                this.runningTasks.Clear();
            }

            // Cleanup.
            this.cts.Dispose();
            // The field is nulled so that Dispose does not dispose the same source a second time.
            this.cts = null;
        }
    }
}
