/*
 * Maintains a gRPC connection over a local named pipe to a separate badge process and forwards
 * lock, file-update, token and settings calls to it. StartBadgeAsync launches the process if it is
 * not running, and InitializeBadge opens the channel and sets the shared volatile
 * `_badgeInitialized` flag. Most remote calls go through DoGrpcOperationAsync, which skips the
 * call while the flag is false and otherwise runs it on the thread pool, logging any error and
 * returning default(T). As a result, nothing reaches the badge process until InitializeBadge
 * succeeds, and DeInitializeBadge or ExitBadgeAsync turn later calls into no-ops.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Downstream;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using log4net;
using Renlenia.Common;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Upgrade;
using Polly;
using Polly.Retry;
using Pri.LongPath;
using DirectoryUtils = SyvoNor.Utils.DirectoryUtils;

namespace SolsaTec.NamedPipeClient
{
    public class GrpcBadgeNamedPipeClient
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GrpcBadgeNamedPipeClient));

        private const string NAMED_PIPE_LINE = "BadgeGrpcNamedPipe.RenleniaToBadgeV3";
        private const string BADGE_PIPE_NAME = "SolsaTec.Badge";

        /// <summary>
        /// Connection timeout in milliseconds for the pipe channel, kept short so a missing badge
        /// process fails fast rather than blocking callers.
        /// </summary>
        private const int kTimeoutMilliseconds = 100;

        /// <summary>
        /// The Lazy creates the shared instance on first access to Instance; the constructor is
        /// still public, so other instances with their own flag and client can exist.
        /// </summary>
        private static readonly Lazy<GrpcBadgeNamedPipeClient> _instance =
            new Lazy<GrpcBadgeNamedPipeClient>(() => new GrpcBadgeNamedPipeClient());

        public bool BadgeInitialized => _badgeInitialized;

        public static GrpcBadgeNamedPipeClient Instance => _instance.Value;

        public Task StartBadgeAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    var ps = Process.GetProcessesByName(DirectoryUtils.APP_BADGE);
                    // Returns without launching anything when at least one process with the badge
                    // name is running, so repeated calls do not start duplicates.
                    if (ps is { Length: > 0 }) return;
                    // Starting the process is retried up to 5 times, 2 seconds apart; if the last
                    // retry also throws, that exception reaches the catch below and is only
                    // logged.
                    Policy.Handle<Exception>()
                        .WaitAndRetry(5, _ => TimeSpan.FromMilliseconds(2000))
                        .Execute(() =>
                        {
                            var p = new Process
                            {
                                StartInfo =
                                {
                                    FileName = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, "坚果云徽标.exe"),
                                    WorkingDirectory = DirectoryUtils.RENLENIA_INSTALL_DIR
                                }
                            };
                            p.Start();
                        });
                }
                catch (Exception e)
                {
                    Logger.Warn("启动徽标服务失败", e);
                }
            });
        }

        public void InitializeBadge()
        {
            try
            {
                // "." targets the local machine.
                var channel = new NamedPipeChannel(".", NAMED_PIPE_LINE,
                    new NamedPipeChannelOptions { ConnectionTimeout = kTimeoutMilliseconds });
                _grpcClient = new RenleniaBadge.RenleniaBadgeClient(channel);

                // The flag takes the Result of the remote InitializeBadge reply. A thrown
                // exception is retried up to 3 times at 2-second intervals, while a false reply is
                // not retried and leaves the badge uninitialized.
                _badgeInitialized = Policy.Handle<Exception>()
                    .WaitAndRetry(3, _ => TimeSpan.FromMilliseconds(2000))
                    .Execute(() =>
                    {
                        var user = new GrpcUser
                        {
                            UserName = UserSession.GetUserProfile().UserName,
                            NickName = UserSession.GetUserProfile().NickName,
                            MachineName = UserSession.GetUserProfile().MachineName,
                            OnlineEdit = UserSession.GetUserProfile().OnlineEdit,
                            UserId = UserSession.GetUserProfile().UserUniqueId
                        };
                        // The task-based Result blocks this thread until the reply arrives.
                        return _grpcClient.InitializeBadge(user).Result;
                    });
                if (!_badgeInitialized) return;
                // Settings are pushed without awaiting; failures are handled inside
                // DoGrpcOperationAsync.
                var _ = UpdateBadgeSettingsAsync();
            }
            catch (Exception e)
            {
                // Reached when all retries fail; the flag is forced false so later operations are
                // skipped.
                Logger.Warn("初始化坚果云徽标面板失败，你的徽标客户端需要手动升级到最新版本", e);
                _badgeInitialized = false;
            }
        }

        public void DeInitializeBadge()
        {
            // Only clears the flag; the channel and client are kept, and InitializeBadge builds
            // new ones.
            _badgeInitialized = false;
        }

        public Task ExitBadgeAsync()
        {
            return DoGrpcOperationAsync(() =>
            {
                // The flag is cleared before the exit call, so if ExitBadge throws, the catch in
                // DoGrpcOperationAsync logs at Debug level instead of Warn.
                DeInitializeBadge();
                return _grpcClient.ExitBadge(new Empty());
            });
        }

        public Task AddLockedFileAsync(RenleniaPath nsPath, LockInfo lockInfo)
        {
            return DoGrpcOperationAsync(() => _grpcClient.AddLockedFile(new GrpcLockInfo
            {
                UserName = lockInfo.UserName,
                NickName = lockInfo.NickName,
                MachineName = lockInfo.MachineName,
                AbsolutePath = nsPath.ToAbsolutePath()
            }));
        }

        public Task RemoveLockedFileAsync(RenleniaPath nsPath)
        {
            return DoGrpcOperationAsync(() => _grpcClient.RemoveLockedFile(new GrpcBadgeFile
            {
                AbsolutePath = nsPath.ToAbsolutePath()
            }));
        }

        public Task NotifyUpdateFileAsync(ICommand command)
        {
            return DoGrpcOperationAsync(() =>
            {
                // Root paths never produce a notification; the null becomes the task result.
                if (command.RenleniaPath.IsRoot) return null;
                if (command is ServerAppCommand file)
                {
                    // Only commands from another machine are forwarded, skipping LeadPath
                    // operations, so local edits do not notify the badge about the user's own
                    // changes.
                    if (file.OpType != OperationType.LeadPath &&
                        file.SrcMachineName != UserSession.GetUserProfile().MachineName)
                    {
                        return _grpcClient.NotifyUpdateFile(new GrpcBadgeFile
                        {
                            SandboxId = file.RenleniaPath.Sandbox.ID,
                            RenleniaPath = file.RenleniaPath.ToRenleniaPath(),
                            AbsolutePath = file.RenleniaPath.ToAbsolutePath(),
                            Version = file.Version,
                            Size = file.Size,
                            EditorAccount = file.EditorAccount,
                            EditorNickName = file.EditorNickName
                        });
                    }
                }

                return (Empty)null;
            });
        }

        public bool IsLockedByBadge(RenleniaPath nsPath)
        {
            try
            {
                // Unlike the async version, this call blocks the caller and returns false when
                // uninitialized or on any error.
                if (!BadgeInitialized) return false;
                var reply = _grpcClient.IsLockedByBadge(new GrpcBadgeFile { AbsolutePath = nsPath.ToAbsolutePath() });
                return reply.Result;
            }
            catch (Exception e)
            {
                Logger.Warn("IsLockedByBadge grpc error.", e);
                return false;
            }
        }

        public Task<bool> IsLockedByBadgeAsync(RenleniaPath nsPath)
        {
            return DoGrpcOperationAsync(() =>
            {
                var reply = _grpcClient.IsLockedByBadge(new GrpcBadgeFile { AbsolutePath = nsPath.ToAbsolutePath() });
                // When the operation is skipped or fails, the task yields default(bool), which is
                // false.
                return reply.Result;
            });
        }

        public Task UpdateBadgeServerTokenAsync()
        {
            return DoGrpcOperationAsync(() =>
            {
                var response = ApiEndpoints.GetBadgeServerToken();
                // A null token response sends nothing, and the task still completes normally.
                if (response != null)
                {
                    _grpcClient.UpdateBadgeServerToken(new GrpcBadgeServerTokenResponse
                    {
                        Token = response.Token,
                        DomainName = response.DomainName,
                        UseSSL = response.UseSSL
                    });
                }

                return new Empty();
            });
        }

        public Task UpdateBadgeSettingsAsync()
        {
            // The order of checks matters: no session means nothing to do, show mode 0 closes the
            // badge, and an uninitialized badge is only launched, which does not open the channel.
            if (!UserSession.IsInited) return Task.CompletedTask;

            // This check uses the mode already held in the profile; the stored value is reloaded
            // only inside the operation below.
            if (UserSession.GetUserProfile().BadgeShowMode == 0)
                return ExitBadgeAsync();

            if (!BadgeInitialized)
                return StartBadgeAsync();

            return DoGrpcOperationAsync(() =>
            {
                // Default mode is 2 for internal users and 1 otherwise, used only when no stored
                // "badgeShowMode" property exists.
                var mode = PrimitiveMethods.IsInternalUser(false) ? 2 : 1;
                UserSession.GetUserProfile().BadgeShowMode =
                    PropertyDAO.GetInt(RenleniaDb.Instance, "UNKNOWN_PROPERTY_SCOPE", "badgeShowMode", mode);

                return _grpcClient.UpdateBadgeSettings(new GrpcBadgeSettings
                {
                    LangId = Common.NsConfig.Instance.LanguageId,
                    ThemeId = Common.NsConfig.Instance.ThemeId,
                    ShowMode = UserSession.GetUserProfile().BadgeShowMode,
                    IsWelcomeShowed = UserSession.GetUserProfile().IsBadgeWelcomeShowed
                });
            });
        }

        /// <summary>
        /// callerName is filled with the calling method's name, so a log reads, for example,
        /// "UpdateBadgeServerTokenAsync exception:".
        /// </summary>
        private Task<T> DoGrpcOperationAsync<T>(Func<T> grpcOperation, [CallerMemberName] string callerName = "")
        {
            // When the flag is false the operation is not run at all and an already-completed task
            // with default(T) is returned.
            if (!BadgeInitialized) return Task.FromResult(default(T));
            return Task.Run(() =>
            {
                try
                {
                    return grpcOperation();
                }
                catch (Exception e)
                {
                    // The flag is checked again because it may have been cleared after the
                    // operation started; errors in that case are expected and logged only at
                    // Debug.
                    if (!BadgeInitialized)
                        Logger.Debug(callerName + " failed, because BadgeInitialized == false.");
                    else
                        Logger.Warn(callerName + " exception:", e);
                }

                return default(T);
            });
        }

        #region Members

        public GrpcBadgeNamedPipeClient()
        {
        }

        private RenleniaBadge.RenleniaBadgeClient _grpcClient;
        /// <summary>
        /// Volatile because it is written by InitializeBadge and DeInitializeBadge and read from
        /// thread-pool tasks.
        /// </summary>
        private volatile bool _badgeInitialized = false;

        #endregion
    }
}
