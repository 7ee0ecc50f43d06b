using System;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.NamedPipe;

namespace SolsaTec.Badge.Plugins
{
    /// <summary>
    /// One desktop application the badge follows. A plugin finds the application's open
    /// documents, keeps a badge state per document in its pool and reports the current document,
    /// whether its window is active and where the window is.
    /// </summary>
    public abstract class PluginBase : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PluginBase));

        public abstract string Name { get; }

        public abstract IBadgeStatePool BadgeStatePool { get; }

        public event EventHandler<BadgeState> CurrentBadgeStateChanged;

        public event EventHandler<bool> WindowIsActiveChanged;

        public event EventHandler<Rect> WindowBoundingRectangleChanged;

        /// <summary>Attaches to the application if it runs; throws FileNotFoundException when it does not.</summary>
        public abstract Task ConnectToRunningAppAsync();

        /// <summary>
        /// A document was opened in appName: addBadgeState puts its state in the pool; the open is
        /// then logged with the client and the state subscribed for co-editing presence.
        /// </summary>
        protected void OnDocumentOpened(string filePath, string appName, AddBadgeState addBadgeState)
        {
            if (!addBadgeState(out var state) || state == null) return;
            GrpcBadgeNamedPipeClient.Instance.LogOpenFileEventAsync(filePath, appName);
            var _ = SubscribeAsync(state);
        }

        /// <summary>A document was closed: its presence is unsubscribed, then removeBadgeState drops it.</summary>
        protected void OnDocumentClosed(string filePath, Action removeBadgeState)
        {
            if (BadgeStatePool.TryGet(filePath, out var state) && state != null)
            {
                var file = state.RenleniaFile;
                var network = BadgeManager.Instance.BadgeNetworkClient;
                if (network != null && file != null && file.SandboxId != default)
                {
                    var _ = network.PostUnsubscribe(file);
                }
            }
            removeBadgeState?.Invoke();
        }

        protected void OnCurrentBadgeStateChanged(BadgeState state)
        {
            CurrentBadgeStateChanged?.Invoke(this, state);
        }

        protected void OnWindowIsActiveChanged(bool isActive)
        {
            WindowIsActiveChanged?.Invoke(this, isActive);
        }

        protected void OnWindowBoundingRectangleChanged(Rect rect)
        {
            WindowBoundingRectangleChanged?.Invoke(this, rect);
        }

        private static async Task SubscribeAsync(BadgeState state)
        {
            try
            {
                var network = BadgeManager.Instance.BadgeNetworkClient;
                var file = state.RenleniaFile;
                // Files outside the sync folders have no sandbox and no presence.
                if (network == null || file == null || file.SandboxId == default) return;
                if (await network.PostSubscribe(file))
                {
                    state.RefreshViewers(await network.GetMembers(file));
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to subscribe " + state.DocumentPath, e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
