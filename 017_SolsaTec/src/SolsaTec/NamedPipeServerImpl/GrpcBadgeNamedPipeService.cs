/*
 * Serves the badge client's gRPC calls by turning a local absolute path into a sandbox context and
 * a Renlenia path, then opening a dialog, reading file or lock data, or opening a web page. Every
 * unary handler catches any exception, logs a warning and returns an empty or default reply, so
 * path and lookup failures reach the caller as blank fields or false rather than as gRPC errors.
 * State is shared through the injected controller and through static singletons: the sandbox
 * registry, the user session settings, the `Ui` helpers and the badge pipe client. Monitor is a
 * long-lived stream that initializes the badge client when it connects, writes a reply every
 * KEEP_ALIVE_TIMEOUT, and de-initializes it when the stream ends.
 */
using static SolsaTec.GUI.RenleniaInteractor;
using System;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using log4net;
using Renlenia.Common;
using Renlenia.Common.Models.ClickHouse;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SolsaTec.Notification;

namespace SolsaTec.NamedPipeServerImpl
{
    public class GrpcBadgeNamedPipeService : RenleniaBadge.RenleniaBadgeBase
    {
        /// <summary>
        /// UI controller used only by the upload and download dialog handlers; the other handlers
        /// reach the UI through the static `Ui` members instead.
        /// </summary>
        private readonly IWpfController wpfController;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(GrpcBadgeNamedPipeService));

        /// <summary>
        /// 客户端等待服务端超过该时间仍然没有回应，视为失去连接
        /// </summary>
        private static readonly TimeSpan KEEP_ALIVE_TIMEOUT = TimeSpan.FromSeconds(5);


        public GrpcBadgeNamedPipeService(IWpfController wpfController)
        {
            this.wpfController = wpfController;
        }

        /// <summary>
        /// Looks up the sandbox and path, shows the upload dialog, and then releases the file's
        /// lock if this machine holds it and the path has read-write capability. A path outside
        /// every sandbox, a path that cannot be built, or a file with no lock all return early
        /// without logging success.
        /// </summary>
        public override Task<Empty> ShowUploadFileDialog(GrpcFile request, ServerCallContext context)
        {
            // One completed task is created up front and returned on every exit path, including
            // after an exception.
            var emptyTask = Task.FromResult(new Empty());

            try
            {
                // Yields null for a path that lies in no registered sandbox; unlike DiscussFile,
                // that case returns silently with no notification.
                var nsContext = Downstream.SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextByAbsolutePath(request.AbsolutePath);
                if (nsContext == null)
                {
                    return emptyTask;
                }

                var ntPath = RenleniaPath.FromAbsolutePath(nsContext.Name, request.AbsolutePath);
                if (ntPath == null)
                {
                    return emptyTask;
                }

                wpfController.ShowUploadFileDialogForBadge(ntPath);

                // The lock is read after the dialog call.
                var lockInfo = nsContext.GetLockInfo(ntPath);

                //若文件有锁且被当前客户端占有，那么就释放这个锁
                if (lockInfo == null)
                {
                    return emptyTask;
                }
                // Both checks must pass, so a lock held by another machine, or a path without
                // read-write capability, is left alone.
                if (lockInfo.IsLockedByThisMachine() && SandboxACL.HasReadWriteCap(nsContext.GetPathCaps(ntPath)))
                {
                    // The server-side unlock runs first, and its OperationOrderStamp is handed to
                    // the local UpstreamUnlock. If this call throws, the local unlock is skipped
                    // and the catch block logs the error.
                    var lockResult = Downstream.ApiEndpoints.UpdateFileLock(ntPath, false, false);

                    nsContext.UpstreamUnlock(ntPath, lockResult.OperationOrderStamp);
                }
                _logger.Info("in response to badge UploadFile Dialog request successfully");
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in ShowUploadFileDialog.", e);
            }

            return emptyTask;
        }

