using System;
using System.Threading.Tasks;

namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// Waits for an application object that may not be reachable yet (the application is still
    /// starting): asks the getter every interval, at most count times.
    /// </summary>
    public sealed class EnsureInstance<T> where T : class
    {
        private readonly Func<T> _getter;
        private readonly TimeSpan _interval;
        private readonly int _count;

        public EnsureInstance(Func<T> getter, TimeSpan interval, int count)
        {
            _getter = getter;
            _interval = interval;
            _count = count;
        }

        /// <summary>Hands the object to action once it is there, or null when every try failed.</summary>
        public async Task Using(Action<T> action)
        {
            T instance = null;
            for (var i = 0; i < _count && instance == null; i++)
            {
                if (i > 0) await Task.Delay(_interval).ConfigureAwait(false);
                try
                {
                    instance = _getter();
                }
                catch (Exception)
                {
                    // Not reachable yet; the next round tries again.
                }
            }
            action(instance);
        }
    }
}
