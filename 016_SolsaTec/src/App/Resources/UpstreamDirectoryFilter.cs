/*
 * Drops upstream file-change commands whose path now exists on disk as a directory, returning null
 * so the chain stops; all other commands pass unchanged.
 */
using System;
using System.Diagnostics;
using SolsaTec.Commands;
using Pri.LongPath;
using SolsaTec.Helpers;
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;

namespace App.Resources
{
    internal class UpstreamDirectoryFilter : ICommandProcessor<ICommand>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(UpstreamDirectoryFilter));

        public UpstreamDirectoryFilter()
        { }

        public ICommand Process(ICommand command)
        {
            if (command is SolsaTec.Context.UpstreamCommand)
            {
                SolsaTec.Context.UpstreamCommand dc = (SolsaTec.Context.UpstreamCommand)command;
                if (dc.Type == SolsaTec.Context.UpstreamCommandType.FileChange)
                {
                    // The disk is checked when the filter runs, so a file change for a path that
                    // has since become a directory is dropped, while one for a missing path
                    // passes.
                    if (Pri.LongPath.Directory.Exists(dc.RenleniaPath.ToAbsolutePath()))
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(dc.RenleniaPath + " 是一个已存在的路径");
                        }
                        return null;
                    }
                }
            }
            return command;
        }
    }
}
