using System;

namespace SyvoNor.Interop
{
    /// <summary>
    /// Holds a value (typically a COM object) and runs its release action when disposed, so the
    /// value can sit in a using block.
    /// </summary>
    public sealed class DisposeRequired<T> : IDisposable
    {
        private Action release;

        public DisposeRequired(T value, Action release)
        {
            Value = value;
            this.release = release;
        }

        public T Value { get; }

        public void Dispose()
        {
            Action action = release;
            release = null;
            action?.Invoke();
        }
    }
}
