/*
 * Decides whether each command may continue by checking its sandbox and path. Upstream commands
 * whose sandbox is not registered are dropped with no context. Ignored paths and invalid names
 * drop the command with a DiscardContext that asks discard handlers to exclude the item and,
 * usually, record a sync error. Downstream commands are dropped with a null context for an unknown
 * sandbox, an overlong path, an overlong segment, an extension rule match or an invalid name. Any
 * error recording for these is done here directly. Commands that are neither upstream nor
 * downstream pass unchanged.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Interceptor;

namespace Downstream
{
    internal class SyncPathInterceptor : CommandInterceptor<ICommand>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SyncPathInterceptor));

        public (ICommand command, DiscardContext ctx) Process(ICommand command)
        {
            switch (command)
            {
                case UpstreamCommand cmd:
                {
                    return ProcessUpstreamCommand(cmd);
                }
                case DownstreamCommand command1:
                {
                    return ProcessDownstreamCommand(command1);
                }
            }

            return (command, null);
        }

        private (ICommand, DiscardContext ctx) ProcessUpstreamCommand(UpstreamCommand command)
        {
            var sandbox = SandboxRegistry.SandboxRegistry.Instance.GetSandbox(command.RenleniaPath.Sandbox);
            if (sandbox == null)
            {
                // A null context gives discard handlers nothing to exclude or record.
                return (null, null);
            }

            // Defaults for every upstream discard below: exclude the item and add a sync error
            // unless a case clears it.
            var ctx = new DiscardContext
                      {
                          ShouldExclude = true,
                          AddToSyncError = true,
                          IsUpstream = true
                      };

            if (RenleniaPathHelper.IsIgnoredFSObject(sandbox, command.RenleniaPath, out var reason))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(command.RenleniaPath + "是被忽略的文件");
                }

                ctx.SyncErrorReason = reason;

                // Temp and hidden files are still excluded, just not reported as sync errors.
                if (reason == SyncErrorReason.TempFile || reason == SyncErrorReason.HiddenFile)
                {
                    ctx.AddToSyncError = false;
                }

                return (null, ctx);
            }

            // ProcessRemoteNameError has already recorded this as an upstream error; the context
            // also carries the reason to handlers.
            if (ProcessRemoteNameError(command, true, out var error))
            {
                ctx.SyncErrorReason = error;
                return (null, ctx);
            }

            return (command, null);
        }

        private (ICommand command, DiscardContext ctx) ProcessDownstreamCommand(DownstreamCommand command)
        {
            if (SandboxRegistry.SandboxRegistry.Instance.GetSandbox(command.RenleniaPath.Sandbox) == null)
            {
                // A bind-sandbox command is let through even though its sandbox is not yet
                // registered.
                if (command is DownstreamBindSandboxCommand)
                {
                    return (command, null);
                }

                return (null, null);
            }

            var path = command.RenleniaPath.ToAbsolutePath();

            // Only logged as a warning; unlike the segment check, no sync error is recorded.
            if (path.Length > RenleniaPath.MAX_LONG_PATH_LENGTH)
            {
                log.Warn(path + " 总长度超过了 32000，不能下载");

                return (null, null);
            }

            // Each path segment may be at most 255 characters; a 256-character segment drops the
            // command and records PathExtremelyLong as a downstream error.
            foreach (var span in command.RenleniaPath.SplitRenleniaPathAsSpan())
            {
                if (span.Length <= 255)
                {
                    continue;
                }

                log.Warn("路径中含有超出 255 字符的段名字，不能下载。" + path);

                SyncErrorManager.Instance.RecordSyncError(command.RenleniaPath,
                    SyncErrorReason.PathExtremelyLong, SyncErrorType.Downstream);
                return (null, null);
            }

            // Only object commands are checked against the extension rule; a match is logged at
            // info level and not recorded as an error.
            if(command is DownstreamObjectCommand c && RenleniaPathHelper.IsIgnoredByExtRule(c))
            {
                log.InfoFormat("{0} 是被过滤掉的文件", command.RenleniaPath);
                return (null, null);
            }

            // The invalid name is already recorded as a downstream error; the command is dropped
            // with no context.
            if (ProcessRemoteNameError(command, false, out var error))
            {
                return (null, null);
            }

            return (command, null);
        }

        /// <summary>
        /// Validates the name on the absolute path; when it is invalid, records the reason as an
        /// upstream or downstream sync error according to isUpstream and returns true with that
        /// reason.
        /// </summary>
        private bool ProcessRemoteNameError(ICommand command, bool isUpstream, out SyncErrorReason reason)
        {
            if (RenleniaPathHelper.IsNameInvalid(command.RenleniaPath.ToAbsolutePath(), out reason))
            {
                var errorType = isUpstream ? SyncErrorType.Upstream : SyncErrorType.Downstream;

                SyncErrorManager.Instance.RecordSyncError(command.RenleniaPath, reason,
                    errorType);

                return true;
            }

            return false;
        }
    }
}
