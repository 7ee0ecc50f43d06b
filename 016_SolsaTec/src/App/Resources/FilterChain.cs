/*
 * Runs an item through an ordered list of processors, feeding each one's output into the next. A
 * null result means the item was dropped: the pass stops there and returns null.
 */
using System;
using System.Collections.Generic;
using log4net;
using SolsaTec.Commands;

namespace App.Resources
{
    internal class FilterChain<T> where T: class
    {
        private readonly Object chainLock = new Object();
        private readonly List<ICommandProcessor<T>> chain = new List<ICommandProcessor<T> >();
        private static log4net.ILog logger = log4net.LogManager.GetLogger(typeof(FilterChain<T>));


        public T Process(T item)
        {
            // The lock covers the whole pass, so AddFilter cannot change the list mid-iteration,
            // and items go through the chain one at a time.
            lock (chainLock)
            {
                foreach (ICommandProcessor<T> f in chain)
                {
                    // Holds the input so the debug log can show what the rejecting processor
                    // received.
                    T currentItem = item;
                    item = f.Process(item);
                    if (item == null)
                    {

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(
                                String.Format("路径被过滤器抛弃 {0} 过滤器名称: {1} ",
                                currentItem,
                                f.GetType().Name));
                        }
                        return null;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// New filters are appended at the end, so they run in the order they were added.
        /// </summary>
        public void AddFilter(ICommandProcessor<T> newFilter)
        {
            lock (chainLock)
            {
                chain.Add(newFilter);
            }
        }
    }
}
