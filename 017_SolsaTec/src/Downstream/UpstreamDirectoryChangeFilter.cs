/*
 * Drops stale upstream file-change commands whose path now exists on disk as a directory,
 * returning a null command so the entry is discarded. Other upstream commands and all non-upstream
 * commands pass through unchanged, always with a null discard context.
 */
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using System;

namespace Downstream
{
    internal class UpstreamDirectoryChangeFilter : CommandInterceptor<ICommand>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UpstreamDirectoryChangeFilter));

        public (ICommand command, DiscardContext ctx) Process(ICommand command)
        {
            if (command is UpstreamCommand updCommand)
            {
                if (updCommand.Type == UpstreamCommandType.FileChange)
                {
                    if (Pri.LongPath.Directory.Exists(updCommand.RenleniaPath.ToAbsolutePath()))
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(updCommand.RenleniaPath + " has been overwritten by a directory. Discarding previous stale command.");
                        }
                        // Returning a null command, rather than the input, is how this filter
                        // discards it.
                        return (null, null);
                    }
                }
                return (updCommand, null);
            }
            return (command, null);
        }
    }
}
