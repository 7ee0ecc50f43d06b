/*
 * Runs a work item through the registered interceptors in the order they were added, feeding each
 * one the previous one's output. When an interceptor returns a null command, the chain stops and
 * calls every discard handler with the item as it was before that interceptor, along with the
 * returned context. It then returns null. A single lock guards both lists and the whole run, so
 * adding an interceptor or handler waits until any processing in progress finishes.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using log4net;
using SolsaTec.Interceptor;

namespace Downstream
{
    class InterceptorChain<T> where T : class
    {
        private static ILog log = LogManager.GetLogger(typeof(InterceptorChain<T>));

        private readonly object locker = new object();
        private readonly List<CommandInterceptor<T>> interceptors = new List<CommandInterceptor<T>>();
        private readonly List<Action<T, DiscardContext>> discardErrorCollectors = new List<Action<T, DiscardContext>>();

        [CanBeNull]
        public T Process(T workingItem)
        {
            lock (locker)
            {
                foreach (var interceptor in interceptors)
                {
                    // Keep the input to this interceptor so discard handlers receive the item that
                    // was dropped, not the null result.
                    var origin = workingItem;
                    var (command, ctx) = interceptor.Process(workingItem);
                    if (command == null)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug($@"{origin} 被 {interceptor.GetType().Name} 丢弃");
                        }

                        foreach (var discardErrorCollector in discardErrorCollectors)
                        {
                            discardErrorCollector(origin, ctx);
                        }

                        // Interceptors after the one that discarded the item never see it.
                        return default;
                    }

                    workingItem = command;
                }

                // With no interceptors registered, the input comes back unchanged.
                return workingItem;
            }
        }

        public void AddInterceptor(CommandInterceptor<T> interceptor)
        {
            lock (locker)
            {
                interceptors.Add(interceptor);
            }
        }

        public void AddDiscardHandler(Action<T, DiscardContext> collector)
        {
            lock (locker)
            {
                discardErrorCollectors.Add(collector);
            }
        }
    }
}