        /// <summary>
        /// Resolves the path through RenleniaPathHelper rather than the sandbox registry, and
        /// passes the request's Version and Size to the dialog unchanged. A path that does not
        /// resolve does nothing.
        /// </summary>
        public override Task<Empty> ShowDownloadFileDialog(GrpcBadgeFile request, ServerCallContext context)
        {
            try
            {
                var ntPath = RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(request.AbsolutePath);
                if (ntPath != null)
                {
                    wpfController.ShowDownloadFileDialogForBadge(ntPath, request.Version, request.Size);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in ShowDownloadFileDialog.", e);
            }

            return Task.FromResult(new Empty());
        }


        /// <summary>
        /// Returns the helper's success flag when the path resolves. An unresolved path or an
        /// exception returns Result = false.
        /// </summary>
        public override Task<GrpcBadgeReply> GotoOnlineEdit(GrpcFile request, ServerCallContext context)
        {
            try
            {
                var ntPath = RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(request.AbsolutePath);
                if (ntPath != null)
                {
                    // The office edit link is fetched from the API and then opened with
                    // auto-login. A failure in either step ends in the catch block.
                    var result = WebUrlHelper.OpenNSUrlWithAutoLogin(Downstream.ApiEndpoints.GetOfficeEditLink(ntPath));
                    return Task.FromResult(new GrpcBadgeReply
                    {
                        Result = result
                    });
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in GotoOnlineEdit.", e);
            }

            return Task.FromResult(new GrpcBadgeReply
            {
                Result = false
            });
        }

        /// <summary>
        /// When the endpoint returns null or throws, the reply is a default message with its fields
        /// unset, so the caller has to treat an empty Token as failure.
        /// </summary>
        public override Task<GrpcBadgeServerTokenResponse> GetBadgeServerToken(Empty request, ServerCallContext context)
        {
            try
            {
                var badgeTokenResponse = Downstream.ApiEndpoints.GetBadgeServerToken();
                if (badgeTokenResponse != null)
                {
                    return Task.FromResult(new GrpcBadgeServerTokenResponse
                    {
                        Token = badgeTokenResponse.Token,
                        DomainName = badgeTokenResponse.DomainName,
                        UseSSL = badgeTokenResponse.UseSSL
                    });
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occurred while getting badge server token.", e);
            }

            return Task.FromResult(new GrpcBadgeServerTokenResponse());
        }

        /// <summary>
        /// Fills the badge file from the resolved path and the stored object's Version and Size. An
        /// unresolved path or a missing object gives an empty GrpcBadgeFile.
        /// </summary>
        public override Task<GrpcBadgeFile> GetRenleniaFile(GrpcFile request, ServerCallContext context)
        {
            try
            {
                var ntPath = RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(request.AbsolutePath);
                if (ntPath != null)
                {
                    var file = RenleniaObjectDAO.GetObject(ntPath);
                    if (file != null)
                    {
                        return Task.FromResult(new GrpcBadgeFile
                        {
                            SandboxId = ntPath.Sandbox.ID,
                            RenleniaPath = ntPath.ToRenleniaPath(),
                            AbsolutePath = ntPath.ToAbsolutePath(),
                            Version = file.Version,
                            Size = file.Size
                        });
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occurred while getting renlenia file {" + request.AbsolutePath, e);
            }

            return Task.FromResult(new GrpcBadgeFile());
        }

        /// <summary>
        /// The reply is created before the lookup, so it stays empty when the path, the context or
        /// the lock is missing. Only the holder's user, nick and machine names are copied.
        /// </summary>
        public override Task<GrpcLockInfo> GetLockInfo(GrpcFile request, ServerCallContext context)
        {
            var result = new GrpcLockInfo();

            try
            {
                var ntPath = RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(request.AbsolutePath);
                if (ntPath != null)
                {
                    // Finds the context from the path's sandbox, not from the absolute path as
                    // ShowUploadFileDialog does.
                    var nsContext = Downstream.SandboxRegistry.SandboxRegistry.Instance.GetContext(ntPath.Sandbox);
                    if (nsContext != null)
                    {
                        var lockInfo = nsContext.GetLockInfo(ntPath);
                        if (lockInfo != null)
                        {
                            result.UserName = lockInfo.UserName;
                            result.NickName = lockInfo.NickName;
                            result.MachineName = lockInfo.MachineName;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in GetLockInfo.", e);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Shared by DiscussFile, ShareFileByLink and BrowseFileHistory when a path is empty or
        /// lies in no sandbox. The primary button's action is a no-op, so it only dismisses the
        /// notice.
        /// </summary>
        private void SendFileNotFoundNotification()
        {
            var notificationData = new NotificationData()
            {
                Title = Downstream.StringResources.BadgeFileNotInRenleniaSandboxesNotification_Title,
                Message = Downstream.StringResources.BadgeFileNotInRenleniaSandboxesNotification_Message,
                Icon = NotificationIcon.Info,
                LongDuration = false,
                PrimaryActionText = Downstream.StringResources.BadgeFileNotInRenleniaSandboxesNotification_PrimaryButton,
                PrimaryAction = () => { }
            };
            Ui.AsyncShowNotification(notificationData);
        }

        /// <summary>
        /// Runs the checks in order: sandbox, then team membership, then the link. An empty path
        /// skips the registry lookup and goes straight to the not-found notification, and a
        /// non-team user gets an error message box. Both cases return without opening anything.
        /// </summary>
        public override Task<Empty> DiscussFile(GrpcFile request, ServerCallContext context)
        {
            try
            {
                var absolutePath = request.AbsolutePath;
                var sandbox = String.IsNullOrEmpty(absolutePath) ? null : Downstream.SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextByAbsolutePath(absolutePath);
                if (sandbox == null)
                {
                    SendFileNotFoundNotification();
                    return Task.FromResult(new Empty());
                }

                if (!Downstream.UserSession.GetSandboxSettings().IsInTeam)
                {
                    Ui.WpfController.ShowMessageBox(Downstream.StringResources.DISCUSS_ONLY_FOR_TEAM_USERS,
                        Downstream.StringResources.FAILED_TO_OPEN_DISCUSS,
                        icon: Renlenia.Common.MessageLevel.ERROR);
                    return Task.FromResult(new Empty());
                }

                // The link fetch and browser launch run on a thread-pool task that is not awaited,
                // so the gRPC reply returns at once. Errors inside it cannot reach the outer
                // catch, which is why the task shows its own message box and logs them.
                var _ = Task.Run(() =>
                {
                    try
                    {
                        var isOpenSuccess = WebUrlHelper.OpenWebSiteUrl(
                            WebUrlHelper.GetNSUrlWithAutoLogin(
                                Downstream.ApiEndpoints.GetDiscussLink(
                                    RenleniaPath.FromAbsolutePath(sandbox.Name, absolutePath)
                                )
                            ), true
                        );
                    }
                    catch (Exception e)
                    {
                        Ui.WpfController.ShowMessageBox(
                            e.Message,
                            Downstream.StringResources.FAILED_TO_OPEN_DISCUSS,
                            icon: Renlenia.Common.MessageLevel.ERROR);
                        _logger.Warn("Error occured when open discuss site {" + absolutePath + "}.", e);
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in onDiscuss.", e);
            }
            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// Shares the empty-path and sandbox checks of DiscussFile but has no team check. The
        /// share-link dialog is opened asynchronously, and the reply does not wait for it.
        /// </summary>
        public override Task<Empty> ShareFileByLink(GrpcFile request, ServerCallContext context)
        {
            try
            {
                var absolutePath = request.AbsolutePath;
                var sandbox = String.IsNullOrEmpty(absolutePath) ? null : Downstream.SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextByAbsolutePath(absolutePath);
                if (sandbox == null)
                {
                    SendFileNotFoundNotification();
                }
                else
                {
                    var ntPath = RenleniaPath.FromAbsolutePath(sandbox.Name, absolutePath);
                    Ui.AsyncShowGetShareLinkDialog(ntPath);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in onShareFileByLink.", e);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// Uses the same lookup pattern as ShareFileByLink, but opens the file history form
        /// instead.
        /// </summary>
        public override Task<Empty> BrowseFileHistory(GrpcFile request, ServerCallContext context)
        {
            try
            {
                var absolutePath = request.AbsolutePath;
                var sandbox = String.IsNullOrEmpty(absolutePath) ? null : Downstream.SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextByAbsolutePath(absolutePath);
                if (sandbox == null)
                {
                    SendFileNotFoundNotification();
                }
                else
                {
                    var ntPath = RenleniaPath.FromAbsolutePath(sandbox.Name, absolutePath);
                    Ui.AsyncShowFileHistoryForm(ntPath);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occured in onViewFileHistory.", e);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// Copies both badge settings into the sandbox settings before checking ShowMode. A
        /// ShowMode of 0 saves the mode and then also tells the badge to exit.
        /// </summary>
        public override Task<Empty> SaveBadgeSettings(GrpcBadgeSettings badgeSettings, ServerCallContext context)
        {
            try
            {
                Downstream.UserSession.GetSandboxSettings().IsBadgeWelcomeShowed = badgeSettings.IsWelcomeShowed;
                Downstream.UserSession.GetSandboxSettings().BadgeShowMode = badgeSettings.ShowMode;

                // 客户端下线
                if (badgeSettings.ShowMode == 0)
                {
                    // The exit call is not awaited, so this reply can return before the badge has
                    // shut down.
                    SolsaTec.NamedPipeClient.GrpcBadgeNamedPipeClient.Instance.ExitBadgeAsync();
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error occurred while saving badge settings.", e);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// Records that a process opened a file, but only for sandboxes that report IsReadyToWatch.
        /// There is no empty-path guard here, unlike the other path handlers.
        /// </summary>
        public override Task<Empty> LogOpenFileEvent(GrpcOpenFileEvent fileEvent, ServerCallContext context)
        {
            try
            {
                var absolutePath = fileEvent.AbsolutePath;
                var sandbox = Downstream.SandboxRegistry.SandboxRegistry.Instance.GetSandboxContextByAbsolutePath(absolutePath);
                if (sandbox != null && sandbox.IsReadyToWatch)
                {
                    RenleniaPath ntPath = RenleniaPath.FromAbsolutePath(sandbox.Name, absolutePath);
                    if (ntPath != null)
                    {
                        var openFileEvent = new OpenFileEvent
                        {
                            RenleniaPath = ntPath.ToRenleniaPath(),
                            ProcessName = fileEvent.ProcessName
                        };
                        // The cache key is the event's hash code as a string. The TryAdd result is
                        // discarded, so a rejected add goes unreported.
                        var _ = sandbox.OpenFileEventCache.TryAdd(openFileEvent.GetHashCode().ToString(), openFileEvent, CacheItemPriority.Default);
                    }
                }
            }
            catch (Exception e)
            {
                // The message builds its text from request fields only, so it still works when the
                // failure came from the sandbox lookup.
                _logger.Warn("Error occurred while logging open file event." + fileEvent.ProcessName + " " + fileEvent.AbsolutePath, e);
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// InitializeBadge runs before the first write, and DeInitializeBadge runs on both exits,
        /// the normal loop exit and the exception path, so every connection that gets past
        /// initialization is paired with a teardown.
        /// </summary>
        public override async Task Monitor(Empty request, IServerStreamWriter<GrpcBadgeReply> responseStream,
            ServerCallContext context)
        {
            GrpcBadgeReply response = null;

            try
            {
                _logger.Info("Client connected");
                NamedPipeClient.GrpcBadgeNamedPipeClient.Instance.InitializeBadge();
                response = new GrpcBadgeReply { Result = true };
                while (!context.CancellationToken.IsCancellationRequested)
                {
                    // WriteAsync throws once the badge side has gone away. That exception and
                    // leaving the loop through cancellation both reach DeInitializeBadge.
                    await responseStream.WriteAsync(response);
                    // The delay is not given the cancellation token. A cancellation that arrives
                    // during the wait is therefore seen only after the full interval. For example,
                    // a request cancelled one second into a five-second wait leaves the loop about
                    // four seconds later.
                    await Task.Delay(KEEP_ALIVE_TIMEOUT);
                }
                response = null;
                NamedPipeClient.GrpcBadgeNamedPipeClient.Instance.DeInitializeBadge();
            }
            catch (Exception e)
            {
                _logger.Warn("Exception throws in GRPC monitor.", e);

                NamedPipeClient.GrpcBadgeNamedPipeClient.Instance.DeInitializeBadge();
            }
        }
    }
}
