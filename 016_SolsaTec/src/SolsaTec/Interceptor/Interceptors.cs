/*
 * Ordered chain of interceptors: Process feeds an item through the filters in the order they were
 * added, passing each filter's result to the next. A null result from any filter stops the chain
 * and returns null, so later filters never see the item. Adding and processing take the same lock,
 * so no filter is added while a chain runs.
 */
using System.Collections.Generic;
using SolsaTec.Context;
using SolsaTec.Helpers;
using log4net;

namespace SolsaTec.Interceptor
{
    class Interceptors<T> where T: class
    {
        private readonly List<IInterceptor<T>> interceptors = new List<IInterceptor<T>>();
        private static ILog log = LogManager.GetLogger(typeof(Interceptors<T>));
        public T Process(T item)
        {
            lock (this) {
                foreach (var filter in interceptors)
                {
                    var result = filter.Process(item);
                    if (result == null)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(string.Format("Droped item {0} by intercepter '{1}'", item, filter.GetType().Name));
                        }
                        return default(T);
                    }
                    item = result;
                }
                return item;
            }
        }

        public void AddInterceptor(IInterceptor<T> filter)
        {
            lock (this) {
                interceptors.Add(filter);
            }
        }
    }
}
