/*
 * Combines a fixed set of application plugins that share one MSAA event source. It subscribes
 * callers to each plugin's events and gathers the plugins' badge-state pools. The constructor
 * starts the event source and builds the plugins. TryLoadSupportedAppAsync then tries to connect
 * each plugin and keeps only the pools of those that connected; from then on, Pools and both
 * TryGet lookups use that set instead of every plugin's pool. Window-active events from all
 * plugins pass through a per-plugin cache, so a subscriber receives true whenever any plugin last
 * reported true. Dispose stops the event source and disposes each plugin.
 */
using App.Wiring;
using log4net;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Plugins.Adobe.AfterEffects;
using SolsaTec.Badge.Plugins.Photoshop;
using SolsaTec.Badge.Plugins.WpsOffice;
using SolsaTec.Badge.Plugins.Eo2suite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.Plugins
{
    public sealed class PluginController : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PluginController));
        /// <summary>
        /// One source is shared by all seven plugins; it is started in the constructor and stopped
        /// in Dispose.
        /// </summary>
        private readonly MsaaEventSource msaaEventSource;
        private readonly IReadOnlyCollection<PluginBase> plugins;
        private readonly IEnumerable<IBadgeStatePool> pools;
        /// <summary>
        /// This stays null until TryLoadSupportedAppAsync finishes. After that it holds only the
        /// pools of plugins that connected, and it may be empty.
        /// </summary>
        private IReadOnlyCollection<IBadgeStatePool> attachedPools;

        public PluginController()
        {
            msaaEventSource = new MsaaEventSource();
            msaaEventSource.Start();

            plugins = new PluginBase[]
            {
                new OfficeBadgePlugin(msaaEventSource),
                new Eo2suitePlugin(msaaEventSource),
                new WpsPlugin(msaaEventSource),
                new PhotoshopPlugin(msaaEventSource),
                new IllustratorBadgePlugin(msaaEventSource),
                new PremiereProBadgePlugin(msaaEventSource),
                new AfterEffectsPlugin(msaaEventSource)
            }.ToList().AsReadOnly();

            this.windowIsActive = new HandlerCache<bool>(
                MergeWindowIsActive
            );
            // The Select is lazy, so each plugin's BadgeStatePool is read again every time this
            // sequence is enumerated.
            this.pools = this.plugins.Select(x => x.BadgeStatePool);
        }

        /// <summary>
        /// Once the attached set exists, an empty one yields no pools; it does not fall back to
        /// every plugin's pool.
        /// </summary>
        public IEnumerable<IBadgeStatePool> Pools => this.attachedPools ?? this.pools;

        public IEnumerable<BadgeState> States => this.Pools?.SelectMany(x => x.States) ?? Array.Empty<BadgeState>();

        public event EventHandler<BadgeState> CurrentBadgeStateChanged
        {
            // The same delegate is attached to every plugin, so one removal detaches it from all
            // of them.
            add => plugins.ForEach(x => x.CurrentBadgeStateChanged += value);
            remove => plugins.ForEach(x => x.CurrentBadgeStateChanged -= value);
        }

        public event EventHandler<bool> WindowIsActiveChanged
        {
            // Each plugin gets its own wrapper, keyed by the plugin's type name. The wrapper
            // records that plugin's latest value and passes on the merged value of all plugins.
            add => plugins.ForEach(x => x.WindowIsActiveChanged += this.windowIsActive.GetOrCreateHandler(x.GetType().FullName, value));
            remove => plugins.ForEach(x => x.WindowIsActiveChanged -= this.windowIsActive.GetOrCreateHandler(x.GetType().FullName, value));
        }

        public event EventHandler<Rect> WindowBoundingRectangleChanged
        {
            add => plugins.ForEach(x => x.WindowBoundingRectangleChanged += value);
            remove => plugins.ForEach(x => x.WindowBoundingRectangleChanged -= value);
        }

        readonly HandlerCache<bool> windowIsActive;

        /// <summary>
        /// 尝试加载可能的应用程序
        /// </summary>
        public async Task TryLoadSupportedAppAsync()
        {
            var pools = new List<IBadgeStatePool>();
            foreach (var plugin in this.plugins)
            {
                try
                {
                    // If the connection throws, the plugin's pool is left out of the attached set
                    // and the loop goes on to the next plugin.
                    await plugin.ConnectToRunningAppAsync();
                    pools.Add(plugin.BadgeStatePool);
                    Log.Info("we have load plugin for " + plugin.Name);
                }
                catch (FileNotFoundException ex)
                {
                    Log.Warn("app could not find maybe is not running.", ex);
                }
                catch (Exception ex)
                {
                    Log.Error("Error loading plugin: ", ex);
                }
            }

            // The whole new set is published in a single reference swap, and a later call replaces
            // it.
            Interlocked.Exchange(ref this.attachedPools, new System.Collections.ObjectModel.ReadOnlyCollection<IBadgeStatePool>(pools));
        }

        /// <summary>
        /// For example, if one plugin last reported true and another reported false, the result is
        /// true. If all reported false, or none has reported yet, the result is false.
        /// </summary>
        private static bool MergeWindowIsActive(IEnumerable<bool> values) => values.Any(x => x);

        public void Dispose()
        {
            msaaEventSource?.Stop();

            this.plugins.ForEach(x => x.Dispose());
        }

        public bool TryGet(string filePath, out BadgeState state)
        {
            // Pools are searched in plugin order, and the first pool with a match wins.
            foreach (var pool in Pools)
            {
                if (pool.TryGet(filePath, out state))
                {
                    return true;
                }
            }

            state = null;
            return false;
        }

        public bool TryGet(long sandboxId, string nsPath, out BadgeState state)
        {
            foreach (var pool in Pools)
            {
                if (pool.TryGet(sandboxId, nsPath, out state))
                {
                    return true;
                }
            }

            state = null;
            return false;
        }

        /// <summary>
        /// Wraps subscriber handlers so that each event is forwarded as one merged value across all
        /// keys instead of the raw per-key value.
        /// </summary>
        private sealed class HandlerCache<T>
        {
            private readonly Func<IEnumerable<T>, T> merge;
            /// <summary>
            /// Holds the last value seen for each key, and every wrapped subscriber in this cache
            /// shares it.
            /// </summary>
            private readonly ConcurrentDictionary<string, T> values = new ConcurrentDictionary<string, T>();
            private readonly ConcurrentDictionary<(string, EventHandler<T>), EventHandler<T>> handlers = new ConcurrentDictionary<(string, EventHandler<T>), EventHandler<T>>();

            public HandlerCache(Func<IEnumerable<T>, T> merge)
            {
                this.merge = merge;
            }

            public EventHandler<T> GetOrCreateHandler(string key, EventHandler<T> handler)
            {
                // The lock keeps the check and the insert together, so concurrent add and remove
                // calls get the same wrapper.
                lock (handlers)
                {
                    // Keyed by plugin type name and the handler itself, so adding and later
                    // removing the same handler resolves to the same wrapper delegate and the
                    // removal actually detaches it.
                    var cacheKey = (key, handler);
                    if (!handlers.ContainsKey(cacheKey))
                    {
                        handlers[cacheKey] = (sender, value) =>
                        {
                            // For example, a key reporting false while another key's stored value
                            // is true still forwards true.
                            values[key] = value;
                            handler.Invoke(sender, merge(values.Values));
                        };
                    }

                    return handlers[cacheKey];
                }
            }
        }
    }
}
