using System.Collections.Generic;
using System.Threading;

namespace SyvoNor.DataStructure
{
    /// <summary>
    /// A bounded FIFO queue shared by producer and consumer threads: Enqueue waits while the
    /// queue is full, Dequeue waits while it is empty.
    /// </summary>
    public class BlockingQueue
    {
        private readonly Queue<object> items = new Queue<object>();
        private readonly int capacity;

        public BlockingQueue(int capacity)
        {
            Utils.Preconditions.CheckArgument(capacity > 0, "capacity must be positive");
            this.capacity = capacity;
        }

        public void Enqueue(object item)
        {
            lock (items)
            {
                while (items.Count >= capacity)
                {
                    Monitor.Wait(items);
                }
                items.Enqueue(item);
                Monitor.PulseAll(items);
            }
        }

        public object Dequeue()
        {
            lock (items)
            {
                while (items.Count == 0)
                {
                    Monitor.Wait(items);
                }
                object item = items.Dequeue();
                Monitor.PulseAll(items);
                return item;
            }
        }
    }
}
