/*
 * Wraps a generated gRPC client that talks over a named pipe on the local machine, exposing file
 * queries, dialog requests and plugin notifications. One instance is created lazily on first use
 * of Instance, and it opens the channel in its constructor; a construction failure is logged and
 * rethrown. Most calls go through two helpers that return the type's default value when
 * BadgeManager reports SolsaTec as not initialized, and that log and swallow any exception. One
 * helper runs the call on the caller's thread and the other on the thread pool. The three plugin
 * notifications and Monitor call the client directly, so their failures reach the caller.
 */
using System;
using System.IO;
using System.Collections.Concurrent;

using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using Google.Protobuf;
using Grpc.Core;
using GrpcDotNetNamedPipes;

using log4net;
using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.NamedPipe
{
    /// <summary>
    /// The constructor is private, so Instance is the only way to get an object of this class.
    /// </summary>
    public sealed class GrpcBadgeNamedPipeClient
    {
        private GrpcBadgeNamedPipeClient()
        {
            try
            {
                // The server name is this machine's own name, and ConnectionTimeout (100 ms)
                // limits how long the channel waits to connect to the pipe.
                var namedPipeChannel = new NamedPipeChannel(Environment.MachineName,
                    BadgeNamedPipeIdentity.BadgeToRenleniaV3,
                    new NamedPipeChannelOptions
                    {
                        ConnectionTimeout = ConnectionTimeout,
                    });
                _client = new RenleniaBadge.RenleniaBadgeClient(namedPipeChannel);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to initialize Client to server.", e);
                // Rethrowing makes the Lazy factory fail; with Lazy's default thread-safety mode
                // the exception is cached and rethrown on every later read of Instance.
                throw;
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(GrpcBadgeNamedPipeClient));



        public static GrpcBadgeNamedPipeClient Instance
        {
            get => InstanceHolder.Value;
        }

        /// <summary>
        /// The default Lazy mode runs the constructor at most once, even when several threads read
        /// Instance for the first time together.
        /// </summary>
        private static readonly Lazy<GrpcBadgeNamedPipeClient> InstanceHolder =
            new Lazy<GrpcBadgeNamedPipeClient>(() => new GrpcBadgeNamedPipeClient());

        /// <summary>
        /// 监听服务端的消息。
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task Monitor(CancellationToken token)
        {
            // This call skips the initialization check and the catch of the helpers, so stream
            // errors propagate to the awaiting caller. The contents of each message are ignored
            // and only logged, and the loop ends when the server closes the stream.
            var call = _client.Monitor(emptyInstance);
            while (await call.ResponseStream.MoveNext(token))
            {
                Log.Debug("Receive message from server.");
            }
        }

        /// <summary>
        /// 显示上传文件的对话框。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public Task ShowUploadFileDialogAsync(string filePath)
        {
            // The blocking unary call runs on the thread pool. On failure the task still completes
            // with a default result, so awaiting it never throws.
            return CheckAndQueryApiAsync(() =>
                _client.ShowUploadFileDialog(new GrpcFile { AbsolutePath = filePath }), nameof(ShowUploadFileDialogAsync));
        }

        /// <summary>
        /// 显示下载文件的对话框。
        /// </summary>
        /// <param name="grpcBadgeFile"></param>
        /// <returns></returns>
        public Task ShowDownloadFileDialogAsync(GrpcBadgeFile grpcBadgeFile)
        {
            return CheckAndQueryApiAsync(() =>
                _client.ShowDownloadFileDialog(grpcBadgeFile), nameof(ShowDownloadFileDialogAsync));
        }

        /// <summary>
        /// 进入 Renlenia 中的在线编辑模式 (兼容旧版在线编辑)
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>是否正常存在 Renlenia 目录下</returns>
        public Task<bool> GotoOnlineEditAsync(string filePath)
        {
            return CheckAndQueryApiAsync(() =>
            {
                var gotoOnlineEdit = _client.GotoOnlineEdit(new GrpcFile { AbsolutePath = filePath });
                // Result reports whether the file lies under the Renlenia directory. Errors and an
                // uninitialized client both give false.
                return gotoOnlineEdit.Result;
            }, nameof(GotoOnlineEditAsync));
        }

        /// <summary>
        /// 获取徽标上下文的Server Token
        /// </summary>
        /// <returns></returns>
        public Task<GrpcBadgeServerTokenResponse> GetBadgeServerTokenAsync()
        {
            // Yields null when SolsaTec is not initialized or the call fails.
            return CheckAndQueryApiAsync(GetBadgeServerToken, nameof(GetBadgeServerTokenAsync));
        }

        /// <summary>
        /// 检查本地文件是否是同步目录中的文件，如果是则返回 文件的相关信息，否则返回 null
        /// 这个函数如果报错会返回 null.
        /// </summary>
        /// <param name="filePath"></param>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public GrpcBadgeFile GetRenleniaFile(string filePath)
        {
            return CheckAndQueryApi(() =>
            {
                // A missing local file returns null before any pipe call, the same value as a
                // failure or an uninitialized state, so callers cannot tell these cases apart.
                if (!File.Exists(filePath))
                {
                    return null;
                }

                // This runs synchronously, so the calling thread blocks until the server answers.
                return _client.GetRenleniaFile(new GrpcFile
                    {
                        AbsolutePath = filePath, // file absolute path
                    });
            }, nameof(GetRenleniaFile));
        }

        /// <summary>
        /// 获取文件的锁定状态
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        public GrpcLockInfo GetLockInfo(string filePath)
        {
            return CheckAndQueryApi(() =>
            {
                // The same rule applies here: a missing file gives null without contacting the
                // server.
                if (!File.Exists(filePath))
                {
                    return null;
                }

                return _client.GetLockInfo(new GrpcFile()
                    {
                        AbsolutePath = filePath,
                    });
            }, nameof(GetLockInfo));
        }

        /// <summary>
        /// 发送打开文件的事件到讨论插件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task DiscussFileAsync(string filePath)
        {
            // This has no initialization check and no catch, so an RpcException reaches the
            // caller; the same holds for the two notifications below.
            await _client.DiscussFileAsync(new GrpcFile()
            {
                AbsolutePath = filePath
            });
        }

        /// <summary>
        /// 发送打开文件的事件到分享插件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task ShareFileByLinkAsync(string filePath)
        {
            await _client.ShareFileByLinkAsync(new GrpcFile()
            {
                AbsolutePath = filePath,
            });
        }

        /// <summary>
        /// 发送打开文件的事件到文件历史插件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task BrowseFileHistoryAsync(string filePath)
        {
            await _client.BrowseFileHistoryAsync(new GrpcFile()
            {
                AbsolutePath = filePath,
            });
        }

        /// <summary>
        /// 通知服务端保存设置
        /// </summary>
        public void SaveBadgeSettings(GrpcBadgeSettings badgeSettings)
        {
            // This runs on the caller's thread; a failure is only logged.
            var call = CheckAndQueryApi(() => _client.SaveBadgeSettings(badgeSettings), nameof(SaveBadgeSettings));
        }

        /// <summary>
        /// 发送打开文件事件
        /// </summary>
        public void LogOpenFileEventAsync(string filePath, string appName)
        {
            // The returned task is not awaited, so this method returns once the work is queued,
            // and the File.Exists check runs on the thread pool.
            var call = CheckAndQueryApiAsync(() =>
            {
                if (!File.Exists(filePath))
                {
                    return null;
                }

                return _client.LogOpenFileEvent(new GrpcOpenFileEvent()
                {
                    AbsolutePath = filePath,
                    ProcessName = appName,
                });
            }, nameof(LogOpenFileEventAsync));
        }

        private Task<T> CheckAndQueryApiAsync<T>(Func<T> action,
                                                 [CallerMemberName] string callerMethodName = "")
        {
            // The check runs on the caller's thread before any work is queued. For example, when
            // SolsaTec is not initialized, GotoOnlineEditAsync completes at once with false and
            // the message-returning calls complete with null.
            if (!BadgeManager.Instance.IsSolsaTecInitialized)
            {
                return Task.FromResult<T>(default);
            }

            return Task.Run(() =>
            {
                try
                {
                    return action.Invoke();
                }
                catch (Exception e)
                {
                    // Callers pass nameof of the public method, so the log names the API that
                    // failed.
                    Log.Warn($"{callerMethodName} failed!", e);
                    return default;
                }
            });
        }

        /// <summary>
        /// This is the synchronous version with the same rules: it checks initialization, runs
        /// action inline, and turns any exception into a log entry and default.
        /// </summary>
        private T CheckAndQueryApi<T>(Func<T> action,
                                      [CallerMemberName] string callerMethodName = "")
        {
            if (!BadgeManager.Instance.IsSolsaTecInitialized)
            {
                return (default);
            }

            try
            {
                return action();
            }
            catch (Exception e)
            {
                Log.Warn($"{callerMethodName} failed!", e);
                return (default);
            }
        }

        private GrpcBadgeServerTokenResponse GetBadgeServerToken()
        {
            return _client.GetBadgeServerToken(emptyInstance);
        }

        private const string PipeName = "BadgeGrpcNamedPipe.BadgeToRenleniaV3";
        private const int ConnectionTimeout = 100; // msec

        private readonly RenleniaBadge.RenleniaBadgeClient _client;
        /// <summary>
        /// A single Empty message is reused as the request for every call that takes no parameters.
        /// </summary>
        private readonly Google.Protobuf.WellKnownTypes.Empty emptyInstance = new Google.Protobuf.WellKnownTypes.Empty();
    }
}
