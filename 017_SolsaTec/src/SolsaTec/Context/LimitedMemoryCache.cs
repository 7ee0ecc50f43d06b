/*
 * Wraps a named System.Runtime.Caching.MemoryCache with a megabyte memory limit and an absolute
 * expiration fixed when each entry is added. Every public method takes one static lock that all
 * instances share, so calls on different caches also wait on each other. Entries are added only
 * under new keys. Reads cast stored objects to the requested type, and the bulk reads scan every
 * entry. Removals of added entries are logged at debug level through a callback set on each entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Caching;
using log4net;

namespace SolsaTec.Context
{
    public class LimitedMemoryCache
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LimitedMemoryCache));

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Default limit of 5 MB.
        /// </summary>
        private const long DEFAULT_LIMIT_BYTES = 5 * 1024 * 1024;

        /// <summary>
        /// Cap of 512000 KB, which is 500 MB; larger requested limits are cut down to this.
        /// </summary>
        private const long MAX_LIMIT_BYTES = 512000L * 1024;

        private static readonly TimeSpan DEFAULT_EXPIRATION = TimeSpan.FromMinutes(60);

        private readonly MemoryCache _memoryCache;

        private readonly TimeSpan _expiration;

        public LimitedMemoryCache(string name) : this(name, DEFAULT_LIMIT_BYTES, DEFAULT_EXPIRATION)
        {
        }

        public LimitedMemoryCache(string name, long limitBytes, TimeSpan expiration)
        {
            if (limitBytes > MAX_LIMIT_BYTES)
            {
                limitBytes = MAX_LIMIT_BYTES;
            }
            _expiration = expiration;
            // Turns bytes into whole megabytes, rounding down, with a floor of 1. For example, 5 *
            // 1024 * 1024 gives 5, and 500 KB gives 0, which is raised to 1.
            var physicalMemoryKb = Math.Max(1, limitBytes / 1024 / 1024);
            var cacheConfig = new NameValueCollection
            {
                {"CacheMemoryLimitMegabytes", string.Format("{0}", physicalMemoryKb)}
            };
            _memoryCache = new MemoryCache(name, cacheConfig);
        }


        public bool TryAdd(string key, object value, CacheItemPriority priority = CacheItemPriority.Default)
        {
            try
            {
                lock (SyncRoot)
                {
                    // Fails on an empty key, a null value or a key already present, so existing
                    // entries are never overwritten here.
                    if (string.IsNullOrEmpty(key) || value == null || _memoryCache.Contains(key))
                    {
                        return false;
                    }
                    // Expiration is absolute from the moment of adding, so reading an entry does
                    // not extend its life.
                    CacheItemPolicy policy = new CacheItemPolicy()
                    {
                        AbsoluteExpiration = DateTimeOffset.Now.Add(_expiration),
                        RemovedCallback = OnCacheRemoved,
                        Priority = priority
                    };
                    return _memoryCache.Add(key, value, policy);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, and the caller only sees false.
                Logger.Warn(string.Format("LimitedMemoryCache add error {0} for {1}", key, value), e);
                return false;
            }
        }

        public bool TryGet<T>(string key, out T value)
        {
            lock (SyncRoot)
            {
                value = default(T);
                if (_memoryCache.Contains(key))
                {
                    // The direct cast throws if the stored object is not a T, and this method does
                    // not catch it.
                    value = (T) _memoryCache.Get(key);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool TryGetAllValues<T>(
            out HashSet<T> values)
        {
            values = new HashSet<T>();
            try
            {
                lock (SyncRoot)
                {
                    foreach (var i in _memoryCache)
                    {
                        // Any entry that is not a T makes the cast throw. The catch then returns
                        // false while values keeps the items gathered so far. Equal values
                        // collapse into one set element.
                        var success = values.Add((T) i.Value);
                    }
                    // An empty cache yields false with an empty set.
                    return values.Any();
                }
            }
            catch (Exception e)
            {
                Logger.Warn("LimitedMemory TryGetAll Values Error " + _memoryCache.Name + " End", e);
                return false;
            }
        }

        public bool TryGetValues<T>(Func<T, bool> predict, out HashSet<T> values)
        {
            values = new HashSet<T>();
            try
            {
                lock (SyncRoot)
                {
                    foreach (var i in _memoryCache)
                    {
                        T item;
                        // Unlike TryGetAllValues, entries of other types are skipped rather than
                        // failing the scan.
                        if (i.Value is T)
                        {
                            item = (T) i.Value;
                            if (predict(item))
                            {
                                values.Add(item);
                            }
                        }
                    }
                    return values.Any();
                }
            }
            catch (Exception e)
            {
                Logger.Warn("LimitedMemory TryGet Value Error " + _memoryCache.Name + " End", e);
                return false;
            }
        }

        public bool TryRemove(string key)
        {
            lock (SyncRoot)
            {
                try
                {
                    // MemoryCache.Remove does not throw on a missing key, so true is returned even
                    // when nothing was removed.
                    _memoryCache.Remove(key);
                    return true;
                }
                catch (Exception e)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("LimitedMemoryCache remove error " + key + " End", e);
                    }

                    return false;
                }
            }
        }

        public void ResetExpiration(string key, TimeSpan timeSpan)
        {
            lock (SyncRoot)
            {
                if (_memoryCache.Contains(key))
                {
                    // Replaces the entry with a policy holding only this absolute expiration. It
                    // no longer carries the removal callback or the priority set in TryAdd.
                    _memoryCache.Set(key, _memoryCache.Get(key), DateTimeOffset.Now.Add(timeSpan));
                }
            }
        }

        /// <summary>
        /// MemoryCache calls this for expiry, for eviction under the memory limit and for explicit
        /// removal, outside SyncRoot.
        /// </summary>
        private void OnCacheRemoved(CacheEntryRemovedArguments arguments)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("OnCacheRemoved content is [{0}] value is [{1}] reason is [{2}]",
                    arguments.CacheItem.Key, arguments.CacheItem.Value, arguments.RemovedReason));
            }
        }
    }
}
