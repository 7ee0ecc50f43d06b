using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using SyvoNor.Utils;

namespace SyvoNor.DataStructure
{
    /// <summary>
    /// Runs tasks one at a time, in the order given, on its own background thread. A failing task
    /// is logged and the next one runs.
    /// </summary>
    public class FIFOExecutor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FIFOExecutor));

        private readonly Queue<IRunnable> tasks = new Queue<IRunnable>();
        private readonly Thread worker;

        public FIFOExecutor() : this("FIFOExecutor")
        {
        }

        public FIFOExecutor(string name)
        {
            worker = new Thread(Loop) { IsBackground = true, Name = name };
            worker.Start();
        }

        public int ManagedThreadId => worker.ManagedThreadId;

        public void Execute(IRunnable task)
        {
            Preconditions.CheckNotNull(task);
            lock (tasks)
            {
                tasks.Enqueue(task);
                Monitor.Pulse(tasks);
            }
        }

        private void Loop()
        {
            while (true)
            {
                IRunnable task;
                lock (tasks)
                {
                    while (tasks.Count == 0)
                    {
                        Monitor.Wait(tasks);
                    }
                    task = tasks.Dequeue();
                }
                try
                {
                    task.Run();
                }
                catch (Exception e)
                {
                    Log.Error("Task " + task + " failed", e);
                }
            }
        }
    }
}
