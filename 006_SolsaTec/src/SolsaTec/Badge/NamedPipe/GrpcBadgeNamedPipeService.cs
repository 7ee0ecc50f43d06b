/*
 * Answers the RenleniaBadge gRPC calls by handing most requests to the BadgeManager singleton and
 * returning an Empty or boolean reply as an already completed task. Failures in badge start-up and
 * token updates are logged as warnings, so the client gets false or an empty reply instead of a
 * faulted call. The exit call builds its reply first and then shuts the WPF application down on
 * its dispatcher.
 */
using System;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using log4net;
using SolsaTec.Badge.Models;
using SolsaTec.Badge.Network;
using SolsaTec.Badge.Plugins;
using Application = System.Windows.Application;

namespace SolsaTec.Badge.NamedPipe
{
    public class GrpcBadgeNamedPipeService : RenleniaBadge.RenleniaBadgeBase
    {
        public GrpcBadgeNamedPipeService() { }

        /// <summary>
        /// Static and writable, so other code can replace the pipe name at run time.
        /// </summary>
        public static string GrpcNamedPipeName = BadgeNamedPipeIdentity.RenleniaToBadgeV3;

        private static readonly ILog log = LogManager.GetLogger(typeof(GrpcBadgeNamedPipeService));

        public override Task<GrpcBadgeReply> InitializeBadge(GrpcUser request, ServerCallContext context)
        {
            bool started;
            // Any exception from StartRenleniaBadge is logged and reported as Result false.
            try
            {
                BadgeManager.Instance.StartRenleniaBadge(request);
                started = true;
            }
            catch (Exception e)
            {
                log.Warn("Failed to initialize badge", e);
                started = false;
            }

            return Task.FromResult(new GrpcBadgeReply { Result = started });
        }

        public override Task<Empty> AddLockedFile(GrpcLockInfo request, ServerCallContext context)
        {
            // A null request is skipped and still answered with Empty.
            if (request != null)
            {
                BadgeManager.Instance.AddLockedFile(request);
            }

            return Task.FromResult(new Empty());
        }

        public override Task<Empty> RemoveLockedFile(GrpcBadgeFile request, ServerCallContext context)
        {
            // Only the absolute path is passed on; the other fields of the request are not used.
            BadgeManager.Instance.RemoveLockedFile(request.AbsolutePath);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> NotifyUpdateFile(GrpcBadgeFile request, ServerCallContext context)
        {
            BadgeManager.Instance.HandleUpdateFile(request);
            return Task.FromResult(new Empty());
        }

        public override Task<GrpcBadgeReply> IsLockedByBadge(GrpcBadgeFile request, ServerCallContext context)
        {
            var path = request.AbsolutePath;
            var locked = false;
            var pluginController = BadgeManager.Instance.PluginController;
            BadgeState badgeState = default;
            // A file counts as locked only when the plugin controller exists, holds state for this
            // path, and that state has an editor or an old viewer; in every other case the reply
            // is false.
            if (pluginController != null && pluginController.TryGet(path, out badgeState))
            {
                locked = badgeState.Features.IsEditor || badgeState.Features.HasOldViewer;
            }

            return Task.FromResult(new GrpcBadgeReply() { Result = locked });
        }

        public override Task<Empty> UpdateBadgeServerToken(GrpcBadgeServerTokenResponse tokenResponse, ServerCallContext context)
        {
            try
            {
                // The return value is discarded, and the null-conditional skips the call when
                // BadgeNetworkClient is null.
                var _ = BadgeManager.Instance.BadgeNetworkClient?.UpdateBadgeToken(tokenResponse);
            }
            catch (Exception e)
            {
                log.Warn("Failed to update badge token", e);
            }

            return Task.FromResult(new Empty());
        }

        public override Task<Empty> UpdateBadgeSettings(GrpcBadgeSettings badgeSettings, ServerCallContext context)
        {
            BadgeManager.Instance.UpdateBadgeWindow(badgeSettings);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> ExitBadge(Empty request, ServerCallContext context)
        {
            try
            {
                return Task.FromResult(new Empty());
            }
            finally
            {
                // Runs after the reply task is created; Invoke runs Shutdown on the dispatcher's
                // thread and blocks until it finishes.
                Application.Current.Dispatcher?.Invoke(new Action(Application.Current.Shutdown));
            }
        }
    }
}
