// Stand-in for Windows.Foundation (Windows Runtime) and the awaiting of its asynchronous operations:
// the operations run as .NET tasks.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }

        TResult GetResults();
    }

    /// <summary>An operation carried by a task.</summary>
    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal TaskAsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }

        public AsyncStatus Status => Task.IsCanceled ? AsyncStatus.Canceled
            : Task.IsFaulted ? AsyncStatus.Error
            : Task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;

        public TResult GetResults() => Task.GetAwaiter().GetResult();
    }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            if (source is TaskAsyncOperation<TResult> operation)
            {
                return operation.Task;
            }

            return Task.Run(() => source.GetResults());
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
