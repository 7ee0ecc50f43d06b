/*
 * Two gRPC stream writers build on a shared base that writes marshalled messages for a call
 * context. The client writer holds its first write and its completion until a supplied call-start
 * task finishes, and records that in a flag. After CompleteAsync closes the output writer, it
 * rejects further writes. The server writer instead calls a caller-supplied delegate before each
 * write to learn whether the call has already ended.
 */
namespace App.Wiring
{
    internal class ClientStreamWriter<T> : AsyncStreamWriter<T>, Grpc.Core.IClientStreamWriter<T>, Grpc.Core.IAsyncStreamWriter<T>
    {
        private readonly System.Threading.Tasks.Task callStartTask;
        /// <summary>
        /// Set once callStartTask has been awaited, so later writes and completion skip that await.
        /// </summary>
        private bool callStarted;
        private bool completed;
        public ClientStreamWriter(CallContext callContext, System.Threading.CancellationToken cancellationToken, Grpc.Core.Marshaller<T> marshaller, System.Threading.Tasks.Task callStartTask) : base(callContext, cancellationToken, marshaller)
        {
            this.callStartTask = callStartTask;
        }

        public override System.Threading.Tasks.Task WriteAsync(T message)
        {
            if (completed)
            {
                // Thrown directly from WriteAsync, not through a returned task.
                throw new System.InvalidOperationException(StringTable.ReadString(99835));
            }
            return WriteCoreAsync(message);
        }

        private async System.Threading.Tasks.Task WriteCoreAsync(T message)
        {
            if (!callStarted)
            {
                // If the start task faulted or was cancelled, awaiting it rethrows, and the
                // message is not written.
                await callStartTask.ConfigureAwait(false);
                callStarted = true;
            }
            await base.WriteAsync(message).ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task CompleteAsync()
        {
            if (!callStarted)
            {
                await callStartTask.ConfigureAwait(false);
                callStarted = true;
            }
            // Checked only after the start is awaited, so even with a cancelled token this first
            // waits for callStartTask.
            if (CancelToken.IsCancellationRequested)
            {
                throw new System.Threading.Tasks.TaskCanceledException();
            }
            Stream.GetOutput().GetWriter().Complete();
            // Set after Complete, so if Complete throws, later writes are still accepted here.
            completed = true;
        }
    }
    
    internal class ServerStreamWriter<T> : AsyncStreamWriter<T>, Grpc.Core.IServerStreamWriter<T>, Grpc.Core.IAsyncStreamWriter<T>
    {
        /// <summary>
        /// Called on every write, so the caller owns the completion state.
        /// </summary>
        private readonly System.Func<bool> isCompleted;

        public ServerStreamWriter(CallContext callContext, System.Threading.CancellationToken cancellationToken, Grpc.Core.Marshaller<T> marshaller, System.Func<bool> isCompleted) : base(callContext, cancellationToken, marshaller)
        {
            this.isCompleted = isCompleted;
        }

        public override System.Threading.Tasks.Task WriteAsync(T message)
        {
            if (isCompleted())
            {
                throw new System.InvalidOperationException(StringTable.ReadString(100825));
            }
            return base.WriteAsync(message);
        }
    }
}
