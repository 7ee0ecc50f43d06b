/*
 * Filter stage that drops synchronization commands by returning null and passes all others through
 * unchanged. Upstream commands are checked against the sandbox's ignore rules through the path
 * helper. Downstream commands face a longer series of checks: the sandbox ignore list, a local
 * absolute path length limit, a tighter limit for directories, extension rules, and per-component
 * name rules for Windows. A command whose sandbox has no registered context is dropped, and
 * commands of any other type pass through.
 */
using SolsaTec.Commands;
using System;
using SolsaTec.Context;
using SolsaTec.Helpers;
using log4net;
using ObjectType = SolsaTec.Common.ObjectType;

namespace SolsaTec.Interceptor
{
    class IgnoredObjectInterceptor : IInterceptor<ICommand>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(IgnoredObjectInterceptor));
        public ICommand Process(ICommand command)
        {
            if (command is UpstreamCommand)
            {
                UpstreamCommand upCommand = (UpstreamCommand)command;
                return ProcessUpstreamCommand(upCommand);
            }
            else if (command is DownstreamCommand)
            {
                DownstreamCommand downCommand = (DownstreamCommand)command;
                return ProcessDownstreamCommand(downCommand);
            }
            else
            {
                // Commands that are neither upstream nor downstream are not filtered at all.
                return command;
            }
        }

        private ICommand ProcessUpstreamCommand(UpstreamCommand command)
        {
            NSSandboxContext context = NSSandboxContainer.Instance.Get(command.RenleniaPath.Sandbox);
            // With no context registered for the command's sandbox there are no rules to check,
            // and the command is dropped.
            if (context == null) {
                return null;
            }

            if (RenleniaPathHelper.IsIgnoredFSObject(context, command.RenleniaPath, out _))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(command.RenleniaPath + " is ignored(It is hidden, a temporary file, ignored per the user settings oris larger than the maximum size of renlenia object).");
                }
                return null;
            }
            return command;
        }

        private ICommand ProcessDownstreamCommand(DownstreamCommand command) 
        {
            NSSandboxContext context = NSSandboxContainer.Instance.Get(command.RenleniaPath.Sandbox);
            if (context == null) {
                return null;
            }
            if (context.IgnorePathList.IsPathIgnored(command.RenleniaPath))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(command.RenleniaPath + " is ignored.");
                }
                return null;
            }
            var localAbsolutePath = command.RenleniaPath.ToAbsolutePath();
            // A local absolute path longer than 255 characters is dropped with a warning. For
            // example, a 256-character path is rejected here even for a plain file.
            if (localAbsolutePath.Length > 255) {
                log.Warn(localAbsolutePath + " is too long to be synced to local disk");
                return null;
            }
            if (command is DownstreamObjectCommand) {
                DownstreamObjectCommand downstreamObjectCommand = (DownstreamObjectCommand)command;
                // Directories get a tighter limit of 248 characters. A directory path of 250
                // characters passes the check above but is dropped here.
                if (downstreamObjectCommand.ObjectType == ObjectType.DIRECTORY && localAbsolutePath.Length > 248)
                {
                    log.Warn(" directory " + localAbsolutePath + " is too long to be synced to local disk");
                    return null;
                }
                if (RenleniaPathHelper.IsIgnoredByExtRule(downstreamObjectCommand)) {
                    log.InfoFormat("{0} is ignored due to local extension rule", command.RenleniaPath);
                    return null;
                }
            }
            // Each component of the path is checked against names the local Windows file system
            // cannot hold.
            var splitedName = command.RenleniaPath.SplitRenleniaPath();
            foreach (var fileName in splitedName)
            {
                // 20150820 Local file name can't end with chars in [' ', '.'] 
                var lastChar = fileName[fileName.Length - 1];
                if (lastChar == ' ' || lastChar == '.')
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(command.RenleniaPath + " is ignored because some components ends with space or period.");
                    }
                    return null;
                }

                // 20150820 WIN32: Reserved device names: CON, PRN, AUX, NUL
                if (fileName.Length == 3)
                {
                    // Only exact three-letter components match. So "CON" and "con" are dropped,
                    // while "CON.txt" has length 7 and passes this check.
                    var upper = fileName.ToUpperInvariant();
                    if (upper.Equals("CON") 
                        || upper.Equals("PRN") 
                        || upper.Equals("AUX") 
                        || upper.Equals("NUL")
                    ) {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(command.RenleniaPath + " is ignored because it is a reserved device name.");
                        }
                        return null;
                    }
                }
                // Four-character components that start with COM or LPT and end in a digit are
                // dropped, compared after ToUpperInvariant. For example, "lpt0" becomes "LPT0",
                // its last char '0' is in range, and the command is dropped.
                if (fileName.Length == 4)
                {
                    var upper = fileName.ToUpperInvariant();
                    if (upper.StartsWith("COM") || upper.StartsWith("LPT"))
                    {
                        lastChar = upper[upper.Length - 1];
                        if (lastChar >= '0' && lastChar <= '9') {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug(command.RenleniaPath + " is ignored because it is reserved device name.");
                            }
                            return null;
                        }
                    }
                }
            }
            return command;
        }
    }
}
