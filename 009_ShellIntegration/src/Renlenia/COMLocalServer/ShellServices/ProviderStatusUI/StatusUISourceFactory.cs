/*
 * Hands the shell one StatusUISource per sync root id and caches each one in a static concurrent
 * dictionary shared by all factory instances. Repeated requests for the same id therefore return
 * the same source and reuse its existing StatusRequested subscription.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Windows.Storage.Provider;

namespace Renlenia.COMLocalServer.ShellServices.ProviderStatusUI
{
    [Guid("74B22852-8C04-4FE2-A12D-FD6BAE44A743")]
    [ComVisible(true)]
    public class StatusUISourceFactory : ReferenceCountedObjectBase, IStorageProviderStatusUISourceFactory
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
            typeof(StatusUISourceFactory));

        public StatusUISourceFactory()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("StatusUISourceFactory()");
            }
        }

        private static readonly ConcurrentDictionary<string, StatusUISource> SourceCollection =
            new ConcurrentDictionary<string, StatusUISource>();
        public IStorageProviderStatusUISource GetStatusUISource(string syncRootId)
        {
            // Lookup uses the dictionary's default string comparer, so ids that differ only in
            // case get separate sources. A null syncRootId makes ContainsKey throw
            // ArgumentNullException.
            if (SourceCollection.ContainsKey(syncRootId))
            {
                return SourceCollection[syncRootId];
            }

            StatusUISource source = new StatusUISource(syncRootId);
            SourceCollection.TryAdd(syncRootId, source);

            return source;
        }
    }
}
