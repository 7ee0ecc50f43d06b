using System;
using System.Threading.Tasks;
using Downstream;
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;

namespace SolsaTec.NamedPipeClient
{
    /// <summary>
    /// The badge client as it behaves when the badge process cannot be reached, which is always
    /// the case here: GrpcBadgeNamedPipeClient.cs talks gRPC over a named pipe to the Office badge
    /// add-in, and neither its generated protocol classes (GrpcBadgeFile, GrpcBadgeReply, ...) nor
    /// the add-in are in the tree, so that file stays out of the build (excluded.engine.props).
    /// Same members; every call is what the real client does while BadgeInitialized is false:
    /// queries answer "not locked", notifications are dropped.
    /// </summary>
    public class GrpcBadgeNamedPipeClient
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GrpcBadgeNamedPipeClient));
        private static readonly Lazy<GrpcBadgeNamedPipeClient> _instance =
            new Lazy<GrpcBadgeNamedPipeClient>(() => new GrpcBadgeNamedPipeClient());

        public static GrpcBadgeNamedPipeClient Instance => _instance.Value;

        public bool BadgeInitialized => false;

        public Task StartBadgeAsync()
        {
            Logger.Info("Badge service not available; badge client not started.");
            return Task.CompletedTask;
        }

        public void InitializeBadge() { }

        public void DeInitializeBadge() { }

        public Task ExitBadgeAsync() => Task.CompletedTask;

        public Task AddLockedFileAsync(RenleniaPath nsPath, LockInfo lockInfo) => Task.CompletedTask;

        public Task RemoveLockedFileAsync(RenleniaPath nsPath) => Task.CompletedTask;

        public Task NotifyUpdateFileAsync(ICommand command) => Task.CompletedTask;

        public bool IsLockedByBadge(RenleniaPath nsPath) => false;

        public Task<bool> IsLockedByBadgeAsync(RenleniaPath nsPath) => Task.FromResult(false);

        public Task UpdateBadgeServerTokenAsync() => Task.CompletedTask;

        public Task UpdateBadgeSettingsAsync() => Task.CompletedTask;
    }
}
